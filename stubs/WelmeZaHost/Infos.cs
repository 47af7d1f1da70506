// Stand-in for the game host's data registry (the XML-loaded game data): one public list per info kind, indexed by its type enum, filled by the host program.
using System;
using System.Collections;
using System.Collections.Generic;

namespace WelmeZa.GameCore
{
	public class Infos
	{
		public InfoGlobals Globals = new InfoGlobals();
		public InfoHelpers Helpers;
		protected Utils mpUtils;

		public List<InfoAchievement> maAchievements = new List<InfoAchievement>();
		public List<InfoAssetVariation> maAssetVariations = new List<InfoAssetVariation>();
		public List<InfoAttack> maAttacks = new List<InfoAttack>();
		public List<InfoBonus> maBonuses = new List<InfoBonus>();
		public List<InfoBuild> maBuilds = new List<InfoBuild>();
		public List<InfoCharacter> maCharacters = new List<InfoCharacter>();
		public List<InfoColor> maColors = new List<InfoColor>();
		public List<InfoCouncil> maCouncils = new List<InfoCouncil>();
		public List<InfoCourtier> maCourtiers = new List<InfoCourtier>();
		public List<InfoCrest> maCrests = new List<InfoCrest>();
		public List<InfoCulture> maCultures = new List<InfoCulture>();
		public List<InfoDiplomacy> maDiplomacies = new List<InfoDiplomacy>();
		public List<InfoEffectCity> maEffectCities = new List<InfoEffectCity>();
		public List<InfoEffectPlayer> maEffectPlayers = new List<InfoEffectPlayer>();
		public List<InfoEffectUnit> maEffectUnits = new List<InfoEffectUnit>();
		public List<InfoEffectUnitClass> maEffectUnitClasses = new List<InfoEffectUnitClass>();
		public List<InfoEventOption> maEventOptions = new List<InfoEventOption>();
		public List<InfoEventStory> maEventStories = new List<InfoEventStory>();
		public List<InfoFamily> maFamilies = new List<InfoFamily>();
		public List<InfoFamilyClass> maFamilyClasses = new List<InfoFamilyClass>();
		public List<InfoFormation> maFormations = new List<InfoFormation>();
		public List<InfoGender> maGenders = new List<InfoGender>();
		public List<InfoGlobalsFloat> maGlobalsFloats = new List<InfoGlobalsFloat>();
		public List<InfoGlobalsInt> maGlobalsInts = new List<InfoGlobalsInt>();
		public List<InfoImprovement> maImprovements = new List<InfoImprovement>();
		public List<InfoImprovementClass> maImprovementClasses = new List<InfoImprovementClass>();
		public List<InfoMapClass> maMapClasses = new List<InfoMapClass>();
		public List<InfoMapOptionsMulti> maMapOptionsMultis = new List<InfoMapOptionsMulti>();
		public List<InfoMapOptionsSingle> maMapOptionsSingles = new List<InfoMapOptionsSingle>();
		public List<InfoMission> maMissions = new List<InfoMission>();
		public List<InfoName> maNames = new List<InfoName>();
		public List<InfoNation> maNations = new List<InfoNation>();
		public List<InfoOpinionCharacter> maOpinionCharacters = new List<InfoOpinionCharacter>();
		public List<InfoOpinionFamily> maOpinionFamilies = new List<InfoOpinionFamily>();
		public List<InfoOpinionReligion> maOpinionReligions = new List<InfoOpinionReligion>();
		public List<InfoOpinionTribe> maOpinionTribes = new List<InfoOpinionTribe>();
		public List<InfoPlayerColor> maPlayerColors = new List<InfoPlayerColor>();
		public List<InfoPlayerOption> maPlayerOptions = new List<InfoPlayerOption>();
		public List<InfoProject> maProjects = new List<InfoProject>();
		public List<InfoPromotion> maPromotions = new List<InfoPromotion>();
		public List<InfoRating> maRatings = new List<InfoRating>();
		public List<InfoRelative> maRelatives = new List<InfoRelative>();
		public List<InfoReligion> maReligions = new List<InfoReligion>();
		public List<InfoResource> maResources = new List<InfoResource>();
		public List<InfoSpecialist> maSpecialists = new List<InfoSpecialist>();
		public List<InfoSpecialistClass> maSpecialistClasses = new List<InfoSpecialistClass>();
		public List<InfoSubject> maSubjects = new List<InfoSubject>();
		public List<InfoTeamColor> maTeamColors = new List<InfoTeamColor>();
		public List<InfoTech> maTechs = new List<InfoTech>();
		public List<InfoTerrainStamp> maTerrainStamps = new List<InfoTerrainStamp>();
		public List<InfoTheology> maTheologies = new List<InfoTheology>();
		public List<InfoTrait> maTraits = new List<InfoTrait>();
		public List<InfoTribe> maTribes = new List<InfoTribe>();
		public List<InfoUnit> maUnits = new List<InfoUnit>();
		public List<InfoUnitTrait> maUnitTraits = new List<InfoUnitTrait>();
		public List<InfoVegetation> maVegetations = new List<InfoVegetation>();
		public List<InfoYield> maYields = new List<InfoYield>();
		public List<InfoCognomen> maCognomens = new List<InfoCognomen>();
		public List<InfoConcept> maConcepts = new List<InfoConcept>();
		public List<InfoDevelopment> maDevelopments = new List<InfoDevelopment>();
		public List<InfoDifficulty> maDifficulties = new List<InfoDifficulty>();
		public List<InfoGoal> maGoals = new List<InfoGoal>();
		public List<InfoHeight> maHeights = new List<InfoHeight>();
		public List<InfoHotkey> maHotkeys = new List<InfoHotkey>();
		public List<InfoLaw> maLaws = new List<InfoLaw>();
		public List<InfoMapSize> maMapSizes = new List<InfoMapSize>();
		public List<InfoOpinionPlayer> maOpinionPlayers = new List<InfoOpinionPlayer>();
		public List<InfoRelationship> maRelationships = new List<InfoRelationship>();
		public List<InfoSuccessionGender> maSuccessionGenders = new List<InfoSuccessionGender>();
		public List<InfoSuccessionOrder> maSuccessionOrders = new List<InfoSuccessionOrder>();
		public List<InfoTerrain> maTerrains = new List<InfoTerrain>();
		public List<InfoBase> maTexts = new List<InfoBase>();
		public List<InfoTribeLevel> maTribeLevels = new List<InfoTribeLevel>();
		public List<InfoTurnStyle> maTurnStyles = new List<InfoTurnStyle>();
		public List<InfoUnitCycle> maUnitCycles = new List<InfoUnitCycle>();
		public List<InfoVictory> maVictories = new List<InfoVictory>();
		public List<InfoBase> maCharacterPortraits = new List<InfoBase>();
		public List<InfoBase> maTitles = new List<InfoBase>();
		public List<InfoCityName> maCityNames = new List<InfoCityName>();
		public List<InfoTurnTimer> maTurnTimers = new List<InfoTurnTimer>();
		public List<InfoCharacterAgeGroup> maCharacterAgeGroups = new List<InfoCharacterAgeGroup>();
		public List<InfoTurnScale> maTurnScales = new List<InfoTurnScale>();
		public List<InfoBase> maStats = new List<InfoBase>();

