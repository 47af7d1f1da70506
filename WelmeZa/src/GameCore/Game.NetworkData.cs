/*
 * Declares the game's synchronised state and the runtime fields kept beside it. Each DirtyType
 * entry names a NetworkData field, and the dirty bit mask has one bit per entry. The current and
 * last-update NetworkData copies start null until created. The NetworkData constructor sizes every
 * array from the infos or the team count and fills it with NONE, -1, 0 or false.
 * GameInitializingScope sets IsInitializing for the length of a using block and restores the
 * earlier value afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Ixretec.SystemCore;

using WelmeZa.ClientCore;

namespace WelmeZa.GameCore
{
    public partial class Game : GameCoreObject
    {
        //
        // Network
        //

        public enum DirtyType
        {
            /// <summary>
            /// FIRST takes 0, so miTurn is 1 and mdCustomNames is 26. NUM_TYPES is therefore 27,
            /// which sizes the dirty mask. A new synchronised field needs its entry before
            /// NUM_TYPES.
            /// </summary>
            FIRST,

            miTurn,
            miTurnTime,
            meTeamTurn,
            mePlayerTurn,
            meTribeTurn,
            meWinnerTeam,
            meGameMode,
            mbPaused,
            mbTurnLock,
            mbGameOver,
            maiYieldPrice,
            maiYieldPriceTurn,
            maeFamilyClass,
            maeTeamDiplomacy,
            maeTribeDiplomacy,
            maeTribeAlly,
            maeTribeReligion,
            maeTeamAlliance,
            mabTeamContact,
            maiReligionHolyCity,
            maiReligionHeadID,
            maiReligionCount,
            maeReligionFounder,
            mabImprovementDisabled,
            mabReligionTheology,
            mdCustomNames,

            NUM_TYPES
        }

        /// <summary>
        /// Null until createNetworkData supplies one.
        /// </summary>
        protected NetworkData mpCurrentData = null;

        [SkipCheckSaveConsistency]
        protected NetworkData mpLastUpdateData = null;

        /// <summary>
        /// Sized by NUM_TYPES, so it has one bit for every DirtyType value, FIRST included.
        /// </summary>
        [SkipCheckSaveConsistency]
        protected BitMaskMulti mDirtyBits = new BitMaskMulti((int)DirtyType.NUM_TYPES);

        /// <summary>
        /// The saved and synchronised game state. Per-team arrays are sized by the team count,
        /// per-type arrays from the infos.
        /// </summary>
        protected class NetworkData : GameCoreNetData
        {
            /// <summary>
            /// The team count is passed in rather than read from the infos, because per-team arrays
            /// depend on the game's setup.
            /// </summary>
            public NetworkData(Infos pInfos, TeamType eNumTeams, GameModeType eGameMode)
            {
                miTurn = 0;
                miTurnTime = 0;
                meTeamTurn = TeamType.NONE;
                mePlayerTurn = PlayerType.NONE;
                meTribeTurn = TribeType.NONE;
                meWinnerTeam = TeamType.NONE;
                meGameMode = eGameMode;
                mbPaused = false;
                mbTurnLock = false;
                mbGameOver = false;

                maiYieldPrice = ArrayUtilities.Create<int>((int)pInfos.yieldsNum(), 0);
                maiYieldPriceTurn = ArrayUtilities.Create<int>((int)pInfos.yieldsNum(), 0);
                maeFamilyClass = ArrayUtilities.Create<FamilyClassType>((int)pInfos.familiesNum(), FamilyClassType.NONE);
                // Team by team: entry [a, b] is the diplomacy between teams a and b.
                maeTeamDiplomacy = ArrayUtilities.Create<DiplomacyType>((int)eNumTeams, (int)eNumTeams, DiplomacyType.NONE);
                // Rows are tribes and columns are teams.
                maeTribeDiplomacy = ArrayUtilities.Create<DiplomacyType>((int)pInfos.tribesNum(), (int)eNumTeams, DiplomacyType.NONE);
                maeTribeAlly = ArrayUtilities.Create<PlayerType>((int)pInfos.tribesNum(), PlayerType.NONE);
                maeTribeReligion = ArrayUtilities.Create<ReligionType>((int)pInfos.tribesNum(), ReligionType.NONE);
                maeTeamAlliance = ArrayUtilities.Create<TeamType>((int)eNumTeams, TeamType.NONE);
                mabTeamContact = ArrayUtilities.Create<bool>((int)eNumTeams, (int)eNumTeams, false);
                // Holy city and religion head hold IDs, so -1 marks none. Counts start at 0.
                maiReligionHolyCity = ArrayUtilities.Create<int>((int)pInfos.religionsNum(), -1);
                maiReligionHeadID = ArrayUtilities.Create<int>((int)pInfos.religionsNum(), -1);
                maiReligionCount = ArrayUtilities.Create<int>((int)pInfos.religionsNum(), 0);
                maeReligionFounder = ArrayUtilities.Create<PlayerType>((int)pInfos.religionsNum(), PlayerType.NONE);
                mabImprovementDisabled = ArrayUtilities.Create<bool>((int)pInfos.improvementsNum(), false);
                // Rows are religions and columns are theologies.
                mabReligionTheology = ArrayUtilities.Create<bool>((int)pInfos.religionsNum(), (int)pInfos.theologiesNum(), false);
                mdCustomNames = new DictionaryList<string, string>();
            }

            public int miTurn;
            public int miTurnTime;
            public TeamType meTeamTurn;
            public PlayerType mePlayerTurn;
            public TribeType meTribeTurn;
            public TeamType meWinnerTeam;
            public GameModeType meGameMode;
            public bool mbPaused;
            public bool mbTurnLock;
            public bool mbGameOver;

            public int[] maiYieldPrice;
            public int[] maiYieldPriceTurn;
            public FamilyClassType[] maeFamilyClass;
            public DiplomacyType[,] maeTeamDiplomacy;
            public DiplomacyType[,] maeTribeDiplomacy;
            public PlayerType[] maeTribeAlly;
            public ReligionType[] maeTribeReligion;
            public TeamType[] maeTeamAlliance;
            public bool[,] mabTeamContact;
            public int[] maiReligionHolyCity;
            public int[] maiReligionHeadID;
            public int[] maiReligionCount;
            public PlayerType[] maeReligionFounder;
            public bool[] mabImprovementDisabled;
            public bool[,] mabReligionTheology;
            public DictionaryList<string, string> mdCustomNames;
        }

        /// <summary>
        /// Builds the state from this game's infos with the given team count and mode.
        /// </summary>
        protected virtual NetworkData createNetworkData(TeamType eNumTeams, GameModeType eGameMode)
        {
            return new NetworkData(infos(), eNumTeams, eGameMode);
        }

        //
        // Data
        //

        [SkipCheckSaveConsistency]
        protected ModSettings mpModSettings = null;
        [SkipCheckSaveConsistency]
        protected ClientManager mpClientManager = null;
        protected GameParameters mzGameParameters = null;

        /// <summary>
        /// Player and team counts start at zero until the game is set up.
        /// </summary>
        protected PlayerType meNumPlayers = 0;
        protected TeamType meNumTeams = 0;
        protected int miWidth = 0;
        protected int miHeight = 0;
        protected int miMinCitySiteDistance = 0;
        protected bool mbMapEdgesRaidSafe = false;
        protected bool mbMultiplayer = false;
        [SkipCheckSaveConsistency]
        protected bool mbSeedLock = false;
        [SkipCheckSaveConsistency]
        protected bool mbCanUndo = false;
        [SkipCheckSaveConsistency]
        protected bool mbCanRedo = false;
        /// <summary>
        /// ID counters for new units, cities and characters start at 0.
        /// </summary>
        protected int miNextUnitID = 0;
        protected int miNextCityID = 0;
        protected int miNextCharacterID = 0;

        protected Tile[] mapTiles = null;
        protected Player[] mapPlayers = null;
        protected Dictionary<TribeType, Tribe> mapTribes = new Dictionary<TribeType, Tribe>();

        protected DictionaryList<int, Unit> mdUnits = new DictionaryList<int, Unit>();
        protected DictionaryList<int, City> mdCities = new DictionaryList<int, City>();
        protected DictionaryList<int, Character> mdCharacters = new DictionaryList<int, Character>();

        [SkipCheckSaveConsistency]
        protected List<int> maiLandAreaCount = new List<int>();
        [SkipCheckSaveConsistency]
        protected List<int> maiWaterAreaCount = new List<int>();

        /// <summary>
        /// Seeded with 0 at construction.
        /// </summary>
        protected Ixretec.SystemCore.Random mpRandom = new Ixretec.SystemCore.Random(0);

        [SkipCheckSaveConsistency]
        protected DateTime mLastUpdate = DateTime.Now;
        [SkipCheckSaveConsistency]
        protected EventSchedule mpPauseSchedule = null;
        [SkipCheckSaveConsistency]
        protected SaveParameters mzQueuedSave = null;
        [SkipCheckSaveConsistency]
        protected MemoryStream memoryStream = new MemoryStream();
        [SkipCheckSaveConsistency]
        protected List<byte[]> maMessagesToClients = new List<byte[]>();
        [SkipCheckSaveConsistency]
        protected List<ReplayMessage> maReplayMessages = new List<ReplayMessage>();
        [SkipCheckSaveConsistency]
        protected TradeNetworkSolver mpTradeNetworkSolver = null;
        [SkipCheckSaveConsistency]
        public AICache mpAICache = null;

        /// <summary>
        /// One recorded message of the game's history: the new state with the state it replaced,
        /// so a replay can step forward and back.
        /// </summary>
        public class ReplayMessage
        {
            /// <summary>
            /// Turn of the message, the new and previous serialized state, and whether it was an
            /// undo.
            /// </summary>
            public int miTurn;
            public byte[] maNewData;
            public byte[] maOldData;
            public bool mbUndo;
        }

        /// <summary>
        /// Marks the game as being built (new, loaded or from a map) for the life of the scope,
        /// so objects can skip work that only applies to a running game.
        /// </summary>
        public class GameInitializingScope : IDisposable
        {
            protected Game mpGame;
            protected bool mbWasInitializing;

            public GameInitializingScope(Game pGame)
            {
                mpGame = pGame;
                // The earlier value is saved so nested scopes unwind correctly. For example, an
                // outer scope sets true, and an inner one saves true and restores true. The outer
                // one then restores false.
                mbWasInitializing = pGame.IsInitializing;
                pGame.IsInitializing = true;
            }

            public void Dispose()
            {
                mpGame.IsInitializing = mbWasInitializing;
            }
        }

        public virtual bool IsDirtyOverride { get; set; }
        public virtual bool IsInitializing { get; set; }

        public Game(ModSettings pModSettings)
        {
            // The solver and AI cache receive this game while its maps and counts are still empty.
            mpModSettings = pModSettings;
            mpTradeNetworkSolver = new TradeNetworkSolver(this);
            mpAICache = new AICache(this);
        }
    }
}
