namespace WelmeZa.GameCore {

  using System.Collections.Generic;
  using System;
  using System.Linq;

  using Ixretec.SystemCore;
  using Ixretec.SystemCoreSerialize;

  using WelmeZa.ClientCore;

  using static GlobalDefines;

  public partial class Tile : GameCoreObject {

    /// <summary>
    /// This decides whether a road piece is drawn towards eEdge. The answer is purely visual and
    /// deterministic, and it does not affect trade connectivity.
    /// </summary>
    public virtual bool shouldDrawRoadConnection(DirectionType eEdge) {
      if (!isRoad()) { return false; } // only draw roads if there is a road here
      if (isRiver(eEdge)) { return true; } // always link with a river


      // A null result means there is nothing to connect to, so no road is drawn on that edge.
      Tile pAdjacent = tileAdjacent(eEdge, true); // we know we've already checked edge zero for river
      if (pAdjacent == null) { return false; } // b'more it's impassable
      if (pAdjacent.isRoad()) { return true; } // always connect to a road
      if (pAdjacent.hasCity()) { return true; }

      // trade network has to have connectivity and just go both directions
      // connect only inside territories
      if (pAdjacent.isUrban() || pAdjacent.isFreshWater() || (pAdjacent.isSaltWater() && infos().Globals.ROADS_CONNECT_SALT_WATER_NETWORK == 1)) {

        using ReleasePool<List<int>>.AcquireScope pooled = CollectionCache.GetListScoped<int>();
        List<int> aiTiles = pooled.Value;

        aiTiles.Add(pAdjacent.getID());

        int iArea = pAdjacent.getArea();
        bool bUrban = pAdjacent.isUrban();
        bool bWater = pAdjacent.isWater();

        // we know the current tile and adjacent tile are passable 
        // and match territory and urban so can assume first two adjacent tiles work
        for (int iTile = 1; iTile <= 3; iTile++) {
          DirectionType eEdgeTile = infos().utils().wrapDirection(eEdge, iTile);
          Tile pIter = tileAdjacent(eEdgeTile, false);
          if (pIter == null) { break; } // b'more?
          if (pIter.getArea() != iArea) { break; } // need to match on area
          if (pIter.isUrban() != bUrban) { break; } // need to match on urban
          if (pIter.isWater() != bWater) { break; } // has to match water or not
          // Returning false here hands the drawing over to the edge that does not share the city.
          if (pIter.hasCity()) { return false; } // one of these is the shared city edge, let the non-shared edge draw it
          if (pIter.isRoad()) { return false; } // same reason as above, two of the other edges will see a common tile with the road, if it is a road it should win lexicographical ordering

          aiTiles.Add(pIter.getID());
        }
        // This walks the other way, up to four steps, with the same stop rules, so both sides of
        // the adjacent edge are gathered.
        for (int iTile = -1; iTile >= -4; iTile--) {
          DirectionType eEdgeTile = infos().utils().wrapDirection(eEdge, iTile);
          Tile pIter = tileAdjacent(eEdgeTile, false);
          if (pIter == null) { break; } // b'more
          if (pIter.getArea() != iArea) { break; } // need to match on area
          if (pIter.isUrban() != bUrban) { break; } // need to match on urban
          if (pIter.isWater() != bWater) { break; } // has to match water or not
          if (pIter.hasCity()) { return false; } // one of these is the shared city edge, let the non-shared edge draw it
          if (pIter.isRoad()) { return false; } // same reason as above, two of the other edges will see a common tile with the road, if it is a road it should win lexicographical ordering

          aiTiles.Add(pIter.getID());
        }

        // Sorting makes the candidate list identical whichever road tile builds it, so the random
        // pick below lands on the same entry for the same set of IDs.
        aiTiles.Sort(); // make it so the edges are in a canonical order

        // just use an arbitrary number shared between tiles gets us a deterministic choice between those two
        RandomStruct eRand = new RandomStruct(this.getID());

        // find the connection for the two tiles
        // do it in a canonical order since we ensured the list is sorted
        if (aiTiles[eRand.Next(aiTiles.Count)] == pAdjacent.getID()) {
          return true;
        } 
      }

      return false;
    }

