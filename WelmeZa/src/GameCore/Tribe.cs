/*
 * Keeps a tribe's alive flag, leader ID and religions in a NetworkData record that the getters
 * read. On a server instance each setter first passes the old value and its DirtyType to
 * updateLastData, and only then overwrites the current value. updateDead decides liveness from the
 * map and the units. updateLeader picks a new leader only when the current one is missing or dead.
 * moveUnits plays the tribe's turn and then calls updateDead, so liveness reflects any units lost
 * while moving.
 */
using System;
using System.Collections.Generic;

using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
    /// <summary>
    /// A tribe: the non-player people of the map, with their settlements, units and leader.
    /// </summary>
    public partial class Tribe : GameCoreObject
    {
        /// <summary>
        /// Between FIRST and NUM_TYPES each entry is named after the NetworkData field it marks,
        /// and NUM_TYPES sizes mDirtyBits.
        /// </summary>
        public enum DirtyType
        {
            FIRST,

            mbAlive,
            miLeaderID,
            mseReligions,

            NUM_TYPES
        }

        protected NetworkData mpCurrentData = null;

        /// <summary>
        /// The values as they were before the last change; init creates this only for a non-client
        /// tribe.
        /// </summary>
        [SkipCheckSaveConsistency]
        protected NetworkData mpLastUpdateData = null;

        [SkipCheckSaveConsistency]
        protected BitMaskMulti mDirtyBits = new BitMaskMulti((int)DirtyType.NUM_TYPES);

        [SkipCheckSaveConsistency]
        protected Game mpGame = null;

        protected TribeType meTribe = TribeType.NONE;

        protected class NetworkData : GameCoreNetData
        {
            /// <summary>
            /// A new record starts alive, with no leader (-1) and no religions.
            /// </summary>
            public NetworkData()
            {
                mbAlive = true;
                miLeaderID = -1;
                mseReligions = new SetList<ReligionType>();
            }

            public bool mbAlive;
            public int miLeaderID;
            public SetList<ReligionType> mseReligions;
        }

        public Tribe()
        {
        }

        /// <summary>
        /// A client tribe keeps only current data, filled from the server's messages.
        /// </summary>
        public virtual void init(Game pGame, TribeType eTribe, bool bClient)
        {
            mpGame = pGame;
            meTribe = eTribe;
            mpCurrentData = new NetworkData();
            if (!bClient)
            {
                mpLastUpdateData = new NetworkData();
                makeDirty(DirtyType.FIRST);
            }
        }

        public virtual TribeType getTribe()
        {
            return meTribe;
        }
        public virtual InfoTribe info()
        {
            return infos().tribe(meTribe);
        }

        public virtual bool isAlive()
        {
            return mpCurrentData.mbAlive;
        }
        protected virtual void setAlive(bool bNewValue)
        {
            // Nothing is recorded when the value is unchanged, so repeated calls with the same
            // value leave the dirty state alone.
            if (isAlive() != bNewValue)
            {
                updateLastData(DirtyType.mbAlive, mpCurrentData.mbAlive, ref mpLastUpdateData.mbAlive);
                mpCurrentData.mbAlive = bNewValue;
            }
        }
        /// <summary>
        /// A tribe lives while it holds a settlement or a unit.
        /// </summary>
        public virtual void updateDead()
        {
            // Tiles are checked before units, and the first match returns, so units are scanned
            // only when no tile holds this tribe's site.
            for (int i = 0; i < game().getNumTiles(); i++)
            {
                Tile pTile = game().tile(i);
                if (pTile != null && pTile.getTribeSite() == meTribe)
                {
                    setAlive(true);
                    return;
                }
            }
            foreach (Unit pUnit in game().getUnits())
            {
                // A dead unit does not keep the tribe alive.
                if (pUnit.getTribe() == meTribe && pUnit.isAlive())
                {
                    setAlive(true);
                    return;
                }
            }
            setAlive(false);
        }

        public virtual int getLeaderID()
        {
            return mpCurrentData.miLeaderID;
        }
        public virtual Character leader()
        {
            return game().character(getLeaderID());
        }
        protected virtual void setLeaderID(int iNewValue)
        {
            if (getLeaderID() != iNewValue)
            {
                updateLastData(DirtyType.miLeaderID, mpCurrentData.miLeaderID, ref mpLastUpdateData.miLeaderID);
                mpCurrentData.miLeaderID = iNewValue;
            }
        }
        public virtual void clearLeader()
        {
            setLeaderID(-1);
        }
        /// <summary>
        /// With no leader, the oldest living adult of the tribe leads it.
        /// </summary>
        public virtual void updateLeader()
        {
            if (leader() != null && leader().isAlive())
            {
                return;
            }

            Character pBest = null;
            foreach (Character pCharacter in game().getCharacters())
            {
                // A character with a player, a dead character or a child is never chosen.
                if (pCharacter.getTribe() == meTribe && !pCharacter.hasPlayer() && pCharacter.isAlive() && pCharacter.isAdult())
                {
                    // The strict comparison keeps the first of equal ages: for ages 40, 40 and 35
                    // in list order, the first 40 wins.
                    if (pBest == null || pCharacter.getAge() > pBest.getAge())
                    {
                        pBest = pCharacter;
                    }
                }
            }
            // With no candidate the leader becomes -1, as clearLeader sets.
            setLeaderID(pBest?.getID() ?? -1);
        }

        public virtual bool isReligion(ReligionType eReligion)
        {
            return mpCurrentData.mseReligions.Contains(eReligion);
        }

        /// <summary>
        /// After the map is placed the tribe checks it still has a settlement.
        /// </summary>
        public virtual void finishMapPlacement()
        {
            updateDead();
        }

        /// <summary>
        /// The tribe's turn: each of its units moves by its AI role until it stops.
        /// </summary>
        public virtual void moveUnits()
        {
            // The units are gathered before any move, so the moves run over a fixed list.
            List<Unit> apUnits = new List<Unit>();
            foreach (Unit pUnit in game().getUnits())
            {
                if (pUnit.getTribe() == meTribe && pUnit.isAlive())
                {
                    apUnits.Add(pUnit);
                }
            }
            foreach (Unit pUnit in apUnits)
            {
                // Each unit moves until doMoveRole returns false or the unit dies; the empty body
                // is intended.
                while (pUnit.isAlive() && pUnit.AI.doMoveRole())
                {
                }
            }
            // Units may die while moving, so liveness is checked again.
            updateDead();
        }
    }
}
