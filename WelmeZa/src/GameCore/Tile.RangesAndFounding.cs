/*
 * Answers spatial questions about tiles and edits per-tile map state. It covers river-following
 * moves, rings and ranges of tiles, predicate flood fills, line-of-sight and shot blocking, attack
 * footprints, border growth, city founding and initial city tiles, rotated terrain stamps, raid
 * targets and render helpers. Most queries append to a list or set the caller passes in and never
 * clear it first. Scratch collections come from CollectionCache scoped handles that are returned
 * on dispose. The recursive searches share a visited set across calls so each tile is expanded at
 * most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixretec.SystemCore;
using UnityEngine;

namespace WelmeZa.GameCore
{
	public partial class Tile : GameCoreObject
	{
		/// <summary>
		/// Leaves every field at its declared initializer, so identity and coordinate fields start
		/// at -1.
		/// </summary>
		public Tile()
		{
		}

		/// <summary>
		/// True when the step to pToTile in eDirection runs along a river instead of crossing one.
		/// For the E case, this tile's NE edge and the destination's NW edge both touch the top end
		/// of their shared edge, so a river on both means the unit follows it. The SE edge paired
		/// with the SW edge gives the same along the bottom end.
		/// </summary>
		public virtual bool isRiverMovement(Tile pToTile, DirectionType eDirection, Unit pUnit)
		{
			if (isHostileUnit(pUnit) || pToTile.isHostileUnit(pUnit))
			{
				return false;
			}

			// A river on the edge being crossed means a crossing, so it never counts as following
			// the river.
			if (isRiver(eDirection))
			{
				return false;
			}

			if (eDirection == DirectionType.NW)
			{
				if (isRiverW() && pToTile.isRiverSW())
				{
					return true;
				}
				else if (isRiverNE() && pToTile.isRiverE())
				{
					return true;
				}
			}
			else if (eDirection == DirectionType.NE)
			{
				if (isRiverNW() && pToTile.isRiverW())
				{
					return true;
				}
				else if (isRiverE() && pToTile.isRiverSE())
				{
					return true;
				}
			}
			else if (eDirection == DirectionType.E)
			{
				if (isRiverNE() && pToTile.isRiverNW())
				{
					return true;
				}
				else if (isRiverSE() && pToTile.isRiverSW())
				{
					return true;
				}
			}
			else if (eDirection == DirectionType.SE)
			{
				if (isRiverE() && pToTile.isRiverNE())
				{
					return true;
				}
				else if (isRiverSW() && pToTile.isRiverW())
				{
					return true;
				}
			}
			else if (eDirection == DirectionType.SW)
			{
				if (isRiverSE() && pToTile.isRiverE())
				{
					return true;
				}
				else if (isRiverW() && pToTile.isRiverNW())
				{
					return true;
				}
			}
			else if (eDirection == DirectionType.W)
			{
				if (isRiverNW() && pToTile.isRiverNE())
				{
					return true;
				}
				else if (isRiverSW() && pToTile.isRiverSE())
				{
					return true;
				}
			}

			// NONE, or a direction whose edge pairs lack rivers, falls through to false.
			return false;
		}

		/// <summary>
		/// Adds this tile, then recurses along eDirection until iValue tiles are collected or the
		/// map ends. For example, iValue 3 yields this tile and the next two along the line. An
		/// iValue of 0 or less still adds this tile.
		/// </summary>
		protected virtual void getConeStraight(DirectionType eDirection, int iValue, List<Tile> pTileList)
		{
			pTileList.Add(this);

			iValue--;

			if (iValue > 0)
			{
				Tile pTile = tileAdjacent(eDirection);
				if (pTile != null)
				{
					pTile.getConeStraight(eDirection, iValue, pTileList);
				}
			}
		}

		/// <summary>
		/// Breadth-first flood fill from this tile. Only tiles that pass the predicate are appended
		/// to liTiles and have their neighbours queued. Failing tiles are visited once but neither
		/// added nor expanded, so they act as walls. liTiles is appended to, not cleared.
		/// </summary>
		public virtual void getContiguous(Predicate<Tile> predicate, List<int> liTiles, bool bIncludeBoundary = false)
		{
			using (var hashDispose = CollectionCache.GetHashSetScoped<int>())
			using (var pDequeDispose = CollectionCache.GetArrayDequeScoped<int>())
			{
				HashSet<int> siTiles = hashDispose.Value;
				ArrayDeque<int> pTileQueue = pDequeDispose.Value;

				// With boundaries excluded, a boundary start tile leaves the queue empty, so
				// nothing is added.
				if (!bIncludeBoundary && isBoundary())
				{
					//Do nothing
				}
				else
				{
					pTileQueue.AddBack(getID());
					// Ids are marked when queued, not when dequeued, so a tile reachable from
					// several neighbours enters the queue only once.
					siTiles.Add(getID());
				}

				while (!pTileQueue.IsEmpty())
				{
					int tileID = pTileQueue.RemoveFront();

					Tile pTile = mpGame.tile(tileID);

					if (predicate(pTile))
					{
						liTiles.Add(pTile.getID());

						for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; ++eDirection)
						{
							Tile pAdjacent = pTile.tileAdjacent(eDirection, bIncludeBoundary);

							if (pAdjacent != null && !siTiles.Contains(pAdjacent.getID()))
							{
								pTileQueue.AddBack(pAdjacent.getID());
								siTiles.Add(pAdjacent.getID());
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Concatenates rings 0 through iRange, so the list is ordered by distance with this tile
		/// first (unless it is an excluded boundary tile). A negative iRange adds nothing.
		/// </summary>
		public virtual void getTilesInRange(int iRange, List<int> liTiles, bool bIncludeBoundary = false)
		{
			using (var scope = new UnityProfileScope("Tile.getTilesInRange"))
			{
				int iDistance = 0;

				while (iDistance <= iRange)
				{
					getTilesAtDistance(iDistance, liTiles, bIncludeBoundary);
					iDistance++;
				}
			}
		}

		/// <summary>
		/// Walks the ring of tiles exactly iDistance away. It starts iDistance steps to the SW,
		/// then takes iDistance steps in each direction from NW onward, recording before each step.
		/// For distance 1 the order is SW, W, NW, NE, E, SE. Grid positions with no tile are
		/// skipped, so rings near the map edge come out shorter.
		/// </summary>
		public virtual void getTilesAtDistance(int iDistance, List<int> liTiles, bool bIncludeBoundary = false)
		{
			using (var scope = new UnityProfileScope("Tile.getTilesAtDistance"))
			{
				if (iDistance == 0)
				{
					if (bIncludeBoundary || !isBoundary())
					{
						liTiles.Add(getID());
					}
					return;
				}

				// The X offset of a step depends on the current row, so X and Y are advanced
				// together, one step at a time.
				int iX = miX;
				int iY = miY;

				Utils pUtils = infos().utils();
				for (int i = 0; i < iDistance; i++)
				{
					iX += (pUtils.directionOffsetX(DirectionType.SW, iY));
					iY += pUtils.directionOffsetY(DirectionType.SW);
				}

				for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; ++eDirection)
				{
					for (int j = 0; j < iDistance; j++)
					{
						// Checks that the walk stays on the ring; the check runs even for
						// positions off the map.
						IxretecAssert.Assert(pUtils.distance(miX, miY, iX, iY) == iDistance);

						Tile pTile = mpGame.tileGrid(iX, iY, bIncludeBoundary);
						if (pTile != null)
						{
							liTiles.Add(pTile.getID());
						}

						iX += (pUtils.directionOffsetX(eDirection, iY));
						iY += pUtils.directionOffsetY(eDirection);
					}
				}
			}
		}

		/// <summary>
		/// Height used for sight. For reveal, a finished improvement and an active city site add
		/// their reveal changes on top of the height's own value.
		/// </summary>
		public virtual int visibilityHeight(bool bForReveal)
		{
			int iVisibilityHeight = height().miRevealChange;

			if (bForReveal)
			{
				if (hasImprovementFinished())
				{
					iVisibilityHeight += improvement().miRevealChange;
				}

				if (isCitySiteActive(TeamType.NONE))
				{
					iVisibilityHeight += infos().Globals.CITY_SITE_REVEAL_CHANGE;
				}
			}

			return iVisibilityHeight;
		}

		/// <summary>
		/// Called on an intermediate tile between pFromTile and pToTile. The bonus is the higher of
		/// target and viewer heights minus this tile's height. A negative bonus always blocks;
		/// otherwise the target is blocked only beyond range plus bonus. Example: viewer 1, target
		/// 0, this tile 0, range 2 gives bonus 1, so distance 3 is seen and 4 is blocked.
		/// </summary>
		protected virtual bool isBlockingVisibility(Tile pFromTile, Tile pToTile, int iVisibilityRange, bool bForReveal)
		{
			int iHeight = visibilityHeight(false);

			if (bForReveal)
			{
				if (hasVegetation())
				{
					iHeight += vegetation().miRevealChange;
				}
			}

			// Only the target uses its reveal extras; the viewer and this tile use plain
			// visibilityHeight, while this tile adds vegetation when revealing.
			int iBonus = Math.Max(pToTile.visibilityHeight(bForReveal), pFromTile.visibilityHeight(false)) - iHeight;
			if (iBonus < 0)
			{
				return true;
			}

			return pFromTile.distanceTile(pToTile) > iVisibilityRange + iBonus;
		}

		/// <summary>
		/// The line to pToTile is checked as pairs of tiles that flank each step. A step is blocked
		/// only when both tiles of its pair are missing or block ranged attacks, so one clear side
		/// lets the shot through.
		/// </summary>
		public virtual bool isShotObstructed(Tile pToTile)
		{
			using (var scope = CollectionCache.GetListScoped<PairStruct<int, int>>())
			{
				List<PairStruct<int, int>> aptFlanking = scope.Value;

				infos().utils().getIntermediateTiles(getID(), pToTile.getID(), game().getWidth(), game().getHeight(), aptFlanking);
				foreach (PairStruct<int, int> pair in aptFlanking)
				{
					Tile pFirstTile = game().tile(pair.First);
					if (pFirstTile == null || pFirstTile.height().mbRangedAttackBlock)
					{
						Tile pSecondTile = game().tile(pair.Second);
						if (pSecondTile == null || pSecondTile.height().mbRangedAttackBlock)
						{
							return true;
						}
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Same pair rule as isShotObstructed, with isBlockingVisibility as the test. Adjacent
		/// targets are never obstructed.
		/// </summary>
		protected virtual bool isViewObstructed(Tile pToTile, int iVisibilityRange, bool bForReveal)
		{
			if (!isTileAdjacent(pToTile))
			{
				using (var scope = CollectionCache.GetListScoped<PairStruct<int, int>>())
				{
					List<PairStruct<int, int>> aptFlanking = scope.Value;

					infos().utils().getIntermediateTiles(getID(), pToTile.getID(), game().getWidth(), game().getHeight(), aptFlanking);
					foreach (PairStruct<int, int> pair in aptFlanking)
					{
						Tile pFirstTile = game().tile(pair.First);
						if (pFirstTile == null || pFirstTile.isBlockingVisibility(this, pToTile, iVisibilityRange, bForReveal))
						{
							Tile pSecondTile = game().tile(pair.Second);
							if (pSecondTile == null || pSecondTile.isBlockingVisibility(this, pToTile, iVisibilityRange, bForReveal))
							{
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Adds this tile, then scans rings outward from distance 1 and adds every ring tile whose
		/// view is not obstructed. The loop stops after the first ring that adds nothing. No range
		/// check appears here, so the cut-off comes from the distance test in isBlockingVisibility
		/// on the intermediate tiles. Ring tiles use the default of excluding boundaries.
		/// </summary>
		public virtual void getViewTiles(int iVisionRange, bool bForReveal, List<int> liTiles)
		{
			liTiles.Add(getID());

			bool bExtend = true;

			int iDistance = 1;
			while (bExtend)
			{
				bExtend = false;

				using (var scope = CollectionCache.GetListScoped<int>())
				{
					getTilesAtDistance(iDistance, scope.Value);

					foreach (int iTileID in scope.Value)
					{
						Tile pTile = game().tile(iTileID);

						if (!isViewObstructed(pTile, iVisionRange, bForReveal))
						{
							liTiles.Add(pTile.getID());
							bExtend = true;
						}
					}
				}

				iDistance++;
			}
		}

		/// <summary>
		/// Rule for whether an attack pattern may reach pToTile; here only impassable tiles are
		/// refused. PIERCE stops at the first refusal, while the other patterns just skip that
		/// tile.
		/// </summary>
		public virtual bool tileAttackValid(Tile pToTile, UnitType eUnit)
		{
			if (pToTile.impassable())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Appends the extra tiles an attack from this tile onto pToTile hits, chosen by the
		/// attack's pattern, with iValue setting its size. AttackType.NONE and unknown patterns add
		/// nothing.
		/// </summary>
		public virtual void getAttackTiles(List<int> liTiles, Tile pToTile, UnitType eUnit, AttackType eAttack, int iValue)
		{
			if (eAttack == AttackType.NONE)
			{
				return;
			}

			AttackPatternType pattern = infos().attack(eAttack).mePattern;

			switch (pattern)
			{
				case AttackPatternType.PIERCE:
					{
						// For PIERCE and CLEAVE, a NONE direction from getDirection means no extra
						// tiles are added.
						DirectionType eDirection = getDirection(pToTile);
						if (eDirection != DirectionType.NONE)
						{
							// Continues past the target along the same direction for up to iValue
							// tiles, stopping at the map edge or the first refused tile.
							Tile pCurrentTile = pToTile;

							for (int i = 0; i < iValue; i++)
							{
								Tile pNextTile = pCurrentTile.tileAdjacent(eDirection);
								if (pNextTile != null)
								{
									if (pCurrentTile.tileAttackValid(pNextTile, eUnit))
									{
										liTiles.Add(pNextTile.getID());
									}
									else
									{
										break;
									}
								}
								else { break; }

								pCurrentTile = pNextTile;
							}
						}
					}
					break;

				case AttackPatternType.CLEAVE:
					{
						DirectionType eDirection = getDirection(pToTile);
						if (eDirection != DirectionType.NONE)
						{
							for (int i = 0; i < iValue; i++)
							{
								// The i-th pass adds the attacker's neighbours rotated i+1 steps
								// each way from the target direction. For iValue 1 these are the
								// two tiles beside the attacker that flank the target.
								DirectionType eDirectionCW = infos().utils().wrapDirection(eDirection, i + 1);
								DirectionType eDirectionCCW = infos().utils().wrapDirection(eDirection, -(i + 1));

								Tile pToTileCW = tileAdjacent(eDirectionCW);
								Tile pToTileCCW = tileAdjacent(eDirectionCCW);

								if (pToTileCW != null)
								{
									if (tileAttackValid(pToTileCW, eUnit))
									{
										liTiles.Add(pToTileCW.getID());
									}
								}

								if (pToTileCCW != null)
								{
									if (tileAttackValid(pToTileCCW, eUnit))
									{
										liTiles.Add(pToTileCCW.getID());
									}
								}
							}
						}
					}
					break;

				case AttackPatternType.CIRCLE:
					{
						// Adds the attacker's neighbours other than the target tile, once for each
						// of the iValue passes.
						for (int i = 0; i < iValue; i++)
						{
							DirectionType eDirection = getDirection(pToTile);
							if (eDirection != DirectionType.NONE)
							{
								for (DirectionType eDirectionAround = DirectionType.NW; eDirectionAround < DirectionType.NUM_TYPES; ++eDirectionAround)
								{
									if (eDirectionAround != eDirection)
									{
										Tile pNextTile = tileAdjacent(eDirectionAround);
										if (pNextTile != null)
										{
											if (tileAttackValid(pNextTile, eUnit))
											{
												liTiles.Add(pNextTile.getID());
											}
										}
									}
								}
							}
						}
					}
					break;

				case AttackPatternType.SPLASH:
					{
						// Splash covers every tile within iValue of the target. List.Remove then
						// drops the first matching id, which is the ring-0 entry unless liTiles
						// already held that id.
						pToTile.getTilesInRange(iValue, liTiles);
						liTiles.Remove(pToTile.getID());
					}
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Depth-first walk across territory tiles that are valid for growth, collecting the
		/// non-territory tiles it meets as the border. siExcludeTiles is the shared visited set,
		/// and a tile is marked the first time any neighbour sees it, so each tile is classified
		/// once. Territory tiles that fail isValidGrowth are marked but not walked through. This
		/// tile is not marked here, so a neighbour can re-enter it unless the caller already put it
		/// in the set.
		/// </summary>
		public virtual void getBorderAdjacent(HashSet<int> siExcludeTiles, HashSet<int> siTerritoryTiles, List<int> aiBorderTiles)
		{
			for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; ++eDirection)
			{
				Tile pAdjacent = tileAdjacent(eDirection);
				if (pAdjacent != null && !siExcludeTiles.Contains(pAdjacent.getID()))
				{
					siExcludeTiles.Add(pAdjacent.getID());

					if (siTerritoryTiles.Contains(pAdjacent.getID()))
					{
						if (pAdjacent.isValidGrowth(TeamType.NONE))
						{
							pAdjacent.getBorderAdjacent(siExcludeTiles, siTerritoryTiles, aiBorderTiles);
						}
					}
					else
					{
						aiBorderTiles.Add(pAdjacent.getID());
					}
				}
			}
		}

		/// <summary>
		/// A negative miBorderValue on terrain, height, the vegetation revealed to ePreviewTeam or
		/// the resource forbids growth. A value of zero is allowed.
		/// </summary>
		protected virtual bool isValidGrowth(TeamType ePreviewTeam)
		{
			if (terrain().miBorderValue < 0)
			{
				return false;
			}

			if (height().miBorderValue < 0)
			{
				return false;
			}

			if (hasRevealedVegetation(ePreviewTeam) && revealedVegetation(ePreviewTeam).miBorderValue < 0)
			{
				return false;
			}

			if (hasResource() && infos().resource(getResource()).miBorderValue < 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// A tile can join the territory only if it is not a boundary, is valid for growth, is
		/// neither urban nor next to urban, is not already territory (a city's or in
		/// siTerritoryTiles), and touches at least one tile in siTerritoryTiles.
		/// </summary>
		public virtual bool canGrowBorder(HashSet<int> siTerritoryTiles)
		{
			if (isBoundary())
			{
				return false;
			}

			if (!isValidGrowth(TeamType.NONE))
			{
				return false;
			}

			if (onOrAdjacentUrbanTile(TeamType.NONE))
			{
				return false;
			}

			if (hasCityTerritory() || siTerritoryTiles.Contains(getID()))
			{
				return false;
			}

			for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; ++eDirection)
			{
				Tile pAdjacent = tileAdjacent(eDirection);
				if (pAdjacent != null)
				{
					if (pAdjacent == this || siTerritoryTiles.Contains(pAdjacent.getID()))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Recurses through connected urban tiles, as revealed to ePreviewTeam, that have no city
		/// territory. Every visited tile, urban or not, adds its owner-change tiles to siCityTiles.
		/// Work is done on pTile, not on this. Only urban tiles are recorded in siUrbanTiles, so a
		/// non-urban neighbour can be passed to getOwnerChangeTiles once per urban neighbour.
		/// siCityTiles is a set, so repeats collapse.
		/// </summary>
		public virtual void addCityInitTilesUrban(Tile pTile, HashSet<int> siUrbanTiles, HashSet<int> siCityTiles, Player pPlayer, TeamType ePreviewTeam)
		{
			using (var scope = new UnityProfileScope("Tile.addCityInitTilesUrban"))
			{
				pTile.getOwnerChangeTiles(pPlayer.getPlayer(), siCityTiles, ePreviewTeam);

				if (!pTile.hasRevealedCityTerritory(ePreviewTeam) && pTile.isRevealedUrban(ePreviewTeam))
				{
					siUrbanTiles.Add(pTile.getID());

					for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; ++eDirection)
					{
						Tile pAdjacentTile = pTile.tileAdjacent(eDirection);
						if (pAdjacentTile != null)
						{
							if (!siUrbanTiles.Contains(pAdjacentTile.getID()))
							{
								if (pAdjacentTile.isValidGrowth(ePreviewTeam))
								{
									if (!pAdjacentTile.hasRevealedCityTerritory(ePreviewTeam))
									{
										addCityInitTilesUrban(pAdjacentTile, siUrbanTiles, siCityTiles, pPlayer, ePreviewTeam);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gathers the tiles a city founded here would take. It takes the urban cluster through
		/// addCityInitTilesUrban, then the owner-change tiles of each tile within 2 that is neither
		/// collected nor territory. With bTestVisibility, territory and urban checks use what the
		/// player's team has revealed; otherwise TeamType.NONE is passed. The ids are appended and
		/// the whole list is sorted, including any entries already present.
		/// </summary>
		public virtual void getCityInitTiles(List<int> aiCityTiles, Player pPlayer, bool bTestVisibility)
		{
			using (var scope = new UnityProfileScope("Tile.getCityInitTiles"))
			using (var hashDispose1 = CollectionCache.GetHashSetScoped<int>())
			using (var hashDispose2 = CollectionCache.GetHashSetScoped<int>())
			using (var listDispose = CollectionCache.GetListScoped<int>())
			{
				HashSet<int> siUrbanTiles = hashDispose1.Value;
				HashSet<int> siCityTiles = hashDispose2.Value;
				List<int> aiAroundTiles = listDispose.Value;

				TeamType ePreviewTeam = (bTestVisibility ? pPlayer.getTeam() : TeamType.NONE);

				addCityInitTilesUrban(this, siUrbanTiles, siCityTiles, pPlayer, ePreviewTeam);

				getTilesInRange(2, aiAroundTiles);

				foreach (int iID in aiAroundTiles)
				{
					Tile pAroundTile = game().tile(iID);
					// Tiles already collected are skipped, so getOwnerChangeTiles is not run again
					// for them.
					if (!siCityTiles.Contains(pAroundTile.getID()))
					{
						if (!pAroundTile.hasRevealedCityTerritory(ePreviewTeam))
						{
							pAroundTile.getOwnerChangeTiles(pPlayer.getPlayer(), siCityTiles, ePreviewTeam);
						}
					}
				}

				foreach (int iID in siCityTiles)
				{
					aiCityTiles.Add(iID);
				}

				aiCityTiles.Sort();
			}
		}

		/// <summary>
		/// Each neighbour with no city territory and no urban terrain is added, along with its
		/// owner-change tiles as seen by the player's team.
		/// </summary>
		public virtual void getExpansionTiles(HashSet<int> siExpansionTiles, Player pPlayer)
		{
			for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; ++eDirection)
			{
				Tile pAdjacentTile = tileAdjacent(eDirection);

				if (pAdjacentTile != null)
				{
					if (!pAdjacentTile.hasCityTerritory() && !pAdjacentTile.isUrban())
					{
						siExpansionTiles.Add(pAdjacentTile.getID());
						pAdjacentTile.getOwnerChangeTiles(pPlayer.getPlayer(), siExpansionTiles, pPlayer.getTeam());
					}
				}
			}
		}

		/// <summary>
		/// The unit must be able to found and able to occupy this tile; the remaining rules use the
		/// unit's team.
		/// </summary>
		public virtual bool isValidFoundLocation(Unit pUnit, TeamType eVisibilityTeam, bool bCheckNoFoundConnection = true)
		{
			if (!pUnit.info().mbFound)
			{
				return false;
			}

			if (!pUnit.canOccupyTile(this, eVisibilityTeam))
			{
				return false;
			}

			if (!isValidFoundLocation(pUnit.getTeam(), eVisibilityTeam, bCheckNoFoundConnection))
			{
				return false;
			}

			return true;
		}

		public virtual bool isValidFoundLocation(TeamType eTeam, TeamType eVisibilityTeam, bool bCheckNoFoundConnection = true)
		{
			using (var scope = new UnityProfileScope("Tile.isValidFoundLocation"))
			{
				if (getRevealedCityTerritory(eVisibilityTeam) != -1) //Needs to be done first so we do not get a position shift
				{
					return false;
				}

				// From the visibility team's view, the tile must be urban, must have no city
				// territory, and must reach an active city site through urban tiles.
				if (!isRevealedUrban(eVisibilityTeam))
				{
					return false;
				}

				if (!isConnectedCitySiteActive(eVisibilityTeam))
				{
					return false;
				}

				// Optionally refused when a no-found tribe, or a no-found unit of another team, is
				// connected.
				if (bCheckNoFoundConnection)
				{
					if (isConnectedNoFound(eTeam, eVisibilityTeam))
					{
						return false;
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Starts connectedCitySiteActive with an empty pooled visited set.
		/// </summary>
		public virtual bool isConnectedCitySiteActive(TeamType eVisibilityTeam)
		{
			using (var scope = CollectionCache.GetHashSetScoped<int>())
			{
				HashSet<int> siTiles = scope.Value;

				return connectedCitySiteActive(eVisibilityTeam, siTiles);
			}
		}

		/// <summary>
		/// Depth-first search from this tile through urban tiles, as revealed to eVisibilityTeam,
		/// that returns true at the first active city site. The start tile is tested for a site
		/// even if it is not urban, and siTiles prevents loops.
		/// </summary>
		protected virtual bool connectedCitySiteActive(TeamType eVisibilityTeam, HashSet<int> siTiles)
		{
			using (var scope = new UnityProfileScope("Tile.connectedCitySiteActive"))
			{
				siTiles.Add(getID());

				if (isRevealedCitySiteActive(eVisibilityTeam))
				{
					return true;
				}

				for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; ++eDirection)
				{
					Tile pAdjacent = tileAdjacent(eDirection);
					if (pAdjacent != null)
					{
						if (pAdjacent.isRevealedUrban(eVisibilityTeam))
						{
							if (!siTiles.Contains(pAdjacent.getID()))
							{
								if (pAdjacent.connectedCitySiteActive(eVisibilityTeam, siTiles))
								{
									return true;
								}
							}
						}
					}
				}

				return false;
			}
		}

		/// <summary>
		/// A connected no-found tribe refuses founding for any team. A connected no-found unit
		/// refuses it only when it belongs to a team other than eTeam. The tribe is looked up by
		/// eTeam and the unit by eVisibilityTeam.
		/// </summary>
		public virtual bool isConnectedNoFound(TeamType eTeam, TeamType eVisibilityTeam)
		{
			using (var scope = new UnityProfileScope("Tile.isConnectedNoFound"))
			{
				if (connectedNoFoundTribe(eTeam) != TribeType.NONE)
				{
					return true;
				}

				Unit pUnit = connectedNoFoundUnit(eVisibilityTeam);
				if (pUnit != null)
				{
					if (pUnit.getTeam() != eTeam)
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Seed is the game's first seed plus tileID + turn × tileCount. Example: with 100 tiles,
		/// tile 7 on turn 3 gives firstSeed + 307, so each tile and turn pair gets its own offset
		/// while ids stay below the tile count. Without bTurnUnique the turn term is 0.
		/// </summary>
		public virtual ulong tileUniqueSeed(bool bTurnUnique = false)
		{
			int iTurn = (bTurnUnique ? game().getTurn() : 0);

			return game().getFirstSeed() + (ulong)(getID() + (iTurn * game().getNumTiles()));
		}

		private static Vector3[] cornerTileOffsets = null;
		private static Vector3[] edgeTileOffsets = null;

		/// <summary>
		/// Only the anchor tile, whose stamp tile id is its own id, has a rotation. Each rotation
		/// step is tried in order, and the first one where every rotated footprint offset lands on
		/// a tile anchored here is returned. It returns -1 for non-anchors, unknown stamps or no
		/// fit.
		/// </summary>
		protected virtual int getTerrainStampRotation()
		{
			if (getTerrainStamp() == TerrainStampType.NONE || getTerrainStampTileID() != getID())
			{
				return -1;
			}

			InfoTerrainStamp info = infos().terrainStamp(getTerrainStamp());
			if (info == null)
			{
				return -1;
			}

			for (int step = 0; step < (int)DirectionType.NUM_TYPES; ++step)
			{
				bool bFits = true;
				foreach (DirectionType eDirection in info.maeFootprint)
				{
					Tile pTile = tileAdjacent(infos().utils().wrapDirection(eDirection, step), false);
					if (pTile == null)
					{
						bFits = false;
						break;
					}

					if (pTile.getTerrainStampTileID() != getID())
					{
						bFits = false;
						break;
					}
				}

				if (bFits)
				{
					return step;
				}
			}

			return -1;
		}

		/// <summary>
		/// Works from any tile of a stamp: it finds the anchor and resets the anchor and every
		/// footprint tile to no stamp. Height goes back to the default only when the stamp set a
		/// height. Vegetation is left as it is.
		/// </summary>
		protected virtual void clearTerrainStamp()
		{
			TerrainStampType eTerrainStamp = getTerrainStamp();

			if (eTerrainStamp != TerrainStampType.NONE)
			{
				InfoTerrainStamp info = infos().terrainStamp(eTerrainStamp);
				Utils pUtils = infos().utils();

				HeightType eHeight = infos().Globals.DEFAULT_HEIGHT;
				int iTileID = getTerrainStampTileID();
				Tile pTile = game().tile(iTileID);
				// The rotation must be read before the anchor's stamp is cleared, because
				// getTerrainStampRotation gives -1 once the anchor no longer carries the stamp.
				int iRotation = (pTile != null ? pTile.getTerrainStampRotation() : -1);

				pTile?.loadTerrainStamp(TerrainStampType.NONE, -1);
				if (info.meHeight != HeightType.NONE)
				{
					pTile?.loadHeight(eHeight);
				}

				foreach (DirectionType eDirection in info.maeFootprint)
				{
					Tile pOtherTile = pTile?.tileAdjacent(pUtils.wrapDirection(eDirection, iRotation), false);

					pOtherTile?.loadTerrainStamp(TerrainStampType.NONE, -1);
					if (info.meHeight != HeightType.NONE)
					{
						pOtherTile?.loadHeight(eHeight);
					}
				}
			}
		}

		/// <summary>
		/// Setting the stamp this tile already carries advances the rotation by one step, so
		/// repeated calls cycle through orientations. A different stamp starts at step 0. The step
		/// is computed before clearTerrainStamp erases the data it needs.
		/// </summary>
		public virtual void setTerrainStamp(TerrainStampType eTerrainStamp)
		{
			int step = (getTerrainStamp() == eTerrainStamp ? getTerrainStampRotation() + 1 : 0);

			clearTerrainStamp();

			if (eTerrainStamp != TerrainStampType.NONE)
			{
				InfoTerrainStamp info = infos().terrainStamp(eTerrainStamp);
				Utils pUtils = infos().utils();

				// check fit
				bool bFits = true;
				// The stamp fits only if every rotated footprint offset has a tile, with boundary
				// tiles excluded. If it does not fit, the old stamp stays cleared and nothing new
				// is placed.
				foreach (DirectionType eDirection in info.maeFootprint)
				{
					Tile pTile = tileAdjacent(pUtils.wrapDirection(eDirection, step), false);
					if (pTile == null)
					{
						bFits = false;
					}
				}

				if (bFits)
				{
					// clear any stamps one, not overlapping
					foreach (DirectionType eDirection in info.maeFootprint)
					{
						// Footprint tiles that belong to another stamp have that whole stamp
						// removed first, so stamps never overlap.
						Tile pTile = tileAdjacent(pUtils.wrapDirection(eDirection, step), false);

						pTile?.clearTerrainStamp();
					}

					loadTerrainStamp(eTerrainStamp, getID());
					loadVegetation(info.meVegetation);
					if (info.meHeight != HeightType.NONE) loadHeight(info.meHeight);

					foreach (DirectionType eDirection in info.maeFootprint)
					{
						Tile pOtherTile = tileAdjacent(pUtils.wrapDirection(eDirection, step), false);
						if (pOtherTile != null)
						{
							pOtherTile.loadTerrainStamp(eTerrainStamp, getID());
							pOtherTile.loadVegetation(info.meVegetation);
							if (info.meHeight != HeightType.NONE)  pOtherTile.loadHeight(info.meHeight);
						}
					}
				}
			}
		}

		/// <summary>
		/// Picks the closest raidable city by path distance. Straight-line distance filters first,
		/// so pathfinding runs only for cities within iMaxDistance. With a tribe given, the
		/// distance is scaled by the city owner's opinion modifier for that tribe. The comparison
		/// is strict, so ties keep the earlier city, and a city exactly at iMaxDistance wins only
		/// if the modifier lowers its distance.
		/// </summary>
		public virtual City findBestRaidCity(TribeType eTribe = TribeType.NONE, int iMaxDistance = int.MaxValue)
		{
			TribeType eRaidersTribe = infos().Globals.RAIDERS_TRIBE;
			bool bWater = (eRaidersTribe != TribeType.NONE && infos().tribe(eRaidersTribe).mbWaterMove);

			City pBestCity = null;
			int iBestDistance = iMaxDistance;

			using (var poolDispose = game().mpAICache.GetAreaPathFinderScoped())
			{
				foreach (City pCity in game().getCities())
				{
					// A city qualifies if it has a player and was not raided within
					// MIN_RAID_TURNS. With a tribe given, that tribe must also not be at peace
					// with the city's team.
					if (pCity.hasPlayer() && !pCity.isRaidedMinTurns(infos().Globals.MIN_RAID_TURNS))
					{
						if (eTribe == TribeType.NONE || !game().tribeDiplomacy(eTribe, pCity.getTeam()).mbPeace)
						{
							Tile pTile = pCity.tile();

							int iDistance = distanceTile(pTile);
							if (iDistance <= iMaxDistance)
							{
								// Passes the inverse of the raiders tribe's water-move flag to the
								// pathfinder.
								if (game().findPathDistance(poolDispose.Value, this, pTile, !bWater, out iDistance) && iDistance <= iMaxDistance)
								{
									if (eTribe != TribeType.NONE)
									{
										iDistance = infos().utils().modify(iDistance, pCity.player().tribeOpinion(eTribe).miRaidDistModifier);
									}

									if (iDistance < iBestDistance)
									{
										iBestDistance = iDistance;
										pBestCity = pCity;
									}
								}
							}
						}
					}
				}
			}

			return pBestCity;
		}

		/// <summary>
		/// One message object is reused; its unit id is overwritten for each living worker on the
		/// tile before the event is queued.
		/// </summary>
		protected virtual void sendWorkerAction(UnitAction actionMsg)
		{
			using (var scope = CollectionCache.GetListScoped<int>())
			{
				getAliveUnits(scope.Value);

				foreach (int iUnitID in scope.Value)
				{
					Unit pUnit = game().unit(iUnitID);
					if (pUnit.isWorker())
					{
						actionMsg.miUnitID = pUnit.getID();
						game().manager().Interfaces.Renderer.addUnitEvent(actionMsg);
					}
				}
			}
		}

		/// <summary>
		/// Urban building art as seen by eTeam. It applies only to a visible, non-city tile whose
		/// revealed terrain is urban and whose revealed improvement either has no asset variation
		/// or shows buildings. Inside revealed city territory, the nation of the original urban
		/// owner picks the asset; otherwise the global urban asset is used.
		/// </summary>
		public virtual AssetVariationType getUrbanAsset(TeamType eTeam)
		{
			if (!isHidden(eTeam) && !isRevealedCity(eTeam) && getRevealedTerrain(eTeam) == infos().Globals.URBAN_TERRAIN)
			{
				ImprovementType eRevealedImprovement = getRevealedImprovement(eTeam);
				AssetVariationType eImprovementAssetVariation = (eRevealedImprovement != ImprovementType.NONE) ? infos().improvement(eRevealedImprovement).meAssetVariation : AssetVariationType.NONE;

				if (eImprovementAssetVariation == AssetVariationType.NONE || infos().assetVariation(eImprovementAssetVariation).mbShowBuildings)
				{
					if (hasRevealedCityTerritory(eTeam))
					{
						PlayerType eOrigUrbanOwner = getOrigUrbanOwner();
						if (eOrigUrbanOwner != PlayerType.NONE)
						{
							NationType eNation = game().player(eOrigUrbanOwner).getNation();
							if (eNation != NationType.NONE)
							{
								return infos().nation(eNation).meUrbanAsset;
							}
						}
					}

					return infos().Globals.ASSET_VARIATION_URBAN;
				}
			}

			return AssetVariationType.NONE;
		}

		/// <summary>
		/// Precedence: owning player, then owning tribe, then tribe site; NONE if none of these
		/// apply.
		/// </summary>
		public virtual PlayerColorType getOwnerColor(Player pActivePlayer)
		{
			if (hasOwner())
			{
				return owner().getPrimaryPlayerColor(pActivePlayer);
			}
			else if (hasOwnerTribe())
			{
				return infos().teamColor(infos().tribe(getOwnerTribe()).meTeamColor).meTeamPlayerColor;
			}
			else if (isTribeSite())
			{
				return infos().teamColor(infos().tribe(getTribeSite()).meTeamColor).meTeamPlayerColor;
			}

			return PlayerColorType.NONE;
		}

		/// <summary>
		/// Fraction of the improvement built. For example, 4 total turns with 1 left gives 0.75. It
		/// returns 0 without an improvement or when the original turn count is not positive.
		/// </summary>
		public virtual float getConstructionProgress()
		{
			if (hasImprovement())
			{
				int total = getImprovementBuildTurnsOriginal();
				if (total > 0)
				{
					return (float)(total - getImprovementBuildTurnsLeft()) / (float)(total);
				}
			}

			return 0.0f;
		}

		/// <summary>
		/// No construction asset when eTeam has not seen the improvement, or when no build turns
		/// remain (unless bDebug). DEFAULT maps to the generic construction asset.
		/// </summary>
		public virtual AssetType getConstructionAsset(TeamType eTeam, bool bDebug)
		{
			if (!hasRevealedImprovement(eTeam))
			{
				return AssetType.NONE;
			}

			if (!bDebug)
			{
				if (getImprovementBuildTurnsLeft() == 0)
				{
					return AssetType.NONE;
				}
			}

			AssetType eConstructionAsset = revealedImprovement(eTeam).meAssetConstruction;
			if (eConstructionAsset == AssetType.DEFAULT)
			{
				eConstructionAsset = infos().Globals.ASSET_CONSTRUCTION_IMPROVEMENT_GENERIC;
			}

			return eConstructionAsset;
		}

		/// <summary>
		/// The viewer's own control colour, or the faded preview colour, comes first. Then each
		/// other living player controlling this water adds its border colour, judged from the
		/// viewer's team.
		/// </summary>
		public virtual void getWaterTileColor(List<ColorType> tileColors, Player pForPlayer)
		{
			using (var scope = new UnityProfileScope("Tile.getWaterTileColor"))
			{
				if (isWaterControl(pForPlayer.getTeam(), pForPlayer.getTeam()))
				{
					tileColors.Add(pForPlayer.getBorderColor(pForPlayer));
				}
				else if (game().manager().UI.isWaterControlPreview(this) || game().manager().UI.isWaterControlHoverPreview(this))
				{
					tileColors.Add(infos().Globals.COLOR_SELECTION_FADED);
				}

				for (PlayerType ePlayer = 0; ePlayer < game().getNumPlayers(); ePlayer++)
				{
					Player pLoopPlayer = game().player(ePlayer);
					if (pLoopPlayer != pForPlayer)
					{
						if (pLoopPlayer.isAlive())
						{
							if (isWaterControl(pLoopPlayer.getTeam(), pForPlayer.getTeam()))
							{
								tileColors.Add(pLoopPlayer.getBorderColor(pForPlayer));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Collects facing options. A direction toward land with the same player and tribe owner
		/// gets RotationType.NONE, and a river edge gets its river rotation. A direction can appear
		/// twice when the improvement has both flags.
		/// </summary>
		public virtual void getImprovementRotations(List<PairStruct<DirectionType, RotationType>> aRotations)
		{
			if (hasImprovement())
			{
				for (DirectionType eDirection = DirectionType.NW; eDirection < DirectionType.NUM_TYPES; ++eDirection)
				{
					if (improvement().mbRotateTowardsLand)
					{
						Tile pAdjacent = tileAdjacent(eDirection, true);

						if (pAdjacent != null && pAdjacent.isLand()
						&& pAdjacent.getOwner() == getOwner() && pAdjacent.getOwnerTribe() == getOwnerTribe())
						{
							aRotations.Add(PairStruct.Create(eDirection, RotationType.NONE));
						}
					}

					if (improvement().mbRotateToRiverEdge)
					{
						RotationType eRotation = getRiver(eDirection);

						if (eRotation != RotationType.NONE)
						{
							aRotations.Add(PairStruct.Create(eDirection, eRotation));
						}
					}
				}
			}
		}

		protected Tile.NetworkData mpCurrentData = null;

		[SkipCheckSaveConsistency]
		protected Tile.NetworkData mpLastUpdateData = null;

		[SkipCheckSaveConsistency]
		protected BitMaskMulti mDirtyBits = new BitMaskMulti(58);

		[SkipCheckSaveConsistency]
		protected Game mpGame = null;
		/// <summary>
		/// Ids and coordinates are stored as short and start at -1. getTilesAtDistance copies miX
		/// and miY into ints before stepping.
		/// </summary>
		protected short miID = (short)-1;
		protected short miX = (short)-1;
		protected short miY = (short)-1;
		protected short miArea = (short)-1;
		protected short miLandSection = -1;

		[SkipCheckSaveConsistency]
		protected Comparison<int> distanceDelegate = null;

		[SkipCheckSaveConsistency]
		protected Comparison<int> unitDistanceDelegate = null;

		/// <summary>
		/// Orders two unit ids by how their tiles compare under distanceCompareTo.
		/// </summary>
		private int compareUnitTileDistance(int x, int y) => distanceCompareTo(mpGame.unit(x).getTileID(), mpGame.unit(y).getTileID());

		/// <summary>
		/// When the original tile has a city, only tiles in that same city territory qualify.
		/// Within that, a city tile always counts. Otherwise the tile needs a finished improvement
		/// that gives positive XP to at least one of the unit's traits.
		/// </summary>
		private bool isUnitXPTile(ref Tile.UnitXPTileData data)
		{
			if (data.pOriginalTile.hasCity())
			{
				if (data.pOriginalTile.getCityTerritory() != getCityTerritory())
				{
					return false;
				}
			}

			if (hasCity())
			{
				return true;
			}

			ImprovementType eImprovement = getImprovementFinished();
			if (eImprovement != ImprovementType.NONE)
			{
				foreach (UnitTraitType eTrait in infos().unit(data.eUnit).maeUnitTrait)
				{
					if (infos().improvement(eImprovement).maiUnitTraitXP[(int)eTrait] > 0)
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