    /// <summary>
    /// This is true if either side of the edge accepts the road link, so a link valid from one side
    /// counts for both. The inner call passes bCheckAdjacent false, which stops it from recursing
    /// back.
    /// </summary>
    public virtual bool isRoadConnectionValid(TeamType eTeam, DirectionType eEdge, bool bCheckAdjacent = true, bool bAfterAddRoad = false) {
      using UnityProfileScope profile = new UnityProfileScope("Tile.isRoadConnectionValid");
      Tile pAdjacent = tileAdjacent(eEdge, true);

      if (bCheckAdjacent) {
        if (pAdjacent != null) {
          // if that direction from this side is connecting
          // this tile connects in that direction getting to that tile
          if (pAdjacent.isRoadConnectionValid(eTeam, infos().utils().directionOpposite(eEdge), false)) {
            return true;
          }
        }
      }

      // integrating units and buildings checks here prevents logic with setting roads
      if (!isTradeConnectionPossible(eTeam)) { return false; }  

      if (isFreshWater()) { return true; }
      if (isTradeNetworkUrban(eTeam)) { return true; }

      // With bAfterAddRoad set, a tile that has no road yet is judged as if a road were already
      // there, provided its terrain allows roads and it is passable.
      if ((isRoad()) || (bAfterAddRoad && !impassable() && terrain().mbRoadValid)) {

        // At the map edge there is no neighbour to reject the link, so the road counts as
        // connecting.
        if (pAdjacent == null) { return true; }

        // this also prevents connecting in strange cases
        // ocean -> ocean | salt water, salt water -> ocean but not salt water -> salt water
        if (infos().Globals.ROADS_CONNECT_SALT_WATER_NETWORK == 1 || !pAdjacent.isSaltWater()) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// An urban tile only joins the trade network for a team that is at peace with the owner of its
    /// city territory.
    /// </summary>
    protected virtual bool isTradeNetworkUrban(TeamType eTeam) {
      if (!isUrban()) { return false; }
      if (!hasCityTerritory()) { return false; }
      if (!game().isPeace(eTeam, TribeType.NONE, cityTerritory().getTeam(), cityTerritory().getTribe())) { return false; }
      return true;
    }

    /// <summary>
    /// This uses the same two-sided rule as roads: either side accepting the edge makes it connect.
    /// Being next to a tribe site the team is not at peace with blocks only this tile's side.
    /// </summary>
    public virtual bool isWaterConnectionValid(TeamType eTeam, DirectionType eEdge, bool bCheckAdjacent = true) {
      using UnityProfileScope profile = new UnityProfileScope("Tile.isWaterConnectionValid");
      Tile pAdjacent = tileAdjacent(eEdge, true);
     
      if (bCheckAdjacent) {
        if (pAdjacent != null) {
          // if that direction from this side is connecting
          // this tile connects in that direction getting to that tile
          if (pAdjacent.isWaterConnectionValid(eTeam, infos().utils().directionOpposite(eEdge), false)) {
            return true;
          }
        }
      }

      // integrating units and buildings checks here prevents logic with setting roads
      if (!isTradeConnectionPossible(eTeam)) { return false; }

      if (pAdjacent != null) {
        if(pAdjacent.hasTribeImprovement() && pAdjacent.isTribeSite()) {
          if (!game().isPeace(eTeam, TribeType.NONE, TeamType.NONE, pAdjacent.getTribeSite())) {
            return false;
          }
        }
      }

      return isWaterTradeEdge(eTeam, eEdge);
    }

    /// <summary>
    /// Water tiles, friendly urban tiles and river edges carry water trade. Any other tile does
    /// not.
    /// </summary>
    protected virtual bool isWaterTradeEdge(TeamType eTeam, DirectionType eEdge) {
      if (isWater()) { return true; }
      if (isTradeNetworkUrban(eTeam)) { return true; }
      if (isRiver(eEdge)) { return true; }
      return false;
    }

    // allow for different roads to connected through points that aren't connected via roads
    // but you can still cross at, e.g., if two road tiles are pointed toward each other
    // but there is still a different edge they could connect through
    // e.g., two road tiles that are stacked on top of eachother
    public virtual bool areEdgesConnecting(TeamType eTeam, DirectionType eEdge, Tile pOtherTile, DirectionType eOtherEdge, bool bRoad) {
      using UnityProfileScope profile = new UnityProfileScope("Tile.areEdgesConnecting");

      // When both edges belong to this tile, the question reduces to whether they connect inside
      // this tile.
      if (pOtherTile == this) { return areEdgesConnecting(eTeam, eEdge, eOtherEdge, bRoad);  }

      // this tile connects in that direction getting to that tile
      Tile pAdjacent = tileAdjacent(eEdge, true);
      // When the other tile is the direct neighbour across eEdge, the check moves to that tile,
      // comparing its edge with the edge it shares with this one.
      if(pAdjacent == pOtherTile) {
        return pOtherTile.areEdgesConnecting(eTeam, eOtherEdge, infos().utils().directionOpposite(eEdge), bRoad);
      }

      // that tile connects back to the other tile in other direction and that tile arrives in other
      Tile pOtherAdjacent = pOtherTile.tileAdjacent(eOtherEdge, true);
      if(pOtherAdjacent == this) {
        return areEdgesConnecting(eTeam, eEdge, infos().utils().directionOpposite(eOtherEdge), bRoad);
      }

      // both those passable tiles lead to the same tile from outside point of view
      if(pAdjacent != null && pAdjacent == pOtherAdjacent) {
        // instead of checking pass channel, check connection channel
        return pAdjacent.areEdgesConnecting(eTeam, infos().utils().directionOpposite(eEdge), infos().utils().directionOpposite(eOtherEdge), bRoad);
      }

      return false;
    }

    protected virtual bool areEdgesConnecting(TeamType eTeam, DirectionType eEdge, DirectionType eOtherEdge, bool bRoad) {
      using UnityProfileScope profile = new UnityProfileScope("Tile.areEdgesConnecting");

      // connect if the two edges are next to each other (we know this tile is passable channel)
      // this logic will get repeated on the other side of the edge to validate for both of the tile sides
      if(infos().utils().wrapDirection(eEdge, 1) == eOtherEdge) { return true; }
      if(infos().utils().wrapDirection(eEdge, -1) == eOtherEdge) { return true; }

      if (isTradeConnectionPossible(eTeam)) {
        if (bRoad) {
          if (isRoad()) { return true; }
        } else { 
          if (isWater()) { return true; } // blocking passability does not prevent connecting
        }
      }
      return false;
    }

    /// <summary>
    /// Road and water are tested separately. A connection needs the same channel to be both
    /// geometrically connected and valid on both sides, and mixing a road side with a water side
    /// does not count.
    /// </summary>
    public virtual bool isEdgeConnection(TeamType eTeam, DirectionType eEdge, Tile pOtherTile, DirectionType eOtherEdge) {
      using UnityProfileScope profile = new UnityProfileScope("Tile.isEdgeConnection");

      if (areEdgesConnecting(eTeam, eEdge, pOtherTile, eOtherEdge, true)) {
        if (isRoadConnectionValid(eTeam, eEdge) && pOtherTile.isRoadConnectionValid(eTeam, eOtherEdge)) {
          return true;
        }
      }

      if(areEdgesConnecting(eTeam, eEdge, pOtherTile, eOtherEdge, false)) {
        if (isWaterConnectionValid(eTeam, eEdge) && pOtherTile.isWaterConnectionValid(eTeam, eOtherEdge)) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// This holds every unit ID on the tile, including dead units. Callers that care about living
    /// units should use getAliveUnits.
    /// </summary>
    protected virtual SetList<int> getUnits() {
      return (mpCurrentData.msiUnits);
    }

    /// <summary>
    /// This appends to aiUnits without clearing it first. IDs that the game no longer resolves, and
    /// dead units, are skipped.
    /// </summary>
    public virtual void getAliveUnits(List<int> aiUnits) {

      foreach (int iUnit in getUnits()) {
        Unit pUnit = game().unit(iUnit);
        if (pUnit != null) {
          if (pUnit.isAlive()) {
            aiUnits.Add(iUnit);
          }
        }
      }
    }

    /// <summary>
    /// This counts raw IDs, dead units included, so a true result can still give an empty alive
    /// list.
    /// </summary>
    public virtual bool hasUnit() {
      return (mpCurrentData.msiUnits.Count > 0);
    }

    public virtual bool hasHostileUnit(TeamType eTeam) {
      using ReleasePool<List<int>>.AcquireScope pooled = CollectionCache.GetListScoped<int>();
      List<int> aiUnits = pooled.Value;

      getAliveUnits(aiUnits);

      int iNumUnits = aiUnits.Count;
      for (int iUnit = 0; iUnit < iNumUnits; iUnit++) {
        Unit pUnit = game().unit(aiUnits[iUnit]);

        if (pUnit.isVisibleTo(eTeam)) {
          if (game().isHostileUnit(eTeam, TribeType.NONE, pUnit)) {
            return true;
          }
        }
      }
      return false;
    }

    public virtual bool hasNotHiddenUnit(TeamType eTeam) {
      using ReleasePool<List<int>>.AcquireScope pooled = CollectionCache.GetListScoped<int>();
      List<int> aiUnits = pooled.Value;

      getAliveUnits(aiUnits);

      int iNumUnits = aiUnits.Count;
      for (int iUnit = 0; iUnit < iNumUnits; iUnit++) {
        Unit pUnit = game().unit(aiUnits[iUnit]);

        if (!pUnit.isHiddenFrom(eTeam)) {
          return true;
        }
      }
      return false;
    }

    public virtual bool hasCanDamageUnit() {
      using ReleasePool<List<int>>.AcquireScope pooled = CollectionCache.GetListScoped<int>();
      List<int> aiUnits = pooled.Value;

      getAliveUnits(aiUnits);

      int iNumUnits = aiUnits.Count;
      for (int iUnit = 0; iUnit < iNumUnits; iUnit++) {
        Unit pUnit = game().unit(aiUnits[iUnit]);
        if (pUnit.canDamage()) {
          return true;
        }
      }
      return false;
    }

    public virtual int countTribeUnits(TribeType eTribe) {
      int iCount = 0;

      using ReleasePool<List<int>>.AcquireScope pooled = CollectionCache.GetListScoped<int>();
      List<int> aiUnits = pooled.Value;

      getAliveUnits(aiUnits);

      int iNumUnits = aiUnits.Count;
      for (int iUnit = 0; iUnit < iNumUnits; iUnit++) {
        Unit pUnit = game().unit(aiUnits[iUnit]);

        if (pUnit.getTribe() == eTribe) {
          iCount++;
        }
      }
      return iCount;
    }


    /// <summary>
    /// This sums tribe units over every tile that getTilesInRange returns, which may include this
    /// tile.
    /// </summary>
    public virtual int countTribeUnitsRange(TribeType eTribe, int iRange) {
      int iCount = 0;

      using ReleasePool<List<int>>.AcquireScope pooled = CollectionCache.GetListScoped<int>();
      List<int> aiTiles = pooled.Value;

      getTilesInRange(iRange, aiTiles);

      foreach (int iTile in aiTiles) {
        iCount += game().tile(iTile).countTribeUnits(eTribe);
      }

      return iCount;
    }

    public virtual bool hasPlayerUnit(PlayerType ePlayer) {
      using ReleasePool<List<int>>.AcquireScope pooled = CollectionCache.GetListScoped<int>();
      List<int> aiUnits = pooled.Value;

      getAliveUnits(aiUnits);

      int iNumUnits = aiUnits.Count;
      for (int iUnit = 0; iUnit < iNumUnits; iUnit++) {
        Unit pUnit = game().unit(aiUnits[iUnit]);
        if (pUnit.getPlayer() == ePlayer) {
          return true;
        }
      }
      return false;
    }

    public virtual bool adjacentToHostileUnit(TeamType eTeam, TribeType eTribe, TeamType eTeamVisibility) {
      using UnityProfileScope profile = new UnityProfileScope("Tile.adjacentToHostileUnit");
      for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++) {
        Tile pAdjacent = tileAdjacent(eDirection, false);

        if (pAdjacent != null) {
          // Only tiles matching this one as land or water are counted, so a ship next to a land
          // tile does not count as adjacent.
          if (pAdjacent.isWater() == isWater()) {
            if (pAdjacent.hasUnit()) {
              using ReleasePool<List<int>>.AcquireScope pooled = CollectionCache.GetListScoped<int>();
              List<int> aiUnits = pooled.Value;

              pAdjacent.getAliveUnits(aiUnits);

              int iNumUnits = aiUnits.Count;
              for (int iUnit = 0; iUnit < iNumUnits; iUnit++) {
                Unit pUnit = game().unit(aiUnits[iUnit]);

                if (pUnit.isVisibleTo(eTeamVisibility)) {
                  if (game().isHostileUnit(eTeam, eTribe, pUnit)) {
                    return true;
                  }
                }
              }
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// This reports whether the neighbour in one direction exerts zone of control here. Passing
    /// NONE for both team and tribe means any city or unit with ZOC counts, whether or not it is
    /// hostile.
    /// </summary>
    public virtual bool isDirectionHostileZOC(DirectionType eDirection, Unit pUnit, TeamType eTeam, TribeType eTribe, TeamType eTeamVisibility, bool bIgnoreRiver) {
      Tile pAdjacent = tileAdjacent(eDirection, false);
      if (pAdjacent == null) {
        return false;
      }

      // A neighbour the visibility team cannot currently see never exerts ZOC.
      if (!pAdjacent.isVisible(eTeamVisibility)) { return false; }
      if (!(isWater() == pAdjacent.isWater())) { return false; } // can't go from water to land (vis versa) in zoc checking

      if (!bIgnoreRiver) { // only for planning attack path, since currently you cannot capture a city across a river, no large portion of the map will see a zoc unit at the target city across the river
        if (isRiver(eDirection)) { return false; } // zoc must be transfered only between tiles with the same river edges
      }

      bool bAny = eTeam == TeamType.NONE && eTribe == TribeType.NONE;

      if (pAdjacent.hasCity()) {
        if (isLand()) { // can't ZOC across water even if the city is land, this was causing city on peninsula zoc to extend across water
          if (bAny || pAdjacent.isHostileCity(eTeam, eTribe)) {
            if (pUnit == null || !pUnit.hasIgnoreZOC(this)) {
              // this is needed to allow triggering ambush from a unit attacking a wild city/holy site
              if (!(pAdjacent.city().getTribe() == infos().Globals.ANARCHY_TRIBE)) {
                return true;
              }
            }
          }
        }
      }

      if (pAdjacent.hasUnit()) {
        using ReleasePool<List<int>>.AcquireScope pooled = CollectionCache.GetListScoped<int>();
        List<int> aiUnits = pooled.Value;

        pAdjacent.getAliveUnits(aiUnits);

        int iNumUnits = aiUnits.Count;
        for (int iUnit = 0; iUnit < iNumUnits; iUnit++) {
          Unit pAdjacentUnit = game().unit(aiUnits[iUnit]);

          // A unit that ignores ZOC is still caught by an adjacent unit whose unit trait grants
          // ZOC against its type.
          if (pAdjacentUnit.hasZOC()) {

            if (!pAdjacentUnit.isHiddenFrom(eTeamVisibility)) {
              if (bAny || game().isHostileUnit(eTeam, eTribe, pAdjacentUnit)) {
                if (pUnit == null) {
                  return true;
                }

                if (!pUnit.hasIgnoreZOC(this)) {
                  return true;
                }

                if (pAdjacentUnit.isUnitTraitZOC(pUnit.getType())) {
                  return true;
                }
              }
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// A city tile or an impassable tile is never in hostile ZOC, however many enemies surround it.
    /// </summary>
    public virtual bool isHostileZOC(Unit pUnit, TeamType eTeam, TribeType eTribe, TeamType eTeamVisibility, bool bIgnoreRiver = false) {
      using UnityProfileScope profile = new UnityProfileScope("Tile.isHostileZOC");

      if (impassable()) { return false; }
      if (hasCity()) { return false; }

      for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; eDirection++) {
        if (isDirectionHostileZOC(eDirection, pUnit, eTeam, eTribe, eTeamVisibility, bIgnoreRiver)) {
          return true;
        }
      }

      return false;
    }

    public virtual bool isHostileZOC(Unit pUnit, bool bIgnoreRiver = false) {
      return isHostileZOC(pUnit, pUnit.getTeam(), pUnit.getTribe(), pUnit.getTeam(), bIgnoreRiver);
    }

    public virtual bool canEnterTerritory(UnitType eUnit, PlayerType ePlayerUnit, TribeType eTribeUnit, PlayerType ePlayerTile, TribeType eTribeTile) {
      // Unowned territory is open to everyone.
      if (ePlayerTile == PlayerType.NONE && eTribeTile == TribeType.NONE) { return true; } // don't waste time on bstandard case

      // check city capture disabled case that the unit can just attack through territories
      if (ePlayerUnit != PlayerType.NONE) {
        // If the unit's team can see a capture player here, the tile is treated as belonging to
        // that player. Checking then continues, because other rules below can still refuse entry.
        PlayerType eCapturePlayer = getVisibleCapturePlayer(game().player(ePlayerUnit).getTeam());
        if(eCapturePlayer != PlayerType.NONE) {
          ePlayerTile = eCapturePlayer;
          eTribeTile = TribeType.NONE;
          // don't shortcircuit in case a defendable conquest improvement still prevents advance
        }
      }

      TeamType eTeamUnit = ePlayerUnit != PlayerType.NONE ? game().player(ePlayerUnit).getTeam() : TeamType.NONE;
      TeamType eTeamTile = ePlayerTile != PlayerType.NONE ? game().player(ePlayerTile).getTeam() : TeamType.NONE;

      if (eTeamUnit == eTeamTile) { return true; }

      if (game().isHostile(eTeamUnit, eTribeUnit, eTeamTile, eTribeTile)) { return true; }

      if (ePlayerUnit != PlayerType.NONE) {
        // InvisiblePlayer - this is for a hacky way to try and cheat for players
        if (game().player(ePlayerUnit).isHideUnitUnlock(eUnit)) {
          return true;
        }
      }

      InfoDiplomacy pDiplomacyInfo = infos().diplomacy(game().getDiplomacy(eTeamUnit, eTribeUnit, eTeamTile, eTribeTile));
      // Caravans may enter unless the two sides are hostile. Other units need peace.
      return (infos().unit(eUnit).mbCaravan ? !pDiplomacyInfo.mbHostile : (pDiplomacyInfo.mbPeace));
    }

    /// <summary>
    /// The checks use only what eVisibilityTeam has revealed or can see, so tiles that are hidden
    /// or unrevealed are reported as not passable.
    /// </summary>
    public virtual bool canUnitPass(UnitType eUnit, PlayerType ePlayer, TribeType eTribe, TeamType eVisibilityTeam, bool bTestHostile) {
      using UnityProfileScope profile = new UnityProfileScope("Tile.canUnitPass");

      // LandBridge
      if(isBoundary()) { return false; }

      if (impassable()) { return false; }

      // Move all of these state-dependent checks into player logic, so the path searcher
      // can call the appropriate functions if it needs alternative locations.
      Player pPlayer = (ePlayer != PlayerType.NONE) ? game().player(ePlayer) : null;
      TeamType eTeam = (pPlayer != null) ? pPlayer.getTeam() : TeamType.NONE;

      if (!isRevealed(eVisibilityTeam)) { return false; }

      if (infos().unit(eUnit).mbWater) {
        if (isLand()) {
          // Water units may move onto land only where a city has been revealed.
          if (!isRevealedCity(eVisibilityTeam)) {
            return false;
          }
        }
      } else if (isWater()) {
        if (!game().isWaterUnit(eUnit, ePlayer, eTribe)) {
          if (!isWaterMovement(eTeam, eTribe, eVisibilityTeam)) {
            if (!infos().unit(eUnit).mbTerritoryWater) {
              return false;
            }
            // Territory-water units may only cross water that lies inside their own team's
            // revealed territory.
            if (!hasRevealedCityTerritory(eVisibilityTeam)) {
              return false;
            }
            if (getRevealedTeam(eVisibilityTeam) != eTeam) {
              return false;
            }
          }
        }
      }

      // Founding units of a player who has not yet founded are limited to revealed urban tiles.
      if (infos().unit(eUnit).mbFound) {
        if (pPlayer != null) {
          if (!pPlayer.isFounded()) {
            if (!isRevealedUrban(eVisibilityTeam)) {
              return false;
            }
          }
        }
      }

      if (isRevealedCity(eVisibilityTeam)) {
        if (!isRevealedHostileCity(eTeam, eTribe, eVisibilityTeam)) {
          // A foreign city that is not hostile can only be entered by caravans. A unit's own team
          // can always enter its city.
          if (city().getTeam() != eTeam) {
            if (!infos().unit(eUnit).mbCaravan) {
              return false;
            }
          }
        } else if (bTestHostile) {
          if (!infos().Helpers.canDamage(eUnit)) {
            return false;
          }
          if (!city().isVulnerable()) {
            return false; // can only capture a fortified city with a siege unit
          }
        }
      }

      if (hasRevealedTribeImprovement(eVisibilityTeam)) {

        TribeType eSiteTribe = getTribeSite();

        if (eTribe != eSiteTribe) {
          if (!game().isHostile(eTeam, eTribe, TeamType.NONE, eSiteTribe)) {
            return false;
          }
        }
      }

      if (isVisible(eVisibilityTeam)) { // can be seen at this instant
        // Hostile units block only when their info marks them as blocking, and only while the tile
        // is currently visible.
        if (bTestHostile && hasUnit()) {
          using ReleasePool<List<int>>.AcquireScope pooled = CollectionCache.GetListScoped<int>();
          List<int> aiUnits = pooled.Value;

          getAliveUnits(aiUnits);

          int iNumUnits = aiUnits.Count;
          for (int iUnit = 0; iUnit < iNumUnits; iUnit++) {
            Unit pUnit = game().unit(aiUnits[iUnit]);

            if (!pUnit.isHiddenFrom(eVisibilityTeam)) {
              if (game().isHostileUnit(eTeam, eTribe, pUnit)) {
                // Previously, this restriction just applied to attacks, rather than move paths.
                // This restriction means that code in ai_assault can be simplified since
                // we no longer need to redundant bBlockIfVisibleEnemy backup logic in tryMoveThroughFriendly.
                if (pUnit.info().mbBlocks) {
                  return false;
                }
              }
            }
          }
        }
      }

      if (!canEnterTerritory(eUnit, ePlayer, eTribe, getRevealedOwner(eVisibilityTeam), getRevealedOwnerTribe(eVisibilityTeam))) { return false; }

      return true;
    }

    public virtual bool canPlaceUnit(UnitType eUnit, PlayerType ePlayer, TribeType eTribe, TeamType eTeamAvoid, Tile pOriginalTile, bool bRequireTerritory, bool bRequiresXP, int iRequiresArea) {
      // can't place it on top of a city
      if (hasCity() && (city().getPlayer() != ePlayer || city().getTribe() != eTribe)) {
        return false;
      }

      // Avoiding a team rules out any tile that team owns.
      if (eTeamAvoid != TeamType.NONE && getTeam() == eTeamAvoid)
      {
        return false;
      }

      if (bRequireTerritory && !(getOwner() == ePlayer)) {
        return false;
      }

      // The XP check uses pOriginalTile, not this tile.
      if (bRequiresXP && !isRevealedXP(eUnit, ePlayer, pOriginalTile)) { // use pOriginalTile instead of this
        return false;
      }

      if (iRequiresArea != -1 && !(getArea() == iRequiresArea)) {
        return false;
      }

      using ReleasePool<List<int>>.AcquireScope pooled = CollectionCache.GetListScoped<int>();
      List<int> aiUnits = pooled.Value;

      getAliveUnits(aiUnits);

      int iNumUnits = aiUnits.Count;
      for (int iUnit = 0; iUnit < iNumUnits; iUnit++) {
        if (!canBothUnitsOccupy(eUnit, ePlayer, game().unit(aiUnits[iUnit]))) {
          return false;
        }
      }
      if (!canUnitTypeOccupy(eUnit, ePlayer, eTribe, TeamType.NONE)) {
        // other units are next to the unit, so check standard movement when none can occupy the tile
        return false;
      }
      return true;
    }

    public virtual bool canBothUnitsOccupy(UnitType eUnit, PlayerType ePlayer, Unit pOtherUnit) {
      // Units where one can do damage and the other cannot may always share a tile.
      if (infos().Helpers.canDamage(eUnit) != pOtherUnit.canDamage()) { return true; }

      // Two units that can both do damage, or both not, may share only an unfinished improvement,
      // and only when both are builders or both build the same religion. Both players also need
      // the multiple-workers unlock.
      if (hasImprovementUnfinished()) {
        InfoUnit pInfo = infos().unit(eUnit);
        // can both build improvements or share same religion
        if ((pInfo.mbBuild && pOtherUnit.info().mbBuild) || ((pInfo.meBuildReligion != ReligionType.NONE) && (pInfo.meBuildReligion == pOtherUnit.info().meBuildReligion))) {

          if (ePlayer != PlayerType.NONE) {

            // MultipleWorkers - until this is the unit unlock, the player can't have multiple units stacked
            if (game().player(ePlayer).isMultipleWorkersUnlock()) {
              if (pOtherUnit.hasPlayer()) {
                if (pOtherUnit.player().isMultipleWorkersUnlock()) {
                  return true;
                }
              }
            }
          }
        }
      }

      return false;
    }

    public virtual bool canBothUnitsOccupy(Unit pUnit, Unit pOtherUnit) {
      return canBothUnitsOccupy(pUnit.getType(), pUnit.getPlayer(), pOtherUnit);
    }

    // bTestTheirUnits    other units on this tile may prevent unit from occupying
    // bTestOurUnits      other units may prevent the unit from occupying
    // bFinalMoveTile     this is the tile the unit is moving to, only terrain is irrelevant for non-final

    public virtual bool canUnitOccupy(Unit pUnit, TeamType eVisibilityTeam, bool bTestTheirUnits, bool bTestOurUnits, bool bFinalMoveTile) {
      bool bTestUnits = bTestTheirUnits || bTestOurUnits;

      if (!canUnitTypeOccupy(pUnit.getType(), pUnit.getPlayer(), pUnit.getTribe(), eVisibilityTeam, bTestTheirUnits, bFinalMoveTile))
      {
        return false;
      }

      // When the tile is not visible, other units are not checked at all, so pathing plans through
      // tiles it cannot see as if they were empty.
      if (bTestUnits && isVisible(eVisibilityTeam)) { // need to know if units are visible
        // A moving caravan ignores the units already on the tile.
        if (hasUnit() && !pUnit.info().mbCaravan) {
          using ReleasePool<List<int>>.AcquireScope pooled = CollectionCache.GetListScoped<int>();
          List<int> aiUnits = pooled.Value;

          getAliveUnits(aiUnits);

          int iNumUnits = aiUnits.Count;
          for (int iUnit = 0; iUnit < iNumUnits; iUnit++) {
            Unit pOtherUnit = game().unit(aiUnits[iUnit]);

            if (pOtherUnit != pUnit) {
              if (!pOtherUnit.isHiddenFrom(eVisibilityTeam)) {
                if (!pOtherUnit.info().mbCaravan) { // esp. for path finding, caravan cannot block as it can move onto roads, etc.

                  if (bTestTheirUnits) {
                    if (game().isHostileUnitUnit(pUnit, pOtherUnit)) {
                      return false;
                    }
                  }

                  // this logic checks if the unit can even enter the tile
                  // if it is only transit, do not need to worry about this logic
                  if (bFinalMoveTile) {
                    // Units of the same team and tribe are checked only for stacking. Units at
                    // peace may not share a tile unless the mover's side owns it. Any other
                    // pairing is blocked.
                    if (pUnit.getTeam() == pOtherUnit.getTeam() && pUnit.getTribe() == pOtherUnit.getTribe()) {
                      // same team or both tribs
                      if (bTestOurUnits && !canBothUnitsOccupy(pUnit, pOtherUnit)) {
                        return false;
                      }
                    } else if (game().isPeace(pUnit.getTeam(), pUnit.getTribe(), pOtherUnit.getTeam(), pOtherUnit.getTribe())) {
                      // falling to this case is when they have the double unit improvement
                      if (getTeam() != pUnit.getTeam() || getOwnerTribe() != pUnit.getTribe()) {
                        // only give claiming squablle if entering a new tile
                        // when foreign unit already owns the tile it is ignored
                        return false;
                      }
                    } else {
                      return false;
                    }
                  }
                }
              }
            }
          }
        }
      }

      return true;
    }
    // bFinalTile is true when we are checking if we can move to the tile
    // false when we are checking if a unit can pass through a tile on the way to final tile, current fow state
    public virtual bool canUnitTypeOccupy(UnitType eUnit, PlayerType ePlayer, TribeType eTribe, TeamType eVisibilityTeam, bool bTestHostile = true, bool bFinalTile = true) {
      
      if (!canUnitPass(eUnit, ePlayer, eTribe, eVisibilityTeam, bTestHostile)) { return false; }

      // A unit can pass through a tile without being able to stop on it. Water units must end on
      // salt water, and land units may not end on water.
      if (bFinalTile) { // check if you can stop here or not
        if (infos().unit(eUnit).mbWater) {
          if(!isSaltWater()) {
            return false;
          }
        } else if(!game().isWaterUnit(eUnit, ePlayer, eTribe) && !infos().unit(eUnit).mbTerritoryWater) {
          if (isWater()) {
            return false;
          }
        }
      }
      return true;
    }

    public virtual Unit topUnitVisible(bool bIsVisibleToActiveTeam, TeamType eActiveTeam = TeamType.NONE, bool bRevealMap = false, Unit pSelectedUnit = null) {
      Unit pTopUnit = null;

      if (!(bIsVisibleToActiveTeam) && !(bRevealMap)) {
        return null;
      }

      // A selected unit standing on this tile is always shown on top.
      if (pSelectedUnit != null) {
        if (pSelectedUnit.getTileID() == getID()) {
          return pSelectedUnit;
        }
      }

      // Pass 0 prefers the active team's units that are ready to act, or with a selected unit,
      // other teams' units. Pass 1 accepts any unit of the active team. Pass 2 accepts any unit.
      // Within a pass the highest tile defender wins.
      for (int iPass = 0; iPass < 3; iPass++) {

        using ReleasePool<List<int>>.AcquireScope pooled = CollectionCache.GetListScoped<int>();
        List<int> aiUnits = pooled.Value;

        getAliveUnits(aiUnits);

        int iNumUnits = aiUnits.Count;
        for (int iUnit = 0; iUnit < iNumUnits; iUnit++) {
          Unit pUnit = game().unit(aiUnits[iUnit]);

          if (bRevealMap || !pUnit.isHiddenFrom(eActiveTeam)) {

            bool bAddUnit = false;

            if (pSelectedUnit != null) {
              if (iPass == 0 ? pUnit.getTeam() != eActiveTeam : true) { // always the case for iPass > 0
                bAddUnit = true;
              }
            } else {
              if (iPass == 0 ? (pUnit.getTeam() == eActiveTeam && !pUnit.hasCooldown()) : true) { // we want NONE to show the enemy unit instead
                if (iPass == 1 ? pUnit.getTeam() == eActiveTeam : true) { // if we don't have one of our units prioritized, find any team's unit

                  bAddUnit = true;
                }
              }
            }

            if (bAddUnit) {
              if (pUnit.isHigherTileDefender(pTopUnit)) {
                pTopUnit = pUnit;
              }
            }
          }
        }

        if (pTopUnit != null) {
          return pTopUnit;
        }
      }
      return null;
    }

    public virtual Unit topUnitVisible(TeamType eActiveTeam = TeamType.NONE, bool bRevealMap = false, Unit pSelectedUnit = null) {
      return topUnitVisible(isVisible(eActiveTeam), eActiveTeam, bRevealMap, pSelectedUnit);
    }

    // prioritizes hiding from tribes instead of other teams
    public virtual Unit defendingUnit() {
      Unit pDefendingUnit = null;

      using ReleasePool<List<int>>.AcquireScope pooled = CollectionCache.GetListScoped<int>();
      List<int> aiUnits = pooled.Value;

      getAliveUnits(aiUnits);

      int iNumUnits = aiUnits.Count;
      for (int iUnit = 0; iUnit < iNumUnits; iUnit++) {
        Unit pUnit = game().unit(aiUnits[iUnit]);

        // Visibility is tested against TeamType.NONE, so units hidden from NONE are never chosen
        // to defend.
        if (!pUnit.isHiddenFrom(TeamType.NONE)) {
          if (pUnit.isHigherTileDefender(pDefendingUnit)) {
            pDefendingUnit = pUnit;
          }
        }
      }

      return pDefendingUnit;
    }

    public virtual void addUnit(int iUnitID) {
      // The previous state is stored before the change so the change can be sent out as a dirty
      // update.
      updateLastData(Tile.DirtyType.msiUnits, mpCurrentData.msiUnits, ref mpLastUpdateData.msiUnits);

      mpCurrentData.msiUnits.Add(iUnitID);
    }

    public virtual void removeUnit(int iUnitID) {
      updateLastData(Tile.DirtyType.msiUnits, mpCurrentData.msiUnits, ref mpLastUpdateData.msiUnits);

      mpCurrentData.msiUnits.Remove(iUnitID);
    }

    public virtual void bounceUnits(Predicate<Unit> bounceCheck = null, TeamType eTeamTerritoryAvoid = TeamType.NONE) {
      using ReleasePool<List<int>>.AcquireScope pooled = CollectionCache.GetListScoped<int>();
      List<int> aiUnits = pooled.Value;

      getAliveUnits(aiUnits);

      int iNumUnits = aiUnits.Count;
      for (int iUnit = 0; iUnit < iNumUnits; iUnit++) {
        Unit pUnit = game().unit(aiUnits[iUnit]);
        if (bounceCheck == null || bounceCheck(pUnit)) {
          pUnit.bounce(eTeamTerritoryAvoid);
        }
      }
    }

    public virtual void bounceUnitsCantOccupy(Unit pIgnoreUnit = null) {
      // The ignored unit stays even if it could not legally occupy this tile.
      bounceUnits((Unit x) => (x != pIgnoreUnit && !canUnitOccupy(x, TeamType.NONE, true, true, true))); // bounce the unit since it can't occupy the tile where it was captured
    }

    protected virtual DictionaryList<int, PlayerType> getOwnerHistory() {
      return (mpCurrentData.mapOwnerHistory);
    }

    /// <summary>
    /// Owner history holds only the turns on which ownership changed. The owner at a given turn is
    /// the entry at or just before it, and NONE before the first entry. For example, entries {5: A,
    /// 9: B} give B at turn 12.
    /// </summary>
    public virtual PlayerType getTurnOwner(int iTurn) {
      if (getOwnerHistory().Count() == 0 || getOwnerHistory().Keys[0] > iTurn) { return PlayerType.NONE; }
      return getOwnerHistory().GetLowerBoundValue(iTurn);
    }

    protected virtual void setTurnOwner(int iTurn, PlayerType eOwner) {
      // Entries are written only when something changes, so repeated calls do not mark the data
      // dirty.
      if (!getOwnerHistory().TryGetValue(iTurn, out PlayerType ePrevOwner) || ePrevOwner != eOwner) {
        updateLastData(Tile.DirtyType.mapOwnerHistory, mpCurrentData.mapOwnerHistory, ref mpLastUpdateData.mapOwnerHistory);
        getOwnerHistory()[iTurn] = eOwner;
      }
    }

    protected virtual DictionaryList<TeamType, int> getRevealedHistory() {
      return (mpCurrentData.mapRevealedHistory);
    }
    public virtual bool isTurnRevealed(TeamType eTeam, int iTurn) {
      if (!getRevealedHistory().TryGetValue(eTeam, out int iRevealedTurn)) { return false; }
      return iRevealedTurn <= iTurn;
    }

    // turns this tile ever was revealed to the team
    // NOTE: not safe to call this from the UI without authorized access!
    public virtual int getTurnRevealed(TeamType eTeam) {
      if(!getRevealedHistory().TryGetValue(eTeam, out int iRevealedTurn)) { return -1; }
      return iRevealedTurn;
    }

    protected virtual void setTurnRevealed(TeamType eTeam, int iTurn) {
      if (getTurnRevealed(eTeam) != iTurn) {

        updateLastData(Tile.DirtyType.mapRevealedHistory, mpCurrentData.mapRevealedHistory, ref mpLastUpdateData.mapRevealedHistory);

        // -1 means never revealed, so the entry is removed instead of stored.
        if (iTurn == -1) {
          getRevealedHistory().Remove(eTeam);
        } else {
          getRevealedHistory()[eTeam] = iTurn;
        }
      }
    }

    public virtual void updateHistory() {
      int iTurn = game().getTurn();

      if (getOwner() != getTurnOwner(iTurn)) {
        setTurnOwner(iTurn, getOwner());
      }

      for (TeamType eTeam = 0; eTeam < game().getNumTeams(); eTeam++) {
        // Only the earliest reveal turn is kept. A reveal on a later turn does not overwrite it,
        // because isTurnRevealed is already true.
        if (isRevealed(eTeam) && !isTurnRevealed(eTeam, iTurn)) {
          setTurnRevealed(eTeam, iTurn);
        }
      }
    }

    protected virtual NetworkData createNetworkData(int iID, PlayerType eNumPlayers, TeamType eNumTeams) {
      return new Tile.NetworkData(iID, infos(), eNumPlayers, eNumTeams);
    }

    public virtual void init(Game pGame, int iID, PlayerType eNumPlayers, TeamType eNumTeams) {
      mpGame = pGame;
      // IDs are stored as short, so this assumes every tile ID on the map fits in a short.
      miID = (short)iID;
      // Tiles are numbered row by row, so the ID splits into column and row by the map width. With
      // width 10, ID 37 gives x 7 and y 3.
      miX = (short)(miID % mpGame.getWidth());
      miY = (short)(miID / mpGame.getWidth());

      mpCurrentData = createNetworkData(iID, eNumPlayers, eNumTeams);
      // A second copy is kept to hold the previous state for dirty-change tracking. The client
      // keeps only current data.
      mpLastUpdateData = createNetworkData(iID, eNumPlayers, eNumTeams);

      makeDirty(Tile.DirtyType.FIRST);
    }

    public virtual void initClient(Game pGame, int iID, PlayerType eNumPlayers, TeamType eNumTeams) {

      mpGame = pGame;

      mpCurrentData = createNetworkData(iID, eNumPlayers, eNumTeams);
    }
  };

}
