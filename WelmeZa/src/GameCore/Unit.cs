using Ixretec.SystemCore;
using System;
using System.Collections.Generic;
using System.Xml;

namespace WelmeZa.GameCore
{
	public partial class Unit : GameCoreObject
	{
		public virtual GenderType getInitialGender()
		{
			using (ReleasePool<List<FormationType>>.AcquireScope scope = CollectionCache.GetListScoped<FormationType>())
			{
				List<FormationType> aeShuffledFormationTypes = scope.Value;
				// Fills the pooled list with every valid formation, then shuffles it with the game
				// seed so the pick is random but reproducible from the seed.
				getValidFormations(aeShuffledFormationTypes);
				aeShuffledFormationTypes.Shuffle<FormationType>(game().nextSeed());

				// Takes the first formation in shuffled order that carries a gender; formations
				// with no gender are skipped rather than ending the search.
				foreach (FormationType eFormationType in aeShuffledFormationTypes)
				{
					GenderType formationGenderType = infos().formation(eFormationType).meGender;
					if (formationGenderType == GenderType.NONE)
					{
						continue;
					}

					return formationGenderType;
				}
			}

			// Reached when there are no valid formations or none of them names a gender.
			return GenderType.NONE;
		}

		/// <summary>
		/// A null tile shows neither the land nor the water model.
		/// </summary>
		public virtual bool shouldShowLandAsset(Tile pTile)
		{
			return (pTile != null && pTile.isLand());
		}

