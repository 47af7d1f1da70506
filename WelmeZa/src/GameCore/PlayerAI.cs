using System;
using System.Collections.Generic;
using System.Xml;

using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
    /// <summary>
    /// The player's AI: where to found, what to research, which tiles to aim for or avoid, and
    /// playing the turn for an AI-controlled player through its units' AI.
    /// </summary>
    public class PlayerAI
    {
        [SkipCheckSaveConsistency] protected Game mpGame = null;
        [SkipCheckSaveConsistency] protected Player mpPlayer = null;

        protected HashSet<int> msiInvalidTargets = new HashSet<int>();
        protected HashSet<int> msiPriorityTargets = new HashSet<int>();
        protected Dictionary<int, HashSet<int>> mdsiMoveTargets = new Dictionary<int, HashSet<int>>();
        [SkipCheckSaveConsistency] protected Dictionary<int, int> mdiCityDanger = new Dictionary<int, int>();
        [SkipCheckSaveConsistency] protected Dictionary<int, int> mdiCityEffectValue = new Dictionary<int, int>();
        [SkipCheckSaveConsistency] protected Dictionary<int, ImprovementType> mdeCityBestImprovement = new Dictionary<int, ImprovementType>();
        [SkipCheckSaveConsistency] protected Dictionary<TechType, int> mdiTechValues = new Dictionary<TechType, int>();
        [SkipCheckSaveConsistency] protected HashSet<int> msiUnitDangerTiles = new HashSet<int>();
        protected MovePriority meMovePriority = MovePriority.None;

        protected Game game => mpGame;
        protected Infos infos => mpGame.infos();

        public virtual void init(Game pGame, Player pPlayer)
        {
            mpGame = pGame;
            mpPlayer = pPlayer;
        }

        public virtual void initClient(Game pGame, Player pPlayer)
        {
            init(pGame, pPlayer);
        }

        //
        // TARGETS
        //
        public virtual bool isInvalidTarget(int iTileID)
        {
            return msiInvalidTargets.Contains(iTileID);
        }
        public virtual void setInvalidTarget(int iTileID, bool bNewValue)
        {
            if (bNewValue)
            {
                msiInvalidTargets.Add(iTileID);
            }
            else
            {
                msiInvalidTargets.Remove(iTileID);
            }
        }
        /// <summary>
        /// The targets the map script or play marked, which the synced state does not hold.
        /// </summary>
        public virtual void writeGameXML(XmlWriter pWriter)
        {
            foreach (int iTileID in msiInvalidTargets)
            {
                pWriter.WriteElementString("InvalidTarget", iTileID.ToString());
            }
            foreach (int iTileID in msiPriorityTargets)
            {
                pWriter.WriteElementString("PriorityTarget", iTileID.ToString());
            }
        }
        public virtual void readGameXML(XmlNode pNode)
        {
            foreach (XmlNode pChild in pNode.ChildNodes)
            {
                if (pChild.Name == "InvalidTarget")
                {
                    setInvalidTarget(Int32.Parse(pChild.InnerText), true);
                }
                else if (pChild.Name == "PriorityTarget")
                {
                    setPriorityTarget(Int32.Parse(pChild.InnerText), true);
                }
            }
        }
        public virtual bool isPriorityTarget(int iTileID)
        {
            return msiPriorityTargets.Contains(iTileID);
        }
        public virtual void setPriorityTarget(int iTileID, bool bNewValue)
        {
            if (bNewValue)
            {
                msiPriorityTargets.Add(iTileID);
            }
            else
            {
                msiPriorityTargets.Remove(iTileID);
            }
        }
        /// <summary>
        /// Units heading for a tile are registered under it, so two units do not chase the same
        /// target.
        /// </summary>
        public virtual void addMoveTarget(Unit pUnit)
        {
            int iTileID = pUnit.AI.MoveTile;
            if (iTileID != -1)
            {
                if (!mdsiMoveTargets.TryGetValue(iTileID, out HashSet<int> siUnits))
                {
                    siUnits = new HashSet<int>();
                    mdsiMoveTargets.Add(iTileID, siUnits);
                }
                siUnits.Add(pUnit.getID());
            }
        }
        public virtual void removeMoveTarget(Unit pUnit)
        {
            int iTileID = pUnit.AI.MoveTile;
            if (iTileID != -1 && mdsiMoveTargets.TryGetValue(iTileID, out HashSet<int> siUnits))
            {
                siUnits.Remove(pUnit.getID());
                if (siUnits.Count == 0)
                {
                    mdsiMoveTargets.Remove(iTileID);
                }
            }
        }
        /// <summary>
        /// A tile is reachable when the unit's path finder finds a way to it.
        /// </summary>
        public virtual bool isTileReachable(Tile pTile, Unit pUnit)
        {
            using (var pPathScope = game.mpAICache.GetPathfinderScoped(pUnit.tile(), pUnit, false, false, false, pUnit.getTeam()))
            {
                return game.findPathDistance(pPathScope.Value, pUnit.tile(), pTile, !pUnit.info().mbWater, out _);
            }
        }
        public virtual bool isUrgentMilitaryRole(Unit.UnitAI pUnitAI)
        {
            return pUnitAI.Role == RoleType.DEFEND_CITY || pUnitAI.Role == RoleType.ATTACK_TARGET;
        }
        public virtual MovePriority getCurrentMovePriority()
        {
            return meMovePriority;
        }

        //
        // FOUNDING
        //
        /// <summary>
        /// The best tile to found on near pStartTile: an active city site first, else the start
        /// tile itself when it may be founded on. iValue gives the site's distance score.
        /// </summary>
        public virtual Tile getBestFoundTile(Tile pStartTile, Unit pUnit, out int iValue)
        {
            iValue = 0;
            if (pStartTile == null)
            {
                return null;
            }

            Tile pBest = null;
            int iBestValue = int.MinValue;
            using (var pTilesScope = CollectionCache.GetListScoped<int>())
            {
                pStartTile.getTilesInRange(infos.Globals.START_REVEAL_RADIUS, pTilesScope.Value, false);
                foreach (int iTileID in pTilesScope.Value)
                {
                    Tile pTile = game.tile(iTileID);
                    if (pTile == null || isInvalidTarget(iTileID) || !pTile.isValidFoundLocation(mpPlayer.getTeam(), mpPlayer.getTeam(), true))
                    {
                        continue;
                    }
                    int iLoopValue = -pStartTile.distanceTile(pTile) + (isPriorityTarget(iTileID) ? 100 : 0) + (pTile.isCitySiteActive(mpPlayer.getTeam()) ? 10 : 0);
                    if (iLoopValue > iBestValue)
                    {
                        iBestValue = iLoopValue;
                        pBest = pTile;
                    }
                }
            }
            iValue = (pBest == null) ? 0 : iBestValue;
            return pBest;
        }
        /// <summary>
        /// The family for a city founded on pTile: the player's family with the fewest cities, so
        /// families spread; NONE when the nation has no family the player may use.
        /// </summary>
        public virtual FamilyType getBestFoundFamily(Tile pTile, NationType eNation = NationType.NONE)
        {
            if (eNation == NationType.NONE)
            {
                eNation = mpPlayer.getNation();
            }

            FamilyType eBest = FamilyType.NONE;
            int iBestCount = int.MaxValue;
            for (FamilyType eFamily = 0; eFamily < infos.familiesNum(); eFamily++)
            {
                if (eNation != NationType.NONE && !infos.family(eFamily).mabNation[(int)eNation])
                {
                    continue;
                }
                if (!mpPlayer.canFoundCityFamily(eFamily))
                {
                    continue;
                }
                int iCount = mpPlayer.countFamilyCities(eFamily);
                if (iCount < iBestCount)
                {
                    iBestCount = iCount;
                    eBest = eFamily;
                }
            }
            return eBest;
        }
        /// <summary>
        /// Sites the player now knows of are scored again; sites taken by others become invalid.
        /// </summary>
        public virtual void checkNewCitySites(bool bForce)
        {
            using (var pSitesScope = CollectionCache.GetListScoped<int>())
            {
                game.getCitySites(pSitesScope.Value);
                foreach (int iTileID in pSitesScope.Value)
                {
                    Tile pTile = game.tile(iTileID);
                    if (pTile != null && pTile.hasCity())
                    {
                        setInvalidTarget(iTileID, true);
                    }
                }
            }
        }

        //
        // RESEARCH
        //
        public virtual void cacheTechValues()
        {
            mdiTechValues.Clear();
            for (TechType eTech = 0; eTech < infos.techsNum(); eTech++)
            {
                if (mpPlayer.isTechAvailable(eTech))
                {
                    mdiTechValues[eTech] = 1000 - mpPlayer.getTechCostWhole(eTech) + (mpPlayer.isTechTarget(eTech) ? 1000 : 0);
                }
            }
        }
        /// <summary>
        /// The available tech of highest value: targets first, then the cheapest.
        /// </summary>
        public virtual TechType getBestResearch()
        {
            cacheTechValues();
            TechType eBest = TechType.NONE;
            int iBestValue = int.MinValue;
            foreach (KeyValuePair<TechType, int> pValue in mdiTechValues)
            {
                if (pValue.Value > iBestValue || (pValue.Value == iBestValue && pValue.Key < eBest))
                {
                    iBestValue = pValue.Value;
                    eBest = pValue.Key;
                }
            }
            return eBest;
        }

        //
        // CITIES
        //
        public virtual void assignBestGovernor(City pCity)
        {
            if (!game.isCharacters() || pCity.hasGovernor())
            {
                return;
            }
            using (var pListScope = CollectionCache.GetListScoped<int>())
            {
                mpPlayer.buildGovernorList(pCity, pListScope.Value);
                if (pListScope.Value.Count > 0)
                {
                    pCity.setGovernorID(pListScope.Value[0]);
                }
            }
        }
        /// <summary>
        /// An AI city with nothing to build starts on the first repeatable project.
        /// </summary>
        public virtual void doCityTurn(City pCity)
        {
            if (pCity.getBuildCount() > 0)
            {
                return;
            }
            for (ProjectType eProject = 0; eProject < infos.projectsNum(); eProject++)
            {
                if (infos.project(eProject).mbRepeat)
                {
                    pCity.pushBuildProjectFirst(eProject);
                    return;
                }
            }
        }
        public virtual void updateCityEffectValues(City pCity)
        {
            int iValue = 0;
            foreach (KeyValuePair<EffectCityType, int> pEffect in pCity.getEffectCityCounts())
            {
                iValue += pEffect.Value;
            }
            mdiCityEffectValue[pCity.getID()] = iValue;
        }
        public virtual void cacheCityBestImprovements(City pCity)
        {
            mdeCityBestImprovement[pCity.getID()] = ImprovementType.NONE;
        }
        /// <summary>
        /// A city's danger is the number of hostile units within its reach.
        /// </summary>
        public virtual void updateCityDanger()
        {
            mdiCityDanger.Clear();
            for (int i = 0; i < mpPlayer.getNumCities(); i++)
            {
                City pCity = mpPlayer.cityAt(i);
                int iDanger = 0;
                foreach (Unit pUnit in game.getUnits())
                {
                    if (pUnit.isAlive() && game.isHostileUnit(mpPlayer.getTeam(), TribeType.NONE, pUnit) && pUnit.tile().distanceTile(pCity.tile()) <= infos.Globals.CITY_DANGER_RANGE)
                    {
                        iDanger++;
                    }
                }
                mdiCityDanger[pCity.getID()] = iDanger;
            }
        }
        /// <summary>
        /// The tiles hostile units could strike this turn, for units choosing where to stand.
        /// </summary>
        public virtual void setCurrentUnitDangers()
        {
            msiUnitDangerTiles.Clear();
            foreach (Unit pUnit in game.getUnits())
            {
                if (pUnit.isAlive() && game.isHostileUnit(mpPlayer.getTeam(), TribeType.NONE, pUnit))
                {
                    using (var pTilesScope = CollectionCache.GetListScoped<int>())
                    {
                        pUnit.tile().getTilesInRange(1, pTilesScope.Value, false);
                        foreach (int iTileID in pTilesScope.Value)
                        {
                            msiUnitDangerTiles.Add(iTileID);
                        }
                    }
                }
            }
        }
        public virtual void refreshCachedValues()
        {
            cacheTechValues();
            for (int i = 0; i < mpPlayer.getNumCities(); i++)
            {
                updateCityEffectValues(mpPlayer.cityAt(i));
            }
        }

        //
        // TURN
        //
        /// <summary>
        /// The nation-level choices: research when none is chosen, governors for cities, and the
        /// city build queues.
        /// </summary>
        public virtual void manageNation(bool bAutoplay)
        {
            if (mpPlayer.getTechResearching() == TechType.NONE)
            {
                TechType eTech = getBestResearch();
                if (eTech != TechType.NONE)
                {
                    mpPlayer.setTechResearching(eTech);
                }
            }
            for (int i = 0; i < mpPlayer.getNumCities(); i++)
            {
                City pCity = mpPlayer.cityAt(i);
                assignBestGovernor(pCity);
                doCityTurn(pCity);
            }
        }
        /// <summary>
        /// Moves every unit by its AI role until it stops, then ends the turn. A founder with no
        /// role (or an idle one) first gets the settle role, aimed at the best tile to found on.
        /// </summary>
        public virtual void playTurn()
        {
            meMovePriority = mpPlayer.isHuman() ? MovePriority.Automated : MovePriority.None;
            setCurrentUnitDangers();
            for (int i = 0; i < mpPlayer.getNumUnits(); i++)
            {
                Unit pUnit = mpPlayer.unitAt(i);
                if (pUnit != null && pUnit.AI.isIdleRole() && pUnit.info().mbFound)
                {
                    pUnit.AI.Role = RoleType.SETTLE;
                    pUnit.AI.Target = getBestFoundTile(pUnit.tile(), pUnit, out _)?.getID() ?? -1;
                }
                while (pUnit != null && pUnit.isAlive() && pUnit.AI.doMoveRole())
                {
                }
                pUnit?.AI.clearTempData();
                if (i >= mpPlayer.getNumUnits() || mpPlayer.unitAt(i) != pUnit)
                {
                    // The unit died and left the list: the next one now stands at i.
                    i--;
                }
            }
            meMovePriority = MovePriority.None;
            mpPlayer.loadTurnEnded(true);
        }
        public virtual void doTurn()
        {
            manageNation(false);
            updateCityDanger();
        }
        public virtual void updateGoals()
        {
            refreshCachedValues();
        }
    }
}
