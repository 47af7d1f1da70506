using System;
using System.Collections.Generic;

using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
    /// <summary>
    /// Groups the tiles of the map into trade networks, one set per team: two adjacent tiles are
    /// on the same network when the edge between them carries a road or water connection for
    /// that team. A network is numbered by its first tile found; -1 is no network. A change to a
    /// tile marks the team's networks stale, and they are rebuilt on the next query.
    /// </summary>
    public class TradeNetworkSolver
    {
        protected Game mpGame = null;
        protected Dictionary<TeamType, int[]> mdaiNetworks = new Dictionary<TeamType, int[]>();
        protected HashSet<TeamType> mseStaleTeams = new HashSet<TeamType>();

        public TradeNetworkSolver(Game pGame)
        {
            mpGame = pGame;
        }

        public virtual void buildTradeNetwork(TeamType eTeam, List<Tile> apTiles, bool bIncremental)
        {
            int[] aiNetworks = new int[mpGame.getNumTiles()];
            for (int i = 0; i < aiNetworks.Length; i++)
            {
                aiNetworks[i] = -1;
            }

            ArrayDeque<int> aiQueue = new ArrayDeque<int>();

            foreach (Tile pStart in apTiles)
            {
                if (pStart == null || aiNetworks[pStart.getID()] != -1 || !isNetworkTile(eTeam, pStart))
                {
                    continue;
                }

                int iNetwork = pStart.getID();
                aiNetworks[iNetwork] = iNetwork;
                aiQueue.AddBack(iNetwork);

                while (!aiQueue.IsEmpty())
                {
                    Tile pTile = mpGame.tileBoundary(aiQueue.RemoveFront());

                    for (DirectionType eDirection = 0; eDirection < DirectionType.NUM_TYPES; eDirection++)
                    {
                        Tile pAdjacent = pTile.tileAdjacent(eDirection, false);
                        if (pAdjacent != null && aiNetworks[pAdjacent.getID()] == -1 && isConnected(eTeam, pTile, eDirection))
                        {
                            aiNetworks[pAdjacent.getID()] = iNetwork;
                            aiQueue.AddBack(pAdjacent.getID());
                        }
                    }
                }
            }

            mdaiNetworks[eTeam] = aiNetworks;
            mseStaleTeams.Remove(eTeam);
        }

        /// <summary>
        /// A change on pTile (owner, road, peace) can join or split networks, so the team's
        /// networks are rebuilt before they are next read.
        /// </summary>
        public virtual void buildTradeNetworkFromTile(TeamType eTeam, Tile pTile, bool bPassable)
        {
            mseStaleTeams.Add(eTeam);
        }

        public virtual int getTradeNetwork(TeamType eTeam, int iTileID)
        {
            if (eTeam == TeamType.NONE || iTileID < 0 || iTileID >= mpGame.getNumTiles())
            {
                return -1;
            }

            if (!mdaiNetworks.ContainsKey(eTeam) || mseStaleTeams.Contains(eTeam))
            {
                List<Tile> apTiles = new List<Tile>();
                for (int i = 0; i < mpGame.getNumTiles(); i++)
                {
                    apTiles.Add(mpGame.tile(i));
                }
                buildTradeNetwork(eTeam, apTiles, false);
            }

            return mdaiNetworks[eTeam][iTileID];
        }

        protected virtual bool isConnected(TeamType eTeam, Tile pTile, DirectionType eDirection)
        {
            return pTile.isRoadConnectionValid(eTeam, eDirection) || pTile.isWaterConnectionValid(eTeam, eDirection);
        }

        protected virtual bool isNetworkTile(TeamType eTeam, Tile pTile)
        {
            for (DirectionType eDirection = 0; eDirection < DirectionType.NUM_TYPES; eDirection++)
            {
                if (pTile.tileAdjacent(eDirection, false) != null && isConnected(eTeam, pTile, eDirection))
                {
                    return true;
                }
            }
            return pTile.hasCity();
        }
    }
}
