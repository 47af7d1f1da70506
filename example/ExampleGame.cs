// The host's part of the example: a small game data set, the host's map script and mod settings, and a new game made with the core's own start.
using System;
using System.Collections.Generic;
using WelmeZa.AppCore;
using WelmeZa.ClientCore;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;

namespace Example
{
	/// <summary>
	/// The host's map script: the core's default generation, found by name through the map class.
	/// </summary>
	public class ExampleMapScript : DefaultMapScript
	{
		public ExampleMapScript(ref MapParameters mapParameters, Infos infos) : base(ref mapParameters, infos)
		{
		}
	}

	public static class ExampleGame
	{
		static T add<T>(List<T> aList, string zType) where T : InfoBase, new()
		{
			T pInfo = new T();
			pInfo.mzType = zType;
			aList.Add(pInfo);
			return pInfo;
		}

		/// <summary>
		/// The game data: only the entries that map generation and a new game read.
		/// </summary>
		public static Infos MakeInfos()
		{
			Infos pInfos = new Infos();
			InfoGlobals pGlobals = pInfos.Globals;

			foreach (string zTerrain in new[] { "TERRAIN_WATER", "TERRAIN_LUSH", "TERRAIN_TEMPERATE", "TERRAIN_TROPICAL", "TERRAIN_DESERT", "TERRAIN_TUNDRA", "TERRAIN_WET", "TERRAIN_URBAN" })
			{
				add(pInfos.maTerrains, zTerrain);
			}
			pInfos.maTerrains[0].mbWater = true;
			pGlobals.URBAN_TERRAIN = pInfos.getType<TerrainType>("TERRAIN_URBAN");

			foreach (string zHeight in new[] { "HEIGHT_FLAT", "HEIGHT_COAST", "HEIGHT_HILL", "HEIGHT_MOUNTAIN", "HEIGHT_VOLCANO" })
			{
				add(pInfos.maHeights, zHeight);
			}
			pInfos.maHeights[3].mbImpassable = true;
			pInfos.maHeights[4].mbImpassable = true;
			pGlobals.DEFAULT_HEIGHT = (HeightType)0;
			pGlobals.COAST_HEIGHT = (HeightType)1;
			pGlobals.HILL_HEIGHT = (HeightType)2;
			pGlobals.MOUNTAIN_HEIGHT = (HeightType)3;
			pGlobals.VOLCANO_HEIGHT = (HeightType)4;

			add(pInfos.maImprovements, "IMPROVEMENT_CITY_SITE").meClass = ImprovementClassType.NONE;
			add(pInfos.maImprovements, "IMPROVEMENT_TRIBE").meClass = ImprovementClassType.NONE;
			pGlobals.CITY_SITE_IMPROVEMENT = (ImprovementType)0;
			pGlobals.TRIBE_IMPROVEMENT = (ImprovementType)1;

			add(pInfos.maMapClasses, "MAPCLASS_EXAMPLE").mzScriptType = nameof(ExampleMapScript);
			InfoMapSize pMapSize = add(pInfos.maMapSizes, "MAPSIZE_EXAMPLE");
			pMapSize.miWidth = 24;
			pMapSize.miHeight = 20;
			add(pInfos.maTribeLevels, "TRIBELEVEL_EXAMPLE");
			add(pInfos.maTurnStyles, "TURNSTYLE_EXAMPLE");
			add(pInfos.maTurnTimers, "TURNTIMER_OFF").mbOff = true;
			add(pInfos.maTurnScales, "TURNSCALE_EXAMPLE").miYearsPerTurn = 1;
			add(pInfos.maDevelopments, "DEVELOPMENT_EXAMPLE");

			add(pInfos.maDiplomacies, "DIPLOMACY_TEAM").mbPeace = true;
			add(pInfos.maDiplomacies, "DIPLOMACY_WAR").mbHostile = true;
			add(pInfos.maDiplomacies, "DIPLOMACY_TRUCE").mbPeace = true;
			pGlobals.TEAM_DIPLOMACY = (DiplomacyType)0;
			pGlobals.WAR_DIPLOMACY = (DiplomacyType)1;
			pGlobals.TRUCE_DIPLOMACY = (DiplomacyType)2;

			add(pInfos.maGenders, "GENDER_MALE").mbMasculine = true;
			add(pInfos.maGenders, "GENDER_FEMALE");
			pGlobals.MALE_GENDER = (GenderType)0;
			pGlobals.FEMALE_GENDER = (GenderType)1;
			add(pInfos.maCharacters, "CHARACTER_FOUNDER");
			pGlobals.FOUNDER_CHARACTER = (CharacterType)0;
			pGlobals.FOUNDER_AGE = 30;
			pGlobals.START_REVEAL_RADIUS = 4;
			pGlobals.BORDER_VISIBILITY = 2;

			add(pInfos.maEffectCities, "EFFECTCITY_CAPITAL");
			add(pInfos.maEffectCities, "EFFECTCITY_CONNECTED");
			pGlobals.CAPITAL_EFFECTCITY = (EffectCityType)0;
			pGlobals.CONNECTED_EFFECTCITY = (EffectCityType)1;

			add(pInfos.maTribes, "TRIBE_BARBARIANS").meDiplomacy = pGlobals.WAR_DIPLOMACY;
			pGlobals.BARBARIANS_TRIBE = (TribeType)0;
			pGlobals.RAIDERS_TRIBE = TribeType.NONE;
			pGlobals.ANARCHY_TRIBE = TribeType.NONE;

			add(pInfos.maNations, "NATION_EXAMPLE");
			add(pInfos.maNations, "NATION_OTHER");

			InfoUnit pSettler = add(pInfos.maUnits, "UNIT_SETTLER");
			pSettler.mbFound = true;
			pSettler.miStartFirst = 1;
			pSettler.miMovement = 2;
			pSettler.miFatigue = 2;

			// The city, tile and unit rules that the tests drive: yields, builds, cultures, a
			// religion, a luxury, attack shapes and the nations' names.
			foreach (string zYield in new[] { "YIELD_CIVICS", "YIELD_ORDERS", "YIELD_DISCONTENT" })
			{
				add(pInfos.maYields, zYield);
			}
			pGlobals.CIVICS_YIELD = (YieldType)0;
			pGlobals.ORDERS_YIELD = (YieldType)1;
			pGlobals.DISCONTENT_YIELD = (YieldType)2;
			pGlobals.DISCONTENT_LEVEL_THRESHOLDS = new[] { 10, 20 };
			pGlobals.HURRY_ORDERS_COST_BASE = 10;
			add(pInfos.maEffectCities, "EFFECTCITY_LUXURY");
			pGlobals.LUXURY_EFFECTCITY = (EffectCityType)2;
			foreach (InfoEffectCity pEffectCity in pInfos.maEffectCities)
			{
				int iYields = pInfos.maYields.Count;
				pEffectCity.maiYieldRate = new int[iYields];
				pEffectCity.maiYieldRateDefending = new int[iYields];
				pEffectCity.maiYieldRatePopulation = new int[iYields];
				pEffectCity.maiYieldRateCulture = new int[iYields];
				pEffectCity.maiYieldRateMilitary = new int[iYields];
				pEffectCity.maiYieldRateSpecialist = new int[iYields];
				pEffectCity.maiYieldRateSpecialistUrban = new int[iYields];
				pEffectCity.maiYieldRateReligion = new int[iYields];
				pEffectCity.maiYieldRateReligionNonState = new int[iYields];
				pEffectCity.maiYieldRateOpinion = new int[iYields];
				pEffectCity.maiYieldRateHolyCityWorld = new int[iYields];
				pEffectCity.maiYieldModifier = new int[iYields];
				pEffectCity.meEffectCityUnlock = EffectCityType.NONE;
				pEffectCity.meCultureBonus = BonusType.NONE;
			}
			add(pInfos.maBuilds, "BUILD_UNIT");
			add(pInfos.maBuilds, "BUILD_PROJECT").mbHurryOrders = true;
			pGlobals.UNIT_BUILD = (BuildType)0;
			pGlobals.PROJECT_BUILD = (BuildType)1;
			pGlobals.SPECIALIST_BUILD = BuildType.NONE;
			InfoProject pProject = add(pInfos.maProjects, "PROJECT_EXAMPLE");
			pProject.miCivics = 50;
			pProject.maiYieldCost = new int[pInfos.maYields.Count];
			pSettler.maiYieldConsumption = new int[pInfos.maYields.Count];
			pSettler.maiYieldCost = new int[pInfos.maYields.Count];
			add(pInfos.maCultures, "CULTURE_WEAK").meEffectCity = EffectCityType.NONE;
			add(pInfos.maCultures, "CULTURE_STRONG").meEffectCity = EffectCityType.NONE;
			InfoReligion pReligion = add(pInfos.maReligions, "RELIGION_EXAMPLE");
			pReligion.meEffectCity = EffectCityType.NONE;
			pReligion.meStateEffectCity = EffectCityType.NONE;
			pGlobals.RELIGION_FOUNDED_STAT = StatType.NONE;
			pGlobals.RELIGION_SPREAD_STAT = StatType.NONE;
			add(pInfos.maResources, "RESOURCE_EXAMPLE").mbLuxury = true;
			for (AttackPatternType ePattern = AttackPatternType.PIERCE; ePattern <= AttackPatternType.SPLASH; ePattern++)
			{
				add(pInfos.maAttacks, "ATTACK_" + ePattern).mePattern = ePattern;
			}
			foreach (InfoNation pNation in pInfos.maNations)
			{
				pNation.meName = (TextType)pInfos.maTexts.Count;
				add(pInfos.maTexts, "TEXT_" + pNation.mzType);
			}

			// What the client UI shows: one color, and the team and player colors that point at it.
			add(pInfos.maColors, "COLOR_WHITE").mzHexValue = "#FFFFFF";
			add(pInfos.maPlayerColors, "PLAYERCOLOR_EXAMPLE");
			add(pInfos.maTeamColors, "TEAMCOLOR_EXAMPLE").maePlayerColors.Add((PlayerColorType)0);
			pSettler.meSpreadReligion = ReligionType.NONE;
			// The opinion levels the relationships and diplomacy tabs show, the hotkeys the idle
			// buttons' help names, and no mini tech cards (the research chooser opens as a popup).
			TextType text(string zType)
			{
				add(pInfos.maTexts, "TEXT_" + zType);
				return (TextType)(pInfos.maTexts.Count - 1);
			}
			foreach (string zOpinion in new[] { "OPINIONRELIGION_UPSET", "OPINIONRELIGION_PLEASED" })
			{
				InfoOpinionReligion pOpinion = add(pInfos.maOpinionReligions, zOpinion);
				pOpinion.mName = text(zOpinion);
				pOpinion.meEffectCity = EffectCityType.NONE;
			}
			add(pInfos.maOpinionTribes, "OPINIONTRIBE_CAUTIOUS").miThreshold = int.MinValue;
			add(pInfos.maOpinionTribes, "OPINIONTRIBE_FRIENDLY").miThreshold = 100;
			pInfos.maOpinionTribes.ForEach(pOpinion => pOpinion.mName = text(pOpinion.mzType));
			for (HotkeyType eHotkey = 0; eHotkey <= HotkeyType.CYCLE_IDLE_DECISIONS; eHotkey++)
			{
				add(pInfos.maHotkeys, "HOTKEY_" + eHotkey).mName = text("HOTKEY_" + eHotkey);
			}
			pGlobals.USE_MINI_TECH_CARDS = PlayerOptionType.NONE;

			pGlobals.GAMEOPTION_LOCKED_SAVE = GameOptionType.NONE;
			pGlobals.GAMEOPTION_NO_FOG_OF_WAR = GameOptionType.NONE;
			pGlobals.GAMEOPTION_RANDOMIZE_FAMILIES = GameOptionType.NONE;
			pGlobals.GAMEOPTION_TRIBES_ONLY = GameOptionType.NONE;
			pGlobals.GAMEOPTION_BARBARIANS_ONLY = GameOptionType.NONE;
			pGlobals.GAMEOPTION_NO_CHARACTERS = GameOptionType.NONE;
			pGlobals.GAMEOPTION_TEAM_COLORS = GameOptionType.NONE;
			return pInfos;
		}

