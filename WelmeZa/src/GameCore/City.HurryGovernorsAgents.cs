/*
 * Covers the City logic for spending orders to finish the current build, appointing and releasing
 * a governor, and assigning and releasing one agent character per player. It also runs a
 * breadth-first search that asks whether urban tiles still have room to spread, and sums the yield
 * and build-turn contributions of the city's effects. Each can* check tests the conditions that
 * the matching action method asserts before it changes state and charges a yield stockpile or an
 * action cost. The effect sums walk getEffectCityCounts() as pairs of effect type and count,
 * multiplying a per-effect info value by the count. NetworkData holds the default value for each
 * city field, and DirtyType has one entry per field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
    //
    // Cached object representing a game city (built over a tile).
    //
    public partial class City : GameCoreObject
    {
        /// <summary>
        /// Resolved through game() on every access; hurryOrdersBuild uses it to format the floating
        /// cost text.
        /// </summary>
        protected virtual HelpText HelpText => game().HelpText;

        //
        // get methods
        //

        public virtual int getHurryOrdersCost()
        {
            CityQueueData kBuild = getCurrentBuild();

            // Starts from the remaining amount of the current build as returned by
            // getBuildDiffWholePositive.
            int iHurriedCost = getBuildDiffWholePositive(kBuild);
            iHurriedCost = infos().utils().modify(iHurriedCost, infos().Globals.HURRY_ORDERS_COST_MODIFIER, false);
            iHurriedCost += infos().Globals.HURRY_ORDERS_COST_BASE;
            // Each earlier orders hurry adds a tenth of the pre-scaling cost: with 60 here and 3
            // earlier hurries, 60 * 13 / 10 = 78. Multiplying before dividing keeps the tenth from
            // being lost to integer truncation; with no earlier hurries the value is unchanged.
            iHurriedCost *= (10 + getHurryOrdersCount());
            iHurriedCost /= 10;

            return getModifiedHurryCost(iHurriedCost, kBuild);
        }

        /// <summary>
        /// True when the current build's info allows orders hurrying by itself, or when the city
        /// has the orders unlock either generally or for this build type.
        /// </summary>
        public virtual bool canHurryOrders()
        {
            if (infos().build(getCurrentBuildType()).mbHurryOrders)
            {
                return true;
            }

            if (isHurryOrders() || isHurryOrders(getCurrentBuildType()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Delegates to the shared canHurryBuild check with the ORDERS hurry type, which
        /// hurryOrdersBuild asserts before spending.
        /// </summary>
        public virtual bool canHurryOrdersBuild()
        {
            return canHurryBuild(CityBuildHurryType.ORDERS);
        }

        /// <summary>
        /// Order matters: discontent is added, the cost is taken at the current hurry count, and
        /// only then is the count raised. Progress is then filled and the build flagged, so the
        /// next call prices against the higher count.
        /// </summary>
        public virtual void hurryOrdersBuild()
        {
            IxretecAssert.Assert(canHurryOrdersBuild());

            // Hurrying adds getHurryDiscontent() to the city's discontent yield progress as its
            // side cost.
            changeYieldProgress(infos().Globals.DISCONTENT_YIELD, getHurryDiscontent(), false);

            // Read before incrementHurryOrdersCount so this purchase pays the current rate and
            // only later hurries pay the raised one.
            int iCost = getHurryOrdersCost();

            player().changeYieldStockpileWhole(infos().Globals.ORDERS_YIELD, -iCost);
            incrementHurryOrdersCount();

            using (var scopedKeyStringBuilder = CollectionCache.GetStringBuilderScoped())
            {
                StringBuilder kBuffer = scopedKeyStringBuilder.Value;

                // The text shows the negative orders amount and is sent to the owner's team at the
                // city tile.
                HelpText.buildYieldIconText(kBuffer, infos().Globals.ORDERS_YIELD, -iCost, false);

                game().sendTileText(kBuffer.ProfiledToString(), getTileID(), player().getTeam());
            }

            // Sets progress to exactly the build's threshold rather than completing the build
            // here; mbHurried records that the build was finished by hurrying.
            setCurrentBuildProgress(getBuildThreshold(getCurrentBuild()));
            getCurrentBuild().mbHurried = true;
        }

        /// <summary>
        /// A governor needs a character-enabled game, an owning player, the city's governor
        /// enabling, and, when the player has any families, a family on the city. Players with no
        /// families may govern family-less cities.
        /// </summary>
        public virtual bool canHaveGovenor()
        {
            if (!game().isCharacters())
            {
                return false;
            }
            if (!hasPlayer())
            {
                return false;
            }
            if (player().getNumFamilies() > 0)
            {
                if (!hasFamily())
                {
                    return false;
                }
            }

            if (!isEnablesGovernor())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With a character, checks that one candidate; with null, asks buildGovernorList for any
        /// candidate in this city. bJobValid false rejects characters already holding a job, and
        /// with a null character it needs at least one jobless candidate in the list. The cost test
        /// only runs when bTestEnabled is true, so passing false for bTestEnabled skips it whatever
        /// bTestCost is.
        /// </summary>
        public virtual bool canMakeGovernor(Character pCharacter = null, bool bTestEnabled = true, bool bJobValid = true, bool bTestCost = true)
        {
            using (new UnityProfileScope("City.canMakeGovernor"))
            {
                if (!hasPlayer())
                {
                    return false;
                }

                if (pCharacter != null)
                {
                    if (!bJobValid)
                    {
                        if (pCharacter.isJob())
                        {
                            return false;
                        }
                    }

                    // The character-side rules live in Character.canMakeGovernor; this method adds
                    // the city and cost conditions on top.
                    if (!pCharacter.canMakeGovernor(this))
                    {
                        return false;
                    }
                }
                else
                {
                    // The pooled list is returned to CollectionCache when the using block ends, so
                    // it must not be kept past it.
                    using (var scopedKeyList = CollectionCache.GetListScoped<int>())
                    {
                        List<int> iCharacterList = scopedKeyList.Value;

                        player().buildGovernorList(this, iCharacterList);
                        if (iCharacterList.Count == 0)
                        {
                            return false;
                        }

                        if (!bJobValid)
                        {
                            bool bFound = false;

                            foreach (int iCharacterID in iCharacterList)
                            {
                                Character pCurCharacter = game().character(iCharacterID);
                                if (!pCurCharacter.isJob())
                                {
                                    bFound = true;
                                    break;
                                }
                            }
                            if (!bFound)
                            {
                                return false;
                            }
                        }
                    }
                }

                if (bTestEnabled)
                {
                    if (!canHaveGovenor())
                    {
                        return false;
                    }

                    if (bTestCost)
                    {
                        for (YieldType eYield = 0; eYield < infos().yieldsNum(); eYield++)
                        {
                            // A negative stockpile is clamped to zero, so with a governor cost of
                            // 0 a player at -5 still passes (0 < 0 is false).
                            int iStockpile = Math.Max(0, player().getYieldStockpileWhole(eYield));
                            if (iStockpile < infos().yield(eYield).miGovernorCost)
                            {
                                return false;
                            }
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// bAct false skips both the asserted check and the yield charge, so the governor is set
        /// without payment. Existing jobs are cleared first, and the appointment turn is recorded
        /// from game().getTurn().
        /// </summary>
        public virtual void makeGovernor(Character pCharacter, bool bAct = true)
        {
            IxretecAssert.Assert(!bAct || canMakeGovernor(pCharacter));

            pCharacter.clearJobs();

            setGovernorID(pCharacter.getID());
            setGovernorTurn(game().getTurn());

            if (bAct)
            {
                // Charges each yield's miGovernorCost, the same per-yield amounts canMakeGovernor
                // required.
                for (YieldType eYield = 0; eYield < infos().yieldsNum(); eYield++)
                {
                    player().changeYieldStockpileWhole(eYield, -infos().yield(eYield).miGovernorCost, false);
                }
            }
        }

        /// <summary>
        /// Needs a current governor; with bTestEnabled it also needs each yield stockpile to reach
        /// miGovernorCost. The raw stockpile is compared here, so -5 fails even against a cost of
        /// 0, unlike the clamped test in canMakeGovernor.
        /// </summary>
        public virtual bool canReleaseGovernor(bool bTestEnabled = true)
        {
            if (!hasGovernor())
            {
                return false;
            }

            if (bTestEnabled)
            {
                for (YieldType eYield = 0; eYield < infos().yieldsNum(); eYield++)
                {
                    if (player().getYieldStockpileWhole(eYield) < infos().yield(eYield).miGovernorCost)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Releasing clears the governor and then charges the same per-yield governor cost that
        /// appointing does.
        /// </summary>
        public virtual void releaseGovernor()
        {
            IxretecAssert.Assert(canReleaseGovernor());

            clearGovernor();

            for (YieldType eYield = 0; eYield < infos().yieldsNum(); eYield++)
            {
                player().changeYieldStockpileWhole(eYield, -infos().yield(eYield).miGovernorCost, false);
            }
        }

        /// <summary>
        /// When a character is given, its own player replaces pPlayer, so the pPlayer argument only
        /// matters for a null character. In that case buildAgentList must find at least one
        /// candidate, filtered by bJobValid. With a character, bJobValid is not consulted and
        /// Character.canMakeAgent decides.
        /// </summary>
        public virtual bool canMakeAgentCharacter(Character pCharacter = null, Player pPlayer = null, bool bJobValid = true, bool bTestCost = true)
        {
            using (new UnityProfileScope("City.canMakeAgentCharacter"))
            {
                if (pCharacter != null)
                {
                    pPlayer = pCharacter.player();
                }

                if (pPlayer == null)
                {
                    return false;
                }

                if (pCharacter != null)
                {
                    if (!pCharacter.canMakeAgent(this))
                    {
                        return false;
                    }
                }
                else
                {
                    using (var scopedKeyList = CollectionCache.GetListScoped<int>())
                    {
                        List<int> iCharacterList = scopedKeyList.Value;

                        pPlayer.buildAgentList(this, iCharacterList, bJobValid);
                        if (iCharacterList.Count == 0)
                        {
                            return false;
                        }
                    }
                }

                // The agent action cost is tested with canAct on the resolved player, not on the
                // city's owner.
                if (bTestCost)
                {
                    if (!pPlayer.canAct(infos().Globals.AGENT_CHARACTER_COST))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Agents are stored per player slot, so each player can hold one agent in this city. bAct
        /// false skips the asserted check and the action charge.
        /// </summary>
        public virtual void makeAgentCharacter(Character pCharacter, bool bAct = true)
        {
            IxretecAssert.Assert(!bAct || canMakeAgentCharacter(pCharacter));

            pCharacter.clearJobs();
            setAgentCharacterID(pCharacter.getPlayer(), pCharacter.getID());

            if (bAct)
            {
                pCharacter.player().act(infos().Globals.AGENT_CHARACTER_COST);
            }
        }

        /// <summary>
        /// Needs an agent already placed here by pPlayer. With bTestEnabled, a character still on
        /// any mission, or a player unable to pay the agent action cost, blocks the release.
        /// </summary>
        public virtual bool canReleaseAgentCharacter(Player pPlayer, bool bTestEnabled = true)
        {
            Character pCharacter = agentCharacter(pPlayer.getPlayer());
            if (pCharacter == null)
            {
                return false;
            }

            if (bTestEnabled)
            {
                if (pPlayer.hasCharacterMissionAny(pCharacter))
                {
                    return false;
                }

                if (!pPlayer.canAct(infos().Globals.AGENT_CHARACTER_COST))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clearing the player's slot comes first, then the same agent action cost is charged again
        /// as for placing the agent.
        /// </summary>
        public virtual void releaseAgentCharacter(Player pPlayer)
        {
            IxretecAssert.Assert(canReleaseAgentCharacter(pPlayer));

            clearAgentCharacter(pPlayer.getPlayer());

            pPlayer.act(infos().Globals.AGENT_CHARACTER_COST);
        }

        /// <summary>
        /// Breadth-first search from the city's urban territory tiles, returning true on the first
        /// reached tile that lies in no city territory. Only tiles of this city's territory are
        /// expanded. A candidate neighbour must be unvisited, urbanEligible against the visited
        /// set, land, and either unimproved or urban. iAddNonUrbanTileID is never entered, which
        /// tests the outcome as if that tile were blocked; pass an ID of no tile to test the map as
        /// it is.
        /// </summary>
        public virtual bool hasUrbanGrowthOutlet(int iAddNonUrbanTileID)
        {
            using (new UnityProfileScope("City.hasUrbanGrowthOutlet"))
            {
                using (var scopedKeySet = CollectionCache.GetHashSetScoped<int>())
                using (var scopedKeyDeque = CollectionCache.GetArrayDequeScoped<int>())
                {
                    ArrayDeque<int> tileQueue = scopedKeyDeque.Value;
                    HashSet<int> tileSet = scopedKeySet.Value;

                    foreach (int iCityTileID in getTerritoryTiles())
                    {
                        Tile pCityTile = game().tile(iCityTileID);

                        // Null tiles are skipped so a stale territory entry cannot stop the
                        // seeding.
                        if (pCityTile != null)
                        {
                            if (pCityTile.isUrban())
                            {
                                tileQueue.AddBack(pCityTile.getID());
                                // Adding to the set when enqueueing, not when dequeuing, keeps any
                                // tile from entering the queue twice.
                                tileSet.Add(iCityTileID);
                            }
                        }
                    }

                    while (tileQueue.Count > 0)
                    {
                        int iTileID = tileQueue.RemoveFront();
                        Tile pTile = game().tile(iTileID);

                        // A tile in no city territory means urban growth still has an outlet, so
                        // the search stops at once.
                        if (pTile.getCityTerritory() == -1)
                        {
                            return true;
                        }

                        // Tiles owned by another city are visited but never expanded, so the
                        // search cannot pass through them.
                        if (pTile.getCityTerritory() == getID())
                        {
                            for (DirectionType eDirection = 0; eDirection < DirectionType.NUM_TYPES; eDirection++)
                            {
                                Tile pAdjacentTile = pTile.tileAdjacent(eDirection);

                                if (pAdjacentTile != null)
                                {
                                    if (!tileSet.Contains(pAdjacentTile.getID()))
                                    {
                                        // urbanEligible receives the visited set, so its answer
                                        // can depend on which tiles the search has already
                                        // reached.
                                        if (pAdjacentTile.getID() != iAddNonUrbanTileID && pAdjacentTile.urbanEligible(tileSet))
                                        {
                                            if (pAdjacentTile.isLand() && (!pAdjacentTile.hasImprovement() || pAdjacentTile.isUrban()))
                                            {
                                                tileSet.Add(pAdjacentTile.getID());
                                                tileQueue.AddBack(pAdjacentTile.getID());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The queue is exhausted without reaching unowned land, so urban growth has no
                // outlet.
                return false;
            }
        }

        /// <summary>
        /// A city with a family counts only that family's military units; a city without one counts
        /// all military units. With bTestYield, at least one effect with a nonzero defending yield
        /// is also needed.
        /// </summary>
        public virtual bool isFamilyMilitaryDefending(bool bTestYield = false)
        {
            bool bMilitary = false;

            if (hasFamily())
            {
                if (getMilitaryUnitFamilyCount(getFamily()) > 0)
                {
                    bMilitary = true;
                }
            }
            else if (getMilitaryUnitCount() > 0)
            {
                bMilitary = true;
            }

            if (bMilitary)
            {
                return (bTestYield ? isYieldRateDefendingAny() : true);
            }

            return false;
        }

        /// <summary>
        /// Returns 0 unless isFamilyMilitaryDefending() holds, then sums each effect's defending
        /// rate for the yield times its count: two copies of an effect with rate 3 give 6.
        /// </summary>
        public virtual int calculateYieldRateDefending(YieldType eYield)
        {
            using (new UnityProfileScope("City.calculateYieldRateDefending"))
            {
                if (!isFamilyMilitaryDefending())
                {
                    return 0;
                }

                int iYield = 0;

                foreach (KeyValuePair<EffectCityType, int> kEffectCityCount in getEffectCityCounts())
                {
                    iYield += (infos().effectCity(kEffectCityCount.Key).maiYieldRateDefending[(int)eYield] * kEffectCityCount.Value);
                }

                return iYield;
            }
        }

        /// <summary>
        /// Stops at the first effect and yield whose defending rate times count is nonzero; with no
        /// effects it returns false.
        /// </summary>
        public virtual bool isYieldRateDefendingAny()
        {
            foreach (KeyValuePair<EffectCityType, int> kEffectCityCount in getEffectCityCounts())
            {
                for (YieldType eYield = 0; eYield < infos().yieldsNum(); eYield++)
                {
                    if (infos().effectCity(kEffectCityCount.Key).maiYieldRateDefending[(int)eYield] * kEffectCityCount.Value != 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Starts from the effect's flat rate for the yield and adds one term per city statistic,
        /// each multiplied by the effect's rate for that statistic. Zero rates skip their getter
        /// call. bComplete adds bonuses other effects in the city grant this effect and follows the
        /// unlock chain.
        /// </summary>
        public virtual int getEffectCityYieldRate(EffectCityType eEffectCity, YieldType eYield, bool bComplete = false)
        {
            using (new UnityProfileScope("City.getEffectCityYieldRate"))
            {
                IxretecAssert.Assert(eYield != YieldType.NONE, "Trying to get invalid yield rate from " + infos().effectCity(eEffectCity).mzType);

                InfoEffectCity kEffectCity = infos().effectCity(eEffectCity);

                int iRate = kEffectCity.maiYieldRate[(int)eYield];

                int iPopulationRate = kEffectCity.maiYieldRatePopulation[(int)eYield];
                if (iPopulationRate != 0)
                {
                    iRate += (iPopulationRate * getPopulation());
                }

                int iCultureRate = kEffectCity.maiYieldRateCulture[(int)eYield];
                if (iCultureRate != 0)
                {
                    // Culture index and culture step are offset by one: a culture of 1 at step 2
                    // with a rate of 5 adds 5 * (1 + 2 + 1) = 20.
                    iRate += (iCultureRate * ((int)getCulture() + getCultureStep() + 1));
                }

                int iMilitaryRate = kEffectCity.maiYieldRateMilitary[(int)eYield];
                if (iMilitaryRate != 0)
                {
                    iRate += (iMilitaryRate * getMilitaryUnitCount());
                }

                int iSpecialistRate = kEffectCity.maiYieldRateSpecialist[(int)eYield];
                if (iSpecialistRate != 0)
                {
                    iRate += (iSpecialistRate * getSpecialistCount());
                }

                int iSpecialistUrbanRate = kEffectCity.maiYieldRateSpecialistUrban[(int)eYield];
                if (iSpecialistUrbanRate != 0)
                {
                    iRate += (iSpecialistUrbanRate * getUrbanSpecialistCount());
                }

                int iReligionRate = kEffectCity.maiYieldRateReligion[(int)eYield];
                if (iReligionRate != 0)
                {
                    iRate += (iReligionRate * getReligionCount());
                }

                int iReligionNonStateRate = kEffectCity.maiYieldRateReligionNonState[(int)eYield];
                if (iReligionNonStateRate != 0)
                {
                    iRate += (iReligionNonStateRate * getReligionNonStateCount());
                }

                int iOpinionRate = kEffectCity.maiYieldRateOpinion[(int)eYield];
                if (iOpinionRate != 0)
                {
                    // With no family opinion the opinion term adds nothing; otherwise the +1 makes
                    // the lowest opinion level count once.
                    if (hasFamilyOpinion())
                    {
                        iRate += (iOpinionRate * ((int)getFamilyOpinion() + 1));
                    }
                }

                int iHolyCityWorld = kEffectCity.maiYieldRateHolyCityWorld[(int)eYield];
                if (iHolyCityWorld != 0)
                {
                    // For every religion whose holy city this is, adds the rate times that
                    // religion's game-wide count, so two such religions both contribute.
                    for (ReligionType eReligion = 0; eReligion < infos().religionsNum(); eReligion++)
                    {
                        if (isReligionHolyCity(eReligion))
                        {
                            iRate += (iHolyCityWorld * game().getReligionCount(eReligion));
                        }
                    }
                }

                // Entries name another effect and a yield; only entries for the requested yield
                // count, scaled by how many of that other effect the city has.
                foreach (TripleStruct<EffectCityType, YieldType, int> kEffect in kEffectCity.maaiEffectCityYieldRate)
                {
                    if (kEffect.Second == eYield)
                    {
                        int iCount = getEffectCityCount(kEffect.First);
                        if (iCount > 0)
                        {
                            iRate += (iCount * kEffect.Third);
                        }
                    }
                }

                if (bComplete)
                {
                    foreach (KeyValuePair<EffectCityType, int> kEffectCityCount in getEffectCityCounts())
                    {
                        EffectCityType eOtherEffectCity = kEffectCityCount.Key;
                        int iCount = kEffectCityCount.Value;

                        // The reverse direction: each effect present in the city may grant a bonus
                        // to this effect and yield, scaled by its count.
                        iRate += (iCount * infos().effectCity(eOtherEffectCity).maaiEffectCityYieldRate[eEffectCity, eYield]);
                    }

                    EffectCityType eUnlock = kEffectCity.meEffectCityUnlock;
                    if (eUnlock != EffectCityType.NONE)
                    {
                        // Recursion follows meEffectCityUnlock with bComplete still set, adding
                        // the unlocked effect's full rate, and ends only at an effect whose unlock
                        // is NONE.
                        iRate += getEffectCityYieldRate(eUnlock, eYield, bComplete);
                    }
                }

                return iRate;
            }
        }

        /// <summary>
        /// Sums count times miBuildTurnChange over every effect in the city; no effects gives 0.
        /// </summary>
        public virtual int getBuildTurnChange()
        {
            using (new UnityProfileScope("City.getBuildTurnChange"))
            {
                int iValue = 0;

                foreach (KeyValuePair<EffectCityType, int> kEffectCityCount in getEffectCityCounts())
                {
                    EffectCityType eEffectCity = kEffectCityCount.Key;
                    int iCount = kEffectCityCount.Value;

                    iValue += (iCount * infos().effectCity(eEffectCity).miBuildTurnChange);
                }

                return iValue;
            }
        }

        /// <summary>
        /// The same sum as getBuildTurnChange, using each effect's miUrbanBuildTurnChange instead.
        /// </summary>
        public virtual int getUrbanBuildTurnChange()
        {
            using (new UnityProfileScope("City.getUrbanBuildTurnChange"))
            {
                int iValue = 0;

                foreach (KeyValuePair<EffectCityType, int> kEffectCityCount in getEffectCityCounts())
                {
                    EffectCityType eEffectCity = kEffectCityCount.Key;
                    int iCount = kEffectCityCount.Value;

                    iValue += (iCount * infos().effectCity(eEffectCity).miUrbanBuildTurnChange);
                }

                return iValue;
            }
        }

        //
        // Network
        //

        // Current Data

        protected NetworkData mpCurrentData = null;

        // Last Update Data

        [SkipCheckSaveConsistency]
        protected NetworkData mpLastUpdateData = null;

        // Dirty Bits

        [SkipCheckSaveConsistency]
        protected BitMaskMulti mDirtyBits = new BitMaskMulti((int)DirtyType.NUM_TYPES);

        //
        // Data
        //

        // Parent

        [SkipCheckSaveConsistency]
        protected Game mpGame = null;

        // Unique ID

        protected int miID = -1;

        /// <summary>
        /// One value per NetworkData field, named after it. FIRST marks every field, as for a city
        /// just created.
        /// </summary>
        public enum DirtyType
        {
            FIRST,

            /// <summary>
            /// Named after the NetworkData fields so one field's change can be flagged on its own.
            /// </summary>
            mzName,
            meName,
            miFoundedTurn,
            miTileID,
            miGovernorID,
            miGovernorTurn,
            miGiftedTurn,
            miRaidedTurn,
            miCaptureTurns,
            miAssimilateTurns,
            miCitizens,
            miCitizensQueue,
            miGrowthCount,
            miUnitProductionCount,
            miDamage,
            miHPMaxExtra,
            miHealExtra,
            miRangeChange,
            miStrengthModifier,
            miImprovementCostModifier,
            miAdjacentClassCostModifier,
            miSpecialistCostModifier,
            miSpecialistRuralTrainTimeModifier,
            miSpecialistUrbanCostModifier,
            miSpecialistUrbanTrainTimeModifier,
            miProjectCostModifier,
            miDiscipleTrainTimeModifier,
            miHurryDiscontentModifier,
            miAutoBuildUnlock,
            miNoHurryUnlock,
            miHurryCivicsUnlock,
            miHurryTrainingUnlock,
            miHurryMoneyUnlock,
            miHurryOrdersUnlock,
            miHurryPopulationUnlock,
            miEnablesGovernorUnlock,
            miAlwaysConnectedUnlock,
            miBuyTileUnlock,
            miNoRandomReligionSpreadUnlock,
            miHurryCivicsCount,
            miHurryTrainingCount,
            miHurryMoneyCount,
            miHurryPopulationCount,
            miHurryOrdersCount,
            miBuyTileCount,
            miUrbanTiles,
            miSaltWaterTiles,
            miMilitaryUnitCount,
            miFinishedImprovementCountAll,
            miSpecialistCount,
            miUrbanSpecialistCount,
            miSpecialistProducedCount,
            miReligionCount,
            mbCapturedCapital,
            mePlayer,
            meFirstPlayer,
            meLastPlayer,
            meCapturePlayer,
            meTribe,
            meFamily,
            mLastCompletedBuild,
            maiImprovementModifier,
            maiImprovementRiverModifier,
            maiImprovementClassModifier,
            maiYieldModifier,
            maiYieldProgress,
            maiYieldOverflow,
            maiProjectCount,
            maiImprovementCount,
            maiImprovementClassCount,
            maiFinishedImprovementCount,
            maiFinishedImprovementClassCount,
            maiImprovementClassDevelopTurnChange,
            maiNoImprovementClassMaxUnlock,
            maiHurryCivicsUnlock,
            maiHurryTrainingUnlock,
            maiHurryMoneyUnlock,
            maiHurryPopulationUnlock,
            maiHurryOrdersUnlock,
            maiFreeUnitEffectCityUnlock,
            maiUnitCostModifier,
            maiUnitTrainModifier,
            maiUnitTraitCostModifier,
            maiUnitTraitTrainModifier,
            maiMilitaryUnitFamilyCount,
            maiLuxuryTurn,
            maiAgentTurn,
            maiAgentCharacterID,
            maiTeamCultureStep,
            maiTeamDiscontentLevel,
            maiTeamDiscontentLevelHighest,
            mabReligion,
            mabConnectedPlayer,
            maePlayerFamily,
            maeTeamCulture,
            maaiEffectCityImprovementYieldChange,
            maaiEffectCityImprovementClassYieldChange,
            msiTerritoryTiles,
            mseEventStoryOption,
            mdEventStoryTurn,
            mdEffectCityCounts,
            mllBuildQueue,

            /// <summary>
            /// Count of entries; it sizes the mDirtyBits mask, so a new entry must be placed before
            /// it.
            /// </summary>
            NUM_TYPES
        }

        /// <summary>
        /// Holds the city's networked state; every array is sized from an Infos count or from the
        /// game's player or team count when the city is created.
        /// </summary>
        protected class NetworkData : GameCoreNetData
        {
            public NetworkData(Infos pInfos, int iTileID, PlayerType ePlayer, Game pGame)
            {
                mzName = "";
                meName = CityNameType.NONE;
                // The founded turn starts at int.MinValue, while the other turn fields start at
                // -1.
                miFoundedTurn = int.MinValue;
                // The tile ID is the only location value taken from the constructor; mePlayer
                // below is the other argument stored.
                miTileID = iTileID;
                miGovernorID = -1;
                miGovernorTurn = -1;
                miGiftedTurn = -1;
                miRaidedTurn = -1;
                miCaptureTurns = 0;
                miAssimilateTurns = 0;
                miCitizens = 0;
                miCitizensQueue = 0;
                miGrowthCount = 0;
                miUnitProductionCount = 0;
                miDamage = 0;
                miHPMaxExtra = 0;
                miHealExtra = 0;
                miRangeChange = 0;
                miStrengthModifier = 0;
                miImprovementCostModifier = 0;
                miAdjacentClassCostModifier = 0;
                miSpecialistCostModifier = 0;
                miSpecialistRuralTrainTimeModifier = 0;
                miSpecialistUrbanCostModifier = 0;
                miSpecialistUrbanTrainTimeModifier = 0;
                miProjectCostModifier = 0;
                miDiscipleTrainTimeModifier = 0;
                miHurryDiscontentModifier = 0;
                miAutoBuildUnlock = 0;
                miNoHurryUnlock = 0;
                miHurryCivicsUnlock = 0;
                miHurryTrainingUnlock = 0;
                miHurryMoneyUnlock = 0;
                miHurryOrdersUnlock = 0;
                miHurryPopulationUnlock = 0;
                miEnablesGovernorUnlock = 0;
                miAlwaysConnectedUnlock = 0;
                miBuyTileUnlock = 0;
                miNoRandomReligionSpreadUnlock = 0;
                miHurryCivicsCount = 0;
                miHurryTrainingCount = 0;
                miHurryMoneyCount = 0;
                miHurryPopulationCount = 0;
                miHurryOrdersCount = 0;
                miBuyTileCount = 0;
                miUrbanTiles = 0;
                miSaltWaterTiles = 0;
                miMilitaryUnitCount = 0;
                miFinishedImprovementCountAll = 0;
                miSpecialistCount = 0;
                miUrbanSpecialistCount = 0;
                miSpecialistProducedCount = 0;
                miReligionCount = 0;
                mbCapturedCapital = false;

                mePlayer = ePlayer;
                meFirstPlayer = PlayerType.NONE;
                meLastPlayer = PlayerType.NONE;
                meCapturePlayer = PlayerType.NONE;
                meTribe = TribeType.NONE;
                meFamily = FamilyType.NONE;
                // The last completed build starts as an empty queue entry with BuildType.NONE and
                // IDs of -1.
                mLastCompletedBuild = new CityQueueData(BuildType.NONE, -1, -1, 0);

                maiImprovementModifier = ArrayUtilities.Create<int>((int)pInfos.improvementsNum(), 0);
                maiImprovementRiverModifier = ArrayUtilities.Create<int>((int)pInfos.improvementsNum(), 0);
                maiImprovementClassModifier = ArrayUtilities.Create<int>((int)pInfos.improvementClassesNum(), 0);
                maiYieldModifier = ArrayUtilities.Create<int>((int)pInfos.yieldsNum(), 0);
                maiYieldOverflow = ArrayUtilities.Create<int>((int)pInfos.yieldsNum(), 0);
                maiYieldProgress = ArrayUtilities.Create<int>((int)pInfos.yieldsNum(), 0);
                maiProjectCount = ArrayUtilities.Create<int>((int)pInfos.projectsNum(), 0);
                maiImprovementCount = ArrayUtilities.Create<int>((int)pInfos.improvementsNum(), 0);
                maiImprovementClassCount = ArrayUtilities.Create<int>((int)pInfos.improvementClassesNum(), 0);
                maiFinishedImprovementCount = ArrayUtilities.Create<int>((int)pInfos.improvementsNum(), 0);
                maiFinishedImprovementClassCount = ArrayUtilities.Create<int>((int)pInfos.improvementClassesNum(), 0);
                maiImprovementClassDevelopTurnChange = ArrayUtilities.Create<int>((int)pInfos.improvementClassesNum(), 0);
                maiNoImprovementClassMaxUnlock = ArrayUtilities.Create<int>((int)pInfos.improvementClassesNum(), 0);
                maiHurryCivicsUnlock = ArrayUtilities.Create<int>((int)pInfos.buildsNum(), 0);
                maiHurryTrainingUnlock = ArrayUtilities.Create<int>((int)pInfos.buildsNum(), 0);
                maiHurryMoneyUnlock = ArrayUtilities.Create<int>((int)pInfos.buildsNum(), 0);
                maiHurryPopulationUnlock = ArrayUtilities.Create<int>((int)pInfos.buildsNum(), 0);
                maiHurryOrdersUnlock = ArrayUtilities.Create<int>((int)pInfos.buildsNum(), 0);
                maiFreeUnitEffectCityUnlock = ArrayUtilities.Create<int>((int)pInfos.effectCitiesNum(), 0);
                maiUnitCostModifier = ArrayUtilities.Create<int>((int)pInfos.unitsNum(), 0);
                maiUnitTrainModifier = ArrayUtilities.Create<int>((int)pInfos.unitsNum(), 0);
                maiUnitTraitCostModifier = ArrayUtilities.Create<int>((int)pInfos.unitTraitsNum(), 0);
                maiUnitTraitTrainModifier = ArrayUtilities.Create<int>((int)pInfos.unitTraitsNum(), 0);
                maiMilitaryUnitFamilyCount = ArrayUtilities.Create<int>((int)pInfos.familiesNum(), 0);
                // Luxury turns start at -1 for every resource, not 0.
                maiLuxuryTurn = ArrayUtilities.Create<int>((int)pInfos.resourcesNum(), -1);
                // Per-player arrays use pGame.getNumPlayersInt(), so their length depends on the
                // game and not on Infos.
                maiAgentTurn = ArrayUtilities.Create<int>(pGame.getNumPlayersInt(), -1);
                maiAgentCharacterID = ArrayUtilities.Create<int>(pGame.getNumPlayersInt(), -1);
                // Team-indexed arrays use the game's team count and start at zero.
                maiTeamCultureStep = ArrayUtilities.Create<int>(pGame.getNumTeamsInt(), 0);
                maiTeamDiscontentLevel = ArrayUtilities.Create<int>(pGame.getNumTeamsInt(), 0);
                maiTeamDiscontentLevelHighest = ArrayUtilities.Create<int>(pGame.getNumTeamsInt(), 0);
                mabReligion = ArrayUtilities.Create<bool>((int)pInfos.religionsNum(), false);
                mabConnectedPlayer = ArrayUtilities.Create<bool>(pGame.getNumPlayersInt(), false);
                // Every player slot starts with FamilyType.NONE.
                maePlayerFamily = ArrayUtilities.Create<FamilyType>(pGame.getNumPlayersInt(), FamilyType.NONE);
                maeTeamCulture = ArrayUtilities.Create<CultureType>(pGame.getNumTeamsInt(), CultureType.NONE);
                // Two-dimensional tables: rows are improvements or improvement classes, columns
                // are yields, all zero.
                maaiEffectCityImprovementYieldChange = ArrayUtilities.Create<int>((int)pInfos.improvementsNum(), (int)pInfos.yieldsNum(), 0);
                maaiEffectCityImprovementClassYieldChange = ArrayUtilities.Create<int>((int)pInfos.improvementClassesNum(), (int)pInfos.yieldsNum(), 0);
                // Collections start empty and are created here, so no field of a new NetworkData
                // is null.
                msiTerritoryTiles = new SetList<int>();
                mseEventStoryOption = new SetList<EventOptionType>();
                mdEventStoryTurn = new DictionaryList<EventStoryType, int>();
                mdEffectCityCounts = new DictionaryList<EffectCityType, int>();
                mllBuildQueue = new List<CityQueueData>();
            }

            public string mzName;

            public CityNameType meName;
            public int miFoundedTurn;

            public int miTileID;

            public int miGovernorID;
            public int miGovernorTurn;
            public int miGiftedTurn;
            public int miRaidedTurn;
            public int miCaptureTurns;
            public int miAssimilateTurns;
            public int miCitizens;
            public int miCitizensQueue;
            public int miGrowthCount;

            public int miUnitProductionCount;
            public int miDamage;
            public int miHPMaxExtra;
            public int miHealExtra;
            public int miRangeChange;

            public int miStrengthModifier;
            public int miImprovementCostModifier;
            public int miAdjacentClassCostModifier;
            public int miSpecialistCostModifier;
            public int miSpecialistRuralTrainTimeModifier;
            public int miSpecialistUrbanCostModifier;
            public int miSpecialistUrbanTrainTimeModifier;
            public int miProjectCostModifier;
            public int miDiscipleTrainTimeModifier;
            public int miHurryDiscontentModifier;
            public int miAutoBuildUnlock;
            public int miNoHurryUnlock;
            public int miHurryCivicsUnlock;
            public int miHurryTrainingUnlock;
            public int miHurryMoneyUnlock;
            public int miHurryOrdersUnlock;
            public int miHurryPopulationUnlock;
            public int miEnablesGovernorUnlock;
            public int miAlwaysConnectedUnlock;
            public int miBuyTileUnlock;
            public int miNoRandomReligionSpreadUnlock;

            public int miHurryCivicsCount;
            public int miHurryTrainingCount;
            public int miHurryMoneyCount;
            public int miHurryPopulationCount;
            public int miHurryOrdersCount;
            public int miBuyTileCount;
            public int miUrbanTiles;
            public int miSaltWaterTiles;
            public int miMilitaryUnitCount;
            public int miFinishedImprovementCountAll;
            public int miSpecialistCount;
            public int miUrbanSpecialistCount;
            public int miSpecialistProducedCount;
            public int miReligionCount;

            public bool mbCapturedCapital;

            public PlayerType mePlayer;

            public PlayerType meFirstPlayer;
            public PlayerType meLastPlayer;
            public PlayerType meCapturePlayer;
            public TribeType meTribe;
            public FamilyType meFamily;

            public CityQueueData mLastCompletedBuild;

            public int[] maiImprovementModifier;
            public int[] maiImprovementRiverModifier;
            public int[] maiImprovementClassModifier;

            public int[] maiYieldModifier;
            public int[] maiYieldProgress;
            public int[] maiYieldOverflow;

            public int[] maiProjectCount;

            public int[] maiImprovementCount;
            public int[] maiImprovementClassCount;
            public int[] maiFinishedImprovementCount;
            public int[] maiFinishedImprovementClassCount;
            public int[] maiImprovementClassDevelopTurnChange;
            public int[] maiNoImprovementClassMaxUnlock;

            public int[] maiHurryCivicsUnlock;
            public int[] maiHurryTrainingUnlock;
            public int[] maiHurryMoneyUnlock;
            public int[] maiHurryPopulationUnlock;
            public int[] maiHurryOrdersUnlock;

            public int[] maiFreeUnitEffectCityUnlock;

            public int[] maiUnitCostModifier;
            public int[] maiUnitTrainModifier;
            public int[] maiUnitTraitCostModifier;
            public int[] maiUnitTraitTrainModifier;
            public int[] maiMilitaryUnitFamilyCount;

            public int[] maiLuxuryTurn;
            public int[] maiAgentTurn;
            public int[] maiAgentCharacterID;

            public int[] maiTeamCultureStep;
            public int[] maiTeamDiscontentLevel;
            public int[] maiTeamDiscontentLevelHighest;

            public bool[] mabReligion;
            public bool[] mabConnectedPlayer;

            public FamilyType[] maePlayerFamily;
            public CultureType[] maeTeamCulture;

            public int[,] maaiEffectCityImprovementYieldChange;
            public int[,] maaiEffectCityImprovementClassYieldChange;

            public SetList<int> msiTerritoryTiles;
            public SetList<EventOptionType> mseEventStoryOption;

            public DictionaryList<EventStoryType, int> mdEventStoryTurn;
            public DictionaryList<EffectCityType, int> mdEffectCityCounts;

            public List<CityQueueData> mllBuildQueue;
        }
    }
}
