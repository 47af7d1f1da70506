/*
 * Holds a character's saved and synchronised state and sets it up on the server or the client. All
 * per-character values live in a NetworkData object. init creates both a current and a last-update
 * copy, marks the FIRST dirty bit, fills birth turn, tribe, nation, family and gender, and only
 * then calls setPlayer. initClient creates the current copy, and the last-update copy only when
 * asked, leaving every field at its default for the stream to fill. RelationshipData is one entry
 * of a character's relationship list, streamed field by field or parsed from save XML.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
    public partial class Character : GameCoreObject
    {
        //
        // Network
        //

        public enum DirtyType
        {
            /// <summary>
            /// FIRST has value 0 and is the bit init marks on a new character; the entries after it
            /// carry the names of the NetworkData fields.
            /// </summary>
            FIRST,

            miXP,
            miLevel,
            miFatherID,
            miMotherID,
            miBirthFatherID,
            miBirthMotherID,
            miUnitGeneralID,
            miCityGovernorID,
            miCityAgentID,
            miBirthTurn,
            miDeathTurn,
            miLeaderTurn,
            miAbdicateTurn,
            miSafeTurn,
            mbRoyal,
            mbTemporary,
            mbInfertile,
            mbRetired,
            mePlayer,
            meName,
            mzCustomName,
            miSuffix,
            mzNickname,
            meTitle,
            meTribe,
            meNation,
            meReligion,
            meFamily,
            meGender,
            meCognomen,
            meCourtier,
            meDeadCouncil,
            mePortrait,
            meWasReligionHead,
            meWasFamilyHead,
            maiRating,
            maiStat,
            mseTraits,
            maiSpouses,
            maiChildren,
            mlRelationships,
            mseEventStoryOption,
            mdEventStoryTurn,
            mdCognomenTurn,

            /// <summary>
            /// NUM_TYPES counts every entry including FIRST and sizes mDirtyBits, so a new entry
            /// must go before it.
            /// </summary>
            NUM_TYPES
        }

        /// <summary>
        /// Stays null until init or initClient runs, so no accessor of the data can be used before
        /// one of them.
        /// </summary>
        protected NetworkData mpCurrentData = null;

        /// <summary>
        /// Created next to the current copy by init; initClient leaves it null unless bLastData is
        /// true.
        /// </summary>
        [SkipCheckSaveConsistency]
        protected NetworkData mpLastUpdateData = null;

        /// <summary>
        /// One bit per DirtyType entry, sized by NUM_TYPES at construction.
        /// </summary>
        [SkipCheckSaveConsistency]
        protected BitMaskMulti mDirtyBits = new BitMaskMulti((int)DirtyType.NUM_TYPES);

        [SkipCheckSaveConsistency]
        protected Game mpGame = null;

        /// <summary>
        /// Stays -1 on a character set up only through initClient, since that path never assigns
        /// the ID.
        /// </summary>
        protected int miID = -1;
        protected CharacterType meCharacter = CharacterType.NONE;

        /// <summary>
        /// The saved and synchronised character state. IDs use -1 for none, turns -1 for never;
        /// a birth turn of int.MinValue marks a character not yet made.
        /// </summary>
        protected class NetworkData : GameCoreNetData
        {
            /// <summary>
            /// Gives every field its "none" value, so a fresh object reads as an empty character
            /// until init or the stream overwrites it.
            /// </summary>
            public NetworkData(Infos pInfos)
            {
                miXP = 0;
                // Level starts at 1 while XP starts at 0.
                miLevel = 1;
                miFatherID = -1;
                miMotherID = -1;
                miBirthFatherID = -1;
                miBirthMotherID = -1;
                miUnitGeneralID = -1;
                miCityGovernorID = -1;
                miCityAgentID = -1;
                // int.MinValue rather than -1, because -1 is itself a possible birth turn for a
                // character born before turn 0.
                miBirthTurn = int.MinValue;
                miDeathTurn = -1;
                miLeaderTurn = -1;
                miAbdicateTurn = -1;
                miSafeTurn = -1;
                mbRoyal = false;
                mbTemporary = false;
                mbInfertile = false;
                mbRetired = false;
                mePlayer = PlayerType.NONE;
                meName = NameType.NONE;
                mzCustomName = "";
                miSuffix = 0;
                mzNickname = "";
                meTitle = TitleType.NONE;
                meTribe = TribeType.NONE;
                meNation = NationType.NONE;
                meReligion = ReligionType.NONE;
                meFamily = FamilyType.NONE;
                meGender = GenderType.NONE;
                meCognomen = CognomenType.NONE;
                meCourtier = CourtierType.NONE;
                meDeadCouncil = CouncilType.NONE;
                mePortrait = CharacterPortraitType.NONE;
                meWasReligionHead = ReligionType.NONE;
                meWasFamilyHead = FamilyType.NONE;

                // The rating and stat arrays are sized from the Infos counts and zero filled, so
                // an index taken from those counts is always in range.
                maiRating = ArrayUtilities.Create<int>((int)pInfos.ratingsNum(), 0);
                maiStat = ArrayUtilities.Create<int>((int)pInfos.statsNum(), 0);
                mseTraits = new SetList<TraitType>();
                maiSpouses = new List<int>();
                maiChildren = new List<int>();
                mlRelationships = new List<RelationshipData>();
                mseEventStoryOption = new SetList<EventOptionType>();
                mdEventStoryTurn = new DictionaryList<EventStoryType, int>();
                mdCognomenTurn = new DictionaryList<int, int>();
            }

            public int miXP;
            public int miLevel;
            public int miFatherID;
            public int miMotherID;
            public int miBirthFatherID;
            public int miBirthMotherID;
            public int miUnitGeneralID;
            public int miCityGovernorID;
            public int miCityAgentID;
            public int miBirthTurn;
            public int miDeathTurn;
            public int miLeaderTurn;
            public int miAbdicateTurn;
            public int miSafeTurn;
            public bool mbRoyal;
            public bool mbTemporary;
            public bool mbInfertile;
            public bool mbRetired;
            public PlayerType mePlayer;
            public NameType meName;
            public string mzCustomName;
            public int miSuffix;
            public string mzNickname;
            public TitleType meTitle;
            public TribeType meTribe;
            public NationType meNation;
            public ReligionType meReligion;
            public FamilyType meFamily;
            public GenderType meGender;
            public CognomenType meCognomen;
            public CourtierType meCourtier;
            public CouncilType meDeadCouncil;
            public CharacterPortraitType mePortrait;
            public ReligionType meWasReligionHead;
            public FamilyType meWasFamilyHead;

            public int[] maiRating;
            public int[] maiStat;
            public SetList<TraitType> mseTraits;
            public List<int> maiSpouses;
            public List<int> maiChildren;
            public List<RelationshipData> mlRelationships;
            public SetList<EventOptionType> mseEventStoryOption;
            public DictionaryList<EventStoryType, int> mdEventStoryTurn;
            public DictionaryList<int, int> mdCognomenTurn;
        }

        /// <summary>
        /// Virtual, so a derived Character can return a derived NetworkData; init and initClient
        /// build both copies through it.
        /// </summary>
        protected virtual NetworkData createNetworkData()
        {
            return new NetworkData(infos());
        }

        public Character()
        {
        }

        /// <summary>
        /// Server side setup: a character of eCharacter born iAge years ago into
        /// ePlayer's court or eTribe, with nation, family and gender.
        /// </summary>
        public virtual void init(Game pGame, int iID, CharacterType eCharacter, PlayerType ePlayer, TribeType eTribe, NationType eNation, FamilyType eFamily, GenderType eGender, int iAge)
        {
            mpGame = pGame;
            miID = iID;
            meCharacter = eCharacter;

            mpCurrentData = createNetworkData();
            mpLastUpdateData = createNetworkData();
            // The dirty bit is set before any field is filled, so the whole new character is
            // flagged regardless of which fields change below.
            makeDirty(DirtyType.FIRST);

            // The age is divided by the turnsToYears(1) result and the quotient subtracted from
            // the current turn, with integer division truncating: on turn 50 with iAge 21 and a
            // divisor of 2, the birth turn is 50 - 10 = 40.
            mpCurrentData.miBirthTurn = game().getTurn() - iAge / game().turnsToYears(1);
            mpCurrentData.meTribe = eTribe;
            mpCurrentData.meNation = eNation;
            mpCurrentData.meFamily = eFamily;
            mpCurrentData.meGender = eGender;

            // The player is set last, through setPlayer instead of a direct field write, after the
            // other fields already hold their values.
            setPlayer(ePlayer);
        }

        /// <summary>
        /// Client side setup: the data is filled afterwards from the network stream.
        /// </summary>
        public virtual void initClient(Game pGame, bool bLastData)
        {
            mpGame = pGame;
            mpCurrentData = createNetworkData();

            // Without bLastData the client keeps no second copy and mpLastUpdateData stays null.
            if (bLastData)
            {
                mpLastUpdateData = createNetworkData();
            }
        }
    }

    /// <summary>
    /// One relationship a character holds towards another (rival, lover, friend...), from the
    /// turn it began.
    /// </summary>
    public class RelationshipData : SimplifyIO.ListMember
    {
        /// <summary>
        /// These defaults are what the parameterless constructor leaves in place.
        /// </summary>
        public RelationshipType meType = RelationshipType.NONE;
        public int miCharacterID = -1;
        public int miTurn = -1;

        public RelationshipData()
        {
        }

        public RelationshipData(RelationshipType eType, int iCharacterID, int iTurn)
        {
            meType = eType;
            miCharacterID = iCharacterID;
            miTurn = iTurn;
        }

        /// <summary>
        /// The three fields go through the stream in this fixed order, so the order here is the
        /// layout of an entry.
        /// </summary>
        public virtual void Data(object pStream)
        {
            SimplifyIO.Data(pStream, ref meType);
            SimplifyIO.Data(pStream, ref miCharacterID);
            SimplifyIO.Data(pStream, ref miTurn);
        }

        /// <summary>
        /// Reads one entry of a save's RelationshipList. An unknown type or a missing character
        /// gives null.
        /// </summary>
        public static RelationshipData ReadGameXML(XmlNode pNode, Infos pInfos)
        {
            // The type comes from a Type attribute if present, otherwise from the element's own
            // name, so both attribute and element-named forms of an entry are accepted.
            RelationshipType eType = pInfos.getTypeFromSave<RelationshipType>(pNode.Attributes?["Type"]?.Value ?? pNode.Name);
            int iCharacterID;
            // The character ID likewise comes from an ID attribute or else the element text; an
            // unknown type or a non-integer ID yields null.
            if (eType == RelationshipType.NONE || !int.TryParse(pNode.Attributes?["ID"]?.Value ?? pNode.InnerText, out iCharacterID))
            {
                return null;
            }
            int iTurn;
            // A missing Turn attribute passes null to TryParse, which fails, so the turn falls
            // back to -1; a node with a valid type and ID but no Turn still gives an entry.
            if (!int.TryParse(pNode.Attributes?["Turn"]?.Value, out iTurn))
            {
                iTurn = -1;
            }
            return new RelationshipData(eType, iCharacterID, iTurn);
        }
    }
}