		/// <summary>
		/// What the host hands the core and the mods.
		/// </summary>
		public static ModSettings MakeModSettings(Infos pInfos)
		{
			TextManager pTextManager = new TextManager(pInfos, LanguageType.ENGLISH);
			return new ModSettings(new NullApplication(), pInfos, pTextManager, new HelpText(pTextManager, pInfos), new GameFactory(), new ModEntryPointAdapter());
		}

		/// <summary>
		/// A new game on the example map class, one human and one AI player, started as the host
		/// starts it.
		/// </summary>
		public static Game Create(ModSettings pModSettings, ulong ulSeed = 7)
		{
			GameParameters pParameters = new GameParameters();
			pParameters.eMapClass = (MapClassType)0;
			pParameters.ulFirstSeed = ulSeed;
			pParameters.lPlayerParameters.Add(new PlayerParameters { Team = 0, bHuman = true, Nation = (NationType)0 });
			pParameters.lPlayerParameters.Add(new PlayerParameters { Team = (TeamType)1, Nation = (NationType)1 });

			Game pGame = pModSettings.CreateGame();
			if (!pGame.initFromMapScript(pParameters, new MapBuilder()))
			{
				return null;
			}
			pGame.start();
			return pGame;
		}

		/// <summary>
		/// Moves the game on iTurns turns the way the host does: every human player ends its turn,
		/// the AI players play theirs, and the server update starts the next one.
		/// </summary>
		public static void EndTurns(Game pGame, int iTurns)
		{
			for (int iTarget = pGame.getTurn() + iTurns; pGame.getTurn() < iTarget;)
			{
				for (PlayerType ePlayer = 0; ePlayer < pGame.getNumPlayers(); ePlayer++)
				{
					if (pGame.player(ePlayer).isHuman())
					{
						pGame.player(ePlayer).loadTurnEnded(true);
					}
				}
				pGame.updateServer();
			}
		}

