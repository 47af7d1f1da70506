/*
 * Keeps one map tile's state and keeps cities, players and other tiles in step with it. The state
 * covers ownership by a player, a tribe and a city territory, each team's visibility, and the
 * snapshot each team remembers under fog. It also covers terrain, rivers, urban ground, sites,
 * improvements and yields. An ownership change goes setOwner → loadOwner, which brackets the field
 * writes with changeOwner(-1) and changeOwner(+1) so that counts follow the tile, and then spreads
 * borders recursively through getOwnerChangeTiles. Visibility counters decide when a team's
 * remembered snapshot is refreshed. Every write to mpCurrentData is first preceded by an
 * updateLastData call with the matching DirtyType and the old value.
 */
using System.Collections.Generic;
using Ixretec.SystemCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.GameCore
{
    public partial class Tile : GameCoreObject
    {
        /// <summary>
        /// Adds (+1) or removes (-1) the specialist's share of the territory city's counts. When
        /// the tile has a resource, it also adds or removes the city effect that the specialist's
        /// class links to that resource. changeOwner calls it with the same sign before and after a
        /// field change, so both calls must see the same pillaged, territory and specialist state
        /// to cancel out.
        /// </summary>
        protected virtual void changeSpecialist(int iChange)
        {
            // A pillaged tile contributes nothing, and that holds in both directions of the
            // pairing.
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
                // Chained lookup: the specialist's class, then that class's per-resource table of
                // city effects, indexed by the resource number. NONE in the table means this
                // pairing gives no effect.
                EffectCityType eEffectCity = infos().specialistClass(infos().specialist(eSpecialist).meClass).maeResourceCityEffect[(int)eResource];
                if (eEffectCity != EffectCityType.NONE)
                {
                    pCityTerritory.changeEffectCityCount(eEffectCity, iChange);
                    // A luxury effect also counts the resource toward the owning player. A tile
                    // with a territory but no player owner updates only the city.
                    if (hasOwner() && infos().effectCity(eEffectCity).mbLuxury)
                    {
                        owner().changeLuxuryCount(eResource, iChange);
                    }
                }
            }
        }

        public virtual bool isHostileUnit(Unit pUnit)
        {
            // A tile owned by neither a player nor a tribe has no side, so no unit is hostile to
            // it.
            if (!hasOwner() && !hasOwnerTribe())
            {
                return false;
            }

            // getTeam() gives NONE for a tribe-only tile, so the game-level test then relies on
            // the tribe alone.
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
            // Writes only on a real change, so updateLastData runs only when the value differs;
            // the setters below follow the same pattern.
            if (getOrigUrbanOwner() != eOwner)
            {
                updateLastData(DirtyType.meOrigUrbanOwner, mpCurrentData.meOrigUrbanOwner, ref mpLastUpdateData.meOrigUrbanOwner);
                mpCurrentData.meOrigUrbanOwner = eOwner;
            }
        }

        public virtual bool hasRivalOwner(TeamType eTeam)
        {
            // Only a player owner counts here: a tile held only by a tribe is never a rival.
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

            // Walks the six directions from NW up to NUM_TYPES. Passing false to tileAdjacent
            // leaves out boundary tiles and off-map positions, which come back null.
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
            // Null when no player owns the tile; getTeam and getNation below rely on this check
            // before dereferencing.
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
        /// Replaces owner, tribe and territory city while keeping derived counts right. The old
        /// contributions are removed under the old fields, the fields are written, and the
        /// contributions are added back under the new ones. City effects of the old and new city
        /// are reset around the write. The old owner loses the border vision this tile gave and the
        /// new owner gains it. It does not bounce units, reveal tiles, spread borders or touch
        /// trade, which setOwner does around it.
        /// </summary>
        public virtual void loadOwner(PlayerType eNewOwner, TribeType eNewTribe, int iNewCityTerritory)
        {
            PlayerType eOldOwner = getOwner();
            TribeType eOldTribe = getOwnerTribe();
            City pOldCity = cityTerritory();
            City pNewCity = game().city(iNewCityTerritory);

            // Nothing changes, so nothing is undone; without this return the bracketing below
            // would still run and re-send vision changes.
            if (eOldOwner == eNewOwner && eOldTribe == eNewTribe && pOldCity == pNewCity)
            {
                return;
            }

            // Must run before the fields change, because changeOwner reads cityTerritory() and
            // hasOwner() from the current fields to know what to remove.
            changeOwner(-1);

            if (hasOwner())
            {
                owner().removeTile(getID());
            }

            // Effects of both cities are taken down before the write. The inequality keeps a city
            // that stays the territory from being reset twice when only the owner changes.
            if (pOldCity != null && pOldCity.hasPlayer())
            {
                pOldCity.resetAllCityEffect(-1);
            }
            if (pNewCity != null && pNewCity != pOldCity && pNewCity.hasPlayer())
            {
                pNewCity.resetAllCityEffect(-1);
            }

            // Each field's old value is passed to updateLastData before it is replaced.
            updateLastData(DirtyType.meOwner, mpCurrentData.meOwner, ref mpLastUpdateData.meOwner);
            mpCurrentData.meOwner = eNewOwner;
            updateLastData(DirtyType.meOwnerTribe, mpCurrentData.meOwnerTribe, ref mpLastUpdateData.meOwnerTribe);
            mpCurrentData.meOwnerTribe = eNewTribe;
            updateLastData(DirtyType.miCityTerritory, mpCurrentData.miCityTerritory, ref mpLastUpdateData.miCityTerritory);
            // Stored as a short; -1 is the no-territory value that hasCityTerritory tests.
            mpCurrentData.miCityTerritory = (short)iNewCityTerritory;

            // The mirror of the earlier -1 calls, run now that the tile belongs to its new city.
            if (pOldCity != null && pOldCity.hasPlayer())
            {
                pOldCity.resetAllCityEffect(1);
            }
            if (pNewCity != null && pNewCity != pOldCity && pNewCity.hasPlayer())
            {
                pNewCity.resetAllCityEffect(1);
            }

            // Re-adds contributions under the new fields; pairs with the changeOwner(-1) above.
            changeOwner(1);

            if (hasOwner())
            {
                owner().addTile(getID());
            }

            // eOldOwner was captured before the write, so the old owner's range is what gets taken
            // back. resetVisibility uses each player's current border visibility, so the +1 and -1
            // match only if that range has not changed in between.
            if (eOldOwner != PlayerType.NONE)
            {
                resetVisibility(eOldOwner, -1);
            }
            if (hasOwner())
            {
                resetVisibility(getOwner(), 1);
            }

            // Every player's pings are refreshed, not just the old and new owner's.
            for (PlayerType eLoopPlayer = 0; eLoopPlayer < mpGame.getNumPlayers(); eLoopPlayer++)
            {
                game().player(eLoopPlayer).updatePings();
            }
        }

        /// <summary>
        /// Collects into siOwnerTiles the tiles that would join the new owner's border if this tile
        /// changes hands, recursing from each tile that joins. ePreviewTeam makes the decision from
        /// that team's remembered view; setOwner passes NONE, and every revealed accessor then
        /// reads the true state. The caller owns the set, and it must not hold tiles that should
        /// still be considered.
        /// </summary>
        public virtual void getOwnerChangeTiles(PlayerType eNewOwner, HashSet<int> siOwnerTiles, TeamType ePreviewTeam)
        {
            // Added first so that no recursion through a neighbour can come back to this tile.
            siOwnerTiles.Add(getID());

            for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
            {
                Tile pAdjacentTile = tileAdjacent(eDirection, false);
                // Tiles the preview team has never revealed are left alone; with NONE every tile
                // counts as revealed.
                if (pAdjacentTile == null || !pAdjacentTile.isRevealed(ePreviewTeam))
                {
                    continue;
                }
                // Tiles already in some city's territory keep it, and tiles already collected are
                // not re-examined, which also bounds the recursion.
                if (pAdjacentTile.hasRevealedCityTerritory(ePreviewTeam) || siOwnerTiles.Contains(pAdjacentTile.getID()))
                {
                    continue;
                }

                bool bSpread = false;

                if (isRevealedUrban(ePreviewTeam))
                {
                    // An urban source pulls in every eligible neighbour, whatever that neighbour
                    // is.
                    bSpread = true;
                }
                else if (pAdjacentTile.hasResource() && !hasResource() && !impassable())
                {
                    // A resource tile next to a passable source without a resource is pulled in.
                    bSpread = true;
                }
                else if (pAdjacentTile.isRevealedUrban(ePreviewTeam) && !impassable() && !pAdjacentTile.isConnectedCitySiteActive(ePreviewTeam))
                {
                    // A revealed urban neighbour is pulled in from a passable source unless it is
                    // linked to an active city site.
                    bSpread = true;
                }
                else if (isValidGrowth(ePreviewTeam) && !pAdjacentTile.isValidGrowth(ePreviewTeam))
                {
                    // Balance test for a growth tile facing a tile that borders cannot grow into.
                    // It counts this tile as owned, then scores the two tiles beside the step. On
                    // this six-direction grid those tiles touch both this tile and the target.
                    int iOwnedNeighbors = 1;
                    int iOtherNeighbors = 0;

                    // wrapDirection turns eDirection one step each way, for example from E to SE
                    // and NE, wrapping past the ends of the direction list.
                    Tile pClockwiseTile = tileAdjacent(infos().utils().wrapDirection(eDirection, 1), false);
                    Tile pCounterClockwiseTile = tileAdjacent(infos().utils().wrapDirection(eDirection, -1), false);

                    if (pClockwiseTile != null && pClockwiseTile.isValidGrowth(ePreviewTeam))
                    {
                        // A flanking growth tile is on the new owner's side when the preview team
                        // sees it as that team's, or when it is already collected. Tiles that
                        // cannot take growth are not counted at all.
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

                    // With owned O and other X: no flanking growth tile gives 1 > min(0,0), so
                    // spread. 2 and 0 gives 2 > 0, spread. 1 and 1 gives 1 > 1, no spread. 2 and 1
                    // gives 2 > 1, spread. 1 and 2 gives 1 > 1, no spread. In effect the new owner
                    // needs more of the corner than the other side.
                    if (iOwnedNeighbors > System.Math.Min(iOwnedNeighbors + iOtherNeighbors == 1 ? 0 : 1, iOtherNeighbors))
                    {
                        bSpread = true;
                    }
                }

                if (bSpread)
                {
                    // The joined tile continues from its own position with the same set, so the
                    // spread can run over many tiles.
                    pAdjacentTile.getOwnerChangeTiles(eNewOwner, siOwnerTiles, ePreviewTeam);
                }
            }
        }

        /// <summary>
        /// Changes the owner and then updates everything that depends on it: unit bouncing,
        /// revealed snapshots, vision, improvements that cannot stand in borders, border spread,
        /// contact, religion, luxuries, city opinions and trade. It recurses into itself for each
        /// tile the border spread takes, and each of those calls repeats the whole procedure.
        /// Passing the current values is a no-op.
        /// </summary>
        public virtual void setOwner(PlayerType eNewOwner, TribeType eNewTribe, int iNewCityTerritory, bool bUpdateTradeNetwork = true, bool bBounceUnits = true)
        {
            using (new UnityProfileScope("Tile.setOwner", true))
            {
                // Besides skipping work, this return stops the recursion when the spread list
                // contains this tile or tiles already changed.
                if (getOwner() == eNewOwner && getOwnerTribe() == eNewTribe && getCityTerritory() == iNewCityTerritory)
                {
                    return;
                }

                // Units the new owner's team cannot see are moved off first, before ownership
                // changes. The check at the end of the method then applies the normal entry rule.
                if (eNewOwner != PlayerType.NONE && bBounceUnits)
                {
                    bounceUnits(pUnit => pUnit.isHiddenFrom(game().player(eNewOwner).getTeam()), TeamType.NONE);
                }

                // Both old values are saved now, because loadOwner overwrites them; the luxury and
                // opinion steps below compare against them.
                int iOldCityTerritory = getCityTerritory();
                PlayerType eOldOwner = getOwner();

                // loadOwner keeps its own early return; the check above already ruled out the
                // no-change case.
                loadOwner(eNewOwner, eNewTribe, iNewCityTerritory);

                // Only the first owner of an urban tile is recorded; later owners leave
                // getOrigUrbanOwner as it is.
                if (isUrban() && getOrigUrbanOwner() == PlayerType.NONE)
                {
                    setOrigUrbanOwner(getOwner());
                }

                // These update only teams that see the tile now; teams under fog keep the owner
                // they last saw.
                updateRevealedOwners();
                updateRevealedCityTerritories(false);
                updateRevealedOwnerTribes();

                if (hasOwner())
                {
                    clearHarvestTurn();

                    // Reveals to the owner's team the tiles within the owner's border visibility.
                    // This is the bForReveal form of getViewTiles, unlike resetVisibility's.
                    using (var pViewTilesScope = CollectionCache.GetListScoped<int>())
                    {
                        getViewTiles(owner().getBorderVisibility(), true, pViewTilesScope.Value);
                        foreach (int iTileID in pViewTilesScope.Value)
                        {
                            game().tile(iTileID).makeRevealed(getTeam(), getOwner());
                        }
                    }

                    // An improvement flagged mbRemoveBorder cannot stay inside owned land. With
                    // mbRemoveBonus, its bonus is paid to the new owner first, and any text is
                    // shown on the tile to the owner's team.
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

                    // The spread list comes from a HashSet. Sorting by ID fixes the order in which
                    // those tiles change owner, independent of the set's enumeration order.
                    using (var pOwnerTilesScope = CollectionCache.GetHashSetScoped<int>())
                    using (var pSortedTilesScope = CollectionCache.GetListScoped<int>())
                    {
                        List<int> aiSortedTiles = pSortedTilesScope.Value;
                        getOwnerChangeTiles(getOwner(), pOwnerTilesScope.Value, TeamType.NONE);
                        aiSortedTiles.AddRange(pOwnerTilesScope.Value);
                        aiSortedTiles.Sort();
                        foreach (int iTileID in aiSortedTiles)
                        {
                            // Each joined tile takes this tile's owner, tribe and territory city.
                            // Units are always bounced there, whatever bBounceUnits this call
                            // received.
                            game().tile(iTileID).setOwner(getOwner(), getOwnerTribe(), getCityTerritory(), bUpdateTradeNetwork, true);
                        }
                    }

                    // Every other team that sees the tile meets the owner's team. hasOwner() is
                    // tested again because the steps above run between the outer check and here.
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
                    // When a tile loses its owner, an improvement still under construction is
                    // removed; a finished one stays.
                    if (hasImprovement() && getImprovementBuildTurnsLeft() > 0)
                    {
                        clearImprovement();
                    }
                }

                // Each religion present on the tile is spread to the territory city.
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

                // The resource's luxury status is rechecked for both the owner that lost it and
                // the owner that gained it.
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

                // Opinions are recomputed in both the city that lost the tile and the city that
                // gained it; each lookup is null-checked.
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

                // The trade network is rebuilt from this tile for every team. The flag is true
                // when the tile has no owner at all or its holder is at peace with that team,
                // matching isTradeConnectionPossible.
                if (bUpdateTradeNetwork)
                {
                    bool bUnowned = !hasOwner() && !hasOwnerTribe();
                    for (TeamType eLoopTeam = 0; eLoopTeam < game().getNumTeams(); eLoopTeam++)
                    {
                        game().tradeNetworkSolver().buildTradeNetworkFromTile(eLoopTeam, this, bUnowned || game().isPeace(getTeam(), getOwnerTribe(), eLoopTeam, TribeType.NONE));
                    }
                }

                // Removes units that can no longer enter under the new owner and tribe.
                if (bBounceUnits)
                {
                    bounceUnits(pUnit => !canEnterTerritory(pUnit.getType(), pUnit.getPlayer(), pUnit.getTribe(), getOwner(), getOwnerTribe()), TeamType.NONE);
                }
            }
        }

        /// <summary>
        /// Adds (+1) or removes (-1) the tile's share of its territory city, its units' territory
        /// state and its improvement and specialist counts. The sign is applied under whatever
        /// fields are current, so loadOwner calls it once before and once after writing them.
        /// </summary>
        protected virtual void changeOwner(int iChange)
        {
            City pCityTerritory = cityTerritory();
            if (pCityTerritory != null)
            {
                // Any positive value adds the tile to the city's territory list and any other
                // value removes it; the counters below take iChange as given.
                if (iChange > 0)
                {
                    pCityTerritory.addTerritoryTile(getID());
                }
                else
                {
                    pCityTerritory.removeTerritoryTile(getID());
                }

                // Urban and salt-water tiles also feed the city's per-kind totals.
                if (isUrban())
                {
                    pCityTerritory.changeUrbanTiles(iChange);
                }
                if (isSaltWater())
                {
                    pCityTerritory.changeSaltWaterTiles(iChange);
                }
            }

            // Every living unit on the tile updates its territory state with the same sign.
            using (var pUnitsScope = CollectionCache.GetListScoped<int>())
            {
                getAliveUnits(pUnitsScope.Value);
                foreach (int iUnitID in pUnitsScope.Value)
                {
                    game().unit(iUnitID).resetTerritory(iChange);
                }
            }

            // Both helpers skip a pillaged tile, so the pairing still holds when pillage is
            // unchanged between the calls.
            changeImprovement(iChange);
            changeSpecialist(iChange);
        }

        public virtual void spreadBorders()
        {
            // Only neighbours outside every territory and not urban are claimed, each through a
            // full setOwner with trade update and bouncing.
            for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
            {
                Tile pAdjacentTile = tileAdjacent(eDirection, false);
                if (pAdjacentTile != null && !pAdjacentTile.hasCityTerritory() && !pAdjacentTile.isUrban())
                {
                    pAdjacentTile.setOwner(getOwner(), getOwnerTribe(), getCityTerritory(), true, true);
                }
            }

            // Border fill runs once for the whole game after the neighbours are claimed.
            game().doBorderFill();
        }

        /// <summary>
        /// Adds iChange to ePlayer's team visibility count on every tile within that player's
        /// border visibility from here. A -1 must use the same range as the +1 it undoes, or the
        /// counts stay out of step.
        /// </summary>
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
            // A null array reads as never having been seen this turn.
            if (mpCurrentData.mabWasVisibleThisTurn == null)
            {
                return false;
            }

            return mpCurrentData.mabWasVisibleThisTurn[(int)eTeam];
        }

        public virtual void setWasVisibleThisTurn(TeamType eTeam, bool bVisible)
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
            // Both helpers check revealed state first, so an unrevealed tile is always HIDDEN.
            return getVisibility(eIndex, true) == VisibilityType.VISIBLE;
        }

        public virtual bool isHidden(TeamType eIndex)
        {
            return getVisibility(eIndex, true) == VisibilityType.HIDDEN;
        }

        /// <summary>
        /// Decides what eIndex sees here by trying each source of sight in turn and returning at
        /// the first match. Without bCheckRevealed, an unrevealed tile can come back VISIBLE or
        /// REVEALED. REVEALED means known but not seen now.
        /// </summary>
        public virtual VisibilityType getVisibility(TeamType eIndex, bool bCheckRevealed = true)
        {
            using (new UnityProfileScope("Tile.getVisibility", true))
            {
                if (eIndex == TeamType.NONE)
                {
                    // No team, as in the NONE previews, sees everything.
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

                // Sight from the allied team, when there is one, also counts.
                if (game().hasTeamAlliance(eIndex) && getVisibleCount(game().getTeamAlliance(eIndex)) > 0)
                {
                    return VisibilityType.VISIBLE;
                }

                // A tile that lost sight this turn stays visible until the flag is cleared.
                if (wasVisibleThisTurn(eIndex))
                {
                    return VisibilityType.VISIBLE;
                }

                // Timed visibility from any player of the team makes the tile visible.
                for (PlayerType eLoopPlayer = 0; eLoopPlayer < game().getNumPlayers(); eLoopPlayer++)
                {
                    if (game().player(eLoopPlayer).getTeam() == eIndex && isVisibleTime(eLoopPlayer))
                    {
                        return VisibilityType.VISIBLE;
                    }
                }

                // An agent of the team in a city on this tile gives sight, as does a territory
                // city whose information the team can see.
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

                // The same two tests are repeated for each neighbour, so an agent city also shows
                // the tiles around it.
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
        /// Moves eIndex's count of sight sources by iChange. When that flips the tile between seen
        /// and not seen, the snapshot, contacts and the this-turn flag are updated.
        /// </summary>
        public virtual void changeVisibleCount(TeamType eIndex, int iChange)
        {
            if (iChange == 0)
            {
                return;
            }

            // Judged without the revealed check, so the transition reflects sight alone.
            bool bWasVisible = getVisibility(eIndex, false) == VisibilityType.VISIBLE;

            updateLastData(DirtyType.maiVisibleCount, mpCurrentData.maiVisibleCount, ref mpLastUpdateData.maiVisibleCount);
            // The count is a short; counts from matched +1 and -1 calls return to their earlier
            // value.
            mpCurrentData.maiVisibleCount[(int)eIndex] += (short)iChange;

            bool bIsVisible = getVisibility(eIndex, false) == VisibilityType.VISIBLE;

            // During initialization only the counts move; snapshot, contact and flag updates wait.
            if (!game().IsInitializing)
            {
                // Gaining sight refreshes the team's snapshot and makes contact with the owner's
                // team. It then clears the flag, which is no longer needed while the count gives
                // sight.
                if (!bWasVisible && bIsVisible)
                {
                    updateRevealed(eIndex, false);
                    updateContacts(eIndex, PlayerType.NONE);
                    setWasVisibleThisTurn(eIndex, false);
                }
                else if (bWasVisible && !bIsVisible)
                {
                    // Losing sight sets the flag so that the tile stays visible for the rest of
                    // the turn.
                    setWasVisibleThisTurn(eIndex, true);
                }
            }
        }

        public virtual void clearVisibility()
        {
            // Zeroes every team's count in one step; the this-turn flag and revealed state are
            // left alone.
            updateLastData(DirtyType.maiVisibleCount, mpCurrentData.maiVisibleCount, ref mpLastUpdateData.maiVisibleCount);
            for (TeamType eLoopTeam = 0; eLoopTeam < game().getNumTeams(); eLoopTeam++)
            {
                mpCurrentData.maiVisibleCount[(int)eLoopTeam] = 0;
            }
        }

        protected virtual int getVisibleTime(PlayerType eIndex)
        {
            // A per-player count of turns or sources; any value above zero makes the tile visible
            // to that player's team.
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
            // Adds iChange to the stored value, so 2 with -1 becomes 1 and the tile stays visible;
            // 1 with -1 gives 0 and that source of sight ends.
            setVisibleTime(ePlayer, getVisibleTime(ePlayer) + iChange);
        }

        public virtual int getWaterControl(TeamType eIndex)
        {
            return mpCurrentData.maiWaterControl[(int)eIndex];
        }

        public virtual bool isWaterControl(TeamType eIndex, TeamType eVisibilityTeam)
        {
            // No water control data means no team controls the tile.
            if (mpCurrentData.maiWaterControl == null)
            {
                return false;
            }
            if (getWaterControl(eIndex) <= 0)
            {
                return false;
            }
            // With a visibility team given, control counts only while that team sees the tile;
            // NONE skips this test.
            if (eVisibilityTeam != TeamType.NONE && !isVisible(eVisibilityTeam))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Whether a unit of eTeam, or of eTribe when no team is given, may move over this water
        /// tile. The tests are control, own tile, then peace with the owner.
        /// </summary>
        public virtual bool isWaterMovement(TeamType eTeam, TribeType eTribe, TeamType eVisibilityTeam)
        {
            // A tribe unit with no team moves as its allied team, if it has one.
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
            // A team always moves through its own tiles, and an unowned tile not under control
            // blocks.
            if (getTeam() == eTeam)
            {
                return true;
            }
            if (!hasOwner())
            {
                return false;
            }

            // Otherwise it depends on whether the owner's team is at peace with eTeam.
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

        public virtual int getRevealedCityTerritory(TeamType eIndex)
        {
            if (eIndex == TeamType.NONE)
            {
                // NONE reads the real territory; teams read their remembered value, where -1 means
                // none.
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
            // -1 returns null before the lookup. The assert flags a remembered city that no longer
            // exists.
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

        protected virtual void updateRevealedCityTerritory(TeamType eIndex, bool bForceUpdate = false)
        {
            // The snapshot is taken only while the team sees the tile, or when forced.
            if (isVisible(eIndex) || bForceUpdate)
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
            // Per-player count of recent attacks made on this tile.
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

        protected virtual void decayRecentAttacks()
        {
            // Each call takes one off every positive count: 3 becomes 2, and 0 stays 0.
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
            // Per-yield cost stored on the tile, written as a short.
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
            // Resets every yield's cost to 0, one setter call each.
            for (YieldType eLoopYield = 0; eLoopYield < infos().yieldsNum(); eLoopYield++)
            {
                setImprovementCost(eLoopYield, 0);
            }
        }

        public virtual bool isRevealed(TeamType eIndex)
        {
            // NONE is treated as having revealed every tile.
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

            // A player's view is its team's: the player is mapped to the team's flag.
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

        /// <summary>
        /// Sets only the flag, without taking a snapshot; makeRevealed follows it with
        /// updateRevealed.
        /// </summary>
        public virtual void loadRevealed(TeamType eTeam, bool bRevealed)
        {
            if (isRevealed(eTeam) != bRevealed)
            {
                updateLastData(DirtyType.mabRevealed, mpCurrentData.mabRevealed, ref mpLastUpdateData.mabRevealed);
                mpCurrentData.mabRevealed[(int)eTeam] = bRevealed;
            }
        }

        protected virtual Text.TextManager TextManager
        {
            get
            {
                // Text for tile messages comes from the game's text manager.
                return game().textManager();
            }
        }

        //
        // POSITION
        //

        public virtual int getID()
        {
            return miID;
        }

        public virtual bool isBoundary()
        {
            return mpCurrentData.mbBoundary;
        }

        /// <summary>
        /// Null past the map edge, and on a boundary tile unless bIncludeBoundary is set.
        /// </summary>
        public virtual Tile tileAdjacent(DirectionType eDirection, bool bIncludeBoundary = false)
        {
            Utils pUtils = infos().utils();
            // The x offset depends on the row, as in the half-tile shift of even rows.
            return game().tileGrid(miX + pUtils.directionOffsetX(eDirection, miY), miY + pUtils.directionOffsetY(eDirection), bIncludeBoundary);
        }

        public virtual DirectionType getDirection(Tile pToTile)
        {
            for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
            {
                // Uses boundary-inclusive neighbours, so boundary tiles are found too. A null
                // tile, a tile that is not a neighbour, or this tile itself gives NONE.
                if (pToTile != null && tileAdjacent(eDirection, true) == pToTile)
                {
                    return eDirection;
                }
            }

            return DirectionType.NONE;
        }

        public virtual bool isTileAdjacent(Tile pTile)
        {
            return getDirection(pTile) != DirectionType.NONE;
        }

        public virtual int distanceTile(Tile pTile)
        {
            // Distance in grid steps, through the shared utility, from this tile's coordinates to
            // pTile's.
            return infos().utils().distance(miX, miY, pTile.miX, pTile.miY);
        }

        /// <summary>
        /// Orders two tiles by their distance from this one, nearer first.
        /// </summary>
        public virtual int distanceCompareTo(int iTileA, int iTileB)
        {
            // Can serve as a List.Sort comparison through a lambda. A tile 2 steps away sorts
            // before one 5 steps away, since 2.CompareTo(5) is negative.
            return distanceTile(game().tile(iTileA)).CompareTo(distanceTile(game().tile(iTileB)));
        }

        /// <summary>
        /// The tile centre on the ground plane, one unit per column; rows sit 0.866 apart and
        /// even rows are shifted half a tile east, as the grid's direction offsets assume.
        /// </summary>
        public virtual UnityEngine.Vector3 getWorldPosition()
        {
            // For tile (3, 2) this gives (3.5, 0, 1.732); for tile (3, 1) it gives (3.0, 0,
            // 0.866).
            float fX = miX + (((miY & 1) == 0) ? 0.5f : 0.0f);
            return new UnityEngine.Vector3(fX, 0.0f, miY * 0.866f);
        }

        public virtual int getArea()
        {
            return miArea;
        }

        public virtual int getLandSection()
        {
            return miLandSection;
        }

        public virtual void resetArea()
        {
            // -1 marks both area and land section as not yet assigned until makeArea and
            // makeLandSection run again.
            miArea = -1;
            miLandSection = -1;
        }

        /// <summary>
        /// Each tile added to an area raises that area's tile count, so the first tile of a new
        /// area also raises the number of areas.
        /// </summary>
        public virtual void makeArea(int iArea)
        {
            // Water and land keep separate area counts, chosen by the tile's current terrain.
            miArea = (short)iArea;

            if (isWater())
            {
                game().changeWaterAreaCount(iArea, 1);
            }
            else
            {
                game().changeLandAreaCount(iArea, 1);
            }
        }

        public virtual void makeLandSection(int iLandSection)
        {
            miLandSection = (short)iLandSection;
        }

        //
        // MAP DATA
        //

        /// <summary>
        /// Copies what a map script or map file made for this tile. The improvement is placed
        /// finished, and no city or team side effect runs, since the map has no players yet.
        /// </summary>
        public virtual void loadTileData(TileData pData)
        {
            // Setters with change checks are used where they exist. Rivers, road, boundary and
            // metadata below are written straight to the fields.
            loadTerrain(pData.meTerrain);
            loadHeight(pData.meHeight);
            loadVegetation(pData.meVegetation);
            loadResource(pData.meResource);
            loadTerrainStamp(pData.meTerrainStamp, pData.miTerrainStampTileID);
            setCitySite(pData.meCitySite);
            setTribeSite(pData.meTribeSite);
            setNationSite(pData.meNationSite);
            setImprovementFinished(pData.meImprovement);

            updateLastData(DirtyType.meRiverW, mpCurrentData.meRiverW, ref mpLastUpdateData.meRiverW);
            mpCurrentData.meRiverW = pData.meRiverW;
            updateLastData(DirtyType.meRiverSW, mpCurrentData.meRiverSW, ref mpLastUpdateData.meRiverSW);
            mpCurrentData.meRiverSW = pData.meRiverSW;
            updateLastData(DirtyType.meRiverSE, mpCurrentData.meRiverSE, ref mpLastUpdateData.meRiverSE);
            mpCurrentData.meRiverSE = pData.meRiverSE;
            updateLastData(DirtyType.mbRoad, mpCurrentData.mbRoad, ref mpLastUpdateData.mbRoad);
            mpCurrentData.mbRoad = pData.mbRoad;
            updateLastData(DirtyType.mbBoundary, mpCurrentData.mbBoundary, ref mpLastUpdateData.mbBoundary);
            mpCurrentData.mbBoundary = pData.mbBoundary;
            updateLastData(DirtyType.mzMetadata, mpCurrentData.mzMetadata, ref mpLastUpdateData.mzMetadata);
            // An absent metadata string or element name is stored as empty, so later code never
            // sees null here.
            mpCurrentData.mzMetadata = pData.mzMetadata ?? "";

            setMapElementName(pData.mzElementName ?? "");
        }

        public virtual string getMapElementName()
        {
            return mpCurrentData.mzElementName;
        }

        public virtual void setMapElementName(string zName)
        {
            // Only a different name is written.
            if (getMapElementName() != zName)
            {
                updateLastData(DirtyType.mzElementName, mpCurrentData.mzElementName, ref mpLastUpdateData.mzElementName);
                mpCurrentData.mzElementName = zName;
            }
        }

        //
        // TERRAIN
        //

        public virtual TerrainType getTerrain()
        {
            return mpCurrentData.meTerrain;
        }

        public virtual InfoTerrain terrain()
        {
            return infos().terrain(getTerrain());
        }

        /// <summary>
        /// Teams that see the tile take in the new state at once; the others keep what they last
        /// saw.
        /// </summary>
        public virtual void loadTerrain(TerrainType eTerrain)
        {
            if (getTerrain() != eTerrain)
            {
                updateLastData(DirtyType.meTerrain, mpCurrentData.meTerrain, ref mpLastUpdateData.meTerrain);
                mpCurrentData.meTerrain = eTerrain;
                // updateRevealedVisible does nothing before the game and the revealed flags exist,
                // as while a map is loaded.
                updateRevealedVisible();
            }
        }

        public virtual HeightType getHeight()
        {
            return mpCurrentData.meHeight;
        }

        public virtual InfoHeight height()
        {
            return infos().height(getHeight());
        }

        public virtual void loadHeight(HeightType eHeight)
        {
            if (getHeight() != eHeight)
            {
                updateLastData(DirtyType.meHeight, mpCurrentData.meHeight, ref mpLastUpdateData.meHeight);
                mpCurrentData.meHeight = eHeight;
            }
        }

        public virtual VegetationType getVegetation()
        {
            return mpCurrentData.meVegetation;
        }

        public virtual bool hasVegetation()
        {
            return getVegetation() != VegetationType.NONE;
        }

        public virtual InfoVegetation vegetation()
        {
            return infos().vegetation(getVegetation());
        }

        public virtual void setVegetation(VegetationType eVegetation)
        {
            // Nothing is done beyond the load form.
            loadVegetation(eVegetation);
        }

        public virtual void loadVegetation(VegetationType eVegetation)
        {
            if (getVegetation() != eVegetation)
            {
                updateLastData(DirtyType.meVegetation, mpCurrentData.meVegetation, ref mpLastUpdateData.meVegetation);
                mpCurrentData.meVegetation = eVegetation;
                updateRevealedVisible();
            }
        }

        public virtual ResourceType getResource()
        {
            return mpCurrentData.meResource;
        }

        public virtual bool hasResource()
        {
            return getResource() != ResourceType.NONE;
        }

        public virtual void loadResource(ResourceType eResource)
        {
            if (getResource() != eResource)
            {
                updateLastData(DirtyType.meResource, mpCurrentData.meResource, ref mpLastUpdateData.meResource);
                mpCurrentData.meResource = eResource;
            }
        }

        public virtual TerrainStampType getTerrainStamp()
        {
            return mpCurrentData.meTerrainStamp;
        }

        public virtual int getTerrainStampTileID()
        {
            return mpCurrentData.miTerrainStampTileID;
        }

        public virtual void loadTerrainStamp(TerrainStampType eTerrainStamp, int iTileID)
        {
            // The stamp and its tile ID are compared and written separately; either can change
            // alone.
            if (getTerrainStamp() != eTerrainStamp)
            {
                updateLastData(DirtyType.meTerrainStamp, mpCurrentData.meTerrainStamp, ref mpLastUpdateData.meTerrainStamp);
                mpCurrentData.meTerrainStamp = eTerrainStamp;
            }
            if (getTerrainStampTileID() != iTileID)
            {
                updateLastData(DirtyType.miTerrainStampTileID, mpCurrentData.miTerrainStampTileID, ref mpLastUpdateData.miTerrainStampTileID);
                mpCurrentData.miTerrainStampTileID = iTileID;
            }
        }

        public virtual bool isWater()
        {
            return terrain().mbWater;
        }

        public virtual bool isLand()
        {
            return !isWater();
        }

        public virtual bool isFreshWater()
        {
            // Fresh water needs a water terrain and a height marked fresh; every other water is
            // salt, and land is neither.
            return isWater() && height().mbFreshWater;
        }

        public virtual bool isSaltWater()
        {
            return isWater() && !isFreshWater();
        }

        public virtual bool impassable()
        {
            // Passability comes from the height alone.
            return height().mbImpassable;
        }

        public virtual bool isRoad()
        {
            return mpCurrentData.mbRoad;
        }

        /// <summary>
        /// Only W, SW and SE are stored on a tile; the other three edges are the neighbour's
        /// opposite edge seen from this side, so their rotation is reversed.
        /// </summary>
        public virtual RotationType getRiver(DirectionType eDirection)
        {
            switch (eDirection)
            {
                case DirectionType.W:
                    return mpCurrentData.meRiverW;
                case DirectionType.SW:
                    return mpCurrentData.meRiverSW;
                case DirectionType.SE:
                    return mpCurrentData.meRiverSE;
                case DirectionType.NW:
                case DirectionType.NE:
                case DirectionType.E:
                    // For E, the east neighbour's W edge is read and its rotation reversed. At the
                    // map edge there is no neighbour, and the result falls through to NONE.
                    Tile pAdjacentTile = tileAdjacent(eDirection, true);
                    if (pAdjacentTile != null)
                    {
                        return infos().utils().reverseRotation(pAdjacentTile.getRiver(infos().utils().directionOpposite(eDirection)));
                    }
                    break;
            }

            return RotationType.NONE;
        }

        public virtual bool isRiver(DirectionType eDirection)
        {
            return getRiver(eDirection) != RotationType.NONE;
        }

        public virtual bool isRiverNW() { return isRiver(DirectionType.NW); }
        public virtual bool isRiverNE() { return isRiver(DirectionType.NE); }
        public virtual bool isRiverE() { return isRiver(DirectionType.E); }
        public virtual bool isRiverSE() { return isRiver(DirectionType.SE); }
        public virtual bool isRiverSW() { return isRiver(DirectionType.SW); }
        public virtual bool isRiverW() { return isRiver(DirectionType.W); }

        /// <summary>
        /// A move or attack into an adjacent tile crosses a river when their shared edge has one.
        /// </summary>
        public virtual bool isRiverCrossing(Tile pToTile)
        {
            // A tile that is not adjacent, or the same tile, gives NONE and so no crossing.
            DirectionType eDirection = getDirection(pToTile);
            return (eDirection != DirectionType.NONE) && isRiver(eDirection);
        }

        //
        // URBAN AND CITY SITES
        //

        public virtual bool isUrban()
        {
            // Urban is a terrain, compared with the global urban terrain.
            return getTerrain() == infos().Globals.URBAN_TERRAIN;
        }

        public virtual int countAdjacentUrban()
        {
            int iCount = 0;
            for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
            {
                Tile pAdjacentTile = tileAdjacent(eDirection, false);
                if (pAdjacentTile != null && pAdjacentTile.isUrban())
                {
                    iCount++;
                }
            }
            return iCount;
        }

        /// <summary>
        /// Turns the tile into urban ground, clearing its vegetation. A real player passed in
        /// becomes the tile's original urban owner; any other value leaves it unclaimed.
        /// </summary>
        public virtual void makeUrban(PlayerType ePlayer)
        {
            // Vegetation is cleared before the terrain changes; each load refreshes the snapshot
            // of teams that see the tile.
            loadVegetation(VegetationType.NONE);
            loadTerrain(infos().Globals.URBAN_TERRAIN);

            // Only a valid player number sets the original owner. NONE and out-of-range values
            // leave it as it was, not cleared.
            if (ePlayer >= 0 && ePlayer < game().getNumPlayers())
            {
                setOrigUrbanOwner(ePlayer);
            }
        }

        /// <summary>
        /// Makes this tile urban, then iMin to iMax of its eligible neighbours, picked at random
        /// with the game's random, so a bare site becomes a small urban area a city can grow in.
        /// </summary>
        public virtual void generateUrbanCitySite(int iMin, int iMax)
        {
            // This tile is made urban whatever it is, without the eligibility tests its neighbours
            // must pass.
            makeUrban(PlayerType.NONE);

            using (var pCandidatesScope = CollectionCache.GetListScoped<int>())
            using (var pVisitedScope = CollectionCache.GetHashSetScoped<int>())
            {
                List<int> aiCandidates = pCandidatesScope.Value;
                // The visited set holds only this tile, so urbanEligible's own reached test
                // excludes nothing among the neighbours.
                pVisitedScope.Value.Add(getID());

                for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
                {
                    Tile pAdjacentTile = tileAdjacent(eDirection, false);
                    // Only direct neighbours are candidates; the spread does not reach further.
                    if (pAdjacentTile != null && !pAdjacentTile.isUrban() && pAdjacentTile.isLand() && !pAdjacentTile.hasImprovement() && pAdjacentTile.urbanEligible(pVisitedScope.Value))
                    {
                        aiCandidates.Add(pAdjacentTile.getID());
                    }
                }

                // iMin plus a random extra drawn with bound iMax - iMin + 1, for example a bound
                // of 3 for 1 to 3. iMax not above iMin gives exactly iMin.
                int iCount = iMin + ((iMax > iMin) ? game().randomNext(iMax - iMin + 1) : 0);

                // Stops when the count is met or the candidates run out, so fewer than iMin tiles
                // can turn urban.
                while (iCount > 0 && aiCandidates.Count > 0)
                {
                    int iIndex = game().randomNext(aiCandidates.Count);
                    game().tile(aiCandidates[iIndex]).makeUrban(PlayerType.NONE);
                    aiCandidates.RemoveAt(iIndex);
                    iCount--;
                }
            }
        }

        /// <summary>
        /// Whether urban ground may spread onto this tile: passable land inside the map, not a
        /// city, that borders may grow into, and not already reached by the caller.
        /// </summary>
        public virtual bool urbanEligible(HashSet<int> siTilesReached)
        {
            // A tile the caller has already reached is never eligible again.
            if (siTilesReached != null && siTilesReached.Contains(getID()))
            {
                return false;
            }
            if (isBoundary() || isWater() || impassable() || hasCity())
            {
                return false;
            }

            // The final test is whether borders could grow here at all, judged on real state.
            return isValidGrowth(TeamType.NONE);
        }

        public virtual bool onOrAdjacentUrbanTile(TeamType ePreviewTeam)
        {
            // Judged from the preview team's remembered terrain, so fogged urban ground counts as
            // last seen.
            if (isRevealedUrban(ePreviewTeam))
            {
                return true;
            }

            for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
            {
                Tile pAdjacentTile = tileAdjacent(eDirection, false);
                if (pAdjacentTile != null && pAdjacentTile.isRevealedUrban(ePreviewTeam))
                {
                    return true;
                }
            }

            return false;
        }

        public virtual CitySiteType getCitySite()
        {
            return mpCurrentData.meCitySite;
        }

        public virtual void setCitySite(CitySiteType eCitySite)
        {
            if (getCitySite() != eCitySite)
            {
                updateLastData(DirtyType.meCitySite, mpCurrentData.meCitySite, ref mpLastUpdateData.meCitySite);
                mpCurrentData.meCitySite = eCitySite;
            }
        }

        public virtual bool isCitySiteAny()
        {
            return getCitySite() != CitySiteType.NONE;
        }

        /// <summary>
        /// A site is active until a city is founded on it; every team sees the same state.
        /// </summary>
        public virtual bool isCitySiteActive(TeamType eTeam)
        {
            // eTeam is not read.
            return isCitySiteAny() && getCitySite() != CitySiteType.USED;
        }

        public virtual bool isRevealedCitySiteActive(TeamType eTeam)
        {
            return isRevealed(eTeam) && isCitySiteActive(eTeam);
        }

        /// <summary>
        /// Called when a city is founded on the site: it is marked used and loses the site
        /// marker improvement.
        /// </summary>
        public virtual void makeCitySiteUsed()
        {
            // Only the city-site marker improvement is removed; any other improvement stays.
            setCitySite(CitySiteType.USED);

            if (getImprovement() == infos().Globals.CITY_SITE_IMPROVEMENT)
            {
                clearImprovement();
            }
        }

        public virtual NationType getNationSite()
        {
            return mpCurrentData.meNationSite;
        }

        public virtual void setNationSite(NationType eNation)
        {
            if (getNationSite() != eNation)
            {
                updateLastData(DirtyType.meNationSite, mpCurrentData.meNationSite, ref mpLastUpdateData.meNationSite);
                mpCurrentData.meNationSite = eNation;
            }
        }

        public virtual TribeType getTribeSite()
        {
            return mpCurrentData.meTribeSite;
        }

        public virtual bool isTribeSite()
        {
            return getTribeSite() != TribeType.NONE;
        }

        public virtual void setTribeSite(TribeType eTribe)
        {
            if (getTribeSite() != eTribe)
            {
                updateLastData(DirtyType.meTribeSite, mpCurrentData.meTribeSite, ref mpLastUpdateData.meTribeSite);
                mpCurrentData.meTribeSite = eTribe;
            }
        }

        public virtual bool hasTribeImprovement()
        {
            // Compares the real improvement.
            return hasImprovement() && getImprovement() == infos().Globals.TRIBE_IMPROVEMENT;
        }

        public virtual bool hasRevealedTribeImprovement(TeamType eTeam)
        {
            // Mixes real and remembered state: the tribe site is real, the improvement is as eTeam
            // last saw it.
            return isTribeSite() && getRevealedImprovement(eTeam) == infos().Globals.TRIBE_IMPROVEMENT;
        }

        /// <summary>
        /// A tribe settlement is a tribe site that still has its tribe improvement.
        /// </summary>
        public virtual bool isSettlement()
        {
            return isTribeSite() && hasTribeImprovement();
        }

        //
        // FOUNDING
        //

        /// <summary>
        /// The tribe of a settlement on this tile or on revealed urban ground connected to it
        /// that eTeam is not allied with; founding next to it is not allowed.
        /// </summary>
        protected virtual TribeType connectedNoFoundTribe(TeamType eTeam)
        {
            using (var pTilesScope = CollectionCache.GetListScoped<int>())
            {
                getConnectedUrbanTiles(eTeam, pTilesScope.Value);
                foreach (int iTileID in pTilesScope.Value)
                {
                    Tile pTile = game().tile(iTileID);
                    // With NONE, any settlement blocks founding; otherwise only tribes not allied
                    // with eTeam block it.
                    if (pTile.isSettlement() && (eTeam == TeamType.NONE || game().getTribeAllyTeam(pTile.getTribeSite()) != eTeam))
                    {
                        return pTile.getTribeSite();
                    }
                }
            }

            return TribeType.NONE;
        }

        /// <summary>
        /// A unit not of eVisibilityTeam that this team can see standing on this tile or on the
        /// revealed urban ground connected to it; null when there is none.
        /// </summary>
        protected virtual Unit connectedNoFoundUnit(TeamType eVisibilityTeam)
        {
            using (var pTilesScope = CollectionCache.GetListScoped<int>())
            using (var pUnitsScope = CollectionCache.GetListScoped<int>())
            {
                getConnectedUrbanTiles(eVisibilityTeam, pTilesScope.Value);
                foreach (int iTileID in pTilesScope.Value)
                {
                    Tile pTile = game().tile(iTileID);
                    // Units on tiles the team does not see now are not reported.
                    if (!pTile.isVisible(eVisibilityTeam))
                    {
                        continue;
                    }

                    // The unit list is reused for each tile, so it is cleared first.
                    pUnitsScope.Value.Clear();
                    pTile.getAliveUnits(pUnitsScope.Value);
                    foreach (int iUnitID in pUnitsScope.Value)
                    {
                        Unit pUnit = game().unit(iUnitID);
                        if (!pUnit.isHiddenFrom(eVisibilityTeam) && !pUnit.isAlliedWith(eVisibilityTeam))
                        {
                            return pUnit;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This tile and every revealed urban tile reached from it through revealed urban
        /// neighbours, in the order they are found.
        /// </summary>
        protected virtual void getConnectedUrbanTiles(TeamType eVisibilityTeam, List<int> aiTiles)
        {
            using (var pVisitedScope = CollectionCache.GetHashSetScoped<int>())
            using (var pQueueScope = CollectionCache.GetArrayDequeScoped<int>())
            {
                HashSet<int> siVisited = pVisitedScope.Value;
                ArrayDeque<int> pQueue = pQueueScope.Value;

                // Breadth-first search. The start tile is included even when not urban, and
                // spreading continues only through revealed urban tiles.
                siVisited.Add(getID());
                pQueue.AddBack(getID());

                while (!pQueue.IsEmpty())
                {
                    Tile pTile = game().tile(pQueue.RemoveFront());
                    aiTiles.Add(pTile.getID());

                    for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
                    {
                        Tile pAdjacentTile = pTile.tileAdjacent(eDirection, false);
                        // HashSet.Add returns false for a tile already queued, so each tile is
                        // enqueued once.
                        if (pAdjacentTile != null && pAdjacentTile.isRevealedUrban(eVisibilityTeam) && siVisited.Add(pAdjacentTile.getID()))
                        {
                            pQueue.AddBack(pAdjacentTile.getID());
                        }
                    }
                }
            }
        }

        //
        // CITY AND TERRITORY
        //

        public virtual int getCityTerritory()
        {
            return mpCurrentData.miCityTerritory;
        }

        public virtual bool hasCityTerritory()
        {
            return getCityTerritory() != -1;
        }

        public virtual City cityTerritory()
        {
            // -1 means none; any other value is looked up as a city ID.
            return hasCityTerritory() ? game().city(getCityTerritory()) : null;
        }

        public virtual int getCityID()
        {
            return mpCurrentData.miCityID;
        }

        public virtual void setCityID(int iCityID)
        {
            if (getCityID() != iCityID)
            {
                updateLastData(DirtyType.miCityID, mpCurrentData.miCityID, ref mpLastUpdateData.miCityID);
                mpCurrentData.miCityID = iCityID;
                // A city appearing or disappearing here updates the snapshot of teams that see the
                // tile.
                updateRevealedVisible();
            }
        }

        public virtual City city()
        {
            return (getCityID() != -1) ? game().city(getCityID()) : null;
        }

        public virtual bool hasCity()
        {
            return city() != null;
        }

        public virtual bool isHostileCity(TeamType eTeam, TribeType eTribe)
        {
            City pCity = city();
            return pCity != null && game().isHostile(eTeam, eTribe, pCity.getTeam(), pCity.getTribe());
        }

        public virtual bool isRevealedCity(TeamType eTeam)
        {
            if (eTeam == TeamType.NONE)
            {
                return hasCity();
            }

            // A team sees a city here only if it remembers one and a city still stands now.
            return mpCurrentData.maiRevealedCityID[(int)eTeam] != -1 && hasCity();
        }

        public virtual bool isRevealedHostileCity(TeamType eTeam, TribeType eTribe, TeamType eVisibilityTeam)
        {
            // The hostility test uses the real city, not a remembered one.
            return isRevealedCity(eVisibilityTeam) && isHostileCity(eTeam, eTribe);
        }

        /// <summary>
        /// A team that can see a city's capture player here treats the territory as that
        /// player's.
        /// </summary>
        protected virtual PlayerType getVisibleCapturePlayer(TeamType eTeam)
        {
            City pCity = cityTerritory();
            // A team that does not see the tile gets NONE.
            if (pCity != null && isVisible(eTeam))
            {
                return pCity.getCapturePlayer();
            }

            return PlayerType.NONE;
        }

        /// <summary>
        /// Yields and other tile details are shown to a team that sees the tile, or that sees
        /// into its territory city.
        /// </summary>
        public virtual bool isInfoVisible(TeamType eTeam, ClientCore.ClientManager pManager)
        {
            if (isVisible(eTeam))
            {
                return true;
            }

            City pCityTerritory = cityTerritory();
            return pCityTerritory != null && pCityTerritory.isInfoVisible(eTeam, pManager);
        }

        //
        // REVEALED STATE
        //

        public virtual TerrainType getRevealedTerrain(TeamType eTeam)
        {
            // NONE reads the real value; other teams read the snapshot kept by updateRevealed.
            return (eTeam == TeamType.NONE) ? getTerrain() : mpCurrentData.maeRevealedTerrain[(int)eTeam];
        }

        public virtual bool isRevealedUrban(TeamType eTeam)
        {
            return getRevealedTerrain(eTeam) == infos().Globals.URBAN_TERRAIN;
        }

        public virtual VegetationType getRevealedVegetation(TeamType eTeam)
        {
            return (eTeam == TeamType.NONE) ? getVegetation() : mpCurrentData.maeRevealedVegetation[(int)eTeam];
        }

        public virtual bool hasRevealedVegetation(TeamType eTeam)
        {
            return getRevealedVegetation(eTeam) != VegetationType.NONE;
        }

        public virtual InfoVegetation revealedVegetation(TeamType eTeam)
        {
            return infos().vegetation(getRevealedVegetation(eTeam));
        }

        public virtual ImprovementType getRevealedImprovement(TeamType eTeam)
        {
            return (eTeam == TeamType.NONE) ? getImprovement() : mpCurrentData.maeRevealedImprovement[(int)eTeam];
        }

        public virtual bool hasRevealedImprovement(TeamType eTeam)
        {
            return getRevealedImprovement(eTeam) != ImprovementType.NONE;
        }

        public virtual InfoImprovement revealedImprovement(TeamType eTeam)
        {
            return infos().improvement(getRevealedImprovement(eTeam));
        }

        public virtual PlayerType getRevealedOwner(TeamType eTeam)
        {
            return (eTeam == TeamType.NONE) ? getOwner() : mpCurrentData.maeRevealedOwner[(int)eTeam];
        }

        public virtual TribeType getRevealedOwnerTribe(TeamType eTeam)
        {
            return (eTeam == TeamType.NONE) ? getOwnerTribe() : mpCurrentData.maeRevealedOwnerTribe[(int)eTeam];
        }

        public virtual TeamType getRevealedTeam(TeamType eTeam)
        {
            // The team comes from the remembered owner through that player, so it follows the
            // snapshot.
            PlayerType eOwner = getRevealedOwner(eTeam);
            return (eOwner != PlayerType.NONE) ? game().player(eOwner).getTeam() : TeamType.NONE;
        }

        /// <summary>
        /// A team takes in the tile's current state only while it sees it, unless forced, as on
        /// first reveal; under fog it keeps what it last saw.
        /// </summary>
        protected virtual void updateRevealed(TeamType eTeam, bool bForce)
        {
            // No snapshot for NONE, for a team that has not revealed the tile, or for one that
            // does not see it unless forced.
            if (eTeam == TeamType.NONE || (!bForce && !isVisible(eTeam)) || !isRevealed(eTeam))
            {
                return;
            }

            int iTeam = (int)eTeam;

            // Each field is compared first, so updateLastData runs only for fields that really
            // differ.
            if (mpCurrentData.maeRevealedTerrain[iTeam] != getTerrain())
            {
                updateLastData(DirtyType.maeRevealedTerrain, mpCurrentData.maeRevealedTerrain, ref mpLastUpdateData.maeRevealedTerrain);
                mpCurrentData.maeRevealedTerrain[iTeam] = getTerrain();
            }
            if (mpCurrentData.maeRevealedVegetation[iTeam] != getVegetation())
            {
                updateLastData(DirtyType.maeRevealedVegetation, mpCurrentData.maeRevealedVegetation, ref mpLastUpdateData.maeRevealedVegetation);
                mpCurrentData.maeRevealedVegetation[iTeam] = getVegetation();
            }
            if (mpCurrentData.maeRevealedImprovement[iTeam] != getImprovement())
            {
                updateLastData(DirtyType.maeRevealedImprovement, mpCurrentData.maeRevealedImprovement, ref mpLastUpdateData.maeRevealedImprovement);
                mpCurrentData.maeRevealedImprovement[iTeam] = getImprovement();
            }
            if (mpCurrentData.maiRevealedCityID[iTeam] != getCityID())
            {
                updateLastData(DirtyType.maiRevealedCityID, mpCurrentData.maiRevealedCityID, ref mpLastUpdateData.maiRevealedCityID);
                mpCurrentData.maiRevealedCityID[iTeam] = (short)getCityID();
            }

            // The bForce flag is passed on, so a forced reveal also records owner, tribe and
            // territory.
            updateRevealedOwner(eTeam, bForce);
            updateRevealedOwnerTribe(eTeam, bForce);
            updateRevealedCityTerritory(eTeam, bForce);
        }

        protected virtual void updateRevealedVisible()
        {
            // Guards the load path, which sets fields before the game or the revealed arrays
            // exist.
            if (game() == null || mpCurrentData.mabRevealed == null)
            {
                return;
            }

            for (TeamType eLoopTeam = 0; eLoopTeam < game().getNumTeams(); eLoopTeam++)
            {
                updateRevealed(eLoopTeam, false);
            }
        }

        protected virtual void updateRevealedOwner(TeamType eTeam, bool bForce)
        {
            // The owner is recorded only while the team sees the tile or when forced.
            if ((isVisible(eTeam) || bForce) && getRevealedOwner(eTeam) != getOwner())
            {
                updateLastData(DirtyType.maeRevealedOwner, mpCurrentData.maeRevealedOwner, ref mpLastUpdateData.maeRevealedOwner);
                mpCurrentData.maeRevealedOwner[(int)eTeam] = getOwner();
            }
        }

        protected virtual void updateRevealedOwnerTribe(TeamType eTeam, bool bForce)
        {
            if ((isVisible(eTeam) || bForce) && getRevealedOwnerTribe(eTeam) != getOwnerTribe())
            {
                updateLastData(DirtyType.maeRevealedOwnerTribe, mpCurrentData.maeRevealedOwnerTribe, ref mpLastUpdateData.maeRevealedOwnerTribe);
                mpCurrentData.maeRevealedOwnerTribe[(int)eTeam] = getOwnerTribe();
            }
        }

        public virtual void updateRevealedOwners()
        {
            for (TeamType eLoopTeam = 0; eLoopTeam < game().getNumTeams(); eLoopTeam++)
            {
                updateRevealedOwner(eLoopTeam, false);
            }
        }

        public virtual void updateRevealedOwnerTribes()
        {
            for (TeamType eLoopTeam = 0; eLoopTeam < game().getNumTeams(); eLoopTeam++)
            {
                updateRevealedOwnerTribe(eLoopTeam, false);
            }
        }

        /// <summary>
        /// Reveals the tile to a team, which then remembers it as it is now, and meets the
        /// owner's team if it sees the tile.
        /// </summary>
        public virtual void makeRevealed(TeamType eTeam, PlayerType ePlayer)
        {
            if (eTeam == TeamType.NONE)
            {
                return;
            }

            // The flag comes first, because updateRevealed ignores teams that have not revealed
            // the tile.
            loadRevealed(eTeam, true);
            updateRevealed(eTeam, true);
            updateContacts(eTeam, ePlayer);
        }

        /// <summary>
        /// Reveals to eTeam every tile this one can view within iRange.
        /// </summary>
        public virtual void doTileReveal(TeamType eTeam, PlayerType ePlayer, int iRange, bool bForReveal)
        {
            using (var pViewTilesScope = CollectionCache.GetListScoped<int>())
            {
                // bForReveal selects the reveal form of getViewTiles.
                getViewTiles(iRange, bForReveal, pViewTilesScope.Value);
                foreach (int iTileID in pViewTilesScope.Value)
                {
                    game().tile(iTileID).makeRevealed(eTeam, ePlayer);
                }
            }
        }

        protected virtual void updateContacts(TeamType eTeam, PlayerType ePlayer)
        {
            // Contact only with a player-owned tile of another team that eTeam sees now.
            if (hasOwner() && getTeam() != eTeam && isVisible(eTeam))
            {
                game().doTeamContact(eTeam, getTeam(), this, ePlayer, true);
            }
        }

        //
        // IMPROVEMENT
        //

        public virtual ImprovementType getImprovement()
        {
            return mpCurrentData.meImprovement;
        }

        public virtual bool hasImprovement()
        {
            return getImprovement() != ImprovementType.NONE;
        }

        public virtual InfoImprovement improvement()
        {
            return infos().improvement(getImprovement());
        }

        public virtual int getImprovementBuildTurnsLeft()
        {
            return mpCurrentData.miImprovementBuildTurnsLeft;
        }

        public virtual int getImprovementBuildTurnsOriginal()
        {
            return mpCurrentData.miImprovementBuildTurnsOriginal;
        }

        public virtual int getImprovementDevelopTurns()
        {
            return mpCurrentData.miImprovementDevelopTurns;
        }

        public virtual int getImprovementUnitTurns()
        {
            return mpCurrentData.miImprovementUnitTurns;
        }

        public virtual bool hasImprovementFinished()
        {
            // An improvement is finished exactly when its turns left are 0; above 0 it is under
            // construction.
            return hasImprovement() && getImprovementBuildTurnsLeft() == 0;
        }

        public virtual bool hasImprovementUnfinished()
        {
            return hasImprovement() && getImprovementBuildTurnsLeft() > 0;
        }

        public virtual ImprovementType getImprovementFinished()
        {
            return hasImprovementFinished() ? getImprovement() : ImprovementType.NONE;
        }

        public virtual bool hasImprovementRural()
        {
            // Rural means finished and not flagged urban.
            return hasImprovementFinished() && !improvement().mbUrban;
        }

        public virtual bool isBonusImprovement(TeamType eTeam)
        {
            // Judged from the team's remembered improvement, not the real one.
            return hasRevealedImprovement(eTeam) && revealedImprovement(eTeam).meBonus != BonusType.NONE;
        }

        /// <summary>
        /// Only the owner's team is told how many turns remain before the improvement's next
        /// unit.
        /// </summary>
        public virtual bool skipImprovementUnitTurns(TeamType eTeam)
        {
            // Turns are skipped for unfinished improvements and for every team but the owner's.
            return !hasImprovementFinished() || getTeam() != eTeam;
        }

        /// <summary>
        /// Adds (+1) or removes (-1) the finished improvement from its territory city's and
        /// owner's counts. It is paired around every change of improvement, owner or city.
        /// </summary>
        protected virtual void changeImprovement(int iChange)
        {
            ImprovementType eImprovement = getImprovementFinished();
            // Only a finished, unpillaged improvement counts, so the +1 and -1 calls must surround
            // every change of either state.
            if (eImprovement == ImprovementType.NONE || isPillaged())
            {
                return;
            }

            City pCityTerritory = cityTerritory();
            if (pCityTerritory != null)
            {
                pCityTerritory.changeImprovementCount(eImprovement, iChange);
            }
            if (hasOwner())
            {
                owner().changeImprovementCount(eImprovement, iChange);
            }
        }

        public virtual void setImprovementFinished(ImprovementType eImprovement)
        {
            // Returns only when the same improvement is already finished. An unfinished one of the
            // same type still resets and becomes finished.
            if (getImprovement() == eImprovement && getImprovementBuildTurnsLeft() == 0)
            {
                return;
            }

            // The old improvement is taken out of the counts before the fields are replaced.
            changeImprovement(-1);

            updateLastData(DirtyType.meImprovement, mpCurrentData.meImprovement, ref mpLastUpdateData.meImprovement);
            mpCurrentData.meImprovement = eImprovement;
            updateLastData(DirtyType.miImprovementBuildTurnsLeft, mpCurrentData.miImprovementBuildTurnsLeft, ref mpLastUpdateData.miImprovementBuildTurnsLeft);
            mpCurrentData.miImprovementBuildTurnsLeft = 0;
            updateLastData(DirtyType.miImprovementBuildTurnsOriginal, mpCurrentData.miImprovementBuildTurnsOriginal, ref mpLastUpdateData.miImprovementBuildTurnsOriginal);
            mpCurrentData.miImprovementBuildTurnsOriginal = 0;
            updateLastData(DirtyType.miImprovementDevelopTurns, mpCurrentData.miImprovementDevelopTurns, ref mpLastUpdateData.miImprovementDevelopTurns);
            mpCurrentData.miImprovementDevelopTurns = 0;
            updateLastData(DirtyType.miImprovementUnitTurns, mpCurrentData.miImprovementUnitTurns, ref mpLastUpdateData.miImprovementUnitTurns);
            mpCurrentData.miImprovementUnitTurns = 0;
            updateLastData(DirtyType.mbPillaged, mpCurrentData.mbPillaged, ref mpLastUpdateData.mbPillaged);
            // Placing or removing an improvement also clears pillage, and the build, develop and
            // unit turns start again from 0.
            mpCurrentData.mbPillaged = false;

            // The new improvement counts at once, because it is finished and unpillaged.
            changeImprovement(1);

            updateRevealedVisible();
        }

        public virtual void clearImprovement()
        {
            setImprovementFinished(ImprovementType.NONE);
        }

        /// <summary>
        /// Starts an improvement that needs iBuildTurns more turns; 0 places it finished and NONE
        /// removes it.
        /// </summary>
        public virtual void setImprovement(ImprovementType eImprovement, int iBuildTurns = 0)
        {
            setImprovementFinished(eImprovement);

            if (eImprovement != ImprovementType.NONE && iBuildTurns > 0)
            {
                // setImprovementFinished has just counted it as finished. It is taken out again
                // before the turns are set, since getImprovementFinished would then return NONE
                // and the -1 would not match.
                changeImprovement(-1);
                updateLastData(DirtyType.miImprovementBuildTurnsLeft, mpCurrentData.miImprovementBuildTurnsLeft, ref mpLastUpdateData.miImprovementBuildTurnsLeft);
                mpCurrentData.miImprovementBuildTurnsLeft = iBuildTurns;
                updateLastData(DirtyType.miImprovementBuildTurnsOriginal, mpCurrentData.miImprovementBuildTurnsOriginal, ref mpLastUpdateData.miImprovementBuildTurnsOriginal);
                mpCurrentData.miImprovementBuildTurnsOriginal = iBuildTurns;
            }
        }

        /// <summary>
        /// A pillaged improvement stops counting for its city and owner until it is repaired.
        /// </summary>
        public virtual void setPillaged(bool bPillaged)
        {
            if (isPillaged() != bPillaged)
            {
                // Pillaging removes the improvement from the counts and repair puts it back. The
                // -1 is under the old flag and the +1 under the new, so only the unpillaged side
                // counts.
                changeImprovement(-1);
                updateLastData(DirtyType.mbPillaged, mpCurrentData.mbPillaged, ref mpLastUpdateData.mbPillaged);
                mpCurrentData.mbPillaged = bPillaged;
                changeImprovement(1);
            }
        }

        public virtual void doImprovementBonus(TextBuilder pText, Unit pUnit, PlayerType ePlayer)
        {
            // Pays the improvement's bonus to ePlayer, with this tile passed as data3. Without an
            // improvement, a player or a bonus, nothing happens.
            if (hasImprovement() && ePlayer != PlayerType.NONE && improvement().meBonus != BonusType.NONE)
            {
                game().player(ePlayer).doBonus(improvement().meBonus, pText, data3: this);
            }
        }

        /// <summary>
        /// An improvement can develop when its info gives development turns and it stands in a
        /// city's territory, unpillaged.
        /// </summary>
        public virtual bool canDevelopImprovement(ImprovementType eImprovement)
        {
            // Nothing develops when there is no improvement, when the tile is pillaged, or outside
            // a territory.
            if (eImprovement == ImprovementType.NONE || isPillaged() || !hasCityTerritory())
            {
                return false;
            }

            return infos().improvement(eImprovement).miDevelopTurns > 0;
        }

        public virtual int countUnitsImproving(Unit pIgnoreUnit)
        {
            int iCount = 0;

            using (var pUnitsScope = CollectionCache.GetListScoped<int>())
            {
                getAliveUnits(pUnitsScope.Value);
                foreach (int iUnitID in pUnitsScope.Value)
                {
                    Unit pUnit = game().unit(iUnitID);
                    // Counts workers only, leaving out pIgnoreUnit; non-worker units are not
                    // counted.
                    if (pUnit != pIgnoreUnit && pUnit.isWorker())
                    {
                        iCount++;
                    }
                }
            }

            return iCount;
        }

        /// <summary>
        /// Turns left on the unfinished improvement with every worker on the tile building: 5
        /// turns left and 2 workers give 3.
        /// </summary>
        public virtual int calculateUnitImprovementBuildTurns()
        {
            // At least one worker is assumed, so the result is a rounded-up division: 5 turns and
            // no workers give 5, and 4 turns and 3 workers give 2.
            int iWorkers = System.Math.Max(1, countUnitsImproving(null));
            return (getImprovementBuildTurnsLeft() + iWorkers - 1) / iWorkers;
        }

        public virtual bool isPillaged()
        {
            return mpCurrentData.mbPillaged;
        }

        //
        // HARVEST, SPECIALIST, RELIGION
        //

        public virtual bool isHarvested()
        {
            // True only in the turn the tile was harvested; a new owner clears it.
            return mpCurrentData.miHarvestTurn == game().getTurn();
        }

        protected virtual void clearHarvestTurn()
        {
            if (mpCurrentData.miHarvestTurn != -1)
            {
                updateLastData(DirtyType.miHarvestTurn, mpCurrentData.miHarvestTurn, ref mpLastUpdateData.miHarvestTurn);
                mpCurrentData.miHarvestTurn = -1;
            }
        }

        /// <summary>
        /// A resource can be harvested once a turn; bTestTurn false skips that limit.
        /// </summary>
        public virtual bool canHarvestTile(bool bTestTurn)
        {
            // No resource, or a pillaged tile, can never be harvested.
            if (!hasResource() || isPillaged())
            {
                return false;
            }

            return !bTestTurn || !isHarvested();
        }

        public virtual SpecialistType getSpecialist()
        {
            return mpCurrentData.meSpecialist;
        }

        public virtual bool hasSpecialist()
        {
            return getSpecialist() != SpecialistType.NONE;
        }

        public virtual SpecialistClassType getSpecialistClass()
        {
            // The class comes from the specialist's info; no specialist gives NONE.
            return hasSpecialist() ? infos().specialist(getSpecialist()).meClass : SpecialistClassType.NONE;
        }

        public virtual bool isReligion(ReligionType eReligion)
        {
            return mpCurrentData.mabReligion[(int)eReligion];
        }

        public virtual bool hasReligion()
        {
            // Stops at the first religion present; a tile with none gives false.
            for (ReligionType eLoopReligion = 0; eLoopReligion < infos().religionsNum(); eLoopReligion++)
            {
                if (isReligion(eLoopReligion))
                {
                    return true;
                }
            }
            return false;
        }

        //
        // UNITS
        //

        /// <summary>
        /// An attack into pTargetTile is flanked when another unit of the attacker's team that
        /// can do damage stands next to the target on a different tile.
        /// </summary>
        public virtual bool flankingAttack(Unit pUnit, Tile pTargetTile)
        {
            using (var pUnitsScope = CollectionCache.GetListScoped<int>())
            {
                for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
                {
                    // The attacker's own tile does not count; the search covers the target's other
                    // neighbours.
                    Tile pAdjacentTile = pTargetTile.tileAdjacent(eDirection, false);
                    if (pAdjacentTile == null || pAdjacentTile == this)
                    {
                        continue;
                    }

                    pUnitsScope.Value.Clear();
                    pAdjacentTile.getAliveUnits(pUnitsScope.Value);
                    foreach (int iUnitID in pUnitsScope.Value)
                    {
                        Unit pOtherUnit = game().unit(iUnitID);
                        // The flanker must be another unit of the attacker's team that can deal
                        // damage.
                        if (pOtherUnit != pUnit && pOtherUnit.getTeam() == pUnit.getTeam() && pOtherUnit.canDamage())
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when a neighbouring tile holds another unit of the same type and team.
        /// </summary>
        public virtual bool adjacentTileFriendUnitSame(Unit pUnit)
        {
            using (var pUnitsScope = CollectionCache.GetListScoped<int>())
            {
                for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
                {
                    Tile pAdjacentTile = tileAdjacent(eDirection, false);
                    if (pAdjacentTile == null)
                    {
                        continue;
                    }

                    pUnitsScope.Value.Clear();
                    pAdjacentTile.getAliveUnits(pUnitsScope.Value);
                    foreach (int iUnitID in pUnitsScope.Value)
                    {
                        Unit pOtherUnit = game().unit(iUnitID);
                        // Matches by unit type as well as team; the unit itself is left out.
                        if (pOtherUnit != pUnit && pOtherUnit.getTeam() == pUnit.getTeam() && pOtherUnit.getType() == pUnit.getType())
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The tile gives XP to eUnit when a player of that team has revealed it and it is a
        /// city, or has an improvement granting XP to one of the unit's traits.
        /// </summary>
        public virtual bool isRevealedXP(UnitType eUnit, PlayerType ePlayer, Tile pOriginalTile)
        {
            if (!isRevealed(ePlayer))
            {
                return false;
            }

            // With no original tile given, this tile is used.
            UnitXPTileData data = new UnitXPTileData { eUnit = eUnit, pOriginalTile = pOriginalTile ?? this };
            return isUnitXPTile(ref data);
        }

        //
        // TRADE
        //

        /// <summary>
        /// Trade passes a passable tile that is unowned or held by someone at peace with eTeam.
        /// </summary>
        protected virtual bool isTradeConnectionPossible(TeamType eTeam)
        {
            // A tile that cannot be passed carries no trade, owned or not.
            if (impassable())
            {
                return false;
            }
            if (!hasOwner() && !hasOwnerTribe())
            {
                return true;
            }

            return game().isPeace(getTeam(), getOwnerTribe(), eTeam, TribeType.NONE);
        }

        /// <summary>
        /// The id of the trade network this tile is on for eTeam, as the game's solver last
        /// built it; -1 when it is on none.
        /// </summary>
        public virtual int getTradeNetwork(TeamType eTeam)
        {
            return game().tradeNetworkSolver().getTradeNetwork(eTeam, getID());
        }

        public virtual bool onTradeNetwork(TeamType eTeam, int iTradeNetwork)
        {
            // -1 means no network and never matches, even when the tile's own value is -1.
            return iTradeNetwork != -1 && getTradeNetwork(eTeam) == iTradeNetwork;
        }

        /// <summary>
        /// Whether this tile is on the same trade network as ePlayer's capital.
        /// </summary>
        public virtual bool tradeNetworkTest(PlayerType ePlayer)
        {
            Player pPlayer = game().player(ePlayer);
            // A player with no capital is never on a capital network.
            City pCapital = game().city(pPlayer.getCapitalCityID());
            if (pCapital == null)
            {
                return false;
            }

            return onTradeNetwork(pPlayer.getTeam(), pCapital.getTradeNetwork());
        }

        //
        // YIELDS
        //

        /// <summary>
        /// What the tile yields of eYield with eImprovement and eSpecialist on it: their own
        /// output, the resource's when the improvement works it, and the adjacency bonus inside
        /// a territory.
        /// </summary>
        public virtual int yieldOutputModified(ImprovementType eImprovement, SpecialistType eSpecialist, YieldType eYield)
        {
            int iOutput = 0;

            if (eImprovement != ImprovementType.NONE)
            {
                // The improvement's own output comes first. A resource adds its output only when
                // the improvement is valid for it.
                iOutput += infos().improvement(eImprovement).maiYieldOutput[(int)eYield];

                if (hasResource() && infos().Helpers.isImprovementResourceValid(eImprovement, getResource()))
                {
                    iOutput += infos().resource(getResource()).maiYieldOutput[(int)eYield];
                }

                if (hasCityTerritory())
                {
                    // The adjacency bonus counts neighbours of the territory city's team, not of
                    // the tile's owner.
                    iOutput += yieldModifiedAdjacent(eImprovement, eYield, cityTerritory().getTeam());
                }
            }

            if (eSpecialist != SpecialistType.NONE)
            {
                iOutput += infos().specialist(eSpecialist).maiYieldOutput[(int)eYield];
            }

            return iOutput;
        }

        /// <summary>
        /// The bonus eImprovement gets from each neighbouring finished, unpillaged improvement of
        /// the same class on eTeam's tiles; two such neighbours give twice the class bonus.
        /// </summary>
        public virtual int yieldModifiedAdjacent(ImprovementType eImprovement, YieldType eYield, TeamType eTeam)
        {
            // Improvements without a class get no adjacency bonus.
            ImprovementClassType eClass = infos().improvement(eImprovement).meClass;
            if (eClass == ImprovementClassType.NONE)
            {
                return 0;
            }

            int iCount = 0;
            for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++)
            {
                Tile pAdjacentTile = tileAdjacent(eDirection, false);
                if (pAdjacentTile != null && pAdjacentTile.getTeam() == eTeam && !pAdjacentTile.isPillaged())
                {
                    ImprovementType eAdjacentImprovement = pAdjacentTile.getImprovementFinished();
                    if (eAdjacentImprovement != ImprovementType.NONE && infos().improvement(eAdjacentImprovement).meClass == eClass)
                    {
                        iCount++;
                    }
                }
            }

            // With three matching neighbours and a class yield of 2, the result is 6; an unowned
            // or pillaged neighbour adds nothing.
            return iCount * infos().improvement(eImprovement).maiAdjacentClassYield[(int)eYield];
        }

        /// <summary>
        /// An improvement may stand on passable ground whose terrain its data allows.
        /// </summary>
        public virtual bool isImprovementValid(ImprovementType eImprovement)
        {
            if (impassable())
            {
                return false;
            }

            bool[] abTerrainValid = infos().improvement(eImprovement).mabTerrainValid;
            // A null table allows every terrain; otherwise the table is indexed by the terrain
            // number.
            return abTerrainValid == null || abTerrainValid[(int)getTerrain()];
        }

        //
        // XML
        //

        /// <summary>
        /// Writes the tile as a map file "Tile" element, in the form TileData.readXml reads.
        /// </summary>
        public virtual void writeXML(System.Xml.XmlWriter pWriter)
        {
            pWriter.WriteStartElement("Tile");
            pWriter.WriteAttributeString("ID", getID().ToString());

            // Writes the info's mzType string, not the numeric index. Attributes with the value
            // NONE are skipped.
            void writeType(string zName, int iIndex, InfoBase pInfo)
            {
                if (iIndex != -1)
                {
                    pWriter.WriteAttributeString(zName, pInfo.mzType);
                }
            }

            writeType("Terrain", (int)getTerrain(), (getTerrain() != TerrainType.NONE) ? terrain() : null);
            writeType("Height", (int)getHeight(), (getHeight() != HeightType.NONE) ? height() : null);
            writeType("Vegetation", (int)getVegetation(), hasVegetation() ? vegetation() : null);
            writeType("Resource", (int)getResource(), hasResource() ? infos().resource(getResource()) : null);
            writeType("Improvement", (int)getImprovement(), hasImprovement() ? improvement() : null);
            writeType("TribeSite", (int)getTribeSite(), isTribeSite() ? infos().tribe(getTribeSite()) : null);
            writeType("NationSite", (int)getNationSite(), (getNationSite() != NationType.NONE) ? infos().nation(getNationSite()) : null);
            writeType("TerrainStamp", (int)getTerrainStamp(), (getTerrainStamp() != TerrainStampType.NONE) ? infos().terrainStamp(getTerrainStamp()) : null);

            // Plain values are written only when set, so an untouched tile gives a short element.
            if (getTerrainStampTileID() != -1)
            {
                pWriter.WriteAttributeString("TerrainStampTileID", getTerrainStampTileID().ToString());
            }
            if (isCitySiteAny())
            {
                // The city site and rivers are written by their enum names.
                pWriter.WriteAttributeString("CitySite", getCitySite().ToString());
            }
            if (mpCurrentData.meRiverW != RotationType.NONE)
            {
                pWriter.WriteAttributeString("RiverW", mpCurrentData.meRiverW.ToString());
            }
            if (mpCurrentData.meRiverSW != RotationType.NONE)
            {
                pWriter.WriteAttributeString("RiverSW", mpCurrentData.meRiverSW.ToString());
            }
            if (mpCurrentData.meRiverSE != RotationType.NONE)
            {
                pWriter.WriteAttributeString("RiverSE", mpCurrentData.meRiverSE.ToString());
            }
            if (isRoad())
            {
                pWriter.WriteAttributeString("Road", "true");
            }
            if (isBoundary())
            {
                pWriter.WriteAttributeString("Boundary", "true");
            }
            // Empty strings are skipped, matching the empty default that loadTileData stores.
            if (!string.IsNullOrEmpty(mpCurrentData.mzMetadata))
            {
                pWriter.WriteAttributeString("Metadata", mpCurrentData.mzMetadata);
            }
            if (!string.IsNullOrEmpty(getMapElementName()))
            {
                pWriter.WriteAttributeString("ElementNameText", getMapElementName());
            }

            pWriter.WriteEndElement();
        }

        public virtual void readXML(System.Xml.XmlNode pNode)
        {
            // Parsing goes through TileData and loadTileData, the same path map data takes, so no
            // city or team side effects run.
            TileData pData = new TileData(getID());
            pData.readXml(infos(), pNode);
            loadTileData(pData);
        }
    }
}