		/// <summary>
		/// The list that holds the entries of each type enum, for the lookups by name.
		/// </summary>
		protected readonly Dictionary<Type, IList> mapTypeLists;

		public Infos()
		{
			Helpers = new InfoHelpers(this);
			mpUtils = new Utils(this);
			mapTypeLists = new Dictionary<Type, IList>
			{
				{ typeof(AchievementType), maAchievements },
				{ typeof(AssetVariationType), maAssetVariations },
				{ typeof(AttackType), maAttacks },
				{ typeof(BonusType), maBonuses },
				{ typeof(BuildType), maBuilds },
				{ typeof(CharacterType), maCharacters },
				{ typeof(ColorType), maColors },
				{ typeof(CouncilType), maCouncils },
				{ typeof(CourtierType), maCourtiers },
				{ typeof(CrestType), maCrests },
				{ typeof(CultureType), maCultures },
				{ typeof(DiplomacyType), maDiplomacies },
				{ typeof(EffectCityType), maEffectCities },
				{ typeof(EffectPlayerType), maEffectPlayers },
				{ typeof(EffectUnitType), maEffectUnits },
				{ typeof(EffectUnitClassType), maEffectUnitClasses },
				{ typeof(EventOptionType), maEventOptions },
				{ typeof(EventStoryType), maEventStories },
				{ typeof(FamilyType), maFamilies },
				{ typeof(FamilyClassType), maFamilyClasses },
				{ typeof(FormationType), maFormations },
				{ typeof(GenderType), maGenders },
				{ typeof(GlobalsFloatType), maGlobalsFloats },
				{ typeof(GlobalsIntType), maGlobalsInts },
				{ typeof(ImprovementType), maImprovements },
				{ typeof(ImprovementClassType), maImprovementClasses },
				{ typeof(MapClassType), maMapClasses },
				{ typeof(MapOptionsMultiType), maMapOptionsMultis },
				{ typeof(MapOptionsSingleType), maMapOptionsSingles },
				{ typeof(MissionType), maMissions },
				{ typeof(NameType), maNames },
				{ typeof(NationType), maNations },
				{ typeof(OpinionCharacterType), maOpinionCharacters },
				{ typeof(OpinionFamilyType), maOpinionFamilies },
				{ typeof(OpinionReligionType), maOpinionReligions },
				{ typeof(OpinionTribeType), maOpinionTribes },
				{ typeof(PlayerColorType), maPlayerColors },
				{ typeof(PlayerOptionType), maPlayerOptions },
				{ typeof(ProjectType), maProjects },
				{ typeof(PromotionType), maPromotions },
				{ typeof(RatingType), maRatings },
				{ typeof(RelativeType), maRelatives },
				{ typeof(ReligionType), maReligions },
				{ typeof(ResourceType), maResources },
				{ typeof(SpecialistType), maSpecialists },
				{ typeof(SpecialistClassType), maSpecialistClasses },
				{ typeof(SubjectType), maSubjects },
				{ typeof(TeamColorType), maTeamColors },
				{ typeof(TechType), maTechs },
				{ typeof(TerrainStampType), maTerrainStamps },
				{ typeof(TheologyType), maTheologies },
				{ typeof(TraitType), maTraits },
				{ typeof(TribeType), maTribes },
				{ typeof(UnitType), maUnits },
				{ typeof(UnitTraitType), maUnitTraits },
				{ typeof(VegetationType), maVegetations },
				{ typeof(YieldType), maYields },
				{ typeof(CognomenType), maCognomens },
				{ typeof(ConceptType), maConcepts },
				{ typeof(DevelopmentType), maDevelopments },
				{ typeof(DifficultyType), maDifficulties },
				{ typeof(GoalType), maGoals },
				{ typeof(HeightType), maHeights },
				{ typeof(HotkeyType), maHotkeys },
				{ typeof(LawType), maLaws },
				{ typeof(MapSizeType), maMapSizes },
				{ typeof(OpinionPlayerType), maOpinionPlayers },
				{ typeof(RelationshipType), maRelationships },
				{ typeof(SuccessionGenderType), maSuccessionGenders },
				{ typeof(SuccessionOrderType), maSuccessionOrders },
				{ typeof(TerrainType), maTerrains },
				{ typeof(TextType), maTexts },
				{ typeof(TribeLevelType), maTribeLevels },
				{ typeof(TurnStyleType), maTurnStyles },
				{ typeof(UnitCycleType), maUnitCycles },
				{ typeof(VictoryType), maVictories },
				{ typeof(CharacterPortraitType), maCharacterPortraits },
				{ typeof(TitleType), maTitles },
				{ typeof(CityNameType), maCityNames },
				{ typeof(TurnTimerType), maTurnTimers },
				{ typeof(CharacterAgeGroupType), maCharacterAgeGroups },
				{ typeof(TurnScaleType), maTurnScales },
				{ typeof(StatType), maStats },
			};
		}