		/// <summary>
		/// The tile nearest pFrom that meets the condition (the lowest ID among equals), or null.
		/// </summary>
		public static Tile FindTile(Tile pFrom, Func<Tile, bool> fCondition)
		{
			Tile pBest = null;
			for (int i = 0; i < pFrom.game().getNumTiles(); i++)
			{
				Tile pTile = pFrom.game().tile(i);
				if (pTile != null && fCondition(pTile) && (pBest == null || pTile.distanceTile(pFrom) < pBest.distanceTile(pFrom)))
				{
					pBest = pTile;
				}
			}
			return pBest;
		}

		public static int CountTiles(Game pGame, Func<Tile, bool> fCondition)
		{
			int iCount = 0;
			for (int i = 0; i < pGame.getNumTiles(); i++)
			{
				iCount += (pGame.tile(i) != null && fCondition(pGame.tile(i))) ? 1 : 0;
			}
			return iCount;
		}

		/// <summary>
		/// Revealed passable land that no city holds and with no urban ground, site or improvement.
		/// </summary>
		public static bool IsBare(Tile pTile, TeamType eTeam)
		{
			return pTile.isRevealed(eTeam) && pTile.isLand() && !pTile.impassable() && !pTile.isBoundary() && !pTile.isUrban() && !pTile.hasRevealedCityTerritory(eTeam) && !pTile.isCitySiteAny() && !pTile.hasImprovement();
		}

		/// <summary>
		/// The IDs of the urban tiles among pTile and its neighbours.
		/// </summary>
		public static List<int> UrbanAround(Tile pTile)
		{
			List<int> aiUrban = new List<int>();
			for (DirectionType eDirection = DirectionType.NONE; eDirection < DirectionType.NUM_TYPES; eDirection++)
			{
				Tile pLoop = (eDirection == DirectionType.NONE) ? pTile : pTile.tileAdjacent(eDirection);
				if (pLoop != null && pLoop.isUrban())
				{
					aiUrban.Add(pLoop.getID());
				}
			}
			return aiUrban;
		}
	}
}
