// Stand-in for the game host's info classes (one entry of the XML-loaded game data each): plain public fields, filled by the host program.
using System.Collections.Generic;
using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
	public class InfoBase
	{
		public string mzType;

		public virtual string SafeTypeString()
		{
			return mzType ?? "";
		}
	}

	public class InfoAudio : InfoBase
	{
		public string mzAsset;
		public List<string> mazTags = new List<string>();
	}

	public class InfoAchievement : InfoBase
	{
		public int[] maiCultureCount;
		public TextType mName;
	}

	public class InfoAssetVariation : InfoBase
	{
		public bool mbShowBuildings;
	}

	public class InfoAttack : InfoBase
	{
		public AttackPatternType mePattern;
		public TextType mName;
	}

	public class InfoBonus : InfoBase
	{
		public int miBorderGrowth;
		public int miHPCityPercent;
		public int miMarrySubject;
		public int miPolyMarrySubject;
		public BonusType meType;
		public List<BonusType> maeAllCityBonuses = new List<BonusType>();
		public TextType mName;
		public int[] maiYields;
	}

	public class InfoBuild : InfoBase
	{
		public bool mbHurryOrders;
		public bool mbHurryCivics;
		public bool mbHurryTraining;
		public bool mbHurryMoney;
		public bool mbHurryPopulation;
		public TextType mName;
	}

	public class InfoCharacter : InfoBase
	{
		public bool mbNoNickname;
		public TextType mName;
	}

	public class InfoColor : InfoBase
	{
		public string mzHexValue;
		public UnityEngine.Color mColor;
	}

	public class InfoCouncil : InfoBase
	{
		public TextType mName;
		public TextType mNameFemale;
	}

	public class InfoCourtier : InfoBase
	{
		public TextType mName;
		public TextType mNameFemale;
		public List<PairStruct<GenderType, TextType>> mlpNicknames = new List<PairStruct<GenderType, TextType>>();
	}

	public class InfoCrest : InfoBase
	{
		public string mzSpriteName;
	}

	public class InfoCulture : InfoBase
	{
		public string mzIconName;
		public EffectCityType meEffectCity;
		public TextType mName;
	}

	public class InfoDiplomacy : InfoBase
	{
		public DiplomacyType meType;
		public bool mbHostile;
		public bool mbPeace;
		public TextType mName;
	}

	public class InfoEffectCity : InfoBase
	{
		public bool mbLuxury;
		public int[] maiYieldRateDefending;
		public int[] maiYieldRate;
		public int[] maiYieldRatePopulation;
		public int[] maiYieldRateCulture;
		public int[] maiYieldRateMilitary;
		public int[] maiYieldRateSpecialist;
		public int[] maiYieldRateSpecialistUrban;
		public int[] maiYieldRateReligion;
		public int[] maiYieldRateReligionNonState;
		public int[] maiYieldRateOpinion;
		public int[] maiYieldRateHolyCityWorld;
		public SparseList2D<EffectCityType, YieldType, int> maaiEffectCityYieldRate = new SparseList2D<EffectCityType, YieldType, int>();
		public int miBuildTurnChange;
		public int miUrbanBuildTurnChange;
		public bool mbAutoBuild;
		public bool mbNoHurry;
		public bool mbHurryCivics;
		public bool mbHurryTraining;
		public bool mbHurryMoney;
		public bool mbHurryOrders;
		public bool mbHurryPopulation;
		public bool mbEnablesGovernor;
		public bool mbAlwaysConnected;
		public bool mbBuyTile;
		public int miStrengthModifier;
		public int miHurryDiscontentModifier;
		public int[] maiYieldModifier;
		public EffectCityType meEffectCityUnlock;
		public BonusType meCultureBonus;
		public TextType mName;
	}

	public class InfoEffectPlayer : InfoBase
	{
		public bool mbAgent;
		public TextType mName;
		public LawType meSourceLaw;
		public TechType meSourceTech;
	}

	public class InfoEffectUnit : InfoBase
	{
		public int[] maiVegetationFromModifier;
		public int[] maiTerrainFromModfier;
		public int[] maiHeightFromModifier;
		public int miHomeModifier;
		public int miDamagedUsModifier;
		public int miDamagedThemModifier;
		public int miGeneralModifier;
		public int miRiverAttackModifier;
		public int[] maiUnitTraitModifier;
		public int[] maiUnitTraitModifierAttack;
		public int[] maiUnitTraitModifierMelee;
		public int[] maiUnitTraitModifierDefense;
		public int miWaterLandAttackModifier;
		public int miStrengthModifier;
		public int miAdjacentSameModifier;
		public int miSettlementAttackModifier;
		public int miUrbanAttackModifier;
		public int miAttackModifier;
		public int miDefenseModifier;
		public int miFlankingAttackModifier;
		public int miAdjacentSameDefenseModifier;
		public int miUrbanDefenseModifier;
		public int miClassNum;
		public bool mbSkipIcon;
		public string mzIconName;
		public EffectUnitClassType meClass;
		public TextType mName;
		public int miCriticalChance;
	}

	public class InfoEffectUnitClass : InfoBase
	{
		public TextType mName;
	}

	public class InfoEventOption : InfoBase
	{
		public bool mbHideInvalid;
		public List<BonusType> maeBonuses = new List<BonusType>();
		public TextType mName;
	}

	public class InfoEventStory : InfoBase
	{
		public List<EventOptionType> maeOptions = new List<EventOptionType>();
		public List<SubjectType> maeSubjects = new List<SubjectType>();
		public EventTriggerType meTrigger;
	}

	public class InfoFamily : InfoBase
	{
		public TextType meName;
		public int miColorIndex;
		public TeamColorType meTeamColor;
		public bool[] mabNation;
		public FamilyClassType meFamilyClass;
		public TextType meNameFemale;
	}

	public class InfoFamilyClass : InfoBase
	{
		public CrestType meCrest;
		public BorderPatternType meBorderPattern;
		public CrestType meSeatCrest;
		public TextType meAdviceFound;
		public EffectCityType[] maeLuxuryEffectCity;
		public TextType mName;
	}

	public class InfoFormation : InfoBase
	{
		public GenderType meGender;
		public List<UnitType> maeUnit = new List<UnitType>();
	}

	public class InfoGender : InfoBase
	{
		public int miMaxFertile;
		public string mNameShort;
		public bool mbMasculine;
	}

	public class InfoGlobalsFloat : InfoBase
	{
		public float mfValue;
	}

	public class InfoGlobalsInt : InfoBase
	{
		public int miValue;
	}

	public class InfoImprovement : InfoBase
	{
		public bool mbUrban;
		public bool mbSpreadsBorders;
		public int miDefenseModifier;
		public int miDefenseModifierFriendly;
		public TextType mName;
		public int miDevelopTurns;
		public bool mbWonder;
		public bool mbHolyCityValid;
		public bool mbCityValid;
		public AssetVariationType meAssetVariation;
		public bool mbRotateTowardsLand;
		public bool mbRotateToRiverEdge;
		public int[] maiUnitTraitXP;
		public int miRevealChange;
		public BonusType meBonus;
		public bool mbRemoveBorder;
		public bool mbRemoveBonus;
		public bool mbHideWorkers;
		public WorkerAnimationType meWorkerAnimation;
		public bool[] mabResourceValid;
		public ImprovementClassType meClass;
		public ImprovementType meUpgradeImprovement;
		public AssetType meAssetConstruction;
		public int[] maiYieldCost;
		public int[] maiYieldOutput;
		public int[] maiAdjacentClassYield;
		public bool[] mabTerrainValid;
		public ImprovementType meDevelop;
	}

	public class InfoImprovementClass : InfoBase
	{
		public TextType mName;
	}

	public class InfoMapClass : InfoBase
	{
		public bool mbRandom;
		public bool mbHidden;
		public bool mbSpecial;
		public List<MapOptionsSingleType> maeCustomOptionsSingle = new List<MapOptionsSingleType>();
		public List<MapOptionsMultiType> maeCustomOptionsMulti = new List<MapOptionsMultiType>();
		public TextType mName;
		public string mzScriptType;
	}

	public class InfoMapOptionsMulti : InfoBase
	{
		public bool mbMultiPlayerValid;
		public bool mbSinglePlayerValid;
		public int meDefault;
	}

	public class InfoMapOptionsSingle : InfoBase
	{
		public bool mbDefault;
		public bool mbMultiPlayerValid;
		public bool mbSinglePlayerValid;
	}

	public class InfoMission : InfoBase
	{
		public bool mbVisibleTarget;
		public SubjectType meSubjectTarget;
		public TextType meName;
		public string mzIcon;
		public bool mbDisabled;
		public bool mbVisibleAlways;
		public bool mbRemindLeader;
		public SubjectType meSubjectCharacter;
		public SubjectType meSubjectCharacterEnabled;
		public MissionType meType;
		public int miCost;
	}

	public class InfoName : InfoBase
	{
		public TextType mName;
	}

	public class InfoNation : InfoBase
	{
		public TeamColorType meTeamColor;
		public TextType meName;
		public CrestType meCrest;
		public NationType meType;
		public bool mbDisabled;
		public GameContentType meGameContentRequired;
		public AssetVariationType meUrbanAsset;
		public bool mbShowSurname;
	}

	public class InfoOpinionCharacter : InfoBase
	{
		public int miStrengthModifier;
		public TextType mName;
	}

	public class InfoOpinionFamily : InfoBase
	{
		public ColorType meColor;
		public int miThreshold;
		public TextType mName;
	}

	public class InfoOpinionReligion : InfoBase
	{
		public ColorType meColor;
		public TextType mName;
		public EffectCityType meEffectCity;
	}

	public class InfoOpinionTribe : InfoBase
	{
		public ColorType meColor;
		public int miThreshold;
		public TextType mName;
		public int miRaidDistModifier;
	}

	public class InfoPlayerColor : InfoBase
	{
		public ColorType meAssetColor;
		public ColorType meTextColor;
		public ColorType meCrestColor;
		public ColorType meBorderColor;
	}

	public class InfoPlayerOption : InfoBase
	{
		public bool mbGameplay;
	}

	public class InfoProject : InfoBase
	{
		public bool mbNoHurry;
		public bool mbRepeat;
		public string mzIcon;
		public BonusType meBonus;
		public int miCivics;
		public ProjectType meType;
		public AssetVariationType meProjectAsset;
		public TextType mName;
		public int[] maiYieldCost;
	}

	public class InfoPromotion : InfoBase
	{
		public EffectUnitType meEffectUnit;
		public TextType mName;
		public TextType mHelp;
	}

	public class InfoRating : InfoBase
	{
		public TextType mName;
		public int miAttackModifier;
		public int miDefenseModifier;
	}

	public class InfoRelative : InfoBase
	{
		public TextType mShortText;
		public bool mbClose;
	}

	public class InfoReligion : InfoBase
	{
		public TextType mName;
		public string mzIconName;
		public EffectCityType meEffectCity;
		public NationType mePaganNation;
		public EffectCityType meStateEffectCity;
	}

	public class InfoResource : InfoBase
	{
		public string mzIconName;
		public TextType mName;
		public int miBorderValue;
		public int miProbThousand;
		public int miMinPerPlayer;
		public bool mbClearVegetation;
		public bool mbFood;
		public bool mbProduction;
		public bool mbLuxury;
		public bool mbLateGathered;
		public bool[] mabTerrainValid;
		public int[] maiYieldOutput;
		public int[] maiYieldHarvest;
	}

	public class InfoSpecialist : InfoBase
	{
		public TextType meName;
		public bool mbUrban;
		public EffectCityType meEffectCity;
		public SpecialistClassType meClass;
		public int[] maiYieldOutput;
		public int miProduction;
	}

	public class InfoSpecialistClass : InfoBase
	{
		public EffectCityType[] maeResourceCityEffect;
		public TextType mName;
	}

	public class InfoSubject : InfoBase
	{
		public SubjectClassType meClass;
	}

	public class InfoTeamColor : InfoBase
	{
		public List<PlayerColorType> maePlayerColors = new List<PlayerColorType>();
		public PlayerColorType meTeamPlayerColor;
	}

	public class InfoTech : InfoBase
	{
		public string mzIconName;
		public TextType mName;
		public TechType meType;
		public List<TechType> maeTechPrereq = new List<TechType>();
		public BonusType meBonusDiscover;
		public TextType meAdvice;
		public int miCost;
	}

	public class InfoTerrainStamp : InfoBase
	{
		public HeightType meHeight;
		public VegetationType meVegetation;
		public List<DirectionType> maeFootprint = new List<DirectionType>();
	}

	public class InfoTheology : InfoBase
	{
		public int miTier;
		public TextType meName;
		public string mzIconName;
	}

	public class InfoTrait : InfoBase
	{
		public TextType meName;
		public string mzIconName;
		public bool mbRemoveDeath;
		public EffectUnitType meLeaderEffectUnit;
		public EffectUnitType meGeneralEffectUnit;
		public TextType meNickname;
		public TextType meNameFemale;
		public bool mbArchetype;
		public int miDieProb;
		public bool mbNoBirth;
		public bool mbNoFamilyHead;
		public bool mbNoHeir;
		public bool mbNoReligion;
		public bool mbNoReligionHead;
		public EffectCityType meGovernorEffectCity;
	}

	public class InfoTribe : InfoBase
	{
		public TeamColorType meTeamColor;
		public CrestType meCrest;
		public TextType meName;
		public DiplomacyType meDiplomacy;
		public bool mbWaterMove;
		public TextType meNameFemale;
		public List<PairStruct<GenderType, TextType>> mlpNicknames = new List<PairStruct<GenderType, TextType>>();
	}

	public class InfoUnit : InfoBase
	{
		public List<UnitTraitType> maeUnitTrait = new List<UnitTraitType>();
		public bool mbNoHurry;
		public int miStartFirst;
		public bool mbFound;
		public bool mbCaravan;
		public bool mbWater;
		public bool mbTerritoryWater;
		public bool mbBuild;
		public int miStrength;
		public YieldType meProductionType;
		public ReligionType meBuildReligion;
		public TextType mName;
		public bool mbMelee;
		public int miRangeMax;
		public bool mbPromote;
		public bool mbTheology;
		public int miCriticalChance;
		public bool mbBlocks;
		public bool mbNoZOC;
		public bool mbIgnoreZOC;
		public bool mbHidden;
		public bool mbNoAttack;
		public bool mbCriticalImmune;
		public int miWaterControl;
		public bool mbFortify;
		public bool mbTestudo;
		public bool mbUnlimber;
		public bool mbAnchor;
		public bool mbJoinCity;
		public bool mbPurgeReligion;
		public bool mbAgent;
		public UnitType meType;
		public bool mbWorker;
		public int miFatigue;
		public int miMovement;
		public int miHPMax;
		public bool mbNoGeneral;
		public ReligionType meSpreadReligion;
		public List<UnitTraitType> maeUnitTraitZOC = new List<UnitTraitType>();
		public List<UnitType> maeUpgradeUnit = new List<UnitType>();
		public UnitCycleGroupType meCycleGroup;
		public NationType meNation;
		public int[] maiYieldConsumption;
		public int[] maiYieldCost;
		public int miProduction;
	}

	public class InfoUnitTrait : InfoBase
	{
		public TextType mName;
	}

	public class InfoVegetation : InfoBase
	{
		public int[] maiDefendEffectUnit;
		public TextType meName;
		public string mzRemoveIcon;
		public int miRevealChange;
		public int miBorderValue;
		public TextType meNameRemove;
		public TextType mName;
	}

	public class InfoYield : InfoBase
	{
		public string mzIconName;
		public ColorType meColor;
		public TextType meName;
		public bool mbWarning;
		public int miGovernorCost;
		public int miPrice;
		public int miDiscontentModifier;
		public YieldType meAddToYield;
	}

	public class InfoCognomen : InfoBase
	{
		public TextType mName;
		public TextType mNameFemale;
	}

	public class InfoConcept : InfoBase
	{
		public TextType mName;
	}

	public class InfoDevelopment : InfoBase
	{
		public TextType mName;
		public int miAvgCities;
		public int miLoneOpponentChange;
		public int miMaxCities;
	}

	public class InfoDifficulty : InfoBase
	{
		public TextType mName;
	}

	public class InfoGoal : InfoBase
	{
		public TextType mName;
	}

	public class InfoHeight : InfoBase
	{
		public int[] maiDefendMeleeEffectUnit;
		public TextType mName;
		public int miRevealChange;
		public bool mbRangedAttackBlock;
		public int miBorderValue;
		public bool mbFreshWater;
		public bool mbImpassable;
	}

	public class InfoHotkey : InfoBase
	{
		public TextType mName;
	}

	public class InfoLaw : InfoBase
	{
		public TextType mName;
	}

	public class InfoMapSize : InfoBase
	{
		public TextType mName;
		public int miWidth;
		public int miHeight;
	}

	public class InfoOpinionPlayer : InfoBase
	{
		public TextType mName;
	}

	public class InfoRelationship : InfoBase
	{
		public TextType mName;
	}

	public class InfoSuccessionGender : InfoBase
	{
		public TextType mName;
	}

	public class InfoSuccessionOrder : InfoBase
	{
		public TextType mName;
	}

	public class InfoTerrain : InfoBase
	{
		public int[] maiDefendMeleeEffectUnit;
		public TextType meName;
		public bool mbRoadValid;
		public int miBorderValue;
		public bool mbWater;
		public TextType mName;
	}

	public class InfoTribeLevel : InfoBase
	{
		public TextType mName;
		public int miAIModifier;
		public bool mbNoTribe;
		public int miEmptySites;
		public int miBarbSites;
	}

	public class InfoTurnStyle : InfoBase
	{
		public TextType mName;
		public bool mbTeamSplit;
		public bool mbSimultaneous;
	}

	public class InfoUnitCycle : InfoBase
	{
		public TextType mName;
	}

	public class InfoVictory : InfoBase
	{
		public TextType mName;
	}

	public class InfoCityName : InfoBase
	{
		public TextType meName;
	}

	public class InfoTurnTimer : InfoBase
	{
		public int miSeconds;
		public bool mbOff;
	}

	public class InfoCharacterAgeGroup : InfoBase
	{
		public int miMinAge;
	}

	public class InfoTurnScale : InfoBase
	{
		public int miYearsPerTurn;
		public TextType mName;
		public TextType mNamePlural;
		public TextType mNameShort;
	}
}
