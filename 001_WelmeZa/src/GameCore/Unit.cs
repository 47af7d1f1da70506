using Ixretec.SystemCore;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace WelmeZa.GameCore
{
	public partial class Unit : GameCoreObject
	{
		public virtual GenderType getInitialGender()
		{
			using (ReleasePool<List<FormationType>>.AcquireScope iter = CollectionCache.GetListScoped<FormationType>())
			{
				List<FormationType> aeShuffledFormationTypes = iter.Value;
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
		protected BitMaskMulti mDirtyBits = new BitMaskMulti(43);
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

		private int ib(int x, int y) => game().candidateCompare(x, y);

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

		public partial class UnitAI : GameCoreObject
		{
			public override string ToString()
			{
				using (ReleasePool<StringBuilder>.AcquireScope iter = CollectionCache.GetStringBuilderScoped())
				{
					StringBuilder sb = iter.Value;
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
					pStream.Data(ref mDirtyBits);
				}

				if (isDirty(DirtyType.miTarget))
				{
					pStream.Data(ref pData.miTarget);
				}

				if (isDirty(DirtyType.miTargetData))
				{
					pStream.Data(ref pData.miTargetData);
				}

				if (isDirty(DirtyType.miTargetValue))
				{
					pStream.Data(ref pData.miTargetValue);
				}

				if (isDirty(DirtyType.miMoveTile))
				{
					pStream.Data(ref pData.miMoveTile);
				}

				if (isDirty(DirtyType.meRole))
				{
					pStream.Data(ref pData.meRole);
				}

				if (isDirty(DirtyType.meSubRole))
				{
					pStream.Data(ref pData.meSubRole);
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
			/// Tries the role action, then an attack from the current tile, then self-improvement.
			/// A skipped unit reports no move so the caller stops looping it.
			/// </summary>
			public virtual bool doMoveRole()
			{
				using (new UnityProfileScope("UnitAI.doTurn"))
				{
					using (ReleasePool<PathFinder>.AcquireScope iter = game.mpAICache.GetPathfinderScoped(unit.tile(), unit, true, true, false, unit.getTeam()))
					{
						PathFinder pPathfinder = iter.Value;
						miMoveIterations++;

						// do role move
						bool bMoved = doRoleAction(pPathfinder);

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