		public virtual Utils utils() { return mpUtils; }

		public virtual InfoAchievement achievement(AchievementType eIndex) { return maAchievements[(int)eIndex]; }
		public virtual AchievementType achievementsNum() { return (AchievementType)maAchievements.Count; }
		public virtual InfoAssetVariation assetVariation(AssetVariationType eIndex) { return maAssetVariations[(int)eIndex]; }
		public virtual InfoAttack attack(AttackType eIndex) { return maAttacks[(int)eIndex]; }
		public virtual InfoBonus bonus(BonusType eIndex) { return maBonuses[(int)eIndex]; }
		public virtual InfoBuild build(BuildType eIndex) { return maBuilds[(int)eIndex]; }
		public virtual BuildType buildsNum() { return (BuildType)maBuilds.Count; }
		public virtual InfoCharacter character(CharacterType eIndex) { return maCharacters[(int)eIndex]; }
		public virtual InfoColor color(ColorType eIndex) { return maColors[(int)eIndex]; }
		public virtual InfoCouncil council(CouncilType eIndex) { return maCouncils[(int)eIndex]; }
		public virtual CouncilType councilsNum() { return (CouncilType)maCouncils.Count; }
		public virtual InfoCourtier courtier(CourtierType eIndex) { return maCourtiers[(int)eIndex]; }
		public virtual InfoCrest crest(CrestType eIndex) { return maCrests[(int)eIndex]; }
		public virtual InfoCulture culture(CultureType eIndex) { return maCultures[(int)eIndex]; }
		public virtual CultureType culturesNum() { return (CultureType)maCultures.Count; }
		public virtual InfoDiplomacy diplomacy(DiplomacyType eIndex) { return maDiplomacies[(int)eIndex]; }
		public virtual InfoEffectCity effectCity(EffectCityType eIndex) { return maEffectCities[(int)eIndex]; }
		public virtual EffectCityType effectCitiesNum() { return (EffectCityType)maEffectCities.Count; }
		public virtual InfoEffectPlayer effectPlayer(EffectPlayerType eIndex) { return maEffectPlayers[(int)eIndex]; }
		public virtual EffectPlayerType effectPlayersNum() { return (EffectPlayerType)maEffectPlayers.Count; }
		public virtual InfoEffectUnit effectUnit(EffectUnitType eIndex) { return maEffectUnits[(int)eIndex]; }
		public virtual EffectUnitType effectUnitsNum() { return (EffectUnitType)maEffectUnits.Count; }
		public virtual InfoEffectUnitClass effectUnitClass(EffectUnitClassType eIndex) { return maEffectUnitClasses[(int)eIndex]; }
		public virtual EffectUnitClassType effectUnitClassesNum() { return (EffectUnitClassType)maEffectUnitClasses.Count; }
		public virtual InfoEventOption eventOption(EventOptionType eIndex) { return maEventOptions[(int)eIndex]; }
		public virtual InfoEventStory eventStory(EventStoryType eIndex) { return maEventStories[(int)eIndex]; }
		public virtual EventStoryType eventStoriesNum() { return (EventStoryType)maEventStories.Count; }
		public virtual InfoFamily family(FamilyType eIndex) { return maFamilies[(int)eIndex]; }
		public virtual FamilyType familiesNum() { return (FamilyType)maFamilies.Count; }
		public virtual InfoFamilyClass familyClass(FamilyClassType eIndex) { return maFamilyClasses[(int)eIndex]; }
		public virtual FamilyClassType familyClassesNum() { return (FamilyClassType)maFamilyClasses.Count; }
		public virtual InfoFormation formation(FormationType eIndex) { return maFormations[(int)eIndex]; }
		public virtual FormationType formationsNum() { return (FormationType)maFormations.Count; }
		public virtual InfoGender gender(GenderType eIndex) { return maGenders[(int)eIndex]; }
		public virtual GenderType gendersNum() { return (GenderType)maGenders.Count; }
		public virtual InfoGlobalsFloat globalsFloat(GlobalsFloatType eIndex) { return maGlobalsFloats[(int)eIndex]; }
		public virtual InfoGlobalsInt globalsInt(GlobalsIntType eIndex) { return maGlobalsInts[(int)eIndex]; }
		public virtual InfoImprovement improvement(ImprovementType eIndex) { return maImprovements[(int)eIndex]; }
		public virtual ImprovementType improvementsNum() { return (ImprovementType)maImprovements.Count; }
		public virtual InfoImprovementClass improvementClass(ImprovementClassType eIndex) { return maImprovementClasses[(int)eIndex]; }
		public virtual ImprovementClassType improvementClassesNum() { return (ImprovementClassType)maImprovementClasses.Count; }
		public virtual InfoMapClass mapClass(MapClassType eIndex) { return maMapClasses[(int)eIndex]; }
		public virtual InfoMapOptionsMulti mapOptionsMulti(MapOptionsMultiType eIndex) { return maMapOptionsMultis[(int)eIndex]; }
		public virtual InfoMapOptionsSingle mapOptionsSingle(MapOptionsSingleType eIndex) { return maMapOptionsSingles[(int)eIndex]; }
		public virtual InfoMission mission(MissionType eIndex) { return maMissions[(int)eIndex]; }
		public virtual MissionType missionsNum() { return (MissionType)maMissions.Count; }
		public virtual List<InfoMission> missions() { return maMissions; }
		public virtual InfoName name(NameType eIndex) { return maNames[(int)eIndex]; }
		public virtual InfoNation nation(NationType eIndex) { return maNations[(int)eIndex]; }
		public virtual NationType nationsNum() { return (NationType)maNations.Count; }
		public virtual InfoOpinionCharacter opinionCharacter(OpinionCharacterType eIndex) { return maOpinionCharacters[(int)eIndex]; }
		public virtual OpinionCharacterType opinionCharactersNum() { return (OpinionCharacterType)maOpinionCharacters.Count; }
		public virtual InfoOpinionFamily opinionFamily(OpinionFamilyType eIndex) { return maOpinionFamilies[(int)eIndex]; }
		public virtual OpinionFamilyType opinionFamiliesNum() { return (OpinionFamilyType)maOpinionFamilies.Count; }
		public virtual InfoOpinionReligion opinionReligion(OpinionReligionType eIndex) { return maOpinionReligions[(int)eIndex]; }
		public virtual OpinionReligionType opinionReligionsNum() { return (OpinionReligionType)maOpinionReligions.Count; }
		public virtual InfoOpinionTribe opinionTribe(OpinionTribeType eIndex) { return maOpinionTribes[(int)eIndex]; }
		public virtual OpinionTribeType opinionTribesNum() { return (OpinionTribeType)maOpinionTribes.Count; }
		public virtual InfoPlayerColor playerColor(PlayerColorType eIndex) { return maPlayerColors[(int)eIndex]; }
		public virtual InfoPlayerOption playerOption(PlayerOptionType eIndex) { return maPlayerOptions[(int)eIndex]; }
		public virtual PlayerOptionType playerOptionsNum() { return (PlayerOptionType)maPlayerOptions.Count; }
		public virtual InfoProject project(ProjectType eIndex) { return maProjects[(int)eIndex]; }
		public virtual ProjectType projectsNum() { return (ProjectType)maProjects.Count; }
		public virtual List<InfoProject> projects() { return maProjects; }
		public virtual InfoPromotion promotion(PromotionType eIndex) { return maPromotions[(int)eIndex]; }
		public virtual PromotionType promotionsNum() { return (PromotionType)maPromotions.Count; }
		public virtual List<InfoPromotion> promotions() { return maPromotions; }
		public virtual InfoRating rating(RatingType eIndex) { return maRatings[(int)eIndex]; }
		public virtual RatingType ratingsNum() { return (RatingType)maRatings.Count; }
		public virtual InfoRelative relative(RelativeType eIndex) { return maRelatives[(int)eIndex]; }
		public virtual InfoReligion religion(ReligionType eIndex) { return maReligions[(int)eIndex]; }
		public virtual ReligionType religionsNum() { return (ReligionType)maReligions.Count; }
		public virtual InfoResource resource(ResourceType eIndex) { return maResources[(int)eIndex]; }
		public virtual ResourceType resourcesNum() { return (ResourceType)maResources.Count; }
		public virtual InfoSpecialist specialist(SpecialistType eIndex) { return maSpecialists[(int)eIndex]; }
		public virtual InfoSpecialistClass specialistClass(SpecialistClassType eIndex) { return maSpecialistClasses[(int)eIndex]; }
		public virtual InfoSubject subject(SubjectType eIndex) { return maSubjects[(int)eIndex]; }
		public virtual InfoTeamColor teamColor(TeamColorType eIndex) { return maTeamColors[(int)eIndex]; }
		public virtual InfoTech tech(TechType eIndex) { return maTechs[(int)eIndex]; }
		public virtual TechType techsNum() { return (TechType)maTechs.Count; }
		public virtual List<InfoTech> techs() { return maTechs; }
		public virtual InfoTerrainStamp terrainStamp(TerrainStampType eIndex) { return maTerrainStamps[(int)eIndex]; }
		public virtual InfoTheology theology(TheologyType eIndex) { return maTheologies[(int)eIndex]; }
		public virtual TheologyType theologiesNum() { return (TheologyType)maTheologies.Count; }
		public virtual InfoTrait trait(TraitType eIndex) { return maTraits[(int)eIndex]; }
		public virtual InfoTribe tribe(TribeType eIndex) { return maTribes[(int)eIndex]; }
		public virtual TribeType tribesNum() { return (TribeType)maTribes.Count; }
		public virtual InfoUnit unit(UnitType eIndex) { return maUnits[(int)eIndex]; }
		public virtual UnitType unitsNum() { return (UnitType)maUnits.Count; }
		public virtual InfoUnitTrait unitTrait(UnitTraitType eIndex) { return maUnitTraits[(int)eIndex]; }
		public virtual UnitTraitType unitTraitsNum() { return (UnitTraitType)maUnitTraits.Count; }
		public virtual InfoVegetation vegetation(VegetationType eIndex) { return maVegetations[(int)eIndex]; }
		public virtual InfoYield yield(YieldType eIndex) { return maYields[(int)eIndex]; }
		public virtual YieldType yieldsNum() { return (YieldType)maYields.Count; }
		public virtual InfoCognomen cognomen(CognomenType eIndex) { return maCognomens[(int)eIndex]; }
		public virtual InfoConcept concept(ConceptType eIndex) { return maConcepts[(int)eIndex]; }
		public virtual InfoDevelopment development(DevelopmentType eIndex) { return maDevelopments[(int)eIndex]; }
		public virtual InfoDifficulty difficulty(DifficultyType eIndex) { return maDifficulties[(int)eIndex]; }
		public virtual InfoGoal goal(GoalType eIndex) { return maGoals[(int)eIndex]; }
		public virtual InfoHeight height(HeightType eIndex) { return maHeights[(int)eIndex]; }
		public virtual InfoHotkey hotkey(HotkeyType eIndex) { return maHotkeys[(int)eIndex]; }
		public virtual InfoLaw law(LawType eIndex) { return maLaws[(int)eIndex]; }
		public virtual InfoMapSize mapSize(MapSizeType eIndex) { return maMapSizes[(int)eIndex]; }
		public virtual InfoOpinionPlayer opinionPlayer(OpinionPlayerType eIndex) { return maOpinionPlayers[(int)eIndex]; }
		public virtual InfoRelationship relationship(RelationshipType eIndex) { return maRelationships[(int)eIndex]; }
		public virtual InfoSuccessionGender successionGender(SuccessionGenderType eIndex) { return maSuccessionGenders[(int)eIndex]; }
		public virtual InfoSuccessionOrder successionOrder(SuccessionOrderType eIndex) { return maSuccessionOrders[(int)eIndex]; }
		public virtual InfoTerrain terrain(TerrainType eIndex) { return maTerrains[(int)eIndex]; }
		public virtual InfoTribeLevel tribeLevel(TribeLevelType eIndex) { return maTribeLevels[(int)eIndex]; }
		public virtual InfoTurnStyle turnStyle(TurnStyleType eIndex) { return maTurnStyles[(int)eIndex]; }
		public virtual InfoUnitCycle unitCycle(UnitCycleType eIndex) { return maUnitCycles[(int)eIndex]; }
		public virtual InfoVictory victory(VictoryType eIndex) { return maVictories[(int)eIndex]; }
		public virtual InfoCityName cityName(CityNameType eIndex) { return maCityNames[(int)eIndex]; }
		public virtual InfoTurnTimer turnTimer(TurnTimerType eIndex) { return maTurnTimers[(int)eIndex]; }
		public virtual InfoCharacterAgeGroup characterAgeGroup(CharacterAgeGroupType eIndex) { return maCharacterAgeGroups[(int)eIndex]; }
		public virtual CharacterAgeGroupType characterAgeGroupsNum() { return (CharacterAgeGroupType)maCharacterAgeGroups.Count; }
		public virtual InfoTurnScale turnScale(TurnScaleType eIndex) { return maTurnScales[(int)eIndex]; }
		public virtual StatType statsNum() { return (StatType)maStats.Count; }

