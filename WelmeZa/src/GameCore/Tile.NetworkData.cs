/*
 * Holds a tile's synchronised state in NetworkData and gives each part of it a name in DirtyType,
 * whose order mirrors the field order exactly. NetworkData is built from the religion, yield,
 * player and team counts and allocates every array once in its constructor. Scalars and
 * collections get their start values from field initialisers instead. UnitXPTileData is a separate
 * value type that pairs a unit type with a starting tile.
 */
using System;
using System.Collections.Generic;
using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
    public partial class Tile : GameCoreObject
    {
        /// <summary>
        /// One value per NetworkData field, of the same name; FIRST marks them all, as for a tile
        /// just created. mDirtyBits holds 58 bits, so the list stays below that.
        /// </summary>
        public enum DirtyType
        {
            /// <summary>
            /// Members follow NetworkData's fields in declared order, so meTerrain is 0 and each
            /// later field is one higher.
            /// </summary>
            meTerrain,
            meHeight,
            meVegetation,
            meResource,
            meImprovement,
            meSpecialist,
            meCitySite,
            meTribeSite,
            meNationSite,
            meTerrainStamp,
            miTerrainStampTileID,
            meRiverW,
            meRiverSW,
            meRiverSE,
            mbRoad,
            mbBoundary,
            mbPillaged,
            meOwner,
            meOrigUrbanOwner,
            meOwnerTribe,
            miCityTerritory,
            miCityID,
            miImprovementBuildTurnsLeft,
            miImprovementBuildTurnsOriginal,
            miImprovementDevelopTurns,
            miImprovementUnitTurns,
            miHarvestTurn,
            /// <summary>
            /// From mabReligion on, each member names an array or collection field rather than a
            /// single value.
            /// </summary>
            mabReligion,
            maiVisibleCount,
            maiVisibleTime,
            maiWaterControl,
            maiRevealedCityTerritory,
            maiRecentAttacks,
            maiImprovementCost,
            mabRevealed,
            mabWasVisibleThisTurn,
            msiUnits,
            mapOwnerHistory,
            mapRevealedHistory,
            maeRevealedTerrain,
            maeRevealedVegetation,
            maeRevealedImprovement,
            maeRevealedOwner,
            maeRevealedOwnerTribe,
            maiRevealedCityID,
            mzElementName,
            mzMetadata,

            /// <summary>
            /// FIRST comes after mzMetadata (46), so its value is 47, which equals the number of
            /// fields listed.
            /// </summary>
            FIRST
        }

        /// <summary>
        /// The saved and synchronised state of a tile. Per-team arrays are sized by the team
        /// count and per-player arrays by the player count; "no city" and "no territory" are -1,
        /// so a new tile is outside every territory, as every team remembers it.
        /// </summary>
        public class NetworkData : GameCoreNetData
        {
            /// <summary>
            /// Arrays are allocated only here and have fixed lengths, so a different team or player
            /// count needs a new NetworkData.
            /// </summary>
            public NetworkData(int iID, Infos pInfos, PlayerType eNumPlayers, TeamType eNumTeams)
            {
                // The counts arrive as enum values and are cast to int to size arrays; a team
                // count of 4 gives four-entry per-team arrays indexed by team.
                int iNumPlayers = (int)eNumPlayers;
                int iNumTeams = (int)eNumTeams;

                // These two are sized from the infos rather than from players or teams: one flag
                // per religion and one cost per yield.
                mabReligion = new bool[(int)pInfos.religionsNum()];
                maiVisibleCount = new short[iNumTeams];
                // maiVisibleTime and maiRecentAttacks are sized by player count. Every other array
                // here, apart from the religion and yield ones, is sized by team count.
                maiVisibleTime = new short[iNumPlayers];
                maiWaterControl = new short[iNumTeams];
                maiRevealedCityTerritory = new short[iNumTeams];
                maiRecentAttacks = new short[iNumPlayers];
                maiImprovementCost = new short[(int)pInfos.yieldsNum()];
                mabRevealed = new bool[iNumTeams];
                mabWasVisibleThisTurn = new bool[iNumTeams];
                maeRevealedTerrain = new TerrainType[iNumTeams];
                maeRevealedVegetation = new VegetationType[iNumTeams];
                maeRevealedImprovement = new ImprovementType[iNumTeams];
                maeRevealedOwner = new PlayerType[iNumTeams];
                maeRevealedOwnerTribe = new TribeType[iNumTeams];
                maiRevealedCityID = new short[iNumTeams];

                // New arrays start at zero or the enum's zero value, which need not be NONE. Only
                // the revealed arrays that need a "nothing" marker are filled. The count arrays
                // stay at 0, and mabRevealed and mabWasVisibleThisTurn stay false.
                Array.Fill(maiRevealedCityTerritory, (short)-1);
                Array.Fill(maeRevealedTerrain, TerrainType.NONE);
                Array.Fill(maeRevealedVegetation, VegetationType.NONE);
                Array.Fill(maeRevealedImprovement, ImprovementType.NONE);
                Array.Fill(maeRevealedOwner, PlayerType.NONE);
                Array.Fill(maeRevealedOwnerTribe, TribeType.NONE);
                // Uses -1, like miCityID, so a team's remembered city matches the tile's own "no
                // city" value.
                Array.Fill(maiRevealedCityID, (short)-1);
            }

            /// <summary>
            /// Scalars start empty: NONE for types, -1 for IDs and 0 for turn counters.
            /// </summary>
            public TerrainType meTerrain = TerrainType.NONE;
            public HeightType meHeight = HeightType.NONE;
            public VegetationType meVegetation = VegetationType.NONE;
            public ResourceType meResource = ResourceType.NONE;
            public ImprovementType meImprovement = ImprovementType.NONE;
            public SpecialistType meSpecialist = SpecialistType.NONE;
            public CitySiteType meCitySite = CitySiteType.NONE;
            public TribeType meTribeSite = TribeType.NONE;
            public NationType meNationSite = NationType.NONE;
            public TerrainStampType meTerrainStamp = TerrainStampType.NONE;
            public int miTerrainStampTileID = -1;
            public RotationType meRiverW = RotationType.NONE;
            public RotationType meRiverSW = RotationType.NONE;
            public RotationType meRiverSE = RotationType.NONE;
            public bool mbRoad = false;
            public bool mbBoundary = false;
            public bool mbPillaged = false;
            public PlayerType meOwner = PlayerType.NONE;
            public PlayerType meOrigUrbanOwner = PlayerType.NONE;
            public TribeType meOwnerTribe = TribeType.NONE;
            /// <summary>
            /// Stored as a short, like the per-team maiRevealedCityTerritory entries it is compared
            /// in kind with, while miCityID below is an int.
            /// </summary>
            public short miCityTerritory = -1;
            public int miCityID = -1;
            public int miImprovementBuildTurnsLeft = 0;
            public int miImprovementBuildTurnsOriginal = 0;
            public int miImprovementDevelopTurns = 0;
            public int miImprovementUnitTurns = 0;
            public int miHarvestTurn = -1;
            public bool[] mabReligion;
            public short[] maiVisibleCount;
            public short[] maiVisibleTime;
            public short[] maiWaterControl;
            public short[] maiRevealedCityTerritory;
            public short[] maiRecentAttacks;
            public short[] maiImprovementCost;
            public bool[] mabRevealed;
            public bool[] mabWasVisibleThisTurn;
            /// <summary>
            /// These three collections are created empty by their initialisers, so unlike the
            /// arrays they need no counts from the constructor.
            /// </summary>
            public SetList<int> msiUnits = new SetList<int>();
            public DictionaryList<int, PlayerType> mapOwnerHistory = new DictionaryList<int, PlayerType>();
            public DictionaryList<TeamType, int> mapRevealedHistory = new DictionaryList<TeamType, int>();
            public TerrainType[] maeRevealedTerrain;
            public VegetationType[] maeRevealedVegetation;
            public ImprovementType[] maeRevealedImprovement;
            public PlayerType[] maeRevealedOwner;
            public TribeType[] maeRevealedOwnerTribe;
            public short[] maiRevealedCityID;
            /// <summary>
            /// Both strings start empty rather than null.
            /// </summary>
            public string mzElementName = "";
            public string mzMetadata = "";
        }

        /// <summary>
        /// What an XP test carries from tile to tile: the unit type and the tile it starts from.
        /// </summary>
        protected struct UnitXPTileData
        {
            public UnitType eUnit;
            public Tile pOriginalTile;
        }
    }
}
