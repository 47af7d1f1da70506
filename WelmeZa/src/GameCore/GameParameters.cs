/*
 * Holds the settings a game is set up with and moves part of them to and from save XML.
 * writeGameXML emits a GameParameters element with the map class, random map class, map size, mode
 * and seed as attributes, one Player element per slot, and one element per enabled game option and
 * victory. readGameXML reads that element from Game/GameParameters under the root, so the writer
 * has to be called inside a Game element for the two to match. Map classes and nations are saved
 * as their type strings, looked up through Infos, while the other enums are saved as integers.
 * NumTeams, IsRandomMap and CanHaveDuplicateNations work out facts from the same fields.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
    /// <summary>
    /// The settings a game is made with: players, map, options and seeds. A save stores them
    /// under its "Game" node.
    /// </summary>
    public class GameParameters
    {
        /// <summary>
        /// Slot order is the player index: NumPlayers is the count of this list, and both the
        /// writer and the reader keep the order of the slots.
        /// </summary>
        public List<PlayerParameters> lPlayerParameters = new List<PlayerParameters>();
        public GameModeType eGameMode = GameModeType.SINGLE_PLAYER;
        public MapClassType eMapClass = MapClassType.NONE;
        /// <summary>
        /// Saved and read on its own, apart from eMapClass, with NONE stored as an empty attribute
        /// in the same way.
        /// </summary>
        public MapClassType eRandomMapClass = MapClassType.NONE;
        public MapSizeType eMapSize = (MapSizeType)0;
        public Dictionary<MapOptionsSingleType, int> mapMapSingleOptions = new Dictionary<MapOptionsSingleType, int>();
        public Dictionary<MapOptionsMultiType, int> mapMapMultiOptions = new Dictionary<MapOptionsMultiType, int>();
        public HashSet<GameOptionType> seGameOptions = new HashSet<GameOptionType>();
        public HashSet<VictoryType> setVictoryEnabled = new HashSet<VictoryType>();
        public TeamNationType eTeamNation = (TeamNationType)0;
        public TurnStyleType eTurnStyle = (TurnStyleType)0;
        public TurnTimerType eTurnTimer = (TurnTimerType)0;
        public TurnScaleType eTurnScale = (TurnScaleType)0;
        public TribeLevelType eTribeLevel = (TribeLevelType)0;
        public DevelopmentType eDevelopment = (DevelopmentType)0;
        /// <summary>
        /// Saved as decimal text and read back with ulong.Parse, so the full 64-bit range survives
        /// a save; a missing attribute reads as 0.
        /// </summary>
        public ulong ulFirstSeed = 0;

        public virtual PlayerType NumPlayers => (PlayerType)lPlayerParameters.Count;

        /// <summary>
        /// Teams are numbered from 0, so the count is one more than the highest team.
        /// </summary>
        public virtual TeamType NumTeams
        {
            get
            {
                // Starting at -1 makes an empty player list give 0 teams. If teams 0 and 2 are in
                // use, the result is 3, because unused numbers below the highest team still count.
                int iMax = -1;
                foreach (PlayerParameters pPlayer in lPlayerParameters)
                {
                    iMax = Math.Max(iMax, (int)pPlayer.Team);
                }
                return (TeamType)(iMax + 1);
            }
        }

        public virtual bool IsRandomMap(Infos pInfos)
        {
            // NONE is checked first, so mapClass is never asked for the NONE index.
            return eMapClass != MapClassType.NONE && pInfos.mapClass(eMapClass).mbRandom;
        }

        /// <summary>
        /// More players than enabled nations means some nation must be taken twice.
        /// </summary>
        public virtual bool CanHaveDuplicateNations(Infos pInfos)
        {
            // Only nations not marked disabled are counted. With 8 nations, 2 of them disabled,
            // and 7 players, the test is 7 > 6, which gives true.
            int iNations = 0;
            for (NationType eNation = 0; eNation < pInfos.nationsNum(); eNation++)
            {
                if (!pInfos.nation(eNation).mbDisabled)
                {
                    iNations++;
                }
            }
            return lPlayerParameters.Count > iNations;
        }

        public virtual void writeGameXML(XmlWriter pWriter, Infos pInfos)
        {
            pWriter.WriteStartElement("GameParameters");
            // NONE becomes an empty string, and readGameXML turns an empty or missing attribute
            // back into NONE.
            pWriter.WriteAttributeString("MapClass", (eMapClass == MapClassType.NONE) ? "" : pInfos.mapClass(eMapClass).mzType);
            pWriter.WriteAttributeString("RandomMapClass", (eRandomMapClass == MapClassType.NONE) ? "" : pInfos.mapClass(eRandomMapClass).mzType);
            pWriter.WriteAttributeString("MapSize", ((int)eMapSize).ToString());
            pWriter.WriteAttributeString("GameMode", ((int)eGameMode).ToString());
            pWriter.WriteAttributeString("FirstSeed", ulFirstSeed.ToString());
            foreach (PlayerParameters pPlayer in lPlayerParameters)
            {
                pWriter.WriteStartElement("Player");
                pWriter.WriteAttributeString("Team", ((int)pPlayer.Team).ToString());
                // The nation is saved as its type string, so a save does not depend on the index
                // order of the nations.
                pWriter.WriteAttributeString("Nation", (pPlayer.Nation == NationType.NONE) ? "" : pInfos.nation(pPlayer.Nation).mzType);
                // bool.ToString writes "True" or "False", and bool.Parse reads either one back
                // regardless of case.
                pWriter.WriteAttributeString("Human", pPlayer.bHuman.ToString());
                // The attribute is left out when the name is null, so the name reads back as null
                // and not as an empty string.
                if (pPlayer.zName != null)
                {
                    pWriter.WriteAttributeString("Name", pPlayer.zName);
                }
                pWriter.WriteEndElement();
            }
            foreach (GameOptionType eOption in seGameOptions)
            {
                pWriter.WriteElementString("GameOption", ((int)eOption).ToString());
            }
            foreach (VictoryType eVictory in setVictoryEnabled)
            {
                pWriter.WriteElementString("Victory", ((int)eVictory).ToString());
            }
            pWriter.WriteEndElement();
        }

        /// <summary>
        /// Reads the parameters written by writeGameXML from a save's root. False when the save
        /// holds none.
        /// </summary>
        public virtual bool readGameXML(XmlNode pRoot, Infos pInfos)
        {
            // A null root or a missing node returns false and leaves every field as it was.
            XmlNode pNode = pRoot?.SelectSingleNode("Game/GameParameters");
            if (pNode == null)
            {
                return false;
            }

            string zMapClass = pNode.Attributes["MapClass"]?.Value;
            eMapClass = string.IsNullOrEmpty(zMapClass) ? MapClassType.NONE : pInfos.getTypeFromSave<MapClassType>(zMapClass);
            string zRandomMapClass = pNode.Attributes["RandomMapClass"]?.Value;
            eRandomMapClass = string.IsNullOrEmpty(zRandomMapClass) ? MapClassType.NONE : pInfos.getTypeFromSave<MapClassType>(zRandomMapClass);
            // A missing attribute falls back to 0. A value that is present but not a number makes
            // int.Parse or ulong.Parse throw, after the map class fields have already been
            // changed.
            eMapSize = (MapSizeType)int.Parse(pNode.Attributes["MapSize"]?.Value ?? "0");
            eGameMode = (GameModeType)int.Parse(pNode.Attributes["GameMode"]?.Value ?? "0");
            ulFirstSeed = ulong.Parse(pNode.Attributes["FirstSeed"]?.Value ?? "0");

            // The list is cleared first, so the saved players replace the current ones; a node
            // with no Player children leaves the list empty.
            lPlayerParameters.Clear();
            foreach (XmlNode pPlayerNode in pNode.SelectNodes("Player"))
            {
                PlayerParameters pPlayer = new PlayerParameters();
                pPlayer.Team = (TeamType)int.Parse(pPlayerNode.Attributes["Team"]?.Value ?? "0");
                string zNation = pPlayerNode.Attributes["Nation"]?.Value;
                // An empty or missing Nation stays NONE, which IsRandomNation treats as a random
                // slot. A missing Human attribute reads as false.
                pPlayer.Nation = string.IsNullOrEmpty(zNation) ? NationType.NONE : pInfos.getTypeFromSave<NationType>(zNation);
                pPlayer.bHuman = bool.Parse(pPlayerNode.Attributes["Human"]?.Value ?? "false");
                pPlayer.zName = pPlayerNode.Attributes["Name"]?.Value;
                lPlayerParameters.Add(pPlayer);
            }

            seGameOptions.Clear();
            foreach (XmlNode pOption in pNode.SelectNodes("GameOption"))
            {
                // Each element's text is the option's integer. The set drops repeats, so two equal
                // entries give one option.
                seGameOptions.Add((GameOptionType)int.Parse(pOption.InnerText));
            }
            setVictoryEnabled.Clear();
            foreach (XmlNode pVictory in pNode.SelectNodes("Victory"))
            {
                setVictoryEnabled.Add((VictoryType)int.Parse(pVictory.InnerText));
            }
            return true;
        }
    }

    /// <summary>
    /// The settings of one player slot in GameParameters. A slot without a nation gets a random
    /// one when the game is set up.
    /// </summary>
    public class PlayerParameters
    {
        public TeamType Team = 0;
        public NationType Nation = NationType.NONE;
        public bool bHuman = false;
        public string zName = null;
        public string zOnlineID = null;
        public DifficultyType eDifficulty = DifficultyType.NONE;
        /// <summary>
        /// Starts as null, so any code that reads it must check for null first.
        /// </summary>
        public HashSet<PlayerOptionType> sePlayerOptions = null;

        public virtual bool IsHuman()
        {
            return bHuman;
        }

        public virtual bool IsAssignedNation(Infos pInfos)
        {
            // A nation index at or beyond nationsNum also counts as unassigned, so a slot whose
            // nation falls outside the current list is treated as random.
            return Nation != NationType.NONE && (int)Nation < (int)pInfos.nationsNum();
        }

        public virtual bool IsRandomNation(Infos pInfos)
        {
            return !IsAssignedNation(pInfos);
        }
    }
}