		/// <summary>
		/// The entry of type T whose mzType is zType; NONE (-1) when there is none.
		/// </summary>
		public virtual T getType<T>(string zType, bool bAssert = true) where T : struct
		{
			int iIndex = -1;
			if (zType != null && mapTypeLists.TryGetValue(typeof(T), out IList pList))
			{
				for (int i = 0; i < pList.Count; i++)
				{
					if (((InfoBase)pList[i]).mzType == zType)
					{
						iIndex = i;
						break;
					}
				}
			}
			if (bAssert && iIndex == -1)
			{
				UnityEngine.Debug.LogError("[Infos] No " + typeof(T).Name + " named " + zType);
			}
			return (T)Enum.ToObject(typeof(T), iIndex);
		}

		/// <summary>
		/// A type named in a save: unknown names give NONE without complaint.
		/// </summary>
		public virtual T getTypeFromSave<T>(string zType) where T : struct
		{
			return getType<T>(zType, false);
		}

		/// <summary>
		/// The type enum that holds an entry named zType, or null.
		/// </summary>
		public virtual Type getTypeFromZType(string zType)
		{
			foreach (KeyValuePair<Type, IList> pair in mapTypeLists)
			{
				foreach (InfoBase pInfo in pair.Value)
				{
					if (pInfo.mzType == zType)
					{
						return pair.Key;
					}
				}
			}
			return null;
		}
	}
}
