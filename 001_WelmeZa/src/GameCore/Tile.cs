using System.Collections.Generic;
using Ixretec.SystemCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.GameCore
{
    public partial class Tile : GameCoreObject
    {
        /// <summary>
        /// Pillaged tiles, tiles outside any city, and tiles without a specialist contribute
        /// nothing. The same guards apply to both signs, so a tile pillaged between +1 and -1 would
        /// leave its counts unbalanced.
        /// </summary>
        protected virtual void changeSpecialist(int iChange)
        {
            if (isPillaged())
            {
                return;
            }

            City pCityTerritory = cityTerritory();
            if (pCityTerritory == null)
            {
                return;
            }

            SpecialistType eSpecialist = getSpecialist();
            if (eSpecialist == SpecialistType.NONE)
            {
                return;
            }

            pCityTerritory.changeSpecialist(eSpecialist, iChange);

            ResourceType eResource = getResource();
            if (eResource != ResourceType.NONE)
            {
                EffectCityType eEffectCity = infos().specialistClass(infos().specialist(eSpecialist).meClass).maeResourceCityEffect[(int)eResource];
                if (eEffectCity != EffectCityType.NONE)
                {
                    pCityTerritory.changeEffectCityCount(eEffectCity, iChange);
                    // Luxury counts go to the tile owner, which can differ from nothing only when
                    // the tile has one.
                    if (hasOwner() && infos().effectCity(eEffectCity).mbLuxury)
                    {
                        owner().changeLuxuryCount(eResource, iChange);
                    }
                }
            }
        }

        public virtual bool isHostileUnit(Unit pUnit)
        {
            if (!hasOwner() && !hasOwnerTribe())
            {
                return false;
            }

            return game().isHostileUnit(getTeam(), getOwnerTribe(), pUnit);
        }

        public virtual PlayerType getOwner()
        {
            return mpCurrentData.meOwner;
        }

        public virtual bool hasOwner()
        {
            return getOwner() != PlayerType.NONE;
        }

        public virtual PlayerType getOrigUrbanOwner()
        {
            return mpCurrentData.meOrigUrbanOwner;
        }

        public virtual void setOrigUrbanOwner(PlayerType eOwner)
        {
            if (getOrigUrbanOwner() != eOwner)
            {
                updateLastData(DirtyType.meOrigUrbanOwner, mpCurrentData.meOrigUrbanOwner, ref mpLastUpdateData.meOrigUrbanOwner);
                mpCurrentData.meOrigUrbanOwner = eOwner;
            }
        }

        public virtual bool hasRivalOwner(TeamType eTeam)
        {
            if (hasOwner())
            {
                return getTeam() != eTeam;
            }

            return false;
        }

        public virtual bool hasRivalOwnerOrAdjacent(TeamType eTeam)
        {
            if (hasRivalOwner(eTeam))
            {
                return true;
            }

            for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
            {
                Tile pAdjacentTile = tileAdjacent(eDirection, false);
                if (pAdjacentTile != null && pAdjacentTile.hasRivalOwner(eTeam))
                {
                    return true;
                }
            }

            return false;
        }

        public virtual Player owner()
        {
            if (hasOwner())
            {
                return game().player(getOwner());
            }

            return null;
        }

        public virtual TeamType getTeam()
        {
            if (hasOwner())
            {
                return owner().getTeam();
            }

            return TeamType.NONE;
        }

        public virtual NationType getNation()
        {
            if (hasOwner())
            {
                return owner().getNation();
            }

            return NationType.NONE;
        }

        public virtual TribeType getOwnerTribe()
        {
            return mpCurrentData.meOwnerTribe;
        }

        public virtual bool hasOwnerTribe()
        {
            return getOwnerTribe() != TribeType.NONE;
        }

        /// <summary>
        /// Applies the raw ownership change without cascades. Every per-city, per-player and
        /// visibility contribution of the tile is removed under the old owner and then re-added
        /// under the new one. This pairing of -1 and +1 must stay symmetric, or the city and player
        /// counters drift.
        /// </summary>
        public virtual void loadOwner(PlayerType eNewOwner, TribeType eNewTribe, int iNewCityTerritory)
        {
            PlayerType eOldOwner = getOwner();
            TribeType eOldTribe = getOwnerTribe();
            City pOldCity = cityTerritory();
            City pNewCity = game().city(iNewCityTerritory);

            if (eOldOwner == eNewOwner && eOldTribe == eNewTribe && pOldCity == pNewCity)
            {
                return;
            }

            // This must run before the fields change, so cityTerritory() and owner() still resolve
            // to the old values.
            changeOwner(-1);

            if (hasOwner())
            {
                owner().removeTile(getID());
            }

            // City effects of both the old and the new city are withdrawn before the change and
            // recomputed after it, because they depend on which tiles are in territory. The new
            // city is skipped when it is the old one, so it is not counted twice.
            if (pOldCity != null && pOldCity.hasPlayer())
            {
                pOldCity.resetAllCityEffect(-1);
            }
            if (pNewCity != null && pNewCity != pOldCity && pNewCity.hasPlayer())
            {
                pNewCity.resetAllCityEffect(-1);
            }

            updateLastData(DirtyType.meOwner, mpCurrentData.meOwner, ref mpLastUpdateData.meOwner);
            mpCurrentData.meOwner = eNewOwner;
            updateLastData(DirtyType.meOwnerTribe, mpCurrentData.meOwnerTribe, ref mpLastUpdateData.meOwnerTribe);
            mpCurrentData.meOwnerTribe = eNewTribe;
            updateLastData(DirtyType.miCityTerritory, mpCurrentData.miCityTerritory, ref mpLastUpdateData.miCityTerritory);
            mpCurrentData.miCityTerritory = (short)iNewCityTerritory;

            // The old city is reapplied too, since it may keep the tile with a different owner or
            // tribe.
            if (pOldCity != null && pOldCity.hasPlayer())
            {
                pOldCity.resetAllCityEffect(1);
            }
            if (pNewCity != null && pNewCity != pOldCity && pNewCity.hasPlayer())
            {
                pNewCity.resetAllCityEffect(1);
            }

            changeOwner(1);

            if (hasOwner())
            {
                owner().addTile(getID());
            }

            // Border sight is taken from the old owner's team and given to the new one's. Both
            // sides use the owner's border visibility range, so the counts cancel.
            if (eOldOwner != PlayerType.NONE)
            {
                resetVisibility(eOldOwner, -1);
            }
            if (hasOwner())
            {
                resetVisibility(getOwner(), 1);
            }

            for (PlayerType eLoopPlayer = 0; eLoopPlayer < mpGame.getNumPlayers(); eLoopPlayer++)
            {
                game().player(eLoopPlayer).updatePings();
            }
        }

        /// <summary>
        /// Recursively collects the tiles that should follow this tile to a new owner, judged from
        /// what ePreviewTeam has revealed. TeamType.NONE sees everything. siOwnerTiles is both the
        /// result and the visited set, so each tile is expanded once.
        /// </summary>
        public virtual void getOwnerChangeTiles(PlayerType eNewOwner, HashSet<int> siOwnerTiles, TeamType ePreviewTeam)
        {
            siOwnerTiles.Add(getID());

            for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
            {
                Tile pAdjacentTile = tileAdjacent(eDirection, false);
                if (pAdjacentTile == null || !pAdjacentTile.isRevealed(ePreviewTeam))
                {
                    continue;
                }
                // Tiles already in some city's territory are never pulled in, and tiles already
                // collected are skipped so the recursion ends.
                if (pAdjacentTile.hasRevealedCityTerritory(ePreviewTeam) || siOwnerTiles.Contains(pAdjacentTile.getID()))
                {
                    continue;
                }

                bool bSpread = false;

                // An urban source spreads to every eligible neighbour without any other test.
                if (isRevealedUrban(ePreviewTeam))
                {
                    bSpread = true;
                }
                else if (pAdjacentTile.hasResource() && !hasResource() && !impassable())
                {
                    bSpread = true;
                }
                else if (pAdjacentTile.isRevealedUrban(ePreviewTeam) && !impassable() && !pAdjacentTile.isConnectedCitySiteActive(ePreviewTeam))
                {
                    bSpread = true;
                }
                else if (isValidGrowth(ePreviewTeam) && !pAdjacentTile.isValidGrowth(ePreviewTeam))
                {
                    // This tile counts as the first claimed neighbour. The two tiles flanking the
                    // shared edge then vote for or against pulling the adjacent tile in.
                    int iOwnedNeighbors = 1;
                    int iOtherNeighbors = 0;

                    Tile pClockwiseTile = tileAdjacent(infos().utils().wrapDirection(eDirection, 1), false);
                    Tile pCounterClockwiseTile = tileAdjacent(infos().utils().wrapDirection(eDirection, -1), false);

                    if (pClockwiseTile != null && pClockwiseTile.isValidGrowth(ePreviewTeam))
                    {
                        // A flank counts as claimed if the previewing team sees the new owner's
                        // team on it, or if it is already queued in this same spread.
                        if (pClockwiseTile.getRevealedTeam(ePreviewTeam) == game().player(eNewOwner).getTeam() || siOwnerTiles.Contains(pClockwiseTile.getID()))
                        {
                            iOwnedNeighbors++;
                        }
                        else
                        {
                            iOtherNeighbors++;
                        }
                    }

                    if (pCounterClockwiseTile != null && pCounterClockwiseTile.isValidGrowth(ePreviewTeam))
                    {
                        if (pCounterClockwiseTile.getRevealedTeam(ePreviewTeam) == game().player(eNewOwner).getTeam() || siOwnerTiles.Contains(pCounterClockwiseTile.getID()))
                        {
                            iOwnedNeighbors++;
                        }
                        else
                        {
                            iOtherNeighbors++;
                        }
                    }

                    // Spread needs more claimed than rival flanking tiles. With no valid-growth
                    // flanks (1 vs 0) the bar is 0, so it spreads. With one flank the bar is
                    // min(0, other), so it always spreads. With two flanks the bar is min(1,
                    // other): 1 owned and 2 other (1 > 1) fails, while 2 owned and 1 other passes.
                    if (iOwnedNeighbors > System.Math.Min(iOwnedNeighbors + iOtherNeighbors == 1 ? 0 : 1, iOtherNeighbors))
                    {
                        bSpread = true;
                    }
                }

                if (bSpread)
                {
                    pAdjacentTile.getOwnerChangeTiles(eNewOwner, siOwnerTiles, ePreviewTeam);
                }
            }
        }

        /// <summary>
        /// Public entry point for changing ownership. It applies loadOwner, then reveals and
        /// spreads to neighbours, and recalculates religion, luxuries, opinions, trade and unit
        /// placement. The early return also ends the recursion when a cascaded tile already
        /// matches.
        /// </summary>
        public virtual void setOwner(PlayerType eNewOwner, TribeType eNewTribe, int iNewCityTerritory, bool bUpdateTradeNetwork = true, bool bBounceUnits = true)
        {
            using (new UnityProfileScope("Tile.setOwner", true))
            {
                if (getOwner() == eNewOwner && getOwnerTribe() == eNewTribe && getCityTerritory() == iNewCityTerritory)
                {
                    return;
                }

                // Units hidden from the new owner's team are moved out before the change, so they
                // are not left inside territory they were never seen entering.
                if (eNewOwner != PlayerType.NONE && bBounceUnits)
                {
                    bounceUnits(pUnit => pUnit.isHiddenFrom(game().player(eNewOwner).getTeam()), TeamType.NONE);
                }

                // These are captured before loadOwner overwrites them, because the later luxury
                // and opinion updates need the old values.
                int iOldCityTerritory = getCityTerritory();
                PlayerType eOldOwner = getOwner();

                loadOwner(eNewOwner, eNewTribe, iNewCityTerritory);

                // The first owner seen on an urban tile is recorded once and kept through later
                // captures.
                if (isUrban() && getOrigUrbanOwner() == PlayerType.NONE)
                {
                    setOrigUrbanOwner(getOwner());
                }

                updateRevealedOwners();
                updateRevealedCityTerritories(false);
                updateRevealedOwnerTribes();

                if (hasOwner())
                {
                    clearHarvestTurn();

                    using (var pViewTilesScope = CollectionCache.GetListScoped<int>())
                    {
                        getViewTiles(owner().getBorderVisibility(), true, pViewTilesScope.Value);
                        foreach (int iTileID in pViewTilesScope.Value)
                        {
                            game().tile(iTileID).makeRevealed(getTeam(), getOwner());
                        }
                    }

                    // Improvements that cannot exist inside borders are removed on claim. Their
                    // bonus is granted first, and the tile text goes only to the new owner's team.
                    if (hasImprovement() && improvement().mbRemoveBorder)
                    {
                        if (improvement().mbRemoveBonus)
                        {
                            using (TextBuilder pText = TextBuilder.GetTextBuilder(TextManager))
                            {
                                doImprovementBonus(pText, null, getOwner());
                                if (pText.HasContent)
                                {
                                    game().sendTileText(pText.ProfiledToString(), getID(), getTeam());
                                }
                            }
                        }
                        clearImprovement();
                    }

                    using (var pOwnerTilesScope = CollectionCache.GetHashSetScoped<int>())
                    using (var pSortedTilesScope = CollectionCache.GetListScoped<int>())
                    {
                        List<int> aiSortedTiles = pSortedTilesScope.Value;
                        // Neighbours are collected with TeamType.NONE, that is, on true state.
                        // Sorting the IDs makes the order of the recursive setOwner calls
                        // deterministic, which matters because each call can change the spread
                        // tests for later tiles.
                        getOwnerChangeTiles(getOwner(), pOwnerTilesScope.Value, TeamType.NONE);
                        aiSortedTiles.AddRange(pOwnerTilesScope.Value);
                        aiSortedTiles.Sort();
                        foreach (int iTileID in aiSortedTiles)
                        {
                            // Each follower gets this tile's owner, tribe and city, so a claim can
                            // ripple through several rings of tiles.
                            game().tile(iTileID).setOwner(getOwner(), getOwnerTribe(), getCityTerritory(), bUpdateTradeNetwork, true);
                        }
                    }

                    for (TeamType eLoopTeam = 0; eLoopTeam < game().getNumTeams(); eLoopTeam++)
                    {
                        if (isVisible(eLoopTeam) && hasOwner() && eLoopTeam != getTeam())
                        {
                            game().doTeamContact(eLoopTeam, getTeam(), this, PlayerType.NONE, true);
                        }
                    }
                }
                else
                {
                    // An unowned tile loses any improvement still under construction, while
                    // finished ones stay.
                    if (hasImprovement() && getImprovementBuildTurnsLeft() > 0)
                    {
                        clearImprovement();
                    }
                }

                if (hasCityTerritory())
                {
                    for (ReligionType eLoopReligion = 0; eLoopReligion < infos().religionsNum(); eLoopReligion++)
                    {
                        if (isReligion(eLoopReligion))
                        {
                            cityTerritory().spreadReligion(eLoopReligion, null, true);
                        }
                    }
                }

                // Both the previous and the current owner recheck the luxury from this resource.
                // The previous one is looked up by its saved ID, because owner() now returns the
                // new player.
                if (hasResource())
                {
                    if (eOldOwner != PlayerType.NONE)
                    {
                        game().player(eOldOwner).testLuxuryCount(getResource());
                    }
                    if (hasOwner())
                    {
                        owner().testLuxuryCount(getResource());
                    }
                }

                if (iOldCityTerritory != iNewCityTerritory)
                {
                    City pOldCity = game().city(iOldCityTerritory);
                    if (pOldCity != null)
                    {
                        pOldCity.updateReligionOpinionAll();
                        pOldCity.updateFamilyOpinion();
                    }

                    City pNewCity = game().city(iNewCityTerritory);
                    if (pNewCity != null)
                    {
                        pNewCity.updateReligionOpinionAll();
                        pNewCity.updateFamilyOpinion();
                    }
                }

                if (bUpdateTradeNetwork)
                {
                    bool bUnowned = !hasOwner() && !hasOwnerTribe();
                    for (TeamType eLoopTeam = 0; eLoopTeam < game().getNumTeams(); eLoopTeam++)
                    {
                        // Trade routes may pass this tile for every team when it is unowned or
                        // when that team is at peace with its holder.
                        game().tradeNetworkSolver().buildTradeNetworkFromTile(eLoopTeam, this, bUnowned || game().isPeace(getTeam(), getOwnerTribe(), eLoopTeam, TribeType.NONE));
                    }
                }

                // A second bounce after the change removes any unit that the new owner's territory
                // rules now forbid.
                if (bBounceUnits)
                {
                    bounceUnits(pUnit => !canEnterTerritory(pUnit.getType(), pUnit.getPlayer(), pUnit.getTribe(), getOwner(), getOwnerTribe()), TeamType.NONE);
                }
            }
        }

        /// <summary>
        /// Adds (+1) or removes (-1) this tile's contributions to its territory city, to the units
        /// standing on it, and to its improvement and specialist. It must be called in matched
        /// pairs around a change of owner or city.
        /// </summary>
        protected virtual void changeOwner(int iChange)
        {
            City pCityTerritory = cityTerritory();
            if (pCityTerritory != null)
            {
                if (iChange > 0)
                {
                    pCityTerritory.addTerritoryTile(getID());
                }
                else
                {
                    pCityTerritory.removeTerritoryTile(getID());
                }

                if (isUrban())
                {
                    pCityTerritory.changeUrbanTiles(iChange);
                }
                if (isSaltWater())
                {
                    pCityTerritory.changeSaltWaterTiles(iChange);
                }
            }

            using (var pUnitsScope = CollectionCache.GetListScoped<int>())
            {
                getAliveUnits(pUnitsScope.Value);
                foreach (int iUnitID in pUnitsScope.Value)
                {
                    game().unit(iUnitID).resetTerritory(iChange);
                }
            }

            changeImprovement(iChange);
            changeSpecialist(iChange);
        }

        /// <summary>
        /// Claims each neighbour that is outside any territory and not urban, then lets the game
        /// fill the enclosed gaps.
        /// </summary>
        public virtual void spreadBorders()
        {
            for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
            {
                Tile pAdjacentTile = tileAdjacent(eDirection, false);
                if (pAdjacentTile != null && !pAdjacentTile.hasCityTerritory() && !pAdjacentTile.isUrban())
                {
                    pAdjacentTile.setOwner(getOwner(), getOwnerTribe(), getCityTerritory(), true, true);
                }
            }

            game().doBorderFill();
        }

        public virtual void resetVisibility(PlayerType ePlayer, int iChange)
        {
            Player pPlayer = game().player(ePlayer);

            using (var pViewTilesScope = CollectionCache.GetListScoped<int>())
            {
                getViewTiles(pPlayer.getBorderVisibility(), false, pViewTilesScope.Value);
                foreach (int iTileID in pViewTilesScope.Value)
                {
                    game().tile(iTileID).changeVisibleCount(pPlayer.getTeam(), iChange);
                }
            }
        }

        public void updateReligionOpinionAll()
        {
            if (hasOwner())
            {
                owner().updateReligionOpinionAll();
            }
        }

        protected virtual bool wasVisibleThisTurn(TeamType eTeam)
        {
            if (mpCurrentData.mabWasVisibleThisTurn == null)
            {
                return false;
            }

            return mpCurrentData.mabWasVisibleThisTurn[(int)eTeam];
        }

        protected virtual void setWasVisibleThisTurn(TeamType eTeam, bool bVisible)
        {
            if (bVisible != wasVisibleThisTurn(eTeam))
            {
                updateLastData(DirtyType.mabWasVisibleThisTurn, mpCurrentData.mabWasVisibleThisTurn, ref mpLastUpdateData.mabWasVisibleThisTurn);
                mpCurrentData.mabWasVisibleThisTurn[(int)eTeam] = bVisible;
            }
        }

        protected virtual int getVisibleCount(TeamType eIndex)
        {
            return mpCurrentData.maiVisibleCount[(int)eIndex];
        }

        public virtual bool isVisible(TeamType eIndex)
        {
            return getVisibility(eIndex, true) == VisibilityType.VISIBLE;
        }

        public virtual bool isHidden(TeamType eIndex)
        {
            return getVisibility(eIndex, true) == VisibilityType.HIDDEN;
        }

        /// <summary>
        /// Checks, from cheapest to costliest, each way a team can see a tile. These are its own
        /// sight, an ally's sight, having seen it earlier this turn, timed vision from a player on
        /// the team, an agent in this city or a neighbouring one, and info visibility of this or a
        /// neighbouring territory. TeamType.NONE always sees.
        /// </summary>
        public virtual VisibilityType getVisibility(TeamType eIndex, bool bCheckRevealed = true)
        {
            using (new UnityProfileScope("Tile.getVisibility", true))
            {
                if (eIndex == TeamType.NONE)
                {
                    return VisibilityType.VISIBLE;
                }

                if (bCheckRevealed && !isRevealed(eIndex))
                {
                    return VisibilityType.HIDDEN;
                }

                if (getVisibleCount(eIndex) > 0)
                {
                    return VisibilityType.VISIBLE;
                }

                if (game().hasTeamAlliance(eIndex) && getVisibleCount(game().getTeamAlliance(eIndex)) > 0)
                {
                    return VisibilityType.VISIBLE;
                }

                if (wasVisibleThisTurn(eIndex))
                {
                    return VisibilityType.VISIBLE;
                }

                for (PlayerType eLoopPlayer = 0; eLoopPlayer < game().getNumPlayers(); eLoopPlayer++)
                {
                    if (game().player(eLoopPlayer).getTeam() == eIndex && isVisibleTime(eLoopPlayer))
                    {
                        return VisibilityType.VISIBLE;
                    }
                }

                City pCity = city();
                if (pCity != null && pCity.isAgentTeam(eIndex))
                {
                    return VisibilityType.VISIBLE;
                }

                City pCityTerritory = cityTerritory();
                if (pCityTerritory != null && pCityTerritory.isInfoVisible(eIndex, null))
                {
                    return VisibilityType.VISIBLE;
                }

                for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
                {
                    Tile pAdjacentTile = tileAdjacent(eDirection, false);
                    if (pAdjacentTile == null)
                    {
                        continue;
                    }

                    City pAdjacentCity = pAdjacentTile.city();
                    if (pAdjacentCity != null && pAdjacentCity.isAgentTeam(eIndex))
                    {
                        return VisibilityType.VISIBLE;
                    }

                    City pAdjacentTerritory = pAdjacentTile.cityTerritory();
                    if (pAdjacentTerritory != null && pAdjacentTerritory.isInfoVisible(eIndex, null))
                    {
                        return VisibilityType.VISIBLE;
                    }
                }

                return VisibilityType.REVEALED;
            }
        }

        /// <summary>
        /// A visible count that rises from zero refreshes the revealed state and contacts, and
        /// clears the seen-this-turn flag. Losing sight sets the flag, so the tile stays VISIBLE
        /// for the rest of the turn. Both checks skip the revealed test so that they compare only
        /// live sight.
        /// </summary>
        public virtual void changeVisibleCount(TeamType eIndex, int iChange)
        {
            if (iChange == 0)
            {
                return;
            }

            bool bWasVisible = getVisibility(eIndex, false) == VisibilityType.VISIBLE;

            updateLastData(DirtyType.maiVisibleCount, mpCurrentData.maiVisibleCount, ref mpLastUpdateData.maiVisibleCount);
            mpCurrentData.maiVisibleCount[(int)eIndex] += (short)iChange;

            bool bIsVisible = getVisibility(eIndex, false) == VisibilityType.VISIBLE;

            // During initialization only the counts change, without reveal or contact side
            // effects.
            if (!game().IsInitializing)
            {
                if (!bWasVisible && bIsVisible)
                {
                    updateRevealed(eIndex, false);
                    updateContacts(eIndex, PlayerType.NONE);
                    setWasVisibleThisTurn(eIndex, false);
                }
                else if (bWasVisible && !bIsVisible)
                {
                    setWasVisibleThisTurn(eIndex, true);
                }
            }
        }

        /// <summary>
        /// Only the counts are zeroed. Seen-this-turn flags and timed vision are kept.
        /// </summary>
        public virtual void clearVisibility()
        {
            updateLastData(DirtyType.maiVisibleCount, mpCurrentData.maiVisibleCount, ref mpLastUpdateData.maiVisibleCount);
            for (TeamType eLoopTeam = 0; eLoopTeam < game().getNumTeams(); eLoopTeam++)
            {
                mpCurrentData.maiVisibleCount[(int)eLoopTeam] = 0;
            }
        }

        protected virtual int getVisibleTime(PlayerType eIndex)
        {
            return mpCurrentData.maiVisibleTime[(int)eIndex];
        }

        protected virtual bool isVisibleTime(PlayerType eIndex)
        {
            return getVisibleTime(eIndex) > 0;
        }

        public virtual void setVisibleTime(PlayerType ePlayer, int iNewValue)
        {
            if (getVisibleTime(ePlayer) != iNewValue)
            {
                updateLastData(DirtyType.maiVisibleTime, mpCurrentData.maiVisibleTime, ref mpLastUpdateData.maiVisibleTime);
                mpCurrentData.maiVisibleTime[(int)ePlayer] = (short)iNewValue;
            }
        }

        public virtual void changeVisibleTime(PlayerType ePlayer, int iChange)
        {
            setVisibleTime(ePlayer, getVisibleTime(ePlayer) + iChange);
        }

        public virtual int getWaterControl(TeamType eIndex)
        {
            return mpCurrentData.maiWaterControl[(int)eIndex];
        }

        public virtual bool isWaterControl(TeamType eIndex, TeamType eVisibilityTeam)
        {
            if (mpCurrentData.maiWaterControl == null)
            {
                return false;
            }
            if (getWaterControl(eIndex) <= 0)
            {
                return false;
            }
            if (eVisibilityTeam != TeamType.NONE && !isVisible(eVisibilityTeam))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A tribe with no team acts as the team it is allied with. Water can be crossed with naval
        /// control (visible to eVisibilityTeam when that is given), in the team's own waters, or in
        /// owned waters whose owner is at peace with the team.
        /// </summary>
        public virtual bool isWaterMovement(TeamType eTeam, TribeType eTribe, TeamType eVisibilityTeam)
        {
            if (eTeam == TeamType.NONE && eTribe != TribeType.NONE)
            {
                eTeam = game().getTribeAllyTeam(eTribe);
            }

            if (eTeam == TeamType.NONE)
            {
                return false;
            }
            if (isWaterControl(eTeam, eVisibilityTeam))
            {
                return true;
            }
            if (getTeam() == eTeam)
            {
                return true;
            }
            if (!hasOwner())
            {
                return false;
            }

            return game().teamDiplomacy(getTeam(), eTeam).mbPeace;
        }

        public virtual void changeWaterControl(TeamType eTeam, int iChange)
        {
            if (iChange != 0)
            {
                updateLastData(DirtyType.maiWaterControl, mpCurrentData.maiWaterControl, ref mpLastUpdateData.maiWaterControl);
                mpCurrentData.maiWaterControl[(int)eTeam] += (short)iChange;
            }
        }

        /// <summary>
        /// -1 means no territory is known. TeamType.NONE returns the true current value.
        /// </summary>
        public virtual int getRevealedCityTerritory(TeamType eIndex)
        {
            if (eIndex == TeamType.NONE)
            {
                return getCityTerritory();
            }

            return mpCurrentData.maiRevealedCityTerritory[(int)eIndex];
        }

        public virtual bool hasRevealedCityTerritory(TeamType eIndex)
        {
            return getRevealedCityTerritory(eIndex) != -1;
        }

        public virtual City revealedCityTerritory(TeamType eIndex)
        {
            if (!hasRevealedCityTerritory(eIndex))
            {
                return null;
            }

            City pCity = game().city(getRevealedCityTerritory(eIndex));
            IxretecAssert.Assert(pCity != null, "Unexpected null city - razed?");
            return pCity;
        }

        protected virtual void setRevealedCityTerritory(TeamType eIndex, int iNewValue)
        {
            if (getRevealedCityTerritory(eIndex) != iNewValue)
            {
                updateLastData(DirtyType.maiRevealedCityTerritory, mpCurrentData.maiRevealedCityTerritory, ref mpLastUpdateData.maiRevealedCityTerritory);
                mpCurrentData.maiRevealedCityTerritory[(int)eIndex] = (short)iNewValue;
            }
        }

        /// <summary>
        /// A team's memory of the territory updates only while it sees the tile, unless forced, so
        /// stale borders remain under fog.
        /// </summary>
        protected virtual void updateRevealedCityTerritory(TeamType eIndex, bool bForeceUpdate = false)
        {
            if (isVisible(eIndex) || bForeceUpdate)
            {
                setRevealedCityTerritory(eIndex, getCityTerritory());
            }
        }

        public virtual void updateRevealedCityTerritories(bool bForce = false)
        {
            for (TeamType eLoopTeam = 0; eLoopTeam < game().getNumTeams(); eLoopTeam++)
            {
                updateRevealedCityTerritory(eLoopTeam, bForce);
            }
        }

        public virtual int getRecentAttacks(PlayerType eIndex)
        {
            return mpCurrentData.maiRecentAttacks[(int)eIndex];
        }

        public virtual bool hasRecentAttacks(PlayerType eIndex)
        {
            return getRecentAttacks(eIndex) > 0;
        }

        public virtual void setRecentAttacks(PlayerType eIndex, int iNewValue)
        {
            if (getRecentAttacks(eIndex) != iNewValue)
            {
                updateLastData(DirtyType.maiRecentAttacks, mpCurrentData.maiRecentAttacks, ref mpLastUpdateData.maiRecentAttacks);
                mpCurrentData.maiRecentAttacks[(int)eIndex] = (short)iNewValue;
            }
        }

        public virtual void incrementRecentAttacks(PlayerType eIndex)
        {
            setRecentAttacks(eIndex, getRecentAttacks(eIndex) + 1);
        }

        public virtual void decrementRecentAttacks(PlayerType eIndex)
        {
            setRecentAttacks(eIndex, getRecentAttacks(eIndex) - 1);
        }

        public virtual void clearRecentAttacks()
        {
            for (PlayerType eLoopPlayer = 0; eLoopPlayer < game().getNumPlayers(); eLoopPlayer++)
            {
                setRecentAttacks(eLoopPlayer, 0);
            }
        }

        /// <summary>
        /// Each player's recent attack count drops by one per call and stops at zero.
        /// </summary>
        protected virtual void decayRecentAttacks()
        {
            for (PlayerType eLoopPlayer = 0; eLoopPlayer < game().getNumPlayers(); eLoopPlayer++)
            {
                if (getRecentAttacks(eLoopPlayer) > 0)
                {
                    decrementRecentAttacks(eLoopPlayer);
                }
            }
        }

        public virtual int getImprovementCost(YieldType eIndex)
        {
            return mpCurrentData.maiImprovementCost[(int)eIndex];
        }

        public virtual void setImprovementCost(YieldType eIndex, int iNewValue)
        {
            if (getImprovementCost(eIndex) != iNewValue)
            {
                updateLastData(DirtyType.maiImprovementCost, mpCurrentData.maiImprovementCost, ref mpLastUpdateData.maiImprovementCost);
                mpCurrentData.maiImprovementCost[(int)eIndex] = (short)iNewValue;
            }
        }

        protected virtual void clearImprovementCost()
        {
            for (YieldType eLoopYield = 0; eLoopYield < infos().yieldsNum(); eLoopYield++)
            {
                setImprovementCost(eLoopYield, 0);
            }
        }

        public virtual bool isRevealed(TeamType eIndex)
        {
            if (eIndex == TeamType.NONE)
            {
                return true;
            }

            return mpCurrentData.mabRevealed[(int)eIndex];
        }

        public virtual bool isRevealed(PlayerType eIndex)
        {
            if (eIndex == PlayerType.NONE)
            {
                return true;
            }

            return mpCurrentData.mabRevealed[(int)game().player(eIndex).getTeam()];
        }

        public virtual int countRevealedTeams()
        {
            int iCount = 0;
            for (TeamType eLoopTeam = 0; eLoopTeam < game().getNumTeams(); eLoopTeam++)
            {
                if (isRevealed(eLoopTeam))
                {
                    iCount++;
                }
            }
            return iCount;
        }

        public virtual int countAdjacentNotRevealed(TeamType eTeam)
        {
            int iCount = 0;
            for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
            {
                Tile pAdjacentTile = tileAdjacent(eDirection, false);
                if (pAdjacentTile != null && !pAdjacentTile.isRevealed(eTeam))
                {
                    iCount++;
                }
            }
            return iCount;
        }

        public virtual void loadRevealed(TeamType eTeam, bool bRevealed)
        {
            if (isRevealed(eTeam) != bRevealed)
            {
                updateLastData(DirtyType.mabRevealed, mpCurrentData.mabRevealed, ref mpLastUpdateData.mabRevealed);
                mpCurrentData.mabRevealed[(int)eTeam] = bRevealed;
            }
        }
    }
}
