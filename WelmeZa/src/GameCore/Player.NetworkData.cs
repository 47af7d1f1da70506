/*
 * Sets up the network side of Player: the synchronised NetworkData record, a DirtyType tag for
 * each of its fields, and the per-session lists that sit beside it. Two NetworkData objects are
 * kept. mpCurrentData is what every getter reads. mpLastUpdateData is passed by ref to
 * updateLastData, together with the current value, each time a setter changes a field. init builds
 * both records, marks the FIRST dirty bit and fills identity from the game parameters. initClient
 * builds only the current record and leaves it to be filled from the stream. Both paths set mpGame
 * before anything else and create the AI last.
 */
using System;
using System.Collections.Generic;

using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
    public partial class Player : GameCoreObject
    {
        //
        // Network
        //

        public enum DirtyType
        {
            /// <summary>
            /// FIRST comes before every field tag, and init marks it as soon as the records exist.
            /// </summary>
            FIRST,

            /// <summary>
            /// After FIRST, each tag up to NUM_TYPES names the NetworkData field of the same name,
            /// in the same order.
            /// </summary>
            mePlayer,
            meTeam,
            meNation,
            mzName,
            mzOnlineID,
            mbHuman,
            mbAlive,
            mbTurnEnded,
            mbSurrendered,
            mbAIControlled,
            miAIControlledToTurn,
            miNumGameLoads,
            miTeamColorIndex,
            miCapitalCityID,
            miChosenHeirID,
            miFounderID,
            meStateReligion,
            meTechResearching,
            mePopupTechDiscovered,
            mbTechRedraw,
            maiStartingTileIDs,
            maiLeaders,
            maiSuccession,
            maiCharacters,
            maiCities,
            maiUnits,
            msiTiles,
            maeFamilies,
            maiCouncilCharacter,
            maiFamilyHeadID,
            maiFamilyOpinionRate,
            maiReligionOpinionRate,
            maiReligionCount,
            maiTribeOpinionRate,
            mdCharacterOpinionRate,
            maiYieldStockpile,
            maiLuxuryCount,
            maiImprovementCount,
            maiTechProgress,
            mabTechAcquired,
            mabTechTarget,
            mabPlayerOption,
            maiLeaderStat,
            mseAchievements,
            msiIgnoreReminderCharacters,
            msiIgnoreReminderCities,
            mseIgnoreReminderCouncils,
            mdCharacterMissions,

            NUM_TYPES
        }

        /// <summary>
        /// The live state. It is null until init or initClient runs, so no getter may be called
        /// before one of them.
        /// </summary>
        protected NetworkData mpCurrentData = null;

        /// <summary>
        /// Only init creates this record; initClient leaves it null. Setters hand one of its fields
        /// by ref to updateLastData before they overwrite the matching current field.
        /// </summary>
        [SkipCheckSaveConsistency]
        protected NetworkData mpLastUpdateData = null;

        /// <summary>
        /// Sized to NUM_TYPES, so it holds one bit for every DirtyType value, FIRST included.
        /// </summary>
        [SkipCheckSaveConsistency]
        protected BitMaskMulti mDirtyBits = new BitMaskMulti((int)DirtyType.NUM_TYPES);

        /// <summary>
        /// Set first in both init paths, because game() is used right after (for example, to read
        /// the player parameters).
        /// </summary>
        [SkipCheckSaveConsistency]
        protected Game mpGame = null;

        /// <summary>
        /// Made through the createAI factory and then given this player in its init call.
        /// </summary>
        protected PlayerAI mpAI = null;

        /// <summary>
        /// Pending decisions. Their IDs come from miNextDecisionID, which only ever counts up, so
        /// each ID is unique within one Player object.
        /// </summary>
        [SkipCheckSaveConsistency]
        protected List<DecisionData> mlDecisions = new List<DecisionData>();
        [SkipCheckSaveConsistency]
        protected int miNextDecisionID = 0;
        /// <summary>
        /// The turn summary, log and popup lists below are only appended to in the shown code.
        /// getTurnSummary and getLogData return the list objects themselves, not copies.
        /// </summary>
        [SkipCheckSaveConsistency]
        protected List<string> mlzTurnSummary = new List<string>();
        [SkipCheckSaveConsistency]
        protected List<PairStruct<string, GameLogType>> mlLogData = new List<PairStruct<string, GameLogType>>();
        [SkipCheckSaveConsistency]
        protected List<string> mlzPopupText = new List<string>();
        /// <summary>
        /// True only while doTurn's try block runs; the finally clause clears it even when the turn
        /// throws.
        /// </summary>
        [SkipCheckSaveConsistency]
        protected bool mbProcessingTurn = false;
        /// <summary>
        /// Set by markDirtyGoals and cleared by updateGoals, so goals are rebuilt at most once for
        /// each batch of changes.
        /// </summary>
        [SkipCheckSaveConsistency]
        protected bool mbDirtyGoals = false;

        /// <summary>
        /// Saved and synchronised player state. Per-type arrays are sized from the infos; ID
        /// lists hold the IDs of the player's characters, cities, units and tiles.
        /// </summary>
        protected class NetworkData : GameCoreNetData
        {
            /// <summary>
            /// Gives every field a starting value. Per-type arrays get one slot per info entry of
            /// that kind, and -1 stands for "no ID" in the ID fields and the council and
            /// family-head slots.
            /// </summary>
            public NetworkData(Infos pInfos)
            {
                mePlayer = PlayerType.NONE;
                meTeam = TeamType.NONE;
                meNation = NationType.NONE;
                mzName = "";
                mzOnlineID = "";
                mbHuman = false;
                // A fresh player starts alive.
                mbAlive = true;
                mbTurnEnded = false;
                mbSurrendered = false;
                mbAIControlled = false;
                // -1 means no turn limit; isAIPlaying then lets the AI play without end.
                miAIControlledToTurn = -1;
                miNumGameLoads = 0;
                miTeamColorIndex = 0;
                miCapitalCityID = -1;
                miChosenHeirID = -1;
                miFounderID = -1;
                meStateReligion = ReligionType.NONE;
                meTechResearching = TechType.NONE;
                mePopupTechDiscovered = TechType.NONE;
                mbTechRedraw = false;

                maiStartingTileIDs = new List<int>();
                maiLeaders = new List<int>();
                maiSuccession = new List<int>();
                maiCharacters = new List<int>();
                maiCities = new List<int>();
                maiUnits = new List<int>();
                msiTiles = new SetList<int>();
                maeFamilies = new List<FamilyType>();
                // A council seat of -1 is empty, and a family head of -1 means the family has
                // none.
                maiCouncilCharacter = ArrayUtilities.Create<int>((int)pInfos.councilsNum(), -1);
                maiFamilyHeadID = ArrayUtilities.Create<int>((int)pInfos.familiesNum(), -1);
                maiFamilyOpinionRate = ArrayUtilities.Create<int>((int)pInfos.familiesNum(), 0);
                maiReligionOpinionRate = ArrayUtilities.Create<int>((int)pInfos.religionsNum(), 0);
                maiReligionCount = ArrayUtilities.Create<int>((int)pInfos.religionsNum(), 0);
                maiTribeOpinionRate = ArrayUtilities.Create<int>((int)pInfos.tribesNum(), 0);
                // Keyed by character ID. A character with no entry reads as rate 0 in
                // getCharacterOpinionRate.
                mdCharacterOpinionRate = new DictionaryList<int, int>();
                maiYieldStockpile = ArrayUtilities.Create<int>((int)pInfos.yieldsNum(), 0);
                maiLuxuryCount = ArrayUtilities.Create<int>((int)pInfos.resourcesNum(), 0);
                maiImprovementCount = ArrayUtilities.Create<int>((int)pInfos.improvementsNum(), 0);
                maiTechProgress = ArrayUtilities.Create<int>((int)pInfos.techsNum(), 0);
                mabTechAcquired = ArrayUtilities.Create<bool>((int)pInfos.techsNum(), false);
                mabTechTarget = ArrayUtilities.Create<bool>((int)pInfos.techsNum(), false);
                mabPlayerOption = ArrayUtilities.Create<bool>((int)pInfos.playerOptionsNum(), false);
                maiLeaderStat = ArrayUtilities.Create<int>((int)pInfos.statsNum(), 0);
                mseAchievements = new SetList<AchievementType>();
                msiIgnoreReminderCharacters = new SetList<int>();
                msiIgnoreReminderCities = new SetList<int>();
                mseIgnoreReminderCouncils = new SetList<CouncilType>();
                // Maps a character ID to a MissionType stored as an int.
                mdCharacterMissions = new DictionaryList<int, int>();
            }

            public PlayerType mePlayer;
            public TeamType meTeam;
            public NationType meNation;
            public string mzName;
            public string mzOnlineID;
            public bool mbHuman;
            public bool mbAlive;
            public bool mbTurnEnded;
            public bool mbSurrendered;
            public bool mbAIControlled;
            public int miAIControlledToTurn;
            public int miNumGameLoads;
            public int miTeamColorIndex;
            public int miCapitalCityID;
            public int miChosenHeirID;
            public int miFounderID;
            public ReligionType meStateReligion;
            public TechType meTechResearching;
            public TechType mePopupTechDiscovered;
            public bool mbTechRedraw;

            public List<int> maiStartingTileIDs;
            public List<int> maiLeaders;
            public List<int> maiSuccession;
            public List<int> maiCharacters;
            public List<int> maiCities;
            public List<int> maiUnits;
            public SetList<int> msiTiles;
            public List<FamilyType> maeFamilies;
            public int[] maiCouncilCharacter;
            public int[] maiFamilyHeadID;
            public int[] maiFamilyOpinionRate;
            public int[] maiReligionOpinionRate;
            public int[] maiReligionCount;
            public int[] maiTribeOpinionRate;
            public DictionaryList<int, int> mdCharacterOpinionRate;
            public int[] maiYieldStockpile;
            public int[] maiLuxuryCount;
            public int[] maiImprovementCount;
            public int[] maiTechProgress;
            public bool[] mabTechAcquired;
            public bool[] mabTechTarget;
            public bool[] mabPlayerOption;
            public int[] maiLeaderStat;
            public SetList<AchievementType> mseAchievements;
            public SetList<int> msiIgnoreReminderCharacters;
            public SetList<int> msiIgnoreReminderCities;
            public SetList<CouncilType> mseIgnoreReminderCouncils;
            public DictionaryList<int, int> mdCharacterMissions;
        }

        /// <summary>
        /// Virtual, so a subclass can supply a derived record. Both init paths set mpGame before
        /// they call it.
        /// </summary>
        protected virtual NetworkData createNetworkData()
        {
            return new NetworkData(infos());
        }

        public Player()
        {
        }

        /// <summary>
        /// Server side setup: the player slot ePlayer with its team, humanity and name from the
        /// game parameters; the nation is loaded afterwards.
        /// </summary>
        public virtual void init(Game pGame, PlayerType ePlayer, NationType eNation)
        {
            // This must come first: the parameter lookup below goes through game().
            mpGame = pGame;

            mpCurrentData = createNetworkData();
            mpLastUpdateData = createNetworkData();
            // The FIRST bit is set before any field is filled.
            makeDirty(DirtyType.FIRST);

            mpCurrentData.mePlayer = ePlayer;

            // The player slot is used as a direct index into lPlayerParameters, so ePlayer must
            // lie within that list.
            PlayerParameters pParameters = game().getGameParameters().lPlayerParameters[(int)ePlayer];
            mpCurrentData.meTeam = pParameters.Team;
            mpCurrentData.mbHuman = pParameters.IsHuman();
            // AI control starts as the opposite of humanity. Computer players are AI controlled,
            // and humans are not until setAIControlled or setAIControlledToTurn changes that.
            mpCurrentData.mbAIControlled = !pParameters.IsHuman();
            // Null names and online IDs are stored as empty strings. getPlayerNameVariable then
            // treats an empty name as "no name".
            mpCurrentData.mzName = pParameters.zName ?? "";
            mpCurrentData.mzOnlineID = pParameters.zOnlineID ?? "";
            mpCurrentData.meNation = eNation;

            // The AI is created after the data is filled, since its init receives this player.
            mpAI = createAI();
            mpAI.init(pGame, this);
        }

        /// <summary>
        /// Client side setup: the data is filled afterwards from the network stream.
        /// </summary>
        public virtual void initClient(Game pGame)
        {
            // Nation, name, team and humanity stay at their defaults here until the stream fills
            // them. No last-update record is made and no dirty bit is set.
            mpGame = pGame;
            mpCurrentData = createNetworkData();
            mpAI = createAI();
            mpAI.init(pGame, this);
        }

        /// <summary>
        /// The virtual factory behind both init paths. The base version returns a plain PlayerAI.
        /// </summary>
        protected virtual PlayerAI createAI()
        {
            return new PlayerAI();
        }
    }
}