		/// <summary>
		/// Non-workers on water always show the water model. A worker hides it only when the tile
		/// has an improvement whose info sets mbHideWorkers.
		/// </summary>
		public virtual bool shouldShowWaterAsset(Tile pTile)
		{
			if (pTile != null && pTile.isWater())
			{
				if (!isWorker())
				{
					return true;
				}
				else if (!pTile.hasImprovement())
				{
					return true;
				}
				else if (!pTile.improvement().mbHideWorkers)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns NONE unless the unit is improving a land tile that already has an improvement
		/// type. An explicit animation in the improvement info wins; otherwise urban improvements
		/// BUILD and all others DIG.
		/// </summary>
		public virtual WorkerAnimationType getWorkerAnimationType()
		{
			if (!isImprovingTile())
			{
				return WorkerAnimationType.NONE;
			}

			Tile pTile = tile();

			if (pTile == null || pTile.isWater())
			{
				return WorkerAnimationType.NONE;
			}

			ImprovementType improvementType = pTile.getImprovement();
			if (improvementType == ImprovementType.NONE)
			{
				return WorkerAnimationType.NONE;
			}

			WorkerAnimationType workerAnimationType = infos().improvement(improvementType).meWorkerAnimation;
			if (workerAnimationType != WorkerAnimationType.NONE)
			{
				return workerAnimationType;
			}

			if (!infos().improvement(improvementType).mbUrban)
			{
				return WorkerAnimationType.DIG;
			}

			return WorkerAnimationType.BUILD;
		}

		/// <summary>
		/// Appends one pip per fatigue-limit step and returns whether pips were added.
		/// iExtraFatigue is taken off the remaining steps before any mouseover path cost.
		/// </summary>
		public virtual bool getBannerMovementColors(bool bTopUnit, List<ColorType> aePipColors, int iExtraFatigue)
		{
			ClientCore.ClientManager clientManager = game().manager();
			Tile pMouseoverTile = clientManager.Selection.getMouseoverTile();

			bool bHasFatigueMove = (clientManager.Selection.getSelectedUnit() == this);

			TeamType eActiveTeam = clientManager.getActiveTeam();
			int iFatigueLimit = getFatigueLimit();
			// Steps still left this turn. Example: limit 4 with 1 step taken gives 3.
			int iBaseFatigue = iFatigueLimit - getTurnSteps();
			int iFatigue = iBaseFatigue - iExtraFatigue;

			// Only the selected unit previews its path cost, and only while the mouse is over some
			// other tile it can path to from the current waypoint.
			if (bHasFatigueMove && pMouseoverTile != null && pMouseoverTile != tile())
			{
				if (canPathManual(clientManager.getActiveTeam(), pMouseoverTile, tile(), clientManager.Selection.getSelectedUnitWaypoint()))
				{
					int iStepsToMouseover = clientManager.pathfinder().getNumStepsTo(clientManager.Selection.getMouseoverTile());
					int iOrdersToMouseover = getNumOrdersForSteps(iStepsToMouseover);
					// Orders needed to reach the mouseover tile use up remaining steps. Example:
					// base 3, extra 0, 2 orders leaves iFatigue = 1.
					iFatigue -= iOrdersToMouseover;
				}
			}

			// && binds tighter than ||, so the selected unit always shows pips. Any other unit
			// needs all of these: allied with the active team, on top, no cooldown, not a caravan,
			// and at least one step already taken.
			bool bHasFatigueSteps = bHasFatigueMove || isAlliedWith(eActiveTeam) && bTopUnit && !hasCooldown() && !info().mbCaravan && iBaseFatigue < iFatigueLimit;

			if (bHasFatigueSteps)
			{
				// Pips at index iBaseFatigue or higher are steps already spent. Below that,
				// indexes under iFatigue are free moves and the rest are steps the preview would
				// spend. Example with limit 4, base 3, iFatigue 1: move, damage, damage, fatigue.
				for (int i = 0; i < iFatigueLimit; i++)
				{
					if (i >= iBaseFatigue)
					{
						aePipColors.Add(infos().Globals.COLOR_UNIT_FATIGUE_MOVE);
					}
					else if (i < iFatigue)
					{
						aePipColors.Add(infos().Globals.COLOR_UNIT_MOVE);
					}
					else
					{
						aePipColors.Add(infos().Globals.COLOR_DAMAGE);
					}
				}
			}

			return bHasFatigueSteps;
		}

		/// <summary>
		/// Fortify takes priority over testudo. When neither has turns, nothing is appended and
		/// false is returned.
		/// </summary>
		public virtual bool getBannerFortifyColors(List<ColorType> aePipColors)
		{
			int iFortifyTurns = getFortifyTurns();
			int iTestudoTurns = getTestudoTurns();

			ColorType eColor;
			int iMaxTurns;
			int iTurns;

			if (iFortifyTurns > 0)
			{
				eColor = infos().Globals.COLOR_FORTIFY;
				iMaxTurns = infos().Globals.MAX_FORTIFY_TURNS;
				iTurns = iFortifyTurns;
			}
			else if (iTestudoTurns > 0)
			{
				eColor = infos().Globals.COLOR_TESTUDO;
				iMaxTurns = infos().Globals.MAX_TESTUDO_TURNS;
				iTurns = iTestudoTurns;
			}
			else
			{
				return false;
			}

			// Fills up to the max turns from globals, with COLOR_FORTIFY_NONE padding past the
			// turns held. A count above the max is clipped to the max.
			for (int i = 0; i < iMaxTurns; i++)
			{
				if (i < iTurns)
				{
					aePipColors.Add(eColor);
				}
				else
				{
					aePipColors.Add(infos().Globals.COLOR_FORTIFY_NONE);
				}
			}

			return true;
		}

		protected NetworkData mpCurrentData = null;
		/// <summary>
		/// Last-sent values are compared against current values for network deltas and are skipped
		/// by the save consistency check.
		/// </summary>
		[SkipCheckSaveConsistency]
		protected NetworkData mpLastUpdateData = null;
		protected Ixretec.SystemCore.Random mpRandom = new Ixretec.SystemCore.Random(0);
		[SkipCheckSaveConsistency]
		protected BitMaskMulti mDirtyBits = new BitMaskMulti((int)DirtyType.NUM_TYPES);
		[SkipCheckSaveConsistency]
		protected Game mpGame = null;
		protected UnitAI mpAI = null;
		protected int miID = -1;
		protected UnitType meType = UnitType.NONE;
		protected PlayerType mePlayer = PlayerType.NONE;
		protected TribeType meTribe = TribeType.NONE;

		public Unit()
		{
		}

		private int compareCandidates(int x, int y) => game().candidateCompare(x, y);

		/// <summary>
		/// Synced unit state. The constructor sets a freshly created unit's defaults: level 1, no
		/// tile, not alive.
		/// </summary>
		protected class NetworkData : GameCoreNetData
		{
			public NetworkData(Game pGame)
			{
				mzName = "";
				mulSeed = 0;

				mbAlive = false;
				miTileID = -1;
				miGeneralID = -1;
				miDamage = 0;
				miXP = 0;
				miLevel = 1;
				miLevelPromotion = 1;

				miCreateTurn = 0;
				miTurnSteps = 0;
				miFreeActions = 0;
				miCooldownTurns = 0;
				miFortifyTurns = 0;
				miTestudoTurns = 0;
				miRoutChain = 0;
				miRoadMovementModifier = 0;

				mbPass = false;
				mbSleep = false;
				mbSentry = false;
				mbMarch = false;
				mbUnlimbered = false;
				mbAnchored = false;
				mbAutoHarvest = false;
				mbLocked = false;
				mbTempHidden = false;
				mbAutomated = false;
				mbCriticalHit = false;

				meFacing = DirectionType.NONE;
				meGender = GenderType.NONE;
				meOriginalTribe = TribeType.NONE;
				meCooldown = CooldownType.NONE;
				meRebelPlayer = PlayerType.NONE;
				meCaravanMissionTarget = PlayerType.NONE;

				// Per-team raid turns start at -1 and per-player families start at NONE, sized
				// from the game's team and player counts when the data is created.
				maiRaidTurn = ArrayUtilities.Create<int>(pGame.getNumTeamsInt(), -1);
				maePlayerFamily = ArrayUtilities.Create<FamilyType>(pGame.getNumPlayersInt(), FamilyType.NONE);

				maQueueList = new ArrayDeque<UnitQueueData>();
				msePromotions = new SetList<PromotionType>();
				msePromotionsAvailable = new SetList<PromotionType>();
				mseEventStoryOption = new SetList<EventOptionType>();
				mdEventStoryTurn = new DictionaryList<EventStoryType, int>();
				mdEffectUnits = new DictionaryList<EffectUnitType, int>();
			}

			public string mzName;
			public ulong mulSeed;

			public bool mbAlive;
			public int miTileID;
			public int miGeneralID;
			public int miDamage;
			public int miXP;
			public int miLevel;
			public int miLevelPromotion;

			public int miCreateTurn;
			public int miTurnSteps;
			public int miFreeActions;
			public int miCooldownTurns;
			public int miFortifyTurns;
			public int miTestudoTurns;
			public int miRoutChain;
			public int miRoadMovementModifier;

			public bool mbPass;
			public bool mbSleep;
			public bool mbSentry;
			public bool mbMarch;
			public bool mbUnlimbered;
			public bool mbAnchored;
			public bool mbAutoHarvest;
			public bool mbLocked;
			public bool mbTempHidden;
			public bool mbAutomated;
			public bool mbCriticalHit;

			public DirectionType meFacing;
			public GenderType meGender;
			public TribeType meOriginalTribe;
			public CooldownType meCooldown;
			public PlayerType meRebelPlayer;
			public PlayerType meCaravanMissionTarget;

			public int[] maiRaidTurn;
			public FamilyType[] maePlayerFamily;

			public ArrayDeque<UnitQueueData> maQueueList;

			public SetList<PromotionType> msePromotions;
			public SetList<PromotionType> msePromotionsAvailable;
			public SetList<EventOptionType> mseEventStoryOption;
			public DictionaryList<EventStoryType, int> mdEventStoryTurn;
			public DictionaryList<EffectUnitType, int> mdEffectUnits;
		}

		/// <summary>
		/// One value per NetworkData field, named after it. FIRST marks every field, as for a unit
		/// just created.
		/// </summary>
		public enum DirtyType
		{
			FIRST,

			mzName,
			mulSeed,
			mbAlive,
			miTileID,
			miGeneralID,
			miDamage,
			miXP,
			miLevel,
			miLevelPromotion,
			miCreateTurn,
			miTurnSteps,
			miFreeActions,
			miCooldownTurns,
			miFortifyTurns,
			miTestudoTurns,
			miRoutChain,
			miRoadMovementModifier,
			mbPass,
			mbSleep,
			mbSentry,
			mbMarch,
			mbUnlimbered,
			mbAnchored,
			mbAutoHarvest,
			mbLocked,
			mbTempHidden,
			mbAutomated,
			mbCriticalHit,
			meFacing,
			meGender,
			meOriginalTribe,
			meCooldown,
			meRebelPlayer,
			meCaravanMissionTarget,
			maiRaidTurn,
			maePlayerFamily,
			maQueueList,
			msePromotions,
			msePromotionsAvailable,
			mseEventStoryOption,
			mdEventStoryTurn,
			mdEffectUnits,

			NUM_TYPES
		}

		//
		// INIT
		//

		/// <summary>
		/// Server side setup: a living unit of eType for ePlayer (or for eTribe when the player is
		/// NONE) on pTile, with its AI.
		/// </summary>
		public virtual void init(Game pGame, int iID, UnitType eType, PlayerType ePlayer, TribeType eTribe, Tile pTile)
		{
			mpGame = pGame;
			miID = iID;
			meType = eType;
			mePlayer = ePlayer;
			meTribe = eTribe;

			mpCurrentData = new NetworkData(pGame);
			mpLastUpdateData = new NetworkData(pGame);
			makeDirty(DirtyType.FIRST);

			mpCurrentData.mbAlive = true;
			mpCurrentData.miCreateTurn = game().getTurn();
			mpCurrentData.mulSeed = game().nextSeed();
			mpCurrentData.meOriginalTribe = eTribe;
			mpCurrentData.meGender = getInitialGender();

			mpAI = createAI();
			mpAI.init(pGame, this);

			setTileID(pTile.getID());
		}

		public virtual void initClient(Game pGame, bool bLastData)
		{
			mpGame = pGame;
			mpCurrentData = new NetworkData(pGame);

			if (bLastData)
			{
				mpLastUpdateData = new NetworkData(pGame);
			}

			mpAI = createAI();
			mpAI.initClient(pGame, this, bLastData);
		}

		protected virtual UnitAI createAI()
		{
			return new UnitAI();
		}

		public virtual UnitAI AI => mpAI;

		//
		// IDENTITY
		//

		public virtual int getID()
		{
			return miID;
		}

		public virtual UnitType getType()
		{
			return meType;
		}

		public virtual InfoUnit info()
		{
			return infos().unit(getType());
		}

		public virtual bool isAlive()
		{
			return mpCurrentData.mbAlive;
		}

		public virtual PlayerType getPlayer()
		{
			return mePlayer;
		}

		public virtual bool hasPlayer()
		{
			return getPlayer() != PlayerType.NONE;
		}

		public virtual Player player()
		{
			return (hasPlayer()) ? game().player(getPlayer()) : null;
		}

		public virtual TeamType getTeam()
		{
			return (hasPlayer()) ? player().getTeam() : TeamType.NONE;
		}

		public virtual TribeType getTribe()
		{
			return meTribe;
		}

		public virtual bool isTribe()
		{
			return getTribe() != TribeType.NONE;
		}

		public virtual NationType getNation()
		{
			return (hasPlayer()) ? player().getNation() : NationType.NONE;
		}

		public virtual bool isHuman()
		{
			return hasPlayer() && player().isHuman();
		}

		/// <summary>
		/// Units of the same team count as allied. A team of NONE (a tribe unit) is allied with
		/// nobody.
		/// </summary>
		public virtual bool isAlliedWith(TeamType eTeam)
		{
			return (eTeam != TeamType.NONE) && (getTeam() == eTeam);
		}

		public virtual FamilyType getFamily()
		{
			return (hasPlayer()) ? mpCurrentData.maePlayerFamily[(int)getPlayer()] : FamilyType.NONE;
		}

		public virtual bool hasFamily()
		{
			return getFamily() != FamilyType.NONE;
		}

		public virtual UnitCycleGroupType getUnitCycleGroup()
		{
			return info().meCycleGroup;
		}

		public virtual PlayerType getCaravanMissionTarget()
		{
			return mpCurrentData.meCaravanMissionTarget;
		}

		public virtual bool isWorker()
		{
			return info().mbWorker;
		}

		//
		// TILE
		//

		public virtual int getTileID()
		{
			return mpCurrentData.miTileID;
		}

		public virtual Tile tile()
		{
			return game().tile(getTileID());
		}

		public virtual bool at(Tile pTile)
		{
			return (pTile != null) && (pTile.getID() == getTileID());
		}

		/// <summary>
		/// The unit leaves the old tile's unit list and joins the new one's.
		/// </summary>
		public virtual void setTileID(int iNewValue)
		{
			if (getTileID() != iNewValue)
			{
				resetTerritory(-1);
				tile()?.removeUnit(getID());

				updateLastData(DirtyType.miTileID, mpCurrentData.miTileID, ref mpLastUpdateData.miTileID);
				mpCurrentData.miTileID = iNewValue;

				tile()?.addUnit(getID());
				resetTerritory(1);
			}
		}

		/// <summary>
		/// A military unit counts in the military units of its own player's city whose territory
		/// it stands in. The callers bracket a move or a territory change with -1 and +1.
		/// </summary>
		public virtual void resetTerritory(int iChange)
		{
			Tile pTile = tile();
			if (pTile == null || !isAlive() || !infos().Helpers.canDamage(getType()))
			{
				return;
			}

			City pCity = pTile.cityTerritory();
			if (pCity != null && hasPlayer() && pCity.getPlayer() == getPlayer())
			{
				pCity.changeMilitaryUnitCount(getFamily(), iChange);
			}
		}

		/// <summary>
		/// Moves the unit to the nearest tile it may stay on, skipping tiles in the territory of
		/// eTeamTerritoryAvoid.
		/// </summary>
		public virtual void bounce(TeamType eTeamTerritoryAvoid = TeamType.NONE)
		{
			Tile pTile = tile();
			Tile pBestTile = null;
			int iBestDistance = int.MaxValue;

			for (int iTile = 0; iTile < game().getNumTiles(); iTile++)
			{
				Tile pLoopTile = game().tile(iTile);

				if (pLoopTile == null || pLoopTile == pTile)
				{
					continue;
				}
				if (eTeamTerritoryAvoid != TeamType.NONE && pLoopTile.getTeam() == eTeamTerritoryAvoid)
				{
					continue;
				}
				if (!canOccupyTile(pLoopTile, getTeam()))
				{
					continue;
				}

				int iDistance = pLoopTile.distanceTile(pTile);
				if (iDistance < iBestDistance)
				{
					pBestTile = pLoopTile;
					iBestDistance = iDistance;
				}
			}

			if (pBestTile != null)
			{
				setTileID(pBestTile.getID());
			}
		}

		/// <summary>
		/// A unit may stay on pTile when Tile.canUnitOccupy lets it end a move there, as
		/// eVisibilityTeam sees the tile. bTestCity tests hostile cities and units; bTestUnits
		/// tests all the units on the tile, its own side's included.
		/// </summary>
		public virtual bool canOccupyTile(Tile pTile, TeamType eVisibilityTeam, bool bTestCity = false, bool bTestUnits = false)
		{
			return pTile != null && pTile.canUnitOccupy(this, eVisibilityTeam, bTestCity || bTestUnits, bTestUnits, true);
		}

		/// <summary>
		/// A path is searched with pPathfinder; it must be at most iMaxSteps long (-1 for no limit)
		/// and end on a tile the unit may occupy.
		/// </summary>
		public virtual bool canPathTo(Tile pToTile, int iMaxSteps, bool bTestCity, bool bTestUnits, bool bWaterPath, TeamType eVisibilityTeam, PathFinder pPathfinder)
		{
			if (!canOccupyTile(pToTile, eVisibilityTeam, bTestCity, bTestUnits))
			{
				return false;
			}

			if (!pPathfinder.findPath(tile(), pToTile, !(bWaterPath || info().mbWater), out int iDistance))
			{
				return false;
			}

			return (iMaxSteps < 0) || (iDistance <= iMaxSteps);
		}

		/// <summary>
		/// A manual move from pFromTile (or the waypoint, when there is one) to pToTile: the tile
		/// must be revealed to eTeam and reachable.
		/// </summary>
		public virtual bool canPathManual(TeamType eTeam, Tile pToTile, Tile pFromTile, Tile pWaypoint)
		{
			if (!pToTile.isRevealed(eTeam))
			{
				return false;
			}

			Tile pStart = pWaypoint ?? pFromTile;
			TilePathfinder pPathfinder = new TilePathfinder();
			return canOccupyTile(pToTile, eTeam) && pPathfinder.findPath(pStart, pToTile, !info().mbWater, out int iDistance);
		}

		//
		// MOVEMENT
		//

		public virtual int getTurnSteps()
		{
			return mpCurrentData.miTurnSteps;
		}

		public virtual void changeTurnSteps(int iChange)
		{
			if (iChange != 0)
			{
				updateLastData(DirtyType.miTurnSteps, mpCurrentData.miTurnSteps, ref mpLastUpdateData.miTurnSteps);
				mpCurrentData.miTurnSteps += iChange;
			}
		}

		/// <summary>
		/// Steps a unit may take in a turn before it is fatigued; marching adds the march bonus.
		/// </summary>
		public virtual int getFatigueLimit()
		{
			return info().miFatigue + ((isMarch()) ? infos().Globals.MARCH_BONUS : 0);
		}

		public virtual int getStepsToFatigue()
		{
			return Math.Max(0, getFatigueLimit() - getTurnSteps());
		}

		public virtual bool isFatigued()
		{
			return getStepsToFatigue() == 0;
		}

		/// <summary>
		/// One order moves the unit up to its movement in steps. For example, movement 2 and 5
		/// steps need 3 orders.
		/// </summary>
		public virtual int getNumOrdersForSteps(int iSteps)
		{
			int iMovement = Math.Max(1, info().miMovement);
			return (Math.Max(0, iSteps) + iMovement - 1) / iMovement;
		}

		public virtual bool isMarch()
		{
			return mpCurrentData.mbMarch;
		}

		/// <summary>
		/// A unit of a player may march once a turn; enabled when the player can pay the march
		/// cost in training. Whether the unit must be fatigued first is the caller's choice.
		/// </summary>
		public virtual bool canMarch(Player pPlayer, bool bTestEnabled = false)
		{
			if (!canAct(pPlayer) || isMarch())
			{
				return false;
			}

			if (bTestEnabled)
			{
				if (pPlayer.getYieldStockpileWhole(infos().Globals.TRAINING_YIELD) < infos().Globals.UNIT_MARCH_COST)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The player pays the march cost in training and the unit gains the march bonus steps.
		/// </summary>
		public virtual void march(Player pPlayer)
		{
			pPlayer.changeYieldStockpileWhole(infos().Globals.TRAINING_YIELD, -infos().Globals.UNIT_MARCH_COST);
			updateLastData(DirtyType.mbMarch, mpCurrentData.mbMarch, ref mpLastUpdateData.mbMarch);
			mpCurrentData.mbMarch = true;
		}

		public virtual bool isPass()
		{
			return mpCurrentData.mbPass;
		}

		public virtual void setPass(bool bNewValue)
		{
			if (isPass() != bNewValue)
			{
				updateLastData(DirtyType.mbPass, mpCurrentData.mbPass, ref mpLastUpdateData.mbPass);
				mpCurrentData.mbPass = bNewValue;
			}
		}

		/// <summary>
		/// A new turn: the steps taken, the march and the pass of the last turn are over.
		/// </summary>
		public virtual void doTurn()
		{
			changeTurnSteps(-getTurnSteps());
			if (isMarch())
			{
				updateLastData(DirtyType.mbMarch, mpCurrentData.mbMarch, ref mpLastUpdateData.mbMarch);
				mpCurrentData.mbMarch = false;
			}
			setPass(false);
		}

		public virtual bool isSleep()
		{
			return mpCurrentData.mbSleep;
		}

		public virtual bool isSentry()
		{
			return mpCurrentData.mbSentry;
		}

		public virtual bool isAutomated()
		{
			return mpCurrentData.mbAutomated;
		}

		public virtual bool isAutoHarvest()
		{
			return mpCurrentData.mbAutoHarvest;
		}

		/// <summary>
		/// A unit that passed, sleeps, stands sentry or cools down is skipped this turn.
		/// </summary>
		public virtual bool isSkip()
		{
			return isPass() || isSleep() || isSentry() || hasCooldown();
		}

		public virtual bool hasFreeActions()
		{
			return mpCurrentData.miFreeActions > 0;
		}

		public virtual CooldownType getCooldown()
		{
			return mpCurrentData.meCooldown;
		}

		public virtual bool hasCooldown()
		{
			return getCooldown() != CooldownType.NONE && mpCurrentData.miCooldownTurns > 0;
		}

		public virtual bool hasQueueList()
		{
			return mpCurrentData.maQueueList.Count > 0;
		}

		/// <summary>
		/// A unit acts for its own player only, while alive and not cooling down.
		/// </summary>
		protected virtual bool canAct(Player pPlayer)
		{
			return isAlive() && (pPlayer != null) && (pPlayer == player()) && !hasCooldown();
		}

		//
		// HP, XP AND LEVEL
		//

		public virtual int getHPMax()
		{
			return info().miHPMax;
		}

		public virtual int getDamage()
		{
			return mpCurrentData.miDamage;
		}

		public virtual int getHP()
		{
			return getHPMax() - getDamage();
		}

		public virtual bool isDamaged()
		{
			return getDamage() > 0;
		}

		public virtual int getLevel()
		{
			return mpCurrentData.miLevel;
		}

		public virtual int getXP()
		{
			return mpCurrentData.miXP;
		}

		/// <summary>
		/// The XP bought with one training, from the globals.
		/// </summary>
		public virtual int getTrainXP()
		{
			return infos().Globals.UNIT_TRAIN_XP;
		}

		public virtual bool canTrainLevel()
		{
			return hasPlayer() && isAlive() && player().getYieldStockpileWhole(infos().Globals.TRAINING_YIELD) >= getTrainXP();
		}

		public virtual int getFortifyTurns()
		{
			return mpCurrentData.miFortifyTurns;
		}

		public virtual int getTestudoTurns()
		{
			return mpCurrentData.miTestudoTurns;
		}

		public virtual int getFortifyBonus()
		{
			return Math.Min(getFortifyTurns(), infos().Globals.MAX_FORTIFY_TURNS) * infos().Globals.FORTIFY_MODIFIER;
		}

		public virtual int getTestudoBonus()
		{
			return Math.Min(getTestudoTurns(), infos().Globals.MAX_TESTUDO_TURNS) * infos().Globals.TESTUDO_MODIFIER;
		}

		/// <summary>
		/// The HP healed this turn: the unit heals by the global rate, no more than its damage.
		/// </summary>
		public virtual int getActiveHealHP()
		{
			return Math.Min(getDamage(), infos().Globals.UNIT_HEAL_RATE);
		}

		//
		// GENERAL
		//

		public virtual int getGeneralID()
		{
			return mpCurrentData.miGeneralID;
		}

		public virtual bool hasGeneral()
		{
			return getGeneralID() != -1;
		}

		public virtual Character general()
		{
			return (hasGeneral()) ? game().character(getGeneralID()) : null;
		}

		/// <summary>
		/// The link is kept both ways: the old general is released before the ID changes and the
		/// new one points at this unit after it.
		/// </summary>
		public virtual void setGeneralID(int iNewValue)
		{
			if (getGeneralID() != iNewValue)
			{
				Character pPrevCharacter = general();
				Character pNewCharacter = game().character(iNewValue);

				if (pPrevCharacter != null)
				{
					pPrevCharacter.setUnitGeneralID(-1);
				}

				updateLastData(DirtyType.miGeneralID, mpCurrentData.miGeneralID, ref mpLastUpdateData.miGeneralID);
				mpCurrentData.miGeneralID = iNewValue;

				if (pNewCharacter != null)
				{
					pNewCharacter.setUnitGeneralID(getID());
				}
			}
		}

		/// <summary>
		/// A general can be made for a unit of a player that has no general and whose info
		/// allows one; with pCharacter set, that character must be a free adult of the player.
		/// </summary>
		public virtual bool canMakeGeneral(Character pCharacter = null, bool bTestEnabled = false)
		{
			if (!hasPlayer() || !isAlive() || hasGeneral() || info().mbNoGeneral)
			{
				return false;
			}

			if (pCharacter != null && (pCharacter.getPlayer() != getPlayer() || pCharacter.isDead() || pCharacter.isJob()))
			{
				return false;
			}

			if (bTestEnabled && !player().canAct(infos().Globals.MAKE_GENERAL_COST))
			{
				return false;
			}

			return true;
		}

		//
		// EFFECTS
		//

		public virtual EffectUnitType[] getEffectUnits()
		{
			EffectUnitType[] aeEffectUnits = new EffectUnitType[mpCurrentData.mdEffectUnits.Count];
			int iIndex = 0;

			foreach (KeyValuePair<EffectUnitType, int> pEffectUnit in mpCurrentData.mdEffectUnits)
			{
				aeEffectUnits[iIndex++] = pEffectUnit.Key;
			}

			return aeEffectUnits;
		}

		public virtual int getEffectUnitCount(EffectUnitType eIndex)
		{
			return (mpCurrentData.mdEffectUnits.TryGetValue(eIndex, out int iValue)) ? iValue : 0;
		}

		public virtual bool hasEffectUnit(EffectUnitType eIndex)
		{
			return getEffectUnitCount(eIndex) > 0;
		}

		public virtual bool hasEffectUnitClass(EffectUnitClassType eClass)
		{
			foreach (EffectUnitType eEffectUnit in getEffectUnits())
			{
				if (infos().effectUnit(eEffectUnit).meClass == eClass)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// An effect is the general's when the general's traits grant it.
		/// </summary>
		public virtual bool isGeneralEffectUnit(EffectUnitType eIndex)
		{
			if (!hasGeneral())
			{
				return false;
			}

			foreach (TraitType eTrait in general().getTraits())
			{
				if (infos().trait(eTrait).meGeneralEffectUnit == eIndex)
				{
					return true;
				}
			}

			return false;
		}

		//
		// ZOC AND VISIBILITY
		//

		public virtual bool hasZOC()
		{
			return !info().mbNoZOC;
		}

		/// <summary>
		/// Units that ignore zones of control do so everywhere; others ignore them in their own
		/// team's territory.
		/// </summary>
		public virtual bool hasIgnoreZOC(Tile pTile)
		{
			return info().mbIgnoreZOC || (pTile != null && pTile.getTeam() != TeamType.NONE && pTile.getTeam() == getTeam());
		}

		/// <summary>
		/// This unit's zone of control holds a unit of eUnit when eUnit has one of the traits
		/// this unit's info lists for zones of control.
		/// </summary>
		public virtual bool isUnitTraitZOC(UnitType eUnit)
		{
			foreach (UnitTraitType eTrait in infos().unit(eUnit).maeUnitTrait)
			{
				if (info().maeUnitTraitZOC.Contains(eTrait))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A unit is seen by its own team, and by another team when its tile is visible to that
		/// team, unless it is hidden there (see isHiddenTileFrom).
		/// </summary>
		public virtual bool isVisibleTo(TeamType eTeam)
		{
			Tile pTile = tile();
			return (pTile != null) && (isAlliedWith(eTeam) || (pTile.isVisible(eTeam) && !isHiddenTileFrom(eTeam, pTile)));
		}

		public virtual bool isHiddenFrom(TeamType eTeam)
		{
			return !isVisibleTo(eTeam);
		}

		/// <summary>
		/// A hidden unit (for example a unit set temporarily hidden, or one whose info hides it on
		/// vegetation) cannot be seen on pTile by a team not allied with it.
		/// </summary>
		public virtual bool isHiddenTileFrom(TeamType eTeam, Tile pTile)
		{
			if (isAlliedWith(eTeam))
			{
				return false;
			}

			return mpCurrentData.mbTempHidden || (info().mbHidden && pTile.hasVegetation());
		}

		//
		// COMBAT
		//

		public virtual int baseStrength()
		{
			return info().miStrength;
		}

		/// <summary>
		/// Strength raised by the unit's level and its effects' attack modifiers, lowered by its
		/// damage in proportion.
		/// </summary>
		public virtual int modifiedAttack()
		{
			int iModifier = (getLevel() - 1) * infos().Globals.LEVEL_STRENGTH_MODIFIER;
			foreach (EffectUnitType eEffectUnit in getEffectUnits())
			{
				iModifier += infos().effectUnit(eEffectUnit).miAttackModifier * getEffectUnitCount(eEffectUnit);
			}

			return damagedStrength(infos().utils().modify(baseStrength(), iModifier, false));
		}

		public virtual int modifiedDefense()
		{
			int iModifier = (getLevel() - 1) * infos().Globals.LEVEL_STRENGTH_MODIFIER + getFortifyBonus() + getTestudoBonus();
			foreach (EffectUnitType eEffectUnit in getEffectUnits())
			{
				iModifier += infos().effectUnit(eEffectUnit).miDefenseModifier * getEffectUnitCount(eEffectUnit);
			}

			return damagedStrength(infos().utils().modify(baseStrength(), iModifier, false));
		}

		protected virtual int damagedStrength(int iStrength)
		{
			int iHPMax = getHPMax();
			return (iHPMax > 0) ? Math.Max(1, iStrength * getHP() / iHPMax) : iStrength;
		}

		public virtual int range()
		{
			return info().miRangeMax;
		}

		public virtual bool canDamage()
		{
			return baseStrength() > 0 && !info().mbNoAttack;
		}

		/// <summary>
		/// With bTestEnabled a city is only damaged when it holds a city of another team.
		/// </summary>
		public virtual bool canDamageCity(Tile pToTile, bool bTestEnabled = false)
		{
			if (!canDamage() || pToTile == null || !pToTile.hasCity())
			{
				return false;
			}

			if (bTestEnabled && pToTile.city().getTeam() == getTeam())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Ranged attacks lose strength with distance: each tile beyond the first costs the
		/// global distance modifier.
		/// </summary>
		public virtual int distanceModifier(Tile pFromTile, Tile pToTile)
		{
			int iDistance = pFromTile.distanceTile(pToTile);
			return (iDistance > 1) ? (iDistance - 1) * infos().Globals.RANGE_DISTANCE_MODIFIER : 0;
		}

		/// <summary>
		/// A family unit fights better in its family's territory.
		/// </summary>
		public virtual int familyTerritoryModifier(Tile pTile)
		{
			if (hasFamily() && pTile.hasCityTerritory() && pTile.cityTerritory().getFamily() == getFamily())
			{
				return infos().Globals.FAMILY_TERRITORY_MODIFIER;
			}

			return 0;
		}

		public virtual int attackModifier(Tile pFromTile, Tile pToTile)
		{
			return distanceModifier(pFromTile, pToTile) + familyTerritoryModifier(pFromTile);
		}

		public virtual int attackUnitStrength(Tile pFromTile, Tile pToTile, Unit pDefender, bool bTestModifiers = true)
		{
			int iStrength = modifiedAttack();
			return (bTestModifiers) ? Math.Max(1, infos().utils().modify(iStrength, attackModifier(pFromTile, pToTile), false)) : iStrength;
		}

		public virtual int attackCityStrength(Tile pFromTile, City pCity, bool bTestModifiers = true)
		{
			return attackUnitStrength(pFromTile, pCity.tile(), null, bTestModifiers);
		}

		public virtual int defendUnitStrength(Tile pTile, Unit pAttacker, bool bTestModifiers = true)
		{
			int iStrength = modifiedDefense();
			return (bTestModifiers) ? Math.Max(1, infos().utils().modify(iStrength, familyTerritoryModifier(pTile), false)) : iStrength;
		}

		/// <summary>
		/// Damage scales with the ratio of strengths: equal strengths deal the global base damage,
		/// times iPercent / 100. iCritical is -1 for no critical hit.
		/// </summary>
		protected virtual int combatDamage(int iAttack, int iDefense, int iPercent)
		{
			int iDamage = infos().Globals.BASE_DAMAGE * iAttack / Math.Max(1, iDefense);
			return Math.Max(1, iDamage * iPercent / 100);
		}

		public virtual int attackUnitDamage(Tile pFromTile, Unit pDefender, int iPercent, int iCritical = -1, bool bTestModifiers = true)
		{
			int iDamage = combatDamage(attackUnitStrength(pFromTile, pDefender.tile(), pDefender, bTestModifiers), pDefender.defendUnitStrength(pDefender.tile(), this, bTestModifiers), iPercent);
			if (iCritical > 0)
			{
				iDamage = infos().utils().modify(iDamage, infos().Globals.CRITICAL_DAMAGE_MODIFIER, false);
			}

			return Math.Min(iDamage, pDefender.getHP());
		}

		public virtual int attackCityDamage(Tile pFromTile, City pCity, int iPercent, bool bTestModifiers = true)
		{
			int iDamage = combatDamage(attackCityStrength(pFromTile, pCity, bTestModifiers), pCity.strength(), iPercent);
			return Math.Min(iDamage, pCity.getHP());
		}

		/// <summary>
		/// Melee attacks on units take damage back from the defender; a city or a ranged attack
		/// does not strike back.
		/// </summary>
		public virtual int getCounterAttackDamage(Unit pDefender, Tile pToTile)
		{
			if (pDefender == null || !info().mbMelee || !pDefender.canDamage())
			{
				return 0;
			}

			return Math.Min(combatDamage(pDefender.defendUnitStrength(pToTile, this), attackUnitStrength(tile(), pToTile, pDefender), infos().Globals.COUNTER_ATTACK_PERCENT), getHP());
		}

		public virtual int criticalChance()
		{
			int iChance = info().miCriticalChance;
			foreach (EffectUnitType eEffectUnit in getEffectUnits())
			{
				iChance += infos().effectUnit(eEffectUnit).miCriticalChance * getEffectUnitCount(eEffectUnit);
			}

			return Math.Max(0, iChance);
		}

		/// <summary>
		/// A defender whose info makes it immune to critical hits gives 0.
		/// </summary>
		public virtual int criticalChanceVs(Unit pDefender)
		{
			return (pDefender != null && pDefender.info().mbCriticalImmune) ? 0 : criticalChance();
		}

		/// <summary>
		/// pOther is replaced as the tile's defender when this unit defends better, or as well
		/// with more HP.
		/// </summary>
		public virtual bool isHigherTileDefender(Unit pOther)
		{
			if (pOther == null)
			{
				return true;
			}

			int iDefense = modifiedDefense();
			int iOtherDefense = pOther.modifiedDefense();
			return (iDefense > iOtherDefense) || ((iDefense == iOtherDefense) && (getHP() > pOther.getHP()));
		}

		/// <summary>
		/// The water tiles within range that this unit controls.
		/// </summary>
		public virtual void updateWaterControlTiles(List<Tile> aTiles)
		{
			aTiles.Clear();

			Tile pTile = tile();
			int iRange = info().miWaterControl;

			if (pTile == null || iRange <= 0)
			{
				return;
			}

			for (int iTile = 0; iTile < game().getNumTiles(); iTile++)
			{
				Tile pLoopTile = game().tile(iTile);
				if (pLoopTile != null && pLoopTile.isWater() && pLoopTile.distanceTile(pTile) <= iRange)
				{
					aTiles.Add(pLoopTile);
				}
			}
		}

		//
		// IMPROVEMENTS
		//

		/// <summary>
		/// A worker is improving when it stands on an unfinished improvement of its team.
		/// </summary>
		public virtual bool isImprovingTile()
		{
			Tile pTile = tile();
			return isWorker() && pTile != null && pTile.hasImprovement() && pTile.getImprovementFinished() == ImprovementType.NONE && pTile.getTeam() == getTeam();
		}

		public virtual bool canCancelImprovement(Player pPlayer)
		{
			return canAct(pPlayer) && isImprovingTile();
		}

		/// <summary>
		/// An improvement must be cancelled when the unit is in danger and would be left alone on
		/// an unfinished improvement.
		/// </summary>
		public virtual bool mustCancelImprovement()
		{
			return isImprovingTile() && isDamaged();
		}

		/// <summary>
		/// The unfinished improvement is removed from the tile.
		/// </summary>
		public virtual void cancelImprovement(Player pPlayer)
		{
			if (isImprovingTile())
			{
				tile().setImprovement(ImprovementType.NONE);
			}
		}

		//
		// ACTIONS (bTestEnabled: also test what an enabled button needs, such as the cost)
		//

		protected virtual bool canActCost(Player pPlayer, bool bTestEnabled, int iCost)
		{
			if (!canAct(pPlayer))
			{
				return false;
			}

			return !bTestEnabled || pPlayer.canAct(iCost);
		}

		public virtual bool canFortify(Player pPlayer, bool bTestEnabled = false)
		{
			return info().mbFortify && canActCost(pPlayer, bTestEnabled, infos().Globals.FORTIFY_COST) && (!bTestEnabled || getFortifyTurns() < infos().Globals.MAX_FORTIFY_TURNS);
		}

		public virtual bool canTestudo(Player pPlayer, bool bTestEnabled = false)
		{
			return info().mbTestudo && canActCost(pPlayer, bTestEnabled, infos().Globals.TESTUDO_COST) && (!bTestEnabled || getTestudoTurns() < infos().Globals.MAX_TESTUDO_TURNS);
		}

		public virtual bool canUnlimber(Player pPlayer, bool bTestEnabled = false)
		{
			return info().mbUnlimber && !mpCurrentData.mbUnlimbered && canActCost(pPlayer, bTestEnabled, infos().Globals.UNLIMBER_COST);
		}

		public virtual bool canAnchor(Player pPlayer, Tile pTile, bool bTestEnabled = false)
		{
			return info().mbAnchor && !mpCurrentData.mbAnchored && pTile.isWater() && canActCost(pPlayer, bTestEnabled, infos().Globals.ANCHOR_COST);
		}

		public virtual bool canAutomate(Player pPlayer, bool bTestEnabled = false)
		{
			return isWorker() && canAct(pPlayer);
		}

		public virtual bool canLaunchOffensive(bool bTestEnabled = false)
		{
			return hasGeneral() && canActCost(player(), bTestEnabled, infos().Globals.LAUNCH_OFFENSIVE_COST);
		}

		public virtual bool canHeal(Tile pTile, Player pPlayer, bool bTestEnabled = false)
		{
			return isDamaged() && canActCost(pPlayer, bTestEnabled, infos().Globals.HEAL_COST) && (!bTestEnabled || getTurnSteps() == 0);
		}

		public virtual bool canPromote(PromotionType ePromotion, Player pPlayer, bool bTestEnabled = false)
		{
			return mpCurrentData.msePromotionsAvailable.Contains(ePromotion) && !mpCurrentData.msePromotions.Contains(ePromotion) && canActCost(pPlayer, bTestEnabled, infos().Globals.PROMOTE_COST);
		}

		/// <summary>
		/// A promotion is free while the unit has more levels than promotions taken.
		/// </summary>
		public virtual bool canPromoteFree(Player pPlayer)
		{
			return canAct(pPlayer) && mpCurrentData.miLevelPromotion < getLevel() && mpCurrentData.msePromotionsAvailable.Count > 0;
		}

		public virtual bool canUpgrade(Tile pTile, UnitType eUnit, Player pPlayer, bool bBuy, bool bTestEnabled = false)
		{
			if (!info().maeUpgradeUnit.Contains(eUnit) || !canAct(pPlayer))
			{
				return false;
			}

			if (bTestEnabled)
			{
				using (var yieldCostScope = CollectionCache.GetDictionaryScoped<YieldType, int>())
				{
					pPlayer.getUnitYieldCost(eUnit, null, yieldCostScope.Value);
					foreach (KeyValuePair<YieldType, int> pCost in yieldCostScope.Value)
					{
						if (pPlayer.getYieldStockpileWhole(pCost.Key) < pCost.Value)
						{
							return false;
						}
					}
				}
			}

			return true;
		}

		public virtual bool canPillage(Tile pTile, Player pPlayer, bool bTestEnabled = false)
		{
			return canDamage() && pTile.hasImprovement() && pTile.getTeam() != getTeam() && canActCost(pPlayer, bTestEnabled, infos().Globals.PILLAGE_COST);
		}

		public virtual bool canBurn(Tile pTile, Player pPlayer, bool bTestEnabled = false)
		{
			return canDamage() && pTile.hasVegetation() && pTile.getTeam() != getTeam() && canActCost(pPlayer, bTestEnabled, infos().Globals.BURN_COST);
		}

		public virtual bool canRemoveVegetation(Tile pTile, Player pPlayer, bool bTestEnabled = false)
		{
			return isWorker() && pTile.hasVegetation() && pTile.getTeam() == getTeam() && canActCost(pPlayer, bTestEnabled, infos().Globals.REMOVE_VEGETATION_COST);
		}

		public virtual bool canHarvestResource(Tile pTile, Player pPlayer, bool bTestEnabled = false)
		{
			return isWorker() && pTile.hasResource() && pTile.getTeam() == getTeam() && canActCost(pPlayer, bTestEnabled, infos().Globals.HARVEST_COST);
		}

		public virtual bool canAddUrban(Tile pTile, Player pPlayer, bool bAlt, bool bTestEnabled = false)
		{
			return isWorker() && pTile.isLand() && !pTile.isUrban() && pTile.hasCityTerritory() && pTile.cityTerritory().getPlayer() == getPlayer() && pTile.countAdjacentUrban() > 0 && canActCost(pPlayer, bTestEnabled, infos().Globals.ADD_URBAN_COST);
		}

		public virtual bool canUpgradeImprovement(Tile pTile, Player pPlayer, bool bAlt, bool bTestEnabled = false)
		{
			return isWorker() && pTile.getImprovementFinished() != ImprovementType.NONE && pTile.improvement().meUpgradeImprovement != ImprovementType.NONE && pTile.getTeam() == getTeam() && canActCost(pPlayer, bTestEnabled, 0);
		}

		public virtual bool canBuyTile(Tile pTile, City pCity, Player pPlayer, bool bTestEnabled = false)
		{
			if (!canAct(pPlayer) || pCity.getPlayer() != getPlayer() || pTile.hasCityTerritory() || pTile.distanceTile(pCity.tile()) > infos().Globals.BUY_TILE_RANGE)
			{
				return false;
			}

			return !bTestEnabled || pPlayer.getYieldStockpileWhole(infos().Globals.MONEY_YIELD) >= pCity.getBuyTileCost(pTile);
		}

		public virtual bool canJoinCity(Tile pTile, bool bTestEnabled = false)
		{
			return info().mbJoinCity && pTile.hasCity() && pTile.city().getPlayer() == getPlayer() && canAct(player());
		}

		public virtual bool canSpreadReligion(Tile pTile, City pCity, bool bTestEnabled = false)
		{
			ReligionType eReligion = info().meSpreadReligion;
			return eReligion != ReligionType.NONE && pCity != null && !pCity.isReligion(eReligion) && canActCost(player(), bTestEnabled, infos().Globals.SPREAD_RELIGION_COST);
		}

		public virtual bool canSpreadReligionTribe(Tile pTile, TribeType eTribe, bool bTestEnabled = false)
		{
			ReligionType eReligion = info().meSpreadReligion;
			if (eReligion == ReligionType.NONE || !canAct(player()))
			{
				return false;
			}

			// With TribeType.NONE any tribe in the tile's city will do.
			TribeType eCityTribe = (pTile.hasCity()) ? pTile.city().getTribe() : TribeType.NONE;
			return eCityTribe != TribeType.NONE && (eTribe == TribeType.NONE || eTribe == eCityTribe) && !game().tribe(eCityTribe).isReligion(eReligion);
		}

		public virtual bool canPurgeReligion(Tile pTile, ReligionType eReligion, bool bTestEnabled = false)
		{
			return info().mbPurgeReligion && pTile.hasCity() && pTile.city().getPlayer() == getPlayer() && pTile.city().canRemoveReligion(eReligion) && canActCost(player(), bTestEnabled, infos().Globals.PURGE_RELIGION_COST);
		}

		public virtual bool canEstablishTheology(Tile pTile, TheologyType eTheology, bool bTestEnabled, bool bTestCity)
		{
			ReligionType eReligion = info().meSpreadReligion;
			if (eReligion == ReligionType.NONE || !canAct(player()) || game().isReligionTheology(eReligion, eTheology))
			{
				return false;
			}

			if (bTestCity && !(pTile.hasCity() && pTile.city().isReligionHolyCity(eReligion)))
			{
				return false;
			}

			return !bTestEnabled || player().canEstablishTheology(eReligion, eTheology);
		}

		public virtual bool canCreateAgentNetwork(Tile pTile, City pCity, bool bTestEnabled = false)
		{
			return info().mbAgent && pCity != null && pCity.getPlayer() != getPlayer() && !pCity.isAgentPlayer(getPlayer()) && canActCost(player(), bTestEnabled, infos().Globals.AGENT_NETWORK_COST);
		}

		public virtual bool canStartCaravanMission(PlayerType eTargetPlayer, bool bTestEnabled = false)
		{
			return info().mbCaravan && eTargetPlayer != getPlayer() && getCaravanMissionTarget() == PlayerType.NONE && canAct(player()) && (!bTestEnabled || game().player(eTargetPlayer).isFounded());
		}

		public virtual bool canCancelCaravanMission(bool bTestEnabled = false)
		{
			return info().mbCaravan && getCaravanMissionTarget() != PlayerType.NONE && canAct(player());
		}

		//
		// FOUNDING
		//

		/// <summary>
		/// A founding unit founds on a valid found location seen by its player's team; the player
		/// must be able to found with the family and nation asked for.
		/// </summary>
		public virtual bool canFoundCity(Tile pTile, Player pPlayer, FamilyType eFamily, NationType eNation)
		{
			if (!canAct(pPlayer))
			{
				return false;
			}

			if (!pTile.isValidFoundLocation(this, pPlayer.getTeam()))
			{
				return false;
			}

			return pPlayer.canFoundCity(eFamily, eNation);
		}

		/// <summary>
		/// The player founds the city here; the founding unit is used up.
		/// </summary>
		public virtual City foundCity(FamilyType eFamily, NationType eNation, Player pPlayer)
		{
			Tile pTile = tile();
			City pCity = pPlayer.foundCity(pTile, eFamily, eNation);

			kill();

			return pCity;
		}

		public virtual void kill()
		{
			if (isAlive())
			{
				// Clients see the unit dead, and drop it, before the game lets it go.
				game().sendUnitFullState(this, () =>
				{
					resetTerritory(-1);
					tile()?.removeUnit(getID());

					updateLastData(DirtyType.mbAlive, mpCurrentData.mbAlive, ref mpLastUpdateData.mbAlive);
					mpCurrentData.mbAlive = false;
				});
				player()?.removeUnit(this);
				game().removeUnit(this);
			}
		}

		//
		// ACTIONS DONE
		//

		/// <summary>
		/// Steps the unit has left this turn before fatigue.
		/// </summary>
		public virtual int getMovesLeft()
		{
			return getStepsToFatigue();
		}

		/// <summary>
		/// One step onto an adjacent tile; the step counts against fatigue.
		/// </summary>
		public virtual void move(Tile pTile)
		{
			setTileID(pTile.getID());
			changeTurnSteps(1);
		}

		public virtual void changeDamage(int iChange)
		{
			if (iChange != 0)
			{
				updateLastData(DirtyType.miDamage, mpCurrentData.miDamage, ref mpLastUpdateData.miDamage);
				mpCurrentData.miDamage = Math.Max(0, mpCurrentData.miDamage + iChange);

				if (getHP() <= 0)
				{
					kill();
				}
			}
		}

		/// <summary>
		/// Attacks the city or the best enemy defender on pTile; a melee attacker takes the
		/// counter attack. The attack ends the unit's moves for the turn.
		/// </summary>
		public virtual void attack(Tile pTile)
		{
			if (pTile.hasCity() && canDamageCity(pTile, true))
			{
				pTile.city().changeDamage(attackCityDamage(tile(), pTile.city(), 100));
			}
			else
			{
				Unit pDefender = null;

				using (var unitListScoped = CollectionCache.GetListScoped<int>())
				{
					List<int> aiUnits = unitListScoped.Value;
					pTile.getAliveUnits(aiUnits);

					foreach (int iUnitID in aiUnits)
					{
						Unit pLoopUnit = game().unit(iUnitID);
						if (!game().isPeace(getTeam(), getTribe(), pLoopUnit.getTeam(), pLoopUnit.getTribe()) && pLoopUnit.isHigherTileDefender(pDefender))
						{
							pDefender = pLoopUnit;
						}
					}
				}

				if (pDefender != null)
				{
					int iCounterDamage = getCounterAttackDamage(pDefender, pTile);
					pDefender.changeDamage(attackUnitDamage(tile(), pDefender, 100));
					changeDamage(iCounterDamage);
				}
			}

			changeTurnSteps(getStepsToFatigue());
		}

		/// <summary>
		/// Takes the first available promotion for free.
		/// </summary>
		public virtual void promoteFree()
		{
			foreach (PromotionType ePromotion in mpCurrentData.msePromotionsAvailable)
			{
				updateLastData(DirtyType.msePromotions, mpCurrentData.msePromotions, ref mpLastUpdateData.msePromotions);
				mpCurrentData.msePromotions.Add(ePromotion);
				updateLastData(DirtyType.miLevelPromotion, mpCurrentData.miLevelPromotion, ref mpLastUpdateData.miLevelPromotion);
				mpCurrentData.miLevelPromotion++;
				break;
			}
		}

		/// <summary>
		/// The worker's build on pTile: the improvement stands on the tile when the build ends.
		/// </summary>
		public virtual void buildImprovement(Tile pTile, ImprovementType eImprovement)
		{
			pTile.setImprovementFinished(eImprovement);
			changeTurnSteps(getStepsToFatigue());
		}

		public virtual void removeVegetation(Tile pTile)
		{
			pTile.setVegetation(VegetationType.NONE);
			changeTurnSteps(getStepsToFatigue());
		}

		/// <summary>
		/// The unit's religion spreads to pCity; the missionary is used up.
		/// </summary>
		public virtual void spreadReligion(City pCity)
		{
			pCity.spreadReligion(info().meSpreadReligion, player());
			kill();
		}

		/// <summary>
		/// The improvement on pTile is pillaged.
		/// </summary>
		public virtual void pillage(Tile pTile)
		{
			pTile.setPillaged(true);
			changeTurnSteps(getStepsToFatigue());
		}

		public virtual void getValidFormations(List<FormationType> aeFormations)
		{
			aeFormations.Clear();

			for (FormationType eFormation = 0; eFormation < infos().formationsNum(); eFormation++)
			{
				if (infos().formation(eFormation).maeUnit.Contains(getType()))
				{
					aeFormations.Add(eFormation);
				}
			}
		}

		public partial class UnitAI : GameCoreObject
		{
			public override string ToString()
			{
				using (ReleasePool<StringBuilder>.AcquireScope scope = CollectionCache.GetStringBuilderScoped())
				{
					StringBuilder sb = scope.Value;
					game.HelpText.buildUnitName(sb, unit.info().meType, game)
						.Append(" ")
						.Append(unit.ToString())
						.Append(" @")
						.Append(unit.tile().getID());

					return sb.ProfiledToString();
				}
			}

			protected Player player => unit.player();

			protected Infos infos => game.infos();

			[SkipCheckSaveConsistency] protected Unit unit;
			[SkipCheckSaveConsistency] protected Game game;

			protected NetworkData mpCurrentData = null;
			[SkipCheckSaveConsistency]
			protected NetworkData mpLastUpdateData = null;
			[SkipCheckSaveConsistency]
			protected BitMaskMulti mDirtyBits = new BitMaskMulti((int)DirtyType.NUM_TYPES);

			public enum DirtyType
			{
				miTarget,
				miTargetData,
				miTargetValue,
				miMoveTile,
				meRole,
				meSubRole,

				NUM_TYPES
			}

			/// <summary>
			/// Synced AI state. The defaults match the values clearTarget and clearRole set.
			/// </summary>
			protected class NetworkData : GameCoreNetData
			{
				public NetworkData()
				{
					miTarget = -1;
					miTargetData = -1;
					miTargetValue = 0;
					miMoveTile = -1;
					meRole = RoleType.NONE;
					meSubRole = SubRoleType.NONE;
				}

				public int miTarget;
				public int miTargetData;
				public int miTargetValue;
				public int miMoveTile;
				public RoleType meRole;
				public SubRoleType meSubRole;
			}

			/// <summary>
			/// Computed lazily and cached. clearTempData resets it to null, so it is looked up
			/// again on next use.
			/// </summary>
			protected City ClosestCity
			{
				get
				{
					if (mpClosestCity == null)
					{
						mpClosestCity = unit.player().findClosestCity(unit.tile(), null);
					}

					return mpClosestCity;
				}
				set => mpClosestCity = value;
			}

			/// <summary>
			/// These getters build each delegate once and then reuse it, so repeated tile scoring
			/// does not allocate a new delegate on every call.
			/// </summary>
			protected Func<Tile, int> DefenseValueDelegate
			{
				get
				{
					if (defenseValueDelegate == null) defenseValueDelegate = defenseValue;
					return defenseValueDelegate;
				}
			}
			
			protected Func<Tile, int> RetreatValueDelegate
			{
				get
				{
					if (retreatValueDelegate == null) retreatValueDelegate = retreatTileValue;
					return retreatValueDelegate;
				}
			}
			
			protected Func<Tile, int> RandomValueDelegate
			{
				get
				{
					// Scores range from 1 to 1000 and draw on the game random stream, so calls
					// must happen in the same order on every machine.
					if (randomValueDelegate == null) randomValueDelegate = x => game.randomNext(1000) + 1;
					return randomValueDelegate;
				}
			}
			
			protected Func<Tile, int> TileDistanceValueDelegate
			{
				get
				{
					// Negated distance, so nearer tiles score higher.
					if (tileDistanceValueDelegate == null) tileDistanceValueDelegate = x => -x.distanceTile(unit.tile());
					return tileDistanceValueDelegate;
				}
			}

			protected Func<Tile, int> ExploreValueDelegate
			{
				get
				{
					if (exploreValueDelegate == null) exploreValueDelegate = exploreValue;
					return exploreValueDelegate;
				}
			}
			
			protected Func<Tile, int> HarvestValueDelegate
			{
				get
				{
					if (harvestValueDelegate == null) harvestValueDelegate = getHarvestValue;
					return harvestValueDelegate;
				}
			}
			
			protected Func<Tile, int> ChopValueDelegate
			{
				get
				{
					if (chopValueDelegate == null) chopValueDelegate = getRemoveVegetationValue;
					return chopValueDelegate;
				}
			}
			protected Predicate<Tile> ShouldPillageDelegate
			{
				get
				{
					if (shouldPillageDelegate == null) shouldPillageDelegate = shouldPillage;
					return shouldPillageDelegate;
				}
			}

			protected Predicate<Tile> ShouldTribeDefendTileDelegate
			{
				get
				{
					if (shouldTribeDefendTileDelegate == null) shouldTribeDefendTileDelegate = shouldTribeDefendTile;
					return shouldTribeDefendTileDelegate;
				}
			}

			protected Predicate<Tile> CanHarvestTileDelegate
			{
				get
				{
					if (canHarvestTileDelegate == null) canHarvestTileDelegate = x => unit.canHarvestResource(x, player, true);
					return canHarvestTileDelegate;
				}
			}
			
			protected Predicate<Tile> ShouldChopTileDelegate
			{
				get
				{
					if (shouldChopTileDelegate == null) shouldChopTileDelegate = shouldChop;
					return shouldChopTileDelegate;
				}
			}
			
			protected Predicate<City> OnCityTradeNetworkDelegate
			{
				get
				{
					if (onCityTradeNetworkDelegate == null) onCityTradeNetworkDelegate = onValidTradeNetwork;
					return onCityTradeNetworkDelegate;
				}
			}
			
			protected Predicate<City> DoesCityNeedImprovementDelegate
			{
				get
				{
					if (doesCityNeedImprovementDelegate == null) doesCityNeedImprovementDelegate = needsAnyImprovement;
					return doesCityNeedImprovementDelegate;
				}
			}
			
			protected Predicate<City> IsCityNotConnectedDelegate
			{
				get
				{
					if (isCityNotConnectedDelegate == null) isCityNotConnectedDelegate = x => !x.isConnected();
					return isCityNotConnectedDelegate;
				}
			}

			protected Predicate<Tile> NoThreatTileDelegate
			{
				get
				{
					if (noThreatTileDelegate == null) noThreatTileDelegate = x => isProtectedTile(x, false);
					return noThreatTileDelegate;
				}
			}
			
			protected Predicate<Tile> BonusImprovementDelegate
			{
				get
				{
					if (bonusImprovementDelegate == null) bonusImprovementDelegate = x => x.isBonusImprovement(player.getTeam());
					return bonusImprovementDelegate;
				}
			}

			public virtual int Target
			{
				get => mpCurrentData.miTarget;
				// Setters below write only on a real change. They hand the old value to
				// updateLastData before overwriting, so the previous value is recorded before the
				// current one changes.
				set
				{
					if (Target != value)
					{
						updateLastData(DirtyType.miTarget, mpCurrentData.miTarget, ref mpLastUpdateData.miTarget);
						mpCurrentData.miTarget = value;
					}
				}
			}

			public virtual int TargetData
			{
				get => mpCurrentData.miTargetData;
				set
				{
					if (TargetData != value)
					{
						updateLastData(DirtyType.miTargetData, mpCurrentData.miTargetData, ref mpLastUpdateData.miTargetData);
						mpCurrentData.miTargetData = value;
					}
				}
			}

			public virtual int TargetValue
			{
				get => mpCurrentData.miTargetValue;
				set
				{
					if (TargetValue != value)
					{
						updateLastData(DirtyType.miTargetValue, mpCurrentData.miTargetValue, ref mpLastUpdateData.miTargetValue);
						mpCurrentData.miTargetValue = value;
					}
				}
			}

			public virtual int MoveTile => mpCurrentData.miMoveTile;

			/// <summary>
			/// The player AI's move-target registry is keyed on the current move tile. The unit is
			/// removed before the change and re-added after it so the registry stays consistent;
			/// when the unit has no player, this step is skipped.
			/// </summary>
			public virtual void setMoveTile(int iTileID)
			{
				if (MoveTile != iTileID)
				{
					player?.AI.removeMoveTarget(unit);
					updateLastData(DirtyType.miMoveTile, mpCurrentData.miMoveTile, ref mpLastUpdateData.miMoveTile);
					mpCurrentData.miMoveTile = iTileID;
					player?.AI.addMoveTarget(unit);
				}
			}

			public virtual void clearMoveTile()
			{
				setMoveTile(-1);
			}

			public virtual RoleType Role
			{
				get => mpCurrentData.meRole;
				set
				{
					if (Role != value)
					{
						updateLastData(DirtyType.meRole, mpCurrentData.meRole, ref mpLastUpdateData.meRole);
						mpCurrentData.meRole = value;
					}
				}
			}

			public virtual SubRoleType SubRole
			{
				get => mpCurrentData.meSubRole;
				set
				{
					if (SubRole != value)
					{
						updateLastData(DirtyType.meSubRole, mpCurrentData.meSubRole, ref mpLastUpdateData.meSubRole);
						mpCurrentData.meSubRole = value;
					}
				}
			}

			public virtual bool isIdleRole()
			{
				return (Role == RoleType.NONE || Role == RoleType.IDLE);
			}

			public virtual TeamType getTeam()
			{
				return player?.getTeam() ?? TeamType.NONE;
			}

			protected override void makeDirty(Enum dirtyBit)
			{
				IxretecAssert.Assert(dirtyBit is DirtyType);
				mDirtyBits.SetBit((int)(DirtyType)dirtyBit, true);
			}

			public virtual void clearDirty()
			{
				mDirtyBits.Clear();
			}

			/// <summary>
			/// IsDirtyOverride makes every field count as dirty, so a full state is sent.
			/// </summary>
			protected override bool isDirty(Enum dirtyBit)
			{
				IxretecAssert.Assert(dirtyBit is DirtyType);

				if (game.IsDirtyOverride)
				{
					return true;
				}

				return mDirtyBits.GetBit((int)(DirtyType)dirtyBit);
			}

			public virtual bool isAnyDirty()
			{
				if (game.IsDirtyOverride)
				{
					return true;
				}

				return !mDirtyBits.IsEmpty();
			}

			/// <summary>
			/// Write and read order must match. With the override on, the dirty mask is not
			/// streamed because every field is sent anyway.
			/// </summary>
			public override void dirtyValuesIO(object pStream, bool bCurrent)
			{
				NetworkData pData = (bCurrent) ? mpCurrentData : mpLastUpdateData;

				if (!game.IsDirtyOverride)
				{
					SimplifyIO.Data(pStream, ref mDirtyBits);
				}

				if (isDirty(DirtyType.miTarget))
				{
					SimplifyIO.Data(pStream, ref pData.miTarget);
				}

				if (isDirty(DirtyType.miTargetData))
				{
					SimplifyIO.Data(pStream, ref pData.miTargetData);
				}

				if (isDirty(DirtyType.miTargetValue))
				{
					SimplifyIO.Data(pStream, ref pData.miTargetValue);
				}

				if (isDirty(DirtyType.miMoveTile))
				{
					SimplifyIO.Data(pStream, ref pData.miMoveTile);
				}

				if (isDirty(DirtyType.meRole))
				{
					SimplifyIO.Data(pStream, ref pData.meRole);
				}

				if (isDirty(DirtyType.meSubRole))
				{
					SimplifyIO.Data(pStream, ref pData.meSubRole);
				}
			}

			/// <summary>
			/// A revealed city on the target tile wins; otherwise the revealed territory owner is
			/// used. Returns null when the target is -1 or not revealed.
			/// </summary>
			public virtual City getTargetCity()
			{
				Tile pTarget = getTargetTile();
				if (pTarget != null)
				{
					if (pTarget.isRevealedCity(getTeam()))
					{
						return pTarget.city();
					}
					else if (pTarget.hasRevealedCityTerritory(getTeam()))
					{
						return pTarget.revealedCityTerritory(getTeam());
					}
				}

				return null;
			}

			public virtual Tile getTargetTile()
			{
				return game.tile(Target);
			}

			public virtual Tile getMoveTile()
			{
				return game.tile(MoveTile);
			}

			public virtual Tile getAttackTargetTile()
			{
				switch (Role)
				{
					case RoleType.ATTACK_TARGET:
					case RoleType.ATTACK_TARGET_GROUP:
					case RoleType.RETREAT:
					case RoleType.MOVE_TOWARDS_TARGET_SAFE:
					{
						return getTargetTile();
					}
				}

				return null;
			}

			protected virtual NetworkData createNetworkData()
			{
				return new NetworkData();
			}

			/// <summary>
			/// Server init creates both current and last-update data. Client init creates
			/// last-update data only when bLastData is set.
			/// </summary>
			public void init(Game pGame, Unit pUnit)
			{
				game = pGame;
				unit = pUnit;
				mpCurrentData = createNetworkData();
				mpLastUpdateData = createNetworkData();
			}
			
			public void initClient(Game pGame, Unit pUnit, bool bLastData)
			{
				game = pGame;
				unit = pUnit;
				mpCurrentData = createNetworkData();

				if (bLastData)
				{
					mpLastUpdateData = createNetworkData();
				}
			}
			
			public virtual void clearRole()
			{
				clearTarget();
				Role = RoleType.NONE;
			}

			/// <summary>
			/// The cleared values -1, -1, 0 and -1 match the defaults that writeGameXML omits.
			/// </summary>
			public virtual void clearTarget()
			{
				Target = -1;
				TargetData = -1;
				TargetValue = 0;
				clearMoveTile();
			}

			/// <summary>
			/// An improve role counts as repairing when TargetData holds the improvement type
			/// already on the target tile.
			/// </summary>
			public virtual bool isRepairing()
			{
				if (Role != RoleType.IMPROVE)
				{
					return false;
				}

				Tile pTargetTile = getTargetTile();
				if (pTargetTile == null)
				{
					return false;
				}

				if (TargetData == -1)
				{
					return false;
				}

				return (pTargetTile.getImprovement() == (ImprovementType)TargetData);
			}

			public virtual void clearTempData()
			{
				miMoveIterations = 0;
				ClosestCity = null;
			}

			public virtual void writeGameXML(XmlWriter pWriter)
			{
				if (Target != -1)
				{
					pWriter.WriteElementString("Target", Target.ToStringCached());
				}

				if (TargetData != -1)
				{
					pWriter.WriteElementString("TargetData", TargetData.ToStringCached());
				}

				if (TargetValue != 0)
				{
					pWriter.WriteElementString("TargetValue", TargetValue.ToString());
				}

				if (MoveTile != -1)
				{
					pWriter.WriteElementString("MoveTile", MoveTile.ToString());
				}

				if (Role != RoleType.NONE)
				{
					pWriter.WriteElementString("Role", Role.ToStringCached());
				}

				if (SubRole != SubRoleType.NONE)
				{
					pWriter.WriteElementString("SubRole", SubRole.ToStringCached());
				}
			}

			/// <summary>
			/// Unknown element names are ignored. An unparsable Role or SubRole keeps its prior
			/// value, while bad numbers throw from Int32.Parse. MoveTile goes through setMoveTile
			/// so the AI registry is updated.
			/// </summary>
			public virtual void readGameXML(XmlNode pNode)
			{
				foreach (XmlNode pChild in pNode.ChildNodes)
				{
					if (pChild.Name == "Target")
					{
						Target = Int32.Parse(pChild.InnerText);
					}
					else if (pChild.Name == "TargetValue")
					{
						TargetValue = Int32.Parse(pChild.InnerText);
					}
					else if (pChild.Name == "TargetData")
					{
						TargetData = Int32.Parse(pChild.InnerText);
					}
					else if (pChild.Name == "MoveTile")
					{
						setMoveTile(Int32.Parse(pChild.InnerText));
					}
					else if (pChild.Name == "Role")
					{
						if(Enum.TryParse(pChild.InnerText, out RoleType role))
						{
							Role = role;
						}						
					}
					else if (pChild.Name == "SubRole")
					{
						if(Enum.TryParse(pChild.InnerText, out SubRoleType subRole))
						{
							SubRole = subRole;
						}
					}
				}
			}

			/// <summary>
			/// At least 1 step, even when the unit is already at or past fatigue.
			/// </summary>
			public virtual int getCurrentIterationStepRange()
			{
				return System.Math.Max(1, unit.getStepsToFatigue());
			}

			/// <summary>
			/// The cheap reachability and safety checks run first. Standing on the tile counts as
			/// success before the occupy and path checks.
			/// </summary>
			protected virtual bool canMoveTo(PathFinder pPathfinder, Tile pTile, int iSteps, bool bSafe)
			{
				using (new UnityProfileScope("UnitAI.canMoveTo"))
				{
					if (unit.hasPlayer())
					{
						if (!player.AI.isTileReachable(pTile, unit))
						{
							return false;
						}
					}

					if (bSafe)
					{
						if (!isProtectedTile(pTile, false))
						{
							return false;
						}
					}

					if (unit.at(pTile))
					{
						return true;
					}

					if (!unit.canOccupyTile(pTile, unit.getTeam(), true, true))
					{
						return false;
					}

					if (!unit.canPathTo(pTile, iSteps, true, true, false, unit.getTeam(), pPathfinder))
					{
						return false;
					}

					return true;
				}
			}

			protected virtual bool doRoleAction(PathFinder pPathfinder)
			{
				switch (Role)
				{
					case RoleType.EXPLORE:
					{
						return doExploreRole(pPathfinder);
					}
					case RoleType.IMPROVE:
					{
						return doImproveRole(pPathfinder);
					}
					case RoleType.CHOP:
					{
						return doChopRole(pPathfinder);
					}
					case RoleType.BUILD:
					{
						return doBuildRole(pPathfinder);
					}
					case RoleType.SETTLE:
					{
						return doSettleRole(pPathfinder);
					}
					case RoleType.WAIT_TO_SETTLE:
					{
						return doSettleWaitRole(pPathfinder);
					}
					case RoleType.KILL_TARGET:
					{
						return doKillTargetRole(pPathfinder);
					}
					case RoleType.ATTACK_TARGET_GROUP:
					case RoleType.ATTACK_TARGET:
					{
						return doMoveToTargetRole(pPathfinder);
					}
					case RoleType.DEFEND_CITY:
					{
						return doDefendCityRole(pPathfinder);
					}
					case RoleType.DEFEND_UNIT:
					{
						return doDefendUnitRole(pPathfinder);
					}
					case RoleType.DEFEND_CITY_TILE:
					case RoleType.DEFEND_TILE:
					{
						return doDefendTileRole(pPathfinder);
					}
					case RoleType.MOVE_TOWARDS_TARGET_SAFE:
					{
						return doMoveToTargetRole(pPathfinder, true);
					}
					case RoleType.RETREAT:
					{
						return doRetreatRole(pPathfinder);
					}
					case RoleType.GARRISON:
					{
						return doDefendCityRole(pPathfinder);
					}
					case RoleType.SPREAD_RELIGION:
					{
						return doSpreadReligionRole(pPathfinder);
					}
					case RoleType.SPREAD_RELIGION_TRIBE:
					{
						return doSpreadReligionTribeRole(pPathfinder);
					}
					case RoleType.PURGE_RELIGION:
					{
						return doPurgeReligionRole(pPathfinder);
					}
					case RoleType.TILE_PRODUCER:
					{
						return doMoveToProduceYieldRole(pPathfinder);
					}
					case RoleType.BONUS_IMPROVEMENT:
					{
						return doBonusImprovementRole(pPathfinder);
					}
					case RoleType.AGENT:
					{
						return doAgentRole(pPathfinder);
					}
					case RoleType.SENTRY:
					{
						return doSentryRole(pPathfinder);
					}
					case RoleType.WATER_CONTROL:
					{
						return doWaterControlRole(pPathfinder);
					}
					case RoleType.TRADE:
					{
						return doTradeRole();
					}
					case RoleType.RAID:
					{
						return doRaidRole(pPathfinder);
					}
					default:
					{
						UnityEngine.Debug.LogWarning("[UnitAI] Found AI unit with no ROLE: " + ToString());
						return false;
					}
				}
			}

			/// <summary>
			/// Tries survival, then the role action, then an attack from the current tile, then self-improvement.
			/// A skipped unit reports no move so the caller stops looping it.
			/// </summary>
			public virtual bool doMoveRole()
			{
				using (new UnityProfileScope("UnitAI.doTurn"))
				{
					using (ReleasePool<PathFinder>.AcquireScope scope = game.mpAICache.GetPathfinderScoped(unit.tile(), unit, true, true, false, unit.getTeam()))
					{
						PathFinder pPathfinder = scope.Value;
						miMoveIterations++;

						// do role move
						bool bMoved = (unit.hasPlayer() && doSurvival(pPathfinder)) || doRoleAction(pPathfinder);

						if (!bMoved)
						{
							bMoved = doAttackFromCurrentTile(false);
						}

						// do unit improvements while waiting around if we didn't move
						if (!bMoved)
						{
							bMoved = doSelfImprovement(pPathfinder);
						}

						bool resultMoved = (bMoved && !unit.isSkip());

						// The iteration cap stops a unit that keeps reporting moves.
						// miMoveIterations resets only through clearTempData, which runs once the
						// unit stops moving.
						if (!(miMoveIterations < MAX_MOVE_ITERATIONS))
						{
							UnityEngine.Debug.LogErrorFormat("[UnitAI] Infinite loop detected in moveUnits() for {0}", ToString());
							resultMoved = false;
						}

						if (!resultMoved)
						{
							clearTempData();
						}

						return resultMoved;
					}
				}
			}

			protected virtual bool doSurvival(PathFinder pPathfinder)
			{
				using (new UnityProfileScope("UnitAI.doSurvival"))
				{
					if (player.AI.isUrgentMilitaryRole(this))
					{
						return false;
					}

					// don't try to save us if we're not in danger
					if (!isInGraveDanger(getMoveTile() ?? unit.tile()))
					{
						return false;
					}

					if (unit.mustCancelImprovement())
					{
						unit.cancelImprovement(null);
					}

					// find a defensive position to heal up
					if (doHeal(pPathfinder, true))
					{
						return true;
					}

					return false;
				}
			}

			protected virtual bool canMarch()
			{
				if (!unit.canMarch(player))
				{
					return false;
				}

				if (player.AI.getCurrentMovePriority().HasFlag(MovePriority.Automated))
				{
					return false;
				}

				return true;
			}

			protected virtual bool doSkipFatigued(PathFinder pPathfinder, bool bSafe)
			{
				using (new UnityProfileScope("UnitAI.doSkipFatigued"))
				{
					if (!unit.isFatigued())
					{
						return false;
					}

					// A fatigued unit that cannot march is dropped to IDLE, and this still counts
					// as handled.
					if (!canMarch())
					{
						clearRole();
						Role = RoleType.IDLE;
						return true;
					}

					if (bSafe && !isProtectedTile(unit.tile(), false))
					{
						return false;
					}

					if (isMoveAtAllCostsRole())
					{
						return false;
					}

					unit.setPass(true);

					return true;
				}
			}

			protected virtual bool foundCity()
			{
				using (new UnityProfileScope("UnitAI.foundCity"))
				{
					FamilyType eFamily = FamilyType.NONE;
					NationType eNation = NationType.NONE;

					// pick a random nation
					if (unit.getNation() == NationType.NONE)
					{
						int iBestValue = 0;
						for (NationType eNationLoop = 0; eNationLoop < infos.nationsNum(); eNationLoop++)
						{
							FamilyType eTempFamily = (game.isCharacters()) ? player.AI.getBestFoundFamily(unit.tile(), eNationLoop) : FamilyType.NONE;
							if (!player.canFoundCity(eTempFamily, eNationLoop))
							{
								continue;
							}

							int iValue = game.randomNext(1000) + 1;
							if (iValue > iBestValue)
							{
								eNation = eNationLoop;
								eFamily = eTempFamily;
								iBestValue = iValue;
							}
						}
						
						if (eNation == NationType.NONE)
						{
							// we don't have enough nation types for our number of players!
							IxretecAssert.Assert(false, "more players than unique nations");
							return false;
						}
					}
					else
					{
						eNation = unit.getNation();
						if (game.isCharacters())
						{
							eFamily = player.AI.getBestFoundFamily(unit.tile(), eNation);
						}
					}

					//check to make sure unitAI validated tile with correct nation and family
					if (unit.canFoundCity(unit.tile(), player, eFamily, eNation))
					{
						// add to the city list
						City pCity = unit.foundCity(eFamily, eNation, player);

						// update player AI
						player.AI.cacheTechValues();
						player.AI.assignBestGovernor(pCity);
						player.AI.doCityTurn(pCity);
						player.AI.updateCityEffectValues(pCity);
						player.AI.cacheCityBestImprovements(pCity);
						player.AI.checkNewCitySites(true);

						return true;
					}

					return false;
				}
			}

			protected const int MAX_MOVE_ITERATIONS = 100;

			[SkipCheckSaveConsistency] protected int miMoveIterations = 0;
			[SkipCheckSaveConsistency] protected City mpClosestCity = null;

			[SkipCheckSaveConsistency] protected Func<Tile, int> defenseValueDelegate = null;
			[SkipCheckSaveConsistency] protected Func<Tile, int> retreatValueDelegate = null;
			[SkipCheckSaveConsistency] protected Func<Tile, int> randomValueDelegate = null;
			[SkipCheckSaveConsistency] protected Func<Tile, int> tileDistanceValueDelegate = null;
			[SkipCheckSaveConsistency] protected Func<Tile, int> exploreValueDelegate = null;
			[SkipCheckSaveConsistency] protected Func<Tile, int> harvestValueDelegate = null;
			[SkipCheckSaveConsistency] protected Func<Tile, int> chopValueDelegate = null;
			[SkipCheckSaveConsistency] protected Predicate<Tile> shouldPillageDelegate = null;
			[SkipCheckSaveConsistency] protected Predicate<Tile> shouldTribeDefendTileDelegate = null;
			[SkipCheckSaveConsistency] protected Predicate<Tile> canHarvestTileDelegate = null;
			[SkipCheckSaveConsistency] protected Predicate<Tile> shouldChopTileDelegate = null;
			[SkipCheckSaveConsistency] protected Predicate<City> onCityTradeNetworkDelegate = null;
			[SkipCheckSaveConsistency] protected Predicate<City> doesCityNeedImprovementDelegate = null;
			[SkipCheckSaveConsistency] protected Predicate<City> isCityNotConnectedDelegate = null;
			[SkipCheckSaveConsistency] protected Predicate<Tile> noThreatTileDelegate = null;
			[SkipCheckSaveConsistency] protected Predicate<Tile> bonusImprovementDelegate = null;

			//
			// TILE VALUES
			//

			/// <summary>
			/// How well the unit defends on pTile; nearer tiles win ties.
			/// </summary>
			protected virtual int defenseValue(Tile pTile)
			{
				int iValue = unit.defendUnitStrength(pTile, null) * 10;

				if (pTile.hasCity() && pTile.city().getTeam() == unit.getTeam())
				{
					iValue += 1000;
				}

				return iValue - pTile.distanceTile(unit.tile());
			}

			/// <summary>
			/// Safe tiles first, then tiles of the unit's own team, then nearer ones.
			/// </summary>
			protected virtual int retreatTileValue(Tile pTile)
			{
				int iValue = 0;

				if (isProtectedTile(pTile, false))
				{
					iValue += 1000;
				}
				if (pTile.getTeam() != TeamType.NONE && pTile.getTeam() == unit.getTeam())
				{
					iValue += 100;
				}

				return iValue - (pTile.distanceTile(unit.tile()) * 10);
			}

			/// <summary>
			/// Tiles next to many unrevealed tiles are worth exploring; a tile with none is worth
			/// nothing.
			/// </summary>
			protected virtual int exploreValue(Tile pTile)
			{
				int iUnrevealed = 0;

				for (DirectionType eDirection = 0; eDirection < DirectionType.NUM_TYPES; eDirection++)
				{
					Tile pAdjacent = pTile.tileAdjacent(eDirection);
					if (pAdjacent != null && !pAdjacent.isRevealed(getTeam()))
					{
						iUnrevealed++;
					}
				}

				if (iUnrevealed == 0)
				{
					return 0;
				}

				return (iUnrevealed * 100) - pTile.distanceTile(unit.tile());
			}

			protected virtual int getHarvestValue(Tile pTile)
			{
				return (pTile.hasResource()) ? 100 - (pTile.distanceTile(unit.tile()) * 10) : 0;
			}

			protected virtual int getRemoveVegetationValue(Tile pTile)
			{
				return (pTile.hasVegetation()) ? 50 - (pTile.distanceTile(unit.tile()) * 10) : 0;
			}

			/// <summary>
			/// Improvements of a team at war with the unit's are pillaged.
			/// </summary>
			protected virtual bool shouldPillage(Tile pTile)
			{
				return pTile.hasImprovement() && pTile.getTeam() != TeamType.NONE && !game.isPeace(getTeam(), unit.getTribe(), pTile.getTeam(), TribeType.NONE);
			}

			/// <summary>
			/// A tribe defends its own sites and cities.
			/// </summary>
			protected virtual bool shouldTribeDefendTile(Tile pTile)
			{
				if (!unit.isTribe())
				{
					return false;
				}

				return (pTile.getTribeSite() == unit.getTribe()) || (pTile.hasCity() && pTile.city().getTribe() == unit.getTribe());
			}

			protected virtual bool shouldChop(Tile pTile)
			{
				return pTile.hasVegetation() && !pTile.hasResource() && unit.canRemoveVegetation(pTile, player);
			}

			/// <summary>
			/// A city needs an improvement while a land tile of its territory has none.
			/// </summary>
			protected virtual bool needsAnyImprovement(City pCity)
			{
				foreach (int iTileID in pCity.getTerritoryTiles())
				{
					Tile pTile = game.tile(iTileID);
					if (pTile.isLand() && !pTile.hasImprovement() && !pTile.hasCity())
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// A family unit is penalised working for a city of another family.
			/// </summary>
			protected virtual bool hasFamilyPenalty(City pCity)
			{
				return unit.hasFamily() && pCity.hasFamily() && pCity.getFamily() != unit.getFamily();
			}

			//
			// DANGER
			//

			/// <summary>
			/// The strength of visible units at war with this unit within two tiles of pTile.
			/// </summary>
			protected virtual int getThreat(Tile pTile)
			{
				int iThreat = 0;

				using (var unitListScoped = CollectionCache.GetListScoped<int>())
				{
					List<int> aiUnits = unitListScoped.Value;

					for (int iTile = 0; iTile < game.getNumTiles(); iTile++)
					{
						Tile pLoopTile = game.tile(iTile);
						if (pLoopTile == null || pLoopTile.distanceTile(pTile) > 2)
						{
							continue;
						}

						aiUnits.Clear();
						pLoopTile.getAliveUnits(aiUnits);

						foreach (int iUnitID in aiUnits)
						{
							Unit pLoopUnit = game.unit(iUnitID);
							if (pLoopUnit.canDamage() && pLoopUnit.isVisibleTo(getTeam()) && !game.isPeace(getTeam(), unit.getTribe(), pLoopUnit.getTeam(), pLoopUnit.getTribe()))
							{
								iThreat += pLoopUnit.modifiedAttack();
							}
						}
					}
				}

				return iThreat;
			}

			/// <summary>
			/// A tile is protected when no enemy threatens it; with bOwnTerritory it must also be
			/// in the unit's team territory.
			/// </summary>
			protected virtual bool isProtectedTile(Tile pTile, bool bOwnTerritory)
			{
				if (pTile == null)
				{
					return false;
				}

				if (bOwnTerritory && pTile.getTeam() != getTeam())
				{
					return false;
				}

				return getThreat(pTile) == 0;
			}

			/// <summary>
			/// A unit is in grave danger when the threat around it could destroy it.
			/// </summary>
			protected virtual bool isInGraveDanger(Tile pTile)
			{
				int iThreat = getThreat(pTile);
				return (iThreat > 0) && (iThreat * infos.Globals.BASE_DAMAGE >= unit.getHP() * unit.defendUnitStrength(pTile, null));
			}

			/// <summary>
			/// These roles keep moving even when their path is not safe.
			/// </summary>
			protected virtual bool isMoveAtAllCostsRole()
			{
				switch (Role)
				{
					case RoleType.SETTLE:
					case RoleType.KILL_TARGET:
					case RoleType.ATTACK_TARGET:
					case RoleType.ATTACK_TARGET_GROUP:
					case RoleType.RETREAT:
						return true;
				}

				return false;
			}

			//
			// MOVES
			//

			/// <summary>
			/// The tile within iRange of the unit with the best positive value among those that pass
			/// isValid, or null.
			/// </summary>
			protected virtual Tile findBestTile(Func<Tile, int> getValue, Predicate<Tile> isValid, int iRange)
			{
				Tile pBestTile = null;
				int iBestValue = 0;

				for (int iTile = 0; iTile < game.getNumTiles(); iTile++)
				{
					Tile pLoopTile = game.tile(iTile);
					if (pLoopTile == null || pLoopTile.distanceTile(unit.tile()) > iRange || (isValid != null && !isValid(pLoopTile)))
					{
						continue;
					}

					int iValue = getValue(pLoopTile);
					if (iValue > iBestValue)
					{
						pBestTile = pLoopTile;
						iBestValue = iValue;
					}
				}

				return pBestTile;
			}

			/// <summary>
			/// One step towards pTarget: the adjacent tile the unit can move to with the shortest
			/// path to it, as pPathfinder finds paths.
			/// A fatigued unit that is not skipped marches on when its player can pay for it.
			/// Returns false when the unit stands on the target, stays fatigued or finds no step.
			/// </summary>
			protected virtual bool doMoveTowards(PathFinder pPathfinder, Tile pTarget, bool bSafe)
			{
				if (pTarget == null || unit.at(pTarget))
				{
					return false;
				}

				if (doSkipFatigued(pPathfinder, bSafe))
				{
					return true;
				}

				if (unit.isFatigued() && unit.canMarch(player, true))
				{
					unit.march(player);
				}

				if (unit.isFatigued())
				{
					return false;
				}

				setMoveTile(pTarget.getID());

				bool bLandPath = !unit.info().mbWater;
				Tile pBestTile = null;
				int iBestDistance = pPathfinder.findPath(unit.tile(), pTarget, bLandPath, out int iPathDistance) ? iPathDistance : 0;

				for (DirectionType eDirection = 0; eDirection < DirectionType.NUM_TYPES; eDirection++)
				{
					Tile pAdjacent = unit.tile().tileAdjacent(eDirection);
					if (pAdjacent == null)
					{
						continue;
					}

					if (pPathfinder.findPath(pAdjacent, pTarget, bLandPath, out int iDistance) && iDistance < iBestDistance && canMoveTo(pPathfinder, pAdjacent, 1, bSafe && !isMoveAtAllCostsRole()))
					{
						pBestTile = pAdjacent;
						iBestDistance = iDistance;
					}
				}

				if (pBestTile == null)
				{
					return false;
				}

				unit.move(pBestTile);

				if (unit.at(pTarget))
				{
					clearMoveTile();
				}

				return true;
			}

			/// <summary>
			/// Attacks the weakest enemy in range of the current tile, a unit or a city. Does not
			/// attack from an unsafe tile when bSafe is set.
			/// </summary>
			protected virtual bool doAttackFromCurrentTile(bool bSafe)
			{
				if (!unit.canDamage() || unit.isFatigued() || unit.hasCooldown())
				{
					return false;
				}

				if (bSafe && !isProtectedTile(unit.tile(), false))
				{
					return false;
				}

				Tile pBestTile = null;
				int iBestValue = 0;

				for (int iTile = 0; iTile < game.getNumTiles(); iTile++)
				{
					Tile pLoopTile = game.tile(iTile);
					int iDistance = (pLoopTile == null) ? 0 : pLoopTile.distanceTile(unit.tile());
					if (iDistance < 1 || iDistance > Math.Max(1, unit.range()))
					{
						continue;
					}

					if (pLoopTile.hasCity() && unit.canDamageCity(pLoopTile, true) && !game.isPeace(getTeam(), unit.getTribe(), pLoopTile.city().getTeam(), pLoopTile.city().getTribe()))
					{
						int iValue = 1000 - pLoopTile.city().getHP();
						if (iValue > iBestValue)
						{
							pBestTile = pLoopTile;
							iBestValue = iValue;
						}
					}

					Unit pDefender = getEnemyDefender(pLoopTile);
					if (pDefender != null)
					{
						int iValue = 1000 - pDefender.getHP();
						if (iValue > iBestValue)
						{
							pBestTile = pLoopTile;
							iBestValue = iValue;
						}
					}
				}

				if (pBestTile == null)
				{
					return false;
				}

				unit.attack(pBestTile);
				return true;
			}

			/// <summary>
			/// The best defender on pTile among the visible units at war with this unit.
			/// </summary>
			protected virtual Unit getEnemyDefender(Tile pTile)
			{
				Unit pBestUnit = null;

				using (var unitListScoped = CollectionCache.GetListScoped<int>())
				{
					List<int> aiUnits = unitListScoped.Value;
					pTile.getAliveUnits(aiUnits);

					foreach (int iUnitID in aiUnits)
					{
						Unit pLoopUnit = game.unit(iUnitID);
						if (pLoopUnit.isVisibleTo(getTeam()) && !game.isPeace(getTeam(), unit.getTribe(), pLoopUnit.getTeam(), pLoopUnit.getTribe()) && pLoopUnit.isHigherTileDefender(pBestUnit))
						{
							pBestUnit = pLoopUnit;
						}
					}
				}

				return pBestUnit;
			}

			/// <summary>
			/// A damaged unit heals where it stands when that is safe (or bSafe is off), as far as
			/// canHeal lets it this turn, else it moves to the best retreat tile.
			/// </summary>
			protected virtual bool doHeal(PathFinder pPathfinder, bool bSafe)
			{
				if (!unit.isDamaged())
				{
					return false;
				}

				if (!bSafe || isProtectedTile(unit.tile(), false))
				{
					if (unit.canHeal(unit.tile(), player, true))
					{
						player.act(infos.Globals.HEAL_COST);
						unit.changeDamage(-unit.getActiveHealHP());
					}
					unit.setPass(true);
					return true;
				}

				return doMoveTowards(pPathfinder, findBestTile(RetreatValueDelegate, null, getCurrentIterationStepRange() + 2), bSafe);
			}

			/// <summary>
			/// While waiting the unit heals or takes a free promotion.
			/// </summary>
			protected virtual bool doSelfImprovement(PathFinder pPathfinder)
			{
				if (unit.canPromoteFree(player))
				{
					unit.promoteFree();
					return true;
				}

				return doHeal(pPathfinder, true);
			}

			//
			// ROLES
			//

			protected virtual bool doExploreRole(PathFinder pPathfinder)
			{
				Tile pTarget = getTargetTile();
				if (pTarget == null || exploreValue(pTarget) == 0 || unit.at(pTarget))
				{
					pTarget = findBestTile(ExploreValueDelegate, x => unit.canOccupyTile(x, getTeam()), infos.Globals.AI_EXPLORE_RANGE);
					Target = (pTarget != null) ? pTarget.getID() : -1;
				}

				return doMoveTowards(pPathfinder, pTarget, true);
			}

			/// <summary>
			/// The worker moves to the target tile and builds the improvement TargetData names.
			/// </summary>
			protected virtual bool doImproveRole(PathFinder pPathfinder)
			{
				Tile pTarget = getTargetTile();
				if (pTarget == null || TargetData == -1)
				{
					clearRole();
					return false;
				}

				if (!unit.at(pTarget))
				{
					return doMoveTowards(pPathfinder, pTarget, true);
				}

				if (pTarget.getImprovement() != (ImprovementType)TargetData || isRepairing())
				{
					unit.buildImprovement(pTarget, (ImprovementType)TargetData);
				}

				clearRole();
				return true;
			}

			protected virtual bool doChopRole(PathFinder pPathfinder)
			{
				Tile pTarget = getTargetTile() ?? findBestTile(ChopValueDelegate, ShouldChopTileDelegate, getCurrentIterationStepRange() + 2);
				if (pTarget == null || !ShouldChopTileDelegate(pTarget))
				{
					clearRole();
					return false;
				}

				if (!unit.at(pTarget))
				{
					Target = pTarget.getID();
					return doMoveTowards(pPathfinder, pTarget, true);
				}

				unit.removeVegetation(pTarget);
				clearRole();
				return true;
			}

			protected virtual bool doBuildRole(PathFinder pPathfinder)
			{
				return doImproveRole(pPathfinder);
			}

			/// <summary>
			/// The settler moves to its city site and founds there.
			/// </summary>
			protected virtual bool doSettleRole(PathFinder pPathfinder)
			{
				Tile pTarget = getTargetTile();
				if (pTarget == null)
				{
					clearRole();
					return false;
				}

				if (!unit.at(pTarget))
				{
					return doMoveTowards(pPathfinder, pTarget, false);
				}

				if (foundCity())
				{
					return false;
				}

				clearRole();
				Role = RoleType.WAIT_TO_SETTLE;
				return false;
			}

			/// <summary>
			/// The settler waits where it is until it can found there.
			/// </summary>
			protected virtual bool doSettleWaitRole(PathFinder pPathfinder)
			{
				if (foundCity())
				{
					return false;
				}

				unit.setPass(true);
				return true;
			}

			protected virtual bool doKillTargetRole(PathFinder pPathfinder)
			{
				return doMoveToTargetRole(pPathfinder);
			}

			/// <summary>
			/// Moves next to the target and attacks it once in range.
			/// </summary>
			protected virtual bool doMoveToTargetRole(PathFinder pPathfinder, bool bSafe = false)
			{
				Tile pTarget = getTargetTile();
				if (pTarget == null)
				{
					clearRole();
					return false;
				}

				if (pTarget.distanceTile(unit.tile()) <= Math.Max(1, unit.range()))
				{
					if (doAttackFromCurrentTile(false))
					{
						return true;
					}
				}

				return doMoveTowards(pPathfinder, pTarget, bSafe);
			}

			protected virtual bool doDefendCityRole(PathFinder pPathfinder)
			{
				City pCity = getTargetCity() ?? ClosestCity;
				if (pCity == null)
				{
					clearRole();
					return false;
				}

				return doDefendTile(pPathfinder, pCity.tile());
			}

			protected virtual bool doDefendUnitRole(PathFinder pPathfinder)
			{
				Unit pUnit = game.unit(TargetData);
				if (pUnit == null || !pUnit.isAlive())
				{
					clearRole();
					return false;
				}

				return doDefendTile(pPathfinder, pUnit.tile());
			}

			protected virtual bool doDefendTileRole(PathFinder pPathfinder)
			{
				return doDefendTile(pPathfinder, getTargetTile());
			}

			/// <summary>
			/// Moves to pTile, then attacks what is in range or holds the tile.
			/// </summary>
			protected virtual bool doDefendTile(PathFinder pPathfinder, Tile pTile)
			{
				if (pTile == null)
				{
					clearRole();
					return false;
				}

				if (!unit.at(pTile))
				{
					return doMoveTowards(pPathfinder, pTile, true);
				}

				if (doAttackFromCurrentTile(true))
				{
					return true;
				}

				unit.setPass(true);
				return true;
			}

			protected virtual bool doRetreatRole(PathFinder pPathfinder)
			{
				if (isProtectedTile(unit.tile(), false))
				{
					clearRole();
					return doHeal(pPathfinder, true);
				}

				Tile pTarget = getTargetTile() ?? findBestTile(RetreatValueDelegate, null, getCurrentIterationStepRange() + 2);
				return doMoveTowards(pPathfinder, pTarget, false);
			}

			/// <summary>
			/// The missionary moves to the target city and spreads its religion there.
			/// </summary>
			protected virtual bool doSpreadReligionRole(PathFinder pPathfinder)
			{
				City pCity = getTargetCity();
				if (pCity == null)
				{
					clearRole();
					return false;
				}

				if (!unit.at(pCity.tile()))
				{
					return doMoveTowards(pPathfinder, pCity.tile(), true);
				}

				if (unit.canSpreadReligion(unit.tile(), pCity, true))
				{
					unit.spreadReligion(pCity);
				}

				clearRole();
				return true;
			}

			protected virtual bool doSpreadReligionTribeRole(PathFinder pPathfinder)
			{
				City pCity = getTargetCity();
				if (pCity == null || !pCity.isTribe())
				{
					clearRole();
					return false;
				}

				if (!unit.at(pCity.tile()))
				{
					return doMoveTowards(pPathfinder, pCity.tile(), true);
				}

				if (unit.canSpreadReligionTribe(unit.tile(), pCity.getTribe(), true))
				{
					unit.spreadReligion(pCity);
				}

				clearRole();
				return true;
			}

			/// <summary>
			/// Purges the religion TargetData names from the target city.
			/// </summary>
			protected virtual bool doPurgeReligionRole(PathFinder pPathfinder)
			{
				City pCity = getTargetCity();
				if (pCity == null || TargetData == -1)
				{
					clearRole();
					return false;
				}

				if (!unit.at(pCity.tile()))
				{
					return doMoveTowards(pPathfinder, pCity.tile(), true);
				}

				if (unit.canPurgeReligion(unit.tile(), (ReligionType)TargetData, true))
				{
					pCity.removeReligion((ReligionType)TargetData);
				}

				clearRole();
				return true;
			}

			/// <summary>
			/// The unit works the target tile by standing on it.
			/// </summary>
			protected virtual bool doMoveToProduceYieldRole(PathFinder pPathfinder)
			{
				return doHoldTile(pPathfinder, getTargetTile());
			}

			protected virtual bool doBonusImprovementRole(PathFinder pPathfinder)
			{
				Tile pTarget = getTargetTile() ?? findBestTile(TileDistanceValueDelegate, BonusImprovementDelegate, getCurrentIterationStepRange() + 2);
				if (pTarget == null)
				{
					clearRole();
					return false;
				}

				Target = pTarget.getID();
				return doImproveRole(pPathfinder);
			}

			/// <summary>
			/// The agent moves to the target city and sets up its network there.
			/// </summary>
			protected virtual bool doAgentRole(PathFinder pPathfinder)
			{
				City pCity = getTargetCity();
				if (pCity == null)
				{
					clearRole();
					return false;
				}

				if (!unit.at(pCity.tile()))
				{
					return doMoveTowards(pPathfinder, pCity.tile(), true);
				}

				if (unit.canCreateAgentNetwork(unit.tile(), pCity, true))
				{
					pCity.setAgentTurn(unit.getPlayer(), game.getTurn());
					unit.kill();
				}

				clearRole();
				return false;
			}

			protected virtual bool doSentryRole(PathFinder pPathfinder)
			{
				if (doAttackFromCurrentTile(true))
				{
					return true;
				}

				unit.setPass(true);
				return true;
			}

			protected virtual bool doWaterControlRole(PathFinder pPathfinder)
			{
				return doHoldTile(pPathfinder, getTargetTile());
			}

			/// <summary>
			/// Moves to pTile and stays there.
			/// </summary>
			protected virtual bool doHoldTile(PathFinder pPathfinder, Tile pTile)
			{
				if (pTile == null)
				{
					clearRole();
					return false;
				}

				if (!unit.at(pTile))
				{
					return doMoveTowards(pPathfinder, pTile, true);
				}

				unit.setPass(true);
				return true;
			}

			/// <summary>
			/// A caravan trades while its closest city is on a trade network it can use.
			/// </summary>
			protected virtual bool doTradeRole()
			{
				City pCity = ClosestCity;
				if (pCity == null || !OnCityTradeNetworkDelegate(pCity))
				{
					clearRole();
					return false;
				}

				unit.setPass(true);
				return true;
			}

			/// <summary>
			/// The raider moves to the target and pillages what it should on the way.
			/// </summary>
			protected virtual bool doRaidRole(PathFinder pPathfinder)
			{
				if (ShouldPillageDelegate(unit.tile()) && unit.canPillage(unit.tile(), player, true))
				{
					unit.pillage(unit.tile());
					return true;
				}

				if (doAttackFromCurrentTile(false))
				{
					return true;
				}

				return doMoveToTargetRole(pPathfinder);
			}

			protected virtual bool onValidTradeNetwork(City pCity)
			{
				using (new UnityProfileScope("UnitAI.onValidTradeNetwork"))
				{
					if (hasFamilyPenalty(pCity))
					{
						return false;
					}

					if (!unit.tile().onTradeNetwork(unit.getTeam(), pCity.getTradeNetwork()))
					{
						return false;
					}

					return true;
				}
			}
		}
	}
}
