using Ixretec.SystemCore;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace WelmeZa.GameCore
{
	/// <summary>
	/// Drives map setup in order: a script is assigned, buildMap sizes and fills the tiles,
	/// addPlayers picks starts and creates units or cities, then postPlayerPlacement turns the
	/// leftover city sites into tribe or barbarian sites.
	/// </summary>
	public class MapBuilder
	{
		public bool						HasMapScript()									{ return (mpMapScript != null); }

		public virtual Type				GetMapScript(string name)
		{
			Type interfaceType = typeof(IMapScriptInterface);

			// Scans every loaded assembly so a map script can come from any loaded assembly, not
			// just this one; the first match by simple type name wins, so two scripts with the
			// same name in different namespaces cannot both be reached.
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (Type type in assembly.GetTypes())
				{
					if (type.Name == name && interfaceType.IsAssignableFrom(type) && !type.IsAbstract)
					{
						return type;
					}
				}
			}

			return null;
		}

		public virtual bool				assignMapScript(string zScriptName, ref MapParameters pParams, Infos pInfos)
		{
			using (new UnityProfileScope("MapBuilder.assignMapScript"))
			{
				UnityEngine.Debug.Log("[Loading] Loading MapScript: " + zScriptName);
				Type type = GetMapScript(zScriptName);
				if (type == null)
				{
					return false;
				}

				// The script type must declare a constructor taking exactly (ref MapParameters,
				// Infos); with any other signature GetConstructor returns null and the method
				// returns false.
				Type[] parameterTypes = new Type[] { typeof(MapParameters).MakeByRefType(), typeof(Infos) };
				// Reflection writes a by-ref argument back into this array, not into pParams, so
				// changes the constructor makes to the parameters do not reach the caller.
				object[] parameters = new object[] { pParams, pInfos };
				mpMapScript = type.GetConstructor(parameterTypes)?.Invoke(parameters) as IMapScriptInterface;

				if (mpMapScript == null)
				{
					return false;
				}

				return true;
			}
		}

		public virtual bool				assignMapData(MapData mapData)
		{
			// Does nothing and returns false unless assignMapScript has already succeeded.
			using (new UnityProfileScope("MapBUilder.assignMapData"))
			{
				if (mpMapScript == null)
				{
					return false;
				}

				mpMapScript.AssignMapData(mapData);

				return true;
			}
		}

		/// <summary>
		/// Returns false, leaving the game map untouched, when no script is assigned or the
		/// script's Build fails; initMap must run before the loop because the tiles it fills are
		/// created there.
		/// </summary>
		public virtual bool				buildMap(Game pGame)
		{
			using UnityProfileScope profileScope = new ("MapBuilder.buildMap");
			using Game.GameInitializingScope gameinit = new (pGame);

			if (mpMapScript == null)
			{
				return false;
			}

			if (!mpMapScript.Build())
			{
				return false;
			}

			pGame.initMap(mpMapScript.MapWidth, mpMapScript.MapHeight, mpMapScript.MinCitySiteDistance, mpMapScript.MapEdgesSafe);

			foreach (TileData tileData in mpMapScript.GetTileData())
			{
				// Tile data is matched to game tiles by its ID, so the order GetTileData returns
				// does not matter.
				pGame.tile(tileData.ID).loadTileData(tileData);
			}

			return true;
		}

		public virtual void				addPlayers(Game pGame)
		{
			using UnityProfileScope profileScope = new ("MapBuilder.addPlayers");
			using Game.GameInitializingScope gameinit = new (pGame);

			if (mpMapScript != null)
			{
				for (PlayerType ePlayer = 0; (sbyte) ePlayer < (sbyte) pGame.getNumPlayers(); ePlayer++)
				{
					// Invalid and priority targets must be set before assignPlayerCitySites runs,
					// because start scoring and the sorted site list both skip tiles the AI marks
					// invalid.
					using (ReleasePool<List<int>>.AcquireScope invalidScope = CollectionCache.GetListScoped<int>())
					{
						//invalid first so they take precedence if a tile overlaps
						mpMapScript.GetInvalidTilesForAI(ePlayer, invalidScope.Value);

						foreach (int index in invalidScope.Value)
						{
							pGame.player(ePlayer).AI.setInvalidTarget(index, true);
						}
					}

					using (ReleasePool<List<int>>.AcquireScope priorityScope = CollectionCache.GetListScoped<int>())
					{
						mpMapScript.GetPriorityTilesForAI(ePlayer, priorityScope.Value);

						foreach (int index in priorityScope.Value)
						{
							pGame.player(ePlayer).AI.setPriorityTarget(index, true);
						}
					}
				}
			}

			// Fills every player's starting-tile list; the loops below rely on it and assert when
			// a player ends up with none.
			assignPlayerCitySites(pGame);

			//If the player has enabled team colors will choose nations based on which team the player is on
			bool humanChoosesCivs = false;
			for (PlayerType i = 0; (sbyte)i < (sbyte)pGame.getNumPlayers(); ++i)
			{
				Player pPlayer = pGame.player(i);

				if (pPlayer.isHuman() && pPlayer.getNation() == NationType.NONE)
				{
					humanChoosesCivs = true;
					break;
				}
			}

			for (PlayerType i = 0; (sbyte)i < (sbyte)pGame.getNumPlayers(); ++i)
			{
				Player pPlayer = pGame.player(i);

				for (int j = 0; j < pPlayer.getNumStartingTiles(); j++)
				{
					Tile pStartTile = pGame.tile(pPlayer.getStartingTileID(j));
					if (pStartTile != null)
					{
						// The first starting tile gets a bigger generated urban area (3 to 4) than
						// the extra sites (1 to 2); tiles that already touch urban tiles are just
						// claimed for the player.
						if (pStartTile.countAdjacentUrban() == 0)
						{
							//modder underpowered nations, or those without ruins
							if (j == 0)
							{
								pStartTile.generateUrbanCitySite(3, 4);
							}
							else
							{
								pStartTile.generateUrbanCitySite(1, 2);
							}
						}
						else
						{
							pStartTile.makeUrban(i);
						}

						using (ReleasePool<List<int>>.AcquireScope indexScope = CollectionCache.GetListScoped<int>())
						{
							pStartTile.getTilesInRange(pGame.infos().Globals.START_REVEAL_RADIUS, indexScope.Value, false);
							foreach (int tileIndex in indexScope.Value)
							{
								Tile pTile = pGame.tile(tileIndex);
								pTile.makeRevealed(pPlayer.getTeam(), pPlayer.getPlayer());
							}
						}
					}
				}

				Tile playerStartingTile = pPlayer.startingTile();
				if (playerStartingTile == null)
				{
					//The map builder is supposed to validate that a player's nation and nearby starting tiles are both unclaimed.
					IxretecAssert.Assert(false, "Failed to find starting tile for player " + (sbyte)i);
				}
				else if (!((!pGame.isTeamColors()) && humanChoosesCivs && pPlayer.isHuman() == false) || pPlayer.getNation() == NationType.NONE)
				{
					bool foundCityCreated = false;
					List<UnitType> eCreateList = new List<UnitType>();

					for (UnitType eUnit = 0; eUnit < pGame.infos().unitsNum(); eUnit++)
					{
						// Each unit type adds miStartFirst units; only the first founder unit is
						// created at once with createUnitNext, and every other one, including
						// extra founders, is queued and filtered by isUnitInvalid.
						for (int iLoop = pGame.infos().unit(eUnit).miStartFirst, j = 0; j < iLoop; j++)
						{
							if (pGame.infos().unit(eUnit).mbFound && !foundCityCreated)
							{
								pGame.createUnitNext(eUnit, playerStartingTile, i);
								foundCityCreated = true;
							}
							else
							{
								eCreateList.Add(eUnit);
							}
						}
					}

					foreach (UnitType eUnit in eCreateList)
					{
						if (!pGame.isUnitInvalid(eUnit, pPlayer))
						{
							pPlayer.createNewUnit(eUnit, playerStartingTile, false);
						}
					}
				}
				else
				{
					Tile foundTile = pPlayer.AI.getBestFoundTile(playerStartingTile, null, out _);
					if (foundTile == null)
					{
						IxretecAssert.Assert(false, "Could not find best starting location");
						// Falls back to the start tile itself so a city is always founded even
						// when no better site is found.
						foundTile = playerStartingTile;
					}
					pPlayer.foundCity(foundTile, pPlayer.AI.getBestFoundFamily(foundTile), NationType.NONE);
				}
			}
		}

		/// <summary>
		/// Script-locked starts are added first, then every other player takes the highest-scoring
		/// free city site; a player that gets no valid site is left with no start.
		/// </summary>
		protected virtual void			assignPlayerStarts(Game pGame)
		{
			using UnityProfileScope profileScope = new ("MapBuilder.assignPlayerStarts");

			// add in user-set tiles with locks during setup screen
			if (mpMapScript != null)
			{
				for (PlayerType ePlayer = 0; (sbyte)ePlayer < (sbyte)pGame.getNumPlayers(); ePlayer++)
				{
					int iStart = mpMapScript.GetPlayerStart(ePlayer);

					if (iStart != -1)
					{
						pGame.player(ePlayer).addStartingTileID(iStart);
					}
				}
			}

			using (ReleasePool<HashSet<int>>.AcquireScope availableScope = CollectionCache.GetHashSetScoped<int>())
			{
				HashSet<int> city_sites = availableScope.Value;

				for (int i = 0; i < pGame.getNumTiles(); i++)
				{
					Tile pTile = pGame.tile(i);

					if (pTile != null && pTile.isCitySiteAny())
					{
						city_sites.Add(i);
					}
				}

				// place the rest by score
				for (PlayerType ePlayer = 0; (sbyte) ePlayer < (sbyte) pGame.getNumPlayers(); ePlayer++)
				{
					Player pPlayer = pGame.player(ePlayer);
					int nStartIndex = pPlayer.getStartingTileID();

					// placed by script
					if (nStartIndex != -1)
					{
						city_sites.Remove(nStartIndex);
						continue;
					}

					int bestScore = 0;
					Tile pBestTile = null;

					foreach (int siteIndex in city_sites)
					{
						//select a site that none of our players want to avoid
						if (!pPlayer.AI.isInvalidTarget(siteIndex))
						{
							int score = 0;
							Tile pTile = pGame.tile(siteIndex);

							// The weights are spaced apart (16000, 8000, 4000/2000, 1000) so each
							// higher rule outweighs all the lower ones together; the random 0 to
							// 999 only breaks ties inside a group. Own nation site on an active
							// start, not a tribe site: 16000+8000+4000+1000+rand = 29000 to 29999.
							if (pPlayer.hasNation() && pTile.getNationSite() == pPlayer.getNation())
							{
								score += 16000;
							}

							if (pTile.getNationSite() == NationType.NONE || pPlayer.getNation() == pTile.getNationSite())
							{
								score += 8000;
							}

							// prefer active start sites to help guarantee human has best site
							if (pTile.getCitySite() == CitySiteType.ACTIVE_START)
							{
								score += 4000;
							}
							else if (pTile.getCitySite() == CitySiteType.ACTIVE || pTile.getCitySite() == CitySiteType.ACTIVE_RESERVED)
							{
								score += 2000;
							}

							// prefer to not be a tribe site as script doesn't check marginal city sites for tribes
							if (!pTile.isTribeSite())
							{
								score += 1000;
							}

							score += pGame.randomNext(1000);

							// On equal scores the higher tile index wins, so the pick depends only
							// on the seeded random and not on HashSet order.
							if (score > bestScore || (score == bestScore && siteIndex > (pBestTile != null ? pBestTile.getID() : -1)))
							{
								pBestTile = pTile;
								bestScore = score;
							}
						}
					}

					if (pBestTile != null)
					{
						pBestTile.setCitySite(CitySiteType.ACTIVE_START);
						pPlayer.addStartingTileID(pBestTile.getID());
						city_sites.Remove(pBestTile.getID());
					}
				}
			}

			// Rebuilt after every start is fixed, since the sort and the human-distance values
			// depend on the chosen starts.
			initSortedCitySites(pGame);
		}

		public virtual int				tilePassableAdjacent(Game pGame, int iFromTile, DirectionType eDirection)
		{
			Tile pTile = pGame.tile(iFromTile);
			Tile pAdjacentTile = pTile.tileAdjacent(eDirection);

			if (pAdjacentTile != null && !pAdjacentTile.impassable() && pAdjacentTile.isLand())
			{
				return pAdjacentTile.getID();
			}

			return -1;
		}

		// Compute and store citysites sorted priority
		protected struct PlayerSite : IComparable<PlayerSite>
		{
			public Tile						pTile;
			public Player					pPlayer;
			public int						iDistanceFromHumanStart;

			bool isInStartingArea()
			{
				return isInStartingArea(this);
			}

			bool isInStartingArea(PlayerSite other)
			{
				for (int i = 0; i < other.pPlayer.getNumStartingTiles(); ++i)
				{
					// Compares areas with every starting tile of the other player, so extra sites
					// already given also count as part of the starting area.
					if (pTile.getArea() == other.pPlayer.startingTile(i).getArea())
					{
						return true;
					}
				}

				return false;
			}

			bool isInStartingLandSection()
			{
				return isInStartingLandSection(this);
			}

			bool isInStartingLandSection(PlayerSite other)
			{
				for (int i = 0; i < other.pPlayer.getNumStartingTiles(); ++i)
				{
					if (pTile.getLandSection() == other.pPlayer.startingTile(i).getLandSection())
					{
						return true;
					}
				}

				return false;
			}

			// Compare this instance to another PlayerSite
			public int CompareTo(PlayerSite rhs)
			{
				// Prioritize sites they already have from setup.
				bool isLHSHasNationSite = pPlayer.hasNation() && (pTile.getNationSite() == pPlayer.getNation());
				bool isRHSHasNationSite = rhs.pPlayer.hasNation() && (rhs.pTile.getNationSite() == rhs.pPlayer.getNation());

				// Sort order, each step used only when all earlier ones tie: the player's own
				// nation site, not another civ's nation site, in own start area, in the other
				// player's start area, AI too close to a human, same land section, nearest start,
				// fewer starts, player id, tile id.
				if (isLHSHasNationSite != isRHSHasNationSite)
				{
					return (isLHSHasNationSite ? -1 : 1);
				}

				// Avoid setup sites of other civs.
				bool isLHSHasNationSite2 = pTile.getNationSite() != NationType.NONE && (pTile.getNationSite() != pPlayer.getNation());
				bool isRHSHasNationSite2 = rhs.pTile.getNationSite() != NationType.NONE && (rhs.pTile.getNationSite() != rhs.pPlayer.getNation());

				if (isLHSHasNationSite2 != isRHSHasNationSite2)
				{
					return (isLHSHasNationSite2 ? 1 : -1);
				}

				// Break sorting ties based on sites in starting land areas.
				bool isLHSInStartArea = this.isInStartingArea();
				bool isRHSInStartArea = rhs.isInStartingArea();
				bool isLHSInRHSStartArea = this.isInStartingArea(rhs);
				bool isRHSInLHSStartArea = rhs.isInStartingArea(this);

				if (isLHSInStartArea != isRHSInStartArea)
				{
					return (isLHSInStartArea ? -1 : 1);
				}

				if (isRHSInLHSStartArea != isLHSInRHSStartArea)
				{
					return (isRHSInLHSStartArea ? -1 : 1);
				}

				// Now break ties based on distance from Human players to make sure AIs dont start in their back yard
				bool bLHSInHumanRange = !this.pPlayer.isHuman() && this.iDistanceFromHumanStart < pTile.infos().Globals.MIN_DISTANCE_AI_FROM_HUMANS;
				bool bRHSInHumanRange = !rhs.pPlayer.isHuman() && rhs.iDistanceFromHumanStart < pTile.infos().Globals.MIN_DISTANCE_AI_FROM_HUMANS;
				if (bLHSInHumanRange != bRHSInHumanRange)
				{
					return (bLHSInHumanRange ? 1 : -1); // minus because we want to sort distance from human site, less is better
				}

				// When both are too close to humans, the one farther from a human comes first.
				if (bLHSInHumanRange && bRHSInHumanRange)
				{
					return rhs.iDistanceFromHumanStart.CompareTo(this.iDistanceFromHumanStart);
				}

				// Now break ties based on being able to walk to start tiles within land section.
				bool isLHSInStartArea2 = this.isInStartingLandSection();
				bool isRHSInStartArea2 = rhs.isInStartingLandSection();

				if (isLHSInStartArea2 != isRHSInStartArea2)
				{
					return (isLHSInStartArea2 ? -1 : 1);
				}

				// Now break ties based on nearest player start location, finally by player id, then by tile ID
				int nearestStartTileDist = pTile.distanceTile(pPlayer.startingTile());
				int nearestStartTileDistRHS = rhs.pTile.distanceTile(rhs.pPlayer.startingTile());

				if (nearestStartTileDist != nearestStartTileDistRHS)
				{
					return (nearestStartTileDist.CompareTo(nearestStartTileDistRHS));
				}

				if (pPlayer != rhs.pPlayer)
				{
					if (pPlayer.getNumStartingTiles() != rhs.pPlayer.getNumStartingTiles())
					{
						return pPlayer.getNumStartingTiles().CompareTo(rhs.pPlayer.getNumStartingTiles());
					}

					// The last two keys make the order total, so List.Sort gives the same result
					// each run despite being unstable.
					return pPlayer.getPlayer().CompareTo(rhs.pPlayer.getPlayer());
				}

				return pTile.getID().CompareTo(rhs.pTile.getID());
			}

			public override string ToString()
			{
				return pTile.ToString() + " - " + ((sbyte)pPlayer.getPlayer());
			}
		};

		/// <summary>
		/// Adds one entry per (site, player) for each active site that is not already any player's
		/// start and that the player does not mark invalid; all entries for a tile share the same
		/// shortest path distance to a human start, which stays int.MaxValue when there are no
		/// humans.
		/// </summary>
		protected virtual void			initSortedCitySites(Game pGame)
		{
			using UnityProfileScope profileScope = new ("MapBuilder.initSortedCitySites");
			//First, clear out all previous player sites and re-determine which ones are still available.
			azSortedCitySites.Clear();

			// Build a weighted list of sites available to any player.
			using (ReleasePool<List<int>>.AcquireScope availableScope = CollectionCache.GetListScoped<int>())
			{
				List<int> available = availableScope.Value;
				pGame.getCitySites(availableScope.Value);
				
				foreach (int index in available)
				{
					Tile pTile = pGame.tile(index);
					if (pTile.isCitySiteActive(TeamType.NONE))
					{
						int iMinHumanPlayerDistance = int.MaxValue;
						bool bValid = true;

						// determine if tile is valid for any human player start.
						for (PlayerType ePlayer = 0; (sbyte)ePlayer < (sbyte)pGame.getNumPlayers(); ePlayer++)
						{
							Player player = pGame.player(ePlayer);

							// Tile is already a start.   Not valid for other players as they would conflict on typing.
							if (player.isStartingTile(index))
							{
								bValid = false;
								break;
							}

							Tile startTile = player.startingTile();
							if (startTile != null)
							{
								int iPath;
								pGame.findPathDistance(mpTilePathfinder, pTile, startTile, true, out iPath);

								// determine distance from human starts
								if (player.isHuman())
								{
									iMinHumanPlayerDistance = Math.Min(iMinHumanPlayerDistance, iPath);
								}
							}
						}

						// If tile is valid, add it as player start for all starting players.
						if (bValid)
						{
							for (PlayerType ePlayer = 0; (sbyte)ePlayer < (sbyte)pGame.getNumPlayers(); ePlayer++)
							{
								Player pPlayer = pGame.player(ePlayer);
								
								//Ignore any tiles that the AI does not want
								if (pPlayer.AI.isInvalidTarget(index))
								{
									continue;
								}

								PlayerSite playerSite = new PlayerSite { 
									pTile = pTile,
									pPlayer = pPlayer, 
									iDistanceFromHumanStart = iMinHumanPlayerDistance };

								azSortedCitySites.Add(playerSite);
							}
						}
					}
				}

				// Finally sort them.
				azSortedCitySites.Sort();
			}
		}

		/// <summary>
		/// Takes the player's first entry in sorted order and removes every entry for that tile, so
		/// no two players can get the same site; returns null once the player has no entries left.
		/// </summary>
		protected virtual Tile			getNextBestPlayerCitySite(Player pPlayer)
		{
			for (int i = 0; i < azSortedCitySites.Count; ++i)
			{
				if (azSortedCitySites[i].pPlayer == pPlayer)
				{
					Tile result = azSortedCitySites[i].pTile;
					claimCitySite(i);
					return result;
				}
			}

			return null;
		}

		protected virtual void			claimCitySite(int index)
		{
			Tile pDesiredTile = azSortedCitySites[index].pTile;

			// Walks backwards so RemoveAt does not shift entries that are still to be checked.
			for (int i = azSortedCitySites.Count - 1; i >= 0; --i)
			{
				if (azSortedCitySites[i].pTile == pDesiredTile)
				{
					azSortedCitySites.RemoveAt(i);
				}
			}
		}

		protected virtual void			assignPlayerCitySites(Game pGame)
		{
			using UnityProfileScope profileScope = new ("MapBuilder.assignPlayerCitySites");
			//Determine and assign player start locations for all AIs.
			assignPlayerStarts(pGame);

			// assign AIs avg # cities
			int aiPlayers = pGame.getNumPlayersInt() - pGame.getNumHumans();

			if (aiPlayers < 1)
			{
				return;
			}

			// Example: 3 AIs, miAvgCities 4 gives 3*(4-1) = 9 extra sites; with a single AI,
			// miLoneOpponentChange adjusts the total.
			int nExtraSites = aiPlayers * (pGame.development().miAvgCities - 1);
			
			if (aiPlayers == 1)
			{
				nExtraSites += pGame.development().miLoneOpponentChange;
			}

			if (nExtraSites < 1)
			{
				return;
			}

			// Includes the first start; caps each AI at the smaller of miMaxCities and an even
			// share of all city sites.
			int maxCitiesPerAI = Math.Min(pGame.development().miMaxCities, (pGame.getCitySiteCount() / pGame.getNumPlayersInt()));

			for (int i = 0; i < azSortedCitySites.Count && nExtraSites > 0; ++i)
			{
				Player pPlayer = azSortedCitySites[i].pPlayer;

				if (!pPlayer.isHuman() && pGame.development().miAvgCities > 0)
				{
					if (pPlayer.getNumStartingTiles() < maxCitiesPerAI) // use up and get next best
					{
						pPlayer.addStartingTileID(azSortedCitySites[i].pTile.getID());
						--nExtraSites;
						claimCitySite(i);
						// Claiming may remove entries before i, so i is stepped back and the list
						// resorted; resorting can change order as start areas grow, and the scan
						// goes on from there.
						--i;
						azSortedCitySites.Sort(); //resort,  favoring sites that are less close to the new city
					}
					else	//I don't need to go back and forth removing and re-adding the same player.
					{
						//This is ok because we're iterating forward, so their tiles to empty out will always be further back.
						for (int j = azSortedCitySites.Count - 1; j >= i; --j) 
						{
							if (azSortedCitySites[j].pPlayer == pPlayer)
							{
								azSortedCitySites.RemoveAt(j);
							}
						}
						--i;
					}
				}
			}
		}

		public virtual void				postPlayerPlacement(Game pGame)
		{
			using UnityProfileScope profileScope = new ("MapBuilder.postPlayerPlacement");
			using Game.GameInitializingScope gameinit = new (pGame);

			using ReleasePool<List<int>>.AcquireScope availableScope = CollectionCache.GetListScoped<int>();
			List<int> citySites = availableScope.Value;
			// Clears the site improvement from every site first, so only sites activated below
			// carry it.
			pGame.getCitySites(citySites);

			foreach (int cityIndex in citySites)
			{
				Tile pTile = pGame.tile(cityIndex);
				if (pTile.getImprovement() == pGame.infos().Globals.CITY_SITE_IMPROVEMENT)
				{
					pTile.clearImprovement();
				}
			}

			for (PlayerType ePlayer = (PlayerType)0; (sbyte)ePlayer < (sbyte)pGame.getNumPlayers(); ++ePlayer)
			{
				Player pPlayer = pGame.player(ePlayer);

				for (int i = 0; i < pPlayer.getNumStartingTiles(); ++i)
				{
					Tile pTile = pGame.tile(pPlayer.getStartingTileID(i));
					// Every starting tile that is not used yet is activated and marked with the
					// city-site improvement.
					if (pTile.getCitySite() != CitySiteType.USED)
					{
						activateCitySiteTile(pGame, pTile, CitySiteType.ACTIVE, pGame.infos().Globals.CITY_SITE_IMPROVEMENT);
					}					
				}
			}


			// Add all the tribe sites not already used by a neighboring city.

			if (!pGame.tribeLevel().mbNoTribe)
			{ 

				for (PlayerType ePlayer = (PlayerType)0; (sbyte)ePlayer < (sbyte)pGame.getNumPlayers(); ++ePlayer)
				{
					Player pPlayer = pGame.player(ePlayer);

					// Only human players, or every player when AIs get no extra cities, get empty
					// and barbarian sites near them.
					if (pPlayer.isHuman() || pGame.development().miAvgCities == 0)
					{
						int numPlayerSites = pPlayer.getNumStartingTiles();

						int numEmptySites = pGame.tribeLevel().miEmptySites;
						int numBarbSites = pGame.tribeLevel().miBarbSites;  // start with any given barb sites.  Usually does not happen

						// reduce empty sites by the number we already obtained.
						numEmptySites -= numPlayerSites - 1; // don't count initial site.   may want to reconsider prefer for scoring variable

						if (numEmptySites < 0)  // we have more than empty sites left, convert them to barb sites
						{
							numBarbSites += numEmptySites;
							numEmptySites = 0;
						}

						// assign empty sites to player
						for (int i = 0; i < numEmptySites; ++i)
						{
							Tile pEmptySite = getNextBestPlayerCitySite(pPlayer);
							if (pEmptySite != null)
							{
								activateCitySiteTile(pGame, pEmptySite, CitySiteType.ACTIVE_RESERVED, pGame.infos().Globals.CITY_SITE_IMPROVEMENT);
							}
						}

						//do not generate barb sites if this option is set.
						if (!pGame.isGameOption(pGame.infos().Globals.GAMEOPTION_TRIBES_ONLY))
						{
							// assign barb sites to player
							for (int i = 0; i < numBarbSites; ++i)
							{
								Tile pBarbSite = getNextBestPlayerCitySite(pPlayer);
								if (pBarbSite != null)
								{
									activateCitySiteTile(pGame, pBarbSite, CitySiteType.ACTIVE, pGame.infos().Globals.TRIBE_IMPROVEMENT, true);
								}
							}
						}
					}
				}
			}

			// assign remaining sites 
			foreach (int siteIndex in citySites)
			{
				Tile pTile = pGame.tile(siteIndex);
				// Each city site not marked used is set to the nearest tribe when only tribes are
				// allowed, or to barbarians when barbarians are forced or it has no tribe; sites
				// that already got an improvement above keep it.
				if (pTile.getCitySite() != CitySiteType.USED)
				{
					if (pGame.isGameOption(pGame.infos().Globals.GAMEOPTION_TRIBES_ONLY))
					{
						pTile.setTribeSite(pGame.findNearestTribeSite(pTile));
					}
					else if (pGame.isGameOption(pGame.infos().Globals.GAMEOPTION_BARBARIANS_ONLY) || !pTile.isTribeSite())
					{
						pTile.setTribeSite(pGame.infos().Globals.BARBARIANS_TRIBE);
					}

					if (!pTile.hasImprovement())
					{
						activateCitySiteTile(pGame, pTile, CitySiteType.ACTIVE, pGame.tribeLevel().mbNoTribe ? pGame.infos().Globals.CITY_SITE_IMPROVEMENT : pGame.infos().Globals.TRIBE_IMPROVEMENT);
					}
				}
			}
		}

		public virtual void				activateCitySiteTile(Game pGame, Tile pCitySite, CitySiteType eSiteType, ImprovementType eImprovement, bool bBarbarians = false)
		{
			pCitySite.setCitySite(eSiteType);

			// Sites with no nearby urban tiles get a small generated urban area; the others are
			// claimed by no player.
			if (pCitySite.countAdjacentUrban() == 0)
			{
				//modder underpowered nations
				pCitySite.generateUrbanCitySite(1, 2);
			}
			else
			{
				pCitySite.makeUrban(PlayerType.NONE);
			}

			if (eImprovement != ImprovementType.NONE)
			{
				// Marking a site barbarian also clears its nation, so a civ no longer counts it as
				// its own setup site.
				if (!pCitySite.isTribeSite() || bBarbarians)
				{
					pCitySite.setTribeSite(pGame.infos().Globals.BARBARIANS_TRIBE);
					pCitySite.setNationSite(NationType.NONE);
				}

				pCitySite.setImprovementFinished(eImprovement);
			}
		}

		protected IMapScriptInterface	mpMapScript					= null;
		protected TilePathfinder		mpTilePathfinder			= new TilePathfinder();
		protected List<PlayerSite>		azSortedCitySites			= new ();
	}
}
