/*
 * Holds the central game state and the operations around it. Services and parameters are read
 * through mpModSettings and mzGameParameters, map tiles through a row-major array, and units,
 * cities and characters through ID-keyed dictionaries. Most synced values live in mpCurrentData,
 * and each setter calls updateLastData with a DirtyType and the matching mpLastUpdateData field
 * before it writes. testTurn advances players, teams and whole turns. sendDirtyGame then streams
 * the changed values: it writes them both as current and as last-sent, clears every dirty flag,
 * queues the bytes for clients and keeps them for replay. A save stores the same stream in base64
 * inside the XML, and readGameXML replays it through handleMessageServer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;

using Ixretec.SystemCore;

using UnityEngine;

using WelmeZa.AppCore;
using WelmeZa.ClientCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.GameCore
{
    public partial class Game : GameCoreObject
    {
        //
        // SETTINGS AND SERVICES
        //
        public override Game game()
        {
            return this;
        }
        public override Infos infos()
        {
            // Infos, the text manager, help text and the app all come from mpModSettings, so each
            // of these accessors throws NullReferenceException while mpModSettings is null.
            return mpModSettings.Infos;
        }
        public override TextManager textManager()
        {
            return mpModSettings.TextManager;
        }
        public override ModSettings modSettings()
        {
            return mpModSettings;
        }
        public virtual HelpText HelpText => mpModSettings.HelpText;
        public virtual IApplication App => mpModSettings.App;
        /// <summary>
        /// May stay null. sendPlayerConnectionStatus then reports every player as connected.
        /// </summary>
        public virtual IServerNetwork ServerNetwork { get; set; }
        public virtual ClientManager manager()
        {
            return mpClientManager;
        }
        public virtual GameInterfaces interfaces()
        {
            // Null when there is no client manager, as on a game without a client.
            return mpClientManager?.Interfaces;
        }
        public virtual TradeNetworkSolver tradeNetworkSolver()
        {
            return mpTradeNetworkSolver;
        }

        public virtual bool isClient()
        {
            // The presence of a client manager is what marks this instance as a client; nothing
            // else is checked.
            return mpClientManager != null;
        }
        public virtual bool isNetwork()
        {
            // Both NETWORK and SERVER modes count as network play. Before mpCurrentData exists the
            // mode is NONE, so this is false.
            return getGameMode() == GameModeType.NETWORK || getGameMode() == GameModeType.SERVER;
        }
        public virtual bool isMultiplayer()
        {
            return mbMultiplayer;
        }
        /// <summary>
        /// A multiplayer game between humans only, where no AI takes a seat.
        /// </summary>
        public virtual bool isMultiCompetitive()
        {
            // Example: 4 players with 4 humans gives true, 3 humans gives false. Before mapPlayers
            // exists, getNumHumans counts humans from the parameters instead, while the player
            // count still comes from meNumPlayers.
            return isMultiplayer() && getNumHumans() == getNumPlayersInt();
        }
        public virtual GameModeType getGameMode()
        {
            // NONE until mpCurrentData is set, so mode checks made during setup see no mode.
            return (mpCurrentData != null) ? mpCurrentData.meGameMode : GameModeType.NONE;
        }

        //
        // PARAMETERS
        //
        public virtual MapClassType getMapClass()
        {
            // The null check covers the time before parameters exist. Most other parameter getters
            // below read mzGameParameters without one.
            if (mzGameParameters == null)
            {
                return MapClassType.NONE;
            }
            // A random map class that has been resolved takes precedence. Example: eRandomMapClass
            // NONE with eMapClass set returns eMapClass.
            return (mzGameParameters.eRandomMapClass != MapClassType.NONE) ? mzGameParameters.eRandomMapClass : mzGameParameters.eMapClass;
        }
        public virtual MapSizeType getMapSize()
        {
            // Throws NullReferenceException when mzGameParameters is null, as do the other direct
            // parameter reads below.
            return mzGameParameters.eMapSize;
        }
        public virtual InfoMapClass mapClass()
        {
            return infos().mapClass(getMapClass());
        }
        public virtual bool isGameOption(GameOptionType eOption)
        {
            // NONE is never an active option, and neither is any option before parameters exist.
            return eOption != GameOptionType.NONE && mzGameParameters != null && mzGameParameters.seGameOptions.Contains(eOption);
        }
        public virtual bool isCharacters()
        {
            // Characters are on by default: only the presence of the no-characters option turns
            // them off.
            return !isGameOption(infos().Globals.GAMEOPTION_NO_CHARACTERS);
        }
        public virtual bool isTeamColors()
        {
            return isGameOption(infos().Globals.GAMEOPTION_TEAM_COLORS);
        }
        public virtual TeamNationType getTeamNation()
        {
            return mzGameParameters.eTeamNation;
        }
        public virtual TurnStyleType getTurnStyle()
        {
            return mzGameParameters.eTurnStyle;
        }
        public virtual InfoTurnStyle turnStyle()
        {
            return infos().turnStyle(getTurnStyle());
        }
        public virtual bool isSimultaneous()
        {
            // Whether all teams move at once comes from the turn style info selected in the
            // parameters.
            return turnStyle().mbSimultaneous;
        }
        public virtual TurnTimerType getTurnTimer()
        {
            return mzGameParameters.eTurnTimer;
        }
        public virtual InfoTurnTimer turnTimer()
        {
            return infos().turnTimer(getTurnTimer());
        }
        public virtual bool isTurnTimer()
        {
            // The timer counts as running unless its info entry is flagged off.
            return !turnTimer().mbOff;
        }
        public virtual InfoTribeLevel tribeLevel()
        {
            return infos().tribeLevel(mzGameParameters.eTribeLevel);
        }
        public virtual InfoDevelopment development()
        {
            return infos().development(mzGameParameters.eDevelopment);
        }
        public virtual ulong getFirstSeed()
        {
            return mzGameParameters.ulFirstSeed;
        }

        //
        // RANDOM
        //
        public virtual int randomNext(int iMax)
        {
            // mpRandom is the game's single random stream. Its seed is written by writeXML and
            // restored by readGameXML, so draws taken in the same order repeat after a load.
            return mpRandom.Next(iMax);
        }
        public virtual ulong nextSeed()
        {
            return mpRandom.NextSeed();
        }
        /// <summary>
        /// Orders two candidates by a value drawn from the game's random stream, so equal
        /// candidates are picked from in a way every machine repeats.
        /// </summary>
        public virtual int candidateCompare(int x, int y)
        {
            // Equal values compare as equal without consuming a random draw.
            if (x == y)
            {
                return 0;
            }
            // The result ignores which value is larger: any unequal pair gets -1 or 1 from one
            // randomNext(2) draw, and each such call advances the stream by one.
            return randomNext(2) == 0 ? -1 : 1;
        }

        //
        // MAP
        //
        public virtual int getWidth()
        {
            return miWidth;
        }
        public virtual int getHeight()
        {
            return miHeight;
        }
        public virtual int getNumTiles()
        {
            // Counts every tile ID, boundary ring included. Example: a 10 by 8 map has IDs 0 to
            // 79.
            return miWidth * miHeight;
        }
        public virtual int getMinCitySiteDistance()
        {
            return miMinCitySiteDistance;
        }
        public virtual bool isMapEdgesRaidSafe()
        {
            return mbMapEdgesRaidSafe;
        }
        public virtual Tile tileBoundary(int iTileID)
        {
            // Any ID outside the array, or a call before mapTiles exists, gives null instead of
            // throwing.
            if (mapTiles == null || iTileID < 0 || iTileID >= mapTiles.Length)
            {
                return null;
            }
            return mapTiles[iTileID];
        }
        /// <summary>
        /// The playable tile of that ID; the boundary ring around the map gives null.
        /// </summary>
        public virtual Tile tile(int iTileID)
        {
            Tile pTile = tileBoundary(iTileID);
            // Boundary tiles are filtered out here, so loops over tile(i) skip the ring without
            // extra checks.
            return (pTile == null || pTile.isBoundary()) ? null : pTile;
        }
        public virtual Tile tileGrid(int iX, int iY, bool bIncludeBoundary = false)
        {
            // Coordinates outside the grid give null before any ID is formed, so a wrap from one
            // row into the next cannot happen.
            if (iX < 0 || iY < 0 || iX >= miWidth || iY >= miHeight)
            {
                return null;
            }
            // Row-major layout. Example: width 10 and (3, 2) give ID 3 + 2 * 10 = 23.
            int iTileID = iX + (iY * miWidth);
            // Only with bIncludeBoundary set can a ring tile be returned.
            return bIncludeBoundary ? tileBoundary(iTileID) : tile(iTileID);
        }

        public virtual int getNumLandAreas()
        {
            // The count is one more than the highest area index changed so far, counting areas
            // that are padded with zero.
            return maiLandAreaCount.Count;
        }
        public virtual int getNumWaterAreas()
        {
            return maiWaterAreaCount.Count;
        }
        public virtual void clearLandAreaCount()
        {
            maiLandAreaCount.Clear();
        }
        public virtual void clearWaterAreaCount()
        {
            maiWaterAreaCount.Clear();
        }
        public virtual void changeLandAreaCount(int iArea, int iChange)
        {
            // Grows the list with zeros until iArea is a valid index. Example: Count 2 and iArea 4
            // add three zeros, then index 4 takes iChange. A negative iArea throws
            // ArgumentOutOfRangeException.
            while (maiLandAreaCount.Count <= iArea)
            {
                maiLandAreaCount.Add(0);
            }
            maiLandAreaCount[iArea] += iChange;
        }
        public virtual void changeWaterAreaCount(int iArea, int iChange)
        {
            // Same growth rule as the land counts, kept in a separate list.
            while (maiWaterAreaCount.Count <= iArea)
            {
                maiWaterAreaCount.Add(0);
            }
            maiWaterAreaCount[iArea] += iChange;
        }

        public virtual void getCitySites(List<int> aiTiles)
        {
            // Appends playable tiles that have a city site to the caller's list without clearing
            // it first.
            for (int i = 0; i < getNumTiles(); i++)
            {
                Tile pTile = tile(i);
                if (pTile != null && pTile.getCitySite() != CitySiteType.NONE)
                {
                    aiTiles.Add(i);
                }
            }
        }
        /// <summary>
        /// Same test as getCitySites, but only counts matches.
        /// </summary>
        public virtual int getCitySiteCount()
        {
            int iCount = 0;
            for (int i = 0; i < getNumTiles(); i++)
            {
                Tile pTile = tile(i);
                if (pTile != null && pTile.getCitySite() != CitySiteType.NONE)
                {
                    iCount++;
                }
            }
            return iCount;
        }

        /// <summary>
        /// The tribe of the settlement nearest to pTile, NONE when the map has none.
        /// </summary>
        public virtual TribeType findNearestTribeSite(Tile pTile)
        {
            // pTile must not be null: it is used for distanceTile on the first tribe site found.
            TribeType eBestTribe = TribeType.NONE;
            int iBestDistance = int.MaxValue;
            for (int i = 0; i < getNumTiles(); i++)
            {
                Tile pLoop = tile(i);
                // pTile itself is skipped, so a tribe site finds the nearest other site.
                if (pLoop != null && pLoop != pTile && pLoop.isTribeSite())
                {
                    int iDistance = pTile.distanceTile(pLoop);
                    // Strict less-than keeps the first site found on a tie, which is the one with
                    // the lower tile ID.
                    if (iDistance < iBestDistance)
                    {
                        iBestDistance = iDistance;
                        eBestTribe = pLoop.getTribeSite();
                    }
                }
            }
            return eBestTribe;
        }

        public virtual bool findPathDistance(TilePathfinder pPathfinder, Tile pFromTile, Tile pToTile, bool bLandPath, out int iDistance)
        {
            // A thin pass-through to the pathfinder the caller supplies; iDistance is whatever
            // findPath sets.
            return pPathfinder.findPath(pFromTile, pToTile, bLandPath, out iDistance);
        }

        public virtual void makeFullyRevealedMap(bool bRevealed)
        {
            // false does nothing; nothing is ever hidden here.
            if (!bRevealed)
            {
                return;
            }
            for (int i = 0; i < getNumTiles(); i++)
            {
                Tile pTile = tile(i);
                if (pTile != null)
                {
                    // Reveals every playable tile to every player, passing the player's team along
                    // with the player.
                    for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
                    {
                        pTile.makeRevealed(player(ePlayer).getTeam(), ePlayer);
                    }
                }
            }
        }

        /// <summary>
        /// Gives every unowned tile in reach of a city to that city, so new and loaded cities have
        /// their borders.
        /// </summary>
        public virtual void doBorderFill()
        {
            // Each city does its own fill; the game only walks the city dictionary.
            foreach (City pCity in getCities())
            {
                pCity.doBorderFill();
            }
        }

        //
        // PLAYERS AND TEAMS
        //
        public virtual PlayerType getNumPlayers()
        {
            return meNumPlayers;
        }
        public virtual int getNumPlayersInt()
        {
            // The same count cast to int, for loops and arithmetic.
            return (int)meNumPlayers;
        }
        public virtual TeamType getNumTeams()
        {
            return meNumTeams;
        }
        public virtual int getNumTeamsInt()
        {
            return (int)meNumTeams;
        }
        public virtual Player player(PlayerType ePlayer)
        {
            // A negative or too-large index, or a call before players exist, returns null instead
            // of throwing.
            if (mapPlayers == null || ePlayer < 0 || (int)ePlayer >= mapPlayers.Length)
            {
                return null;
            }
            return mapPlayers[(int)ePlayer];
        }
        public virtual IEnumerable<Player> getPlayers()
        {
            // Gives an empty sequence before players are created, so foreach loops over it are
            // harmless then.
            return (IEnumerable<Player>)mapPlayers ?? new Player[0];
        }
        public virtual Player getPlayer(string playerId)
        {
            foreach (Player pPlayer in getPlayers())
            {
                if (pPlayer.getOnlineID() == playerId)
                {
                    return pPlayer;
                }
            }
            return null;
        }
        public virtual int getNumHumans()
        {
            // Before player objects exist, the humans are counted from the player parameters.
            if (mapPlayers == null && mzGameParameters != null)
            {
                int iCount = 0;
                foreach (PlayerParameters pParameters in mzGameParameters.lPlayerParameters)
                {
                    if (pParameters.IsHuman())
                    {
                        iCount++;
                    }
                }
                return iCount;
            }
            int iHumans = 0;
            foreach (Player pPlayer in getPlayers())
            {
                // Null entries are skipped here; most other loops over getPlayers call members
                // directly.
                if (pPlayer != null && pPlayer.isHuman())
                {
                    iHumans++;
                }
            }
            return iHumans;
        }
        public virtual bool isHumanAlive()
        {
            // true as soon as one human player is alive; false when there are no players.
            foreach (Player pPlayer in getPlayers())
            {
                if (pPlayer.isHuman() && pPlayer.isAlive())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Players of one team share a team colour when team colours are on; each player then takes
        /// its team's colour set.
        /// </summary>
        protected virtual void setTeamColors()
        {
            for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
            {
                // Example: player 3 on team 1 takes index 1 with team colours on, and 3 without
                // them. Every player slot from 0 must hold a player.
                player(ePlayer).setTeamColorIndex(isTeamColors() ? (int)player(ePlayer).getTeam() : (int)ePlayer);
            }
        }

        public virtual DiplomacyType getTeamDiplomacy(TeamType eTeam1, TeamType eTeam2)
        {
            // Indexed [first team, second team]. A team outside the matrix throws.
            return mpCurrentData.maeTeamDiplomacy[(int)eTeam1, (int)eTeam2];
        }
        public virtual InfoDiplomacy teamDiplomacy(TeamType eTeam1, TeamType eTeam2)
        {
            return infos().diplomacy(getTeamDiplomacy(eTeam1, eTeam2));
        }
        protected virtual void loadTeamDiplomacy(TeamType eTeam1, TeamType eTeam2, DiplomacyType eDiplomacy)
        {
            // updateLastData runs before the write, so it receives the matrix as it stood before
            // this change. Only the [eTeam1, eTeam2] cell is written; the reverse cell is left as
            // it was.
            updateLastData(DirtyType.maeTeamDiplomacy, mpCurrentData.maeTeamDiplomacy, ref mpLastUpdateData.maeTeamDiplomacy);
            mpCurrentData.maeTeamDiplomacy[(int)eTeam1, (int)eTeam2] = eDiplomacy;
        }
        public virtual DiplomacyType getTribeDiplomacy(TribeType eTribe, TeamType eTeam)
        {
            // Indexed [tribe, team], the reverse of the argument order of getDiplomacy's sides.
            return mpCurrentData.maeTribeDiplomacy[(int)eTribe, (int)eTeam];
        }
        public virtual InfoDiplomacy tribeDiplomacy(TribeType eTribe, TeamType eTeam)
        {
            return infos().diplomacy(getTribeDiplomacy(eTribe, eTeam));
        }
        protected virtual void loadTribeDiplomacy(TribeType eTribe, TeamType eTeam, DiplomacyType eDiplomacy)
        {
            // As in loadTeamDiplomacy, the last-data call comes first and a single cell changes.
            updateLastData(DirtyType.maeTribeDiplomacy, mpCurrentData.maeTribeDiplomacy, ref mpLastUpdateData.maeTribeDiplomacy);
            mpCurrentData.maeTribeDiplomacy[(int)eTribe, (int)eTeam] = eDiplomacy;
        }

        /// <summary>
        /// The diplomacy between two sides, each a team or a tribe. Two tribes, or anything with
        /// nobody, count as their own side (team diplomacy).
        /// </summary>
        public virtual DiplomacyType getDiplomacy(TeamType eTeam1, TribeType eTribe1, TeamType eTeam2, TribeType eTribe2)
        {
            // Two teams use the team matrix. A team wins over a tribe given for the same side.
            if (eTeam1 != TeamType.NONE && eTeam2 != TeamType.NONE)
            {
                return getTeamDiplomacy(eTeam1, eTeam2);
            }
            // A team facing a tribe reads the tribe row for that team.
            if (eTeam1 != TeamType.NONE && eTribe2 != TribeType.NONE)
            {
                return getTribeDiplomacy(eTribe2, eTeam1);
            }
            // The mirrored case, where the first side is the tribe.
            if (eTeam2 != TeamType.NONE && eTribe1 != TribeType.NONE)
            {
                return getTribeDiplomacy(eTribe1, eTeam2);
            }
            // Two tribes, or any side with neither team nor tribe, fall back to the global
            // TEAM_DIPLOMACY value. Example: tribe 2 against tribe 5 never reads either matrix.
            return infos().Globals.TEAM_DIPLOMACY;
        }
        public virtual bool isHostile(TeamType eTeam1, TribeType eTribe1, TeamType eTeam2, TribeType eTribe2)
        {
            // A side with neither team nor tribe is never hostile to anything.
            if ((eTeam1 == TeamType.NONE && eTribe1 == TribeType.NONE) || (eTeam2 == TeamType.NONE && eTribe2 == TribeType.NONE))
            {
                return false;
            }
            return infos().diplomacy(getDiplomacy(eTeam1, eTribe1, eTeam2, eTribe2)).mbHostile;
        }
        /// <summary>
        /// Nobody is at peace with everyone.
        /// </summary>
        public virtual bool isPeace(TeamType eTeam1, TribeType eTribe1, TeamType eTeam2, TribeType eTribe2)
        {
            // The same empty side is always at peace; the other results come from the diplomacy
            // info's flags.
            if ((eTeam1 == TeamType.NONE && eTribe1 == TribeType.NONE) || (eTeam2 == TeamType.NONE && eTribe2 == TribeType.NONE))
            {
                return true;
            }
            return infos().diplomacy(getDiplomacy(eTeam1, eTribe1, eTeam2, eTribe2)).mbPeace;
        }
        public virtual bool isHostileUnit(TeamType eTeam, TribeType eTribe, Unit pUnit)
        {
            // The unit's own team and tribe make up the second side.
            return isHostile(eTeam, eTribe, pUnit.getTeam(), pUnit.getTribe());
        }
        public virtual bool isHostileUnitUnit(Unit pUnit, Unit pOtherUnit)
        {
            // Both sides are taken from units.
            return isHostileUnit(pUnit.getTeam(), pUnit.getTribe(), pOtherUnit);
        }

        public virtual bool hasTeamAlliance(TeamType eTeam)
        {
            // NONE in the alliance array means no ally.
            return getTeamAlliance(eTeam) != TeamType.NONE;
        }
        public virtual TeamType getTeamAlliance(TeamType eTeam)
        {
            // Indexed by team; NONE as an argument would fall outside the array.
            return mpCurrentData.maeTeamAlliance[(int)eTeam];
        }
        public virtual bool isTeamContact(TeamType eTeam1, TeamType eTeam2)
        {
            // Indexed [team, team]; doTeamContact keeps both cells equal.
            return mpCurrentData.mabTeamContact[(int)eTeam1, (int)eTeam2];
        }
        /// <summary>
        /// The first meeting of two teams, on pTile: both sides record the contact, and with
        /// bNotify the players of eTeam1 learn whom they met.
        /// </summary>
        public virtual void doTeamContact(TeamType eTeam1, TeamType eTeam2, Tile pTile, PlayerType eOtherPlayer, bool bNotify)
        {
            // Returns on the same team, a missing team or existing contact, so the notice below
            // goes out only on first contact.
            if (eTeam1 == eTeam2 || eTeam1 == TeamType.NONE || eTeam2 == TeamType.NONE || isTeamContact(eTeam1, eTeam2))
            {
                return;
            }
            // Records the matrix before both cells change, in the same order as the other setters.
            updateLastData(DirtyType.mabTeamContact, mpCurrentData.mabTeamContact, ref mpLastUpdateData.mabTeamContact);
            // Both directions are set together so isTeamContact is symmetric.
            mpCurrentData.mabTeamContact[(int)eTeam1, (int)eTeam2] = true;
            mpCurrentData.mabTeamContact[(int)eTeam2, (int)eTeam1] = true;

            // Only the players of eTeam1 are told. A caller wanting both sides notified calls
            // again with the teams swapped, which the contact guard above then stops. That is why
            // bNotify exists.
            if (bNotify && eOtherPlayer != PlayerType.NONE)
            {
                foreach (Player pPlayer in getPlayers())
                {
                    if (pPlayer.getTeam() == eTeam1)
                    {
                        // The player link is built for pPlayer as viewer, naming eOtherPlayer.
                        pPlayer.addTurnSummary(textManager().TEXT("TEXT_GAME_PLAYER_CONTACT", HelpText.buildPlayerLinkVariable(player(eOtherPlayer), pPlayer)));
                    }
                }
            }
        }

        //
        // TRIBES
        //
        public virtual Tribe tribe(TribeType eTribe)
        {
            // Unknown tribes give null instead of throwing.
            return mapTribes.TryGetValue(eTribe, out Tribe pTribe) ? pTribe : null;
        }
        public virtual bool isTribeAlive(TribeType eTribe)
        {
            // A tribe that is unknown or dead gives false.
            return tribe(eTribe)?.isAlive() ?? false;
        }
        public virtual PlayerType getTribeAlly(TribeType eTribe)
        {
            // Indexed by tribe; holds the allied player, not a team.
            return mpCurrentData.maeTribeAlly[(int)eTribe];
        }
        public virtual Player tribeAlly(TribeType eTribe)
        {
            // player() returns null when the stored value is outside the player array.
            return player(getTribeAlly(eTribe));
        }
        public virtual TeamType getTribeAllyTeam(TribeType eTribe)
        {
            // No ally player maps to TeamType.NONE.
            return tribeAlly(eTribe)?.getTeam() ?? TeamType.NONE;
        }
        public virtual ReligionType getTribeReligion(TribeType eTribe)
        {
            // Indexed by tribe.
            return mpCurrentData.maeTribeReligion[(int)eTribe];
        }

        //
        // FAMILIES
        //
        public virtual FamilyClassType getFamilyClass(FamilyType eFamily)
        {
            // Indexed by family.
            return mpCurrentData.maeFamilyClass[(int)eFamily];
        }
        protected virtual void loadFamilyClass(FamilyType eFamily, FamilyClassType eFamilyClass)
        {
            // The last-data call precedes the single-cell write, as in the other load setters.
            updateLastData(DirtyType.maeFamilyClass, mpCurrentData.maeFamilyClass, ref mpLastUpdateData.maeFamilyClass);
            mpCurrentData.maeFamilyClass[(int)eFamily] = eFamilyClass;
        }

        //
        // RELIGION
        //
        public virtual bool isReligionFounded(ReligionType eReligion)
        {
            // A holy city ID of -1 means the religion has not been founded.
            return getReligionHolyCity(eReligion) != -1;
        }
        public virtual int getReligionHolyCity(ReligionType eReligion)
        {
            return mpCurrentData.maiReligionHolyCity[(int)eReligion];
        }
        public virtual City religionHolyCity(ReligionType eReligion)
        {
            // city() gives null for -1 or any ID missing from the dictionary.
            return city(getReligionHolyCity(eReligion));
        }
        /// <summary>
        /// The first holy city founds the religion, and its owner is the founder.
        /// </summary>
        public virtual void setReligionHolyCity(ReligionType eReligion, int iCityID)
        {
            // Setting the current value again does nothing, so nothing is marked changed.
            if (getReligionHolyCity(eReligion) != iCityID)
            {
                updateLastData(DirtyType.maiReligionHolyCity, mpCurrentData.maiReligionHolyCity, ref mpLastUpdateData.maiReligionHolyCity);
                mpCurrentData.maiReligionHolyCity[(int)eReligion] = iCityID;

                City pCity = city(iCityID);
                // The founder is recorded only when the city exists and no founder is set yet.
                // Example: religion founded in player 2's city, later moved to player 4's city;
                // the founder stays player 2.
                if (pCity != null && getReligionFounder(eReligion) == PlayerType.NONE)
                {
                    updateLastData(DirtyType.maeReligionFounder, mpCurrentData.maeReligionFounder, ref mpLastUpdateData.maeReligionFounder);
                    // The founder array has its own DirtyType, recorded before this write.
                    mpCurrentData.maeReligionFounder[(int)eReligion] = pCity.getPlayer();
                }
            }
        }
        public virtual PlayerType getReligionFounder(ReligionType eReligion)
        {
            return mpCurrentData.maeReligionFounder[(int)eReligion];
        }
        public virtual int getReligionCount(ReligionType eReligion)
        {
            return mpCurrentData.maiReligionCount[(int)eReligion];
        }
        public virtual void changeReligionCount(ReligionType eReligion, int iChange)
        {
            // A zero change returns early and marks nothing changed.
            if (iChange != 0)
            {
                updateLastData(DirtyType.maiReligionCount, mpCurrentData.maiReligionCount, ref mpLastUpdateData.maiReligionCount);
                // No lower bound is kept; a large negative change can push the count below zero.
                mpCurrentData.maiReligionCount[(int)eReligion] += iChange;
            }
        }
        /// <summary>
        /// A world religion is one not tied to a nation (no pagan nation).
        /// </summary>
        public virtual bool isWorldReligion(ReligionType eReligion)
        {
            // Decided only by the religion info's pagan nation field.
            return infos().religion(eReligion).mePaganNation == NationType.NONE;
        }
        public virtual int getReligionHeadID(ReligionType eReligion)
        {
            return mpCurrentData.maiReligionHeadID[(int)eReligion];
        }
        public virtual bool hasReligionHead(ReligionType eReligion)
        {
            return religionHead(eReligion) != null;
        }
        public virtual Character religionHead(ReligionType eReligion)
        {
            // An ID with no character in the dictionary, such as -1, gives null, and
            // hasReligionHead then reports false.
            return character(getReligionHeadID(eReligion));
        }
        protected virtual void setReligionHeadID(ReligionType eReligion, int iCharacterID)
        {
            // Only a real change reaches updateLastData.
            if (getReligionHeadID(eReligion) != iCharacterID)
            {
                updateLastData(DirtyType.maiReligionHeadID, mpCurrentData.maiReligionHeadID, ref mpLastUpdateData.maiReligionHeadID);
                mpCurrentData.maiReligionHeadID[(int)eReligion] = iCharacterID;
            }
        }
        /// <summary>
        /// Called when the head of a religion dies or leaves it: the oldest living adult of that
        /// religion who may lead it succeeds, and the old head is recorded as a former one.
        /// </summary>
        public virtual void updateReligionHead(ReligionType eReligion)
        {
            // Read before the search so the old head can be excluded and then marked afterwards.
            Character pOldHead = religionHead(eReligion);

            Character pBest = null;
            foreach (Character pLoop in getCharacters())
            {
                // A candidate is a living adult of this religion without the no-religion-head
                // trait, and not the old head, even if still eligible.
                if (pLoop != pOldHead && pLoop.isAlive() && pLoop.isAdult() && pLoop.getReligion() == eReligion && !pLoop.hasTraitNoReligionHead())
                {
                    // Strict greater-than keeps the first candidate on equal age, in getCharacters
                    // order.
                    if (pBest == null || pLoop.getAge() > pBest.getAge())
                    {
                        pBest = pLoop;
                    }
                }
            }

            // No candidate leaves the religion headless with ID -1.
            setReligionHeadID(eReligion, pBest?.getID() ?? -1);
            // The old head is marked only after the new ID is stored.
            pOldHead?.setWasReligionHead(eReligion);
        }
        public virtual bool isReligionTheology(ReligionType eReligion, TheologyType eTheology)
        {
            // Indexed [religion, theology].
            return mpCurrentData.mabReligionTheology[(int)eReligion, (int)eTheology];
        }

        //
        // YIELDS AND IMPROVEMENTS
        //
        protected virtual void setYieldPrice(YieldType eYield, int iValue)
        {
            // No change check: every call passes through updateLastData, even when the value is
            // unchanged.
            updateLastData(DirtyType.maiYieldPrice, mpCurrentData.maiYieldPrice, ref mpLastUpdateData.maiYieldPrice);
            mpCurrentData.maiYieldPrice[(int)eYield] = iValue;
        }
        protected virtual void setYieldPriceTurn(YieldType eYield, int iValue)
        {
            // Same pattern as setYieldPrice, for the turn value.
            updateLastData(DirtyType.maiYieldPriceTurn, mpCurrentData.maiYieldPriceTurn, ref mpLastUpdateData.maiYieldPriceTurn);
            mpCurrentData.maiYieldPriceTurn[(int)eYield] = iValue;
        }
        public virtual bool isImprovementDisabled(ImprovementType eImprovement)
        {
            return mpCurrentData.mabImprovementDisabled[(int)eImprovement];
        }
        /// <summary>
        /// Disabling only goes one way: nothing here turns an improvement back on.
        /// </summary>
        protected virtual void makeImprovementDisabled(ImprovementType eImprovement)
        {
            updateLastData(DirtyType.mabImprovementDisabled, mpCurrentData.mabImprovementDisabled, ref mpLastUpdateData.mabImprovementDisabled);
            mpCurrentData.mabImprovementDisabled[(int)eImprovement] = true;
        }
        /// <summary>
        /// The share of land tiles, in percent, on which the improvement could be built.
        /// </summary>
        protected virtual int calculateImprovementValidPercent(ImprovementType eImprovement)
        {
            // Only playable land tiles count, since tile() already drops the boundary ring.
            int iLand = 0;
            int iValid = 0;
            for (int i = 0; i < getNumTiles(); i++)
            {
                Tile pTile = tile(i);
                if (pTile != null && pTile.isLand())
                {
                    iLand++;
                    if (pTile.isImprovementValid(eImprovement))
                    {
                        iValid++;
                    }
                }
            }
            // Integer division truncates. Example: 37 valid of 120 land tiles gives 3700 / 120 =
            // 30. A map without land gives 0 rather than dividing by zero.
            return (iLand == 0) ? 0 : (iValid * 100) / iLand;
        }
        /// <summary>
        /// The improvement that eImprovement develops into, NONE when it does not develop.
        /// </summary>
        public virtual ImprovementType getDevelopImprovement(ImprovementType eImprovement)
        {
            // The development target comes from the improvement's info entry.
            ImprovementType eDevelop = infos().improvement(eImprovement).meDevelop;
            // A disabled target counts as no development at all.
            return (eDevelop != ImprovementType.NONE && !isImprovementDisabled(eDevelop)) ? eDevelop : ImprovementType.NONE;
        }
        public virtual int tileYieldOutputModified(ImprovementType eImprovement, SpecialistType eSpecialist, YieldType eYield, Tile pTile)
        {
            // Both yield helpers hand the work to the tile.
            return pTile.yieldOutputModified(eImprovement, eSpecialist, eYield);
        }
        public virtual int tileYieldModifiedAdjacent(ImprovementType eImprovement, YieldType eYield, Tile pTile, TeamType eTeam)
        {
            return pTile.yieldModifiedAdjacent(eImprovement, eYield, eTeam);
        }

        public virtual string getCustomName(string zType)
        {
            // A missing name gives null, so callers fall back to their own default.
            return mpCurrentData.mdCustomNames.TryGetValue(zType, out string zName) ? zName : null;
        }

        //
        // UNITS, CITIES, CHARACTERS
        //
        public virtual Unit unit(int iID)
        {
            // Lookups by ID give null for unknown IDs; the Values lists expose the live
            // dictionaries.
            return mdUnits.TryGetValue(iID, out Unit pUnit) ? pUnit : null;
        }
        public virtual ReadOnlyList<Unit> getUnits()
        {
            return mdUnits.Values;
        }
        public virtual City city(int iID)
        {
            return mdCities.TryGetValue(iID, out City pCity) ? pCity : null;
        }
        public virtual ReadOnlyList<City> getCities()
        {
            return mdCities.Values;
        }
        public virtual Character character(int iID)
        {
            return mdCharacters.TryGetValue(iID, out Character pCharacter) ? pCharacter : null;
        }
        public virtual ReadOnlyList<Character> getCharacters()
        {
            return mdCharacters.Values;
        }
        public virtual void getActiveCharacters(List<Character> apCharacters)
        {
            // Appends living characters to the caller's list without clearing it.
            foreach (Character pCharacter in getCharacters())
            {
                if (pCharacter.isAlive())
                {
                    apCharacters.Add(pCharacter);
                }
            }
        }

        public virtual Unit createUnit(UnitType eUnit, Tile pTile, PlayerType ePlayer, TribeType eTribe)
        {
            Unit pUnit = modSettings().Factory.CreateUnit();
            // Takes the current counter and then increments it, so each new unit in this session
            // gets a fresh ID.
            int iID = miNextUnitID++;
            // The unit is in the dictionary before init runs, so unit(iID) already finds it during
            // init.
            mdUnits.Add(iID, pUnit);
            // init receives the game, the ID, the type, the owner, the tribe and the tile.
            pUnit.init(this, iID, eUnit, ePlayer, eTribe, pTile);
            // A tribe unit, or any owner outside the player array, is simply not added to a
            // player.
            player(ePlayer)?.addUnit(pUnit);
            return pUnit;
        }
        /// <summary>
        /// A new unit for ePlayer on pTile itself, as createUnit makes it (no tribe).
        /// </summary>
        public virtual Unit createUnitNext(UnitType eUnit, Tile pTile, PlayerType ePlayer)
        {
            // Passes TribeType.NONE, so the unit always belongs to a player slot or to nobody.
            return createUnit(eUnit, pTile, ePlayer, TribeType.NONE);
        }
        public virtual void removeUnit(Unit pUnit)
        {
            // Only the game's dictionary entry is removed here; player-side lists are left to the
            // caller.
            mdUnits.Remove(pUnit.getID());
        }
        /// <summary>
        /// A unit type is invalid for a player when the game's options rule it out: disabled
        /// wonders aside, a type that needs a nation only exists for that nation.
        /// </summary>
        public virtual bool isUnitInvalid(UnitType eUnit, Player pPlayer)
        {
            // The nation check is the only test made here.
            InfoUnit pInfo = infos().unit(eUnit);
            // A null player never makes a unit invalid, and neither does a unit without a nation.
            if (pInfo.meNation != NationType.NONE && pPlayer != null && pPlayer.getNation() != pInfo.meNation)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// A water unit is one that moves on water, for a tribe that may move on water or a
        /// player.
        /// </summary>
        public virtual bool isWaterUnit(UnitType eUnit, PlayerType ePlayer, TribeType eTribe)
        {
            // Non-water unit types are never water units.
            if (!infos().unit(eUnit).mbWater)
            {
                return false;
            }
            // Any player-owned unit counts, and so does one with neither player nor tribe. A tribe
            // unit needs its tribe's mbWaterMove. Example: a water unit for a tribe without water
            // movement gives false.
            return ePlayer != PlayerType.NONE || eTribe == TribeType.NONE || infos().tribe(eTribe).mbWaterMove;
        }

        public virtual City createCity(Tile pTile, PlayerType ePlayer, TribeType eTribe, FamilyType eFamily, CityNameType eName)
        {
            City pCity = modSettings().Factory.CreateCity();
            int iID = miNextCityID++;
            // Unlike units and characters, the city is added to the dictionary only after init, so
            // city(iID) does not find it during init.
            pCity.init(this, iID, pTile, ePlayer, eTribe, eFamily, eName);
            mdCities.Add(iID, pCity);
            return pCity;
        }

        public virtual Character createCharacter(CharacterType eCharacter, PlayerType ePlayer, TribeType eTribe, NationType eNation, FamilyType eFamily, GenderType eGender, int iAge)
        {
            Character pCharacter = modSettings().Factory.CreateCharacter();
            // The ID is taken and then incremented, like the unit IDs.
            int iID = miNextCharacterID++;
            // The character is registered before init, so character(iID) works inside init.
            mdCharacters.Add(iID, pCharacter);
            pCharacter.init(this, iID, eCharacter, ePlayer, eTribe, eNation, eFamily, eGender, iAge);
            return pCharacter;
        }

        /// <summary>
        /// A leader change re-rates every player's characters.
        /// </summary>
        public virtual void updateLeaderOpinionAll()
        {
            // A leader change is handled by re-running the full character opinion pass.
            updateCharacterOpinionAll();
        }
        protected virtual void updateCharacterOpinionAll()
        {
            // These per-player loops assume every slot from 0 to the player count holds a player.
            for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
            {
                player(ePlayer).updateCharacterOpinionAll();
            }
        }
        protected virtual void updateReligionOpinionAll()
        {
            for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
            {
                player(ePlayer).updateReligionOpinionAll();
            }
        }
        protected virtual void updateFamilyOpinionAll()
        {
            for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
            {
                player(ePlayer).updateFamilyOpinionAll();
            }
        }
        /// <summary>
        /// Missions whose character is gone are dropped by their players.
        /// </summary>
        public virtual void verifyMissions()
        {
            // Each player checks its own missions.
            for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
            {
                player(ePlayer).verifyMissions();
            }
        }
        protected virtual void updateGoals(bool bForce)
        {
            for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
            {
                // Dead players are skipped, so their goals are not refreshed.
                if (player(ePlayer).isAlive())
                {
                    player(ePlayer).updateGoals(bForce);
                }
            }
        }

        //
        // TURNS
        //
        public virtual int getTurn()
        {
            // 0 before mpCurrentData exists, so early callers get the first turn.
            return (mpCurrentData != null) ? mpCurrentData.miTurn : 0;
        }
        public virtual TeamType getTeamTurn()
        {
            return mpCurrentData.meTeamTurn;
        }
        protected virtual void loadTeamTurn(TeamType eTeam)
        {
            // Last-data recording comes first, so the value passed is the one before this change.
            updateLastData(DirtyType.meTeamTurn, mpCurrentData.meTeamTurn, ref mpLastUpdateData.meTeamTurn);
            mpCurrentData.meTeamTurn = eTeam;
        }
        public virtual PlayerType getPlayerTurn()
        {
            return mpCurrentData.mePlayerTurn;
        }
        protected virtual void loadPlayerTurn(PlayerType ePlayer)
        {
            updateLastData(DirtyType.mePlayerTurn, mpCurrentData.mePlayerTurn, ref mpLastUpdateData.mePlayerTurn);
            mpCurrentData.mePlayerTurn = ePlayer;
        }
        public virtual TribeType getTribeTurn()
        {
            return mpCurrentData.meTribeTurn;
        }
        public virtual bool isTribeTurn()
        {
            // Any tribe set as the tribe turn means tribes are moving.
            return getTribeTurn() != TribeType.NONE;
        }
        protected virtual void setTribeTurn(TribeType eTribe)
        {
            updateLastData(DirtyType.meTribeTurn, mpCurrentData.meTribeTurn, ref mpLastUpdateData.meTribeTurn);
            mpCurrentData.meTribeTurn = eTribe;
        }
        public virtual bool isTeamTurn(TeamType eTeam)
        {
            // While tribes move, no team has the turn.
            if (isTribeTurn())
            {
                return false;
            }
            // In simultaneous play every team is on turn; otherwise only the stored team.
            return isSimultaneous() || getTeamTurn() == eTeam;
        }
        public virtual bool isCurrentPlayerTurn(PlayerType ePlayer)
        {
            Player pPlayer = player(ePlayer);
            // A missing player, or one whose team is not on turn, is never the current player.
            if (pPlayer == null || !isTeamTurn(pPlayer.getTeam()))
            {
                return false;
            }
            // With team split, only the stored player of the team on turn acts. Example: 3 players
            // in split mode on player 1's turn, player 2 gives false.
            return isSimultaneous() || !turnStyle().mbTeamSplit || getPlayerTurn() == ePlayer;
        }
        public virtual PlayerType getCurrentTurnPlayer()
        {
            // Returns the lowest-numbered current player, so in simultaneous play this is player 0
            // when it exists.
            for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
            {
                if (isCurrentPlayerTurn(ePlayer))
                {
                    return ePlayer;
                }
            }
            return PlayerType.NONE;
        }
        public virtual TeamType getWinnerTeam()
        {
            return mpCurrentData.meWinnerTeam;
        }
        public virtual bool isGameOver()
        {
            return mpCurrentData.mbGameOver;
        }
        public virtual bool isPaused()
        {
            return mpCurrentData.mbPaused;
        }
        public virtual void setPaused(bool bNewValue)
        {
            // Only a real change is recorded, so repeated calls add nothing to the change set.
            if (isPaused() != bNewValue)
            {
                updateLastData(DirtyType.mbPaused, mpCurrentData.mbPaused, ref mpLastUpdateData.mbPaused);
                mpCurrentData.mbPaused = bNewValue;
            }
        }
        public virtual bool isTurnLock()
        {
            return mpCurrentData.mbTurnLock;
        }
        public virtual void setTurnLock(bool bNewValue)
        {
            // Same change-only rule as setPaused.
            if (isTurnLock() != bNewValue)
            {
                updateLastData(DirtyType.mbTurnLock, mpCurrentData.mbTurnLock, ref mpLastUpdateData.mbTurnLock);
                mpCurrentData.mbTurnLock = bNewValue;
            }
        }
        public virtual int getTurnTime()
        {
            return mpCurrentData.miTurnTime;
        }
        protected virtual void setTurnTime(int iNewValue)
        {
            // Same change-only rule for the remaining seconds.
            if (getTurnTime() != iNewValue)
            {
                updateLastData(DirtyType.miTurnTime, mpCurrentData.miTurnTime, ref mpLastUpdateData.miTurnTime);
                mpCurrentData.miTurnTime = iNewValue;
            }
        }
        protected virtual void resetTurnTime()
        {
            // Without a running timer the clock is held at 0, which decrementTurnTime ignores.
            setTurnTime(isTurnTimer() ? turnTimer().miSeconds : 0);
        }
        /// <summary>
        /// One second off the clock; at zero the turns of the players still playing end.
        /// </summary>
        protected virtual void decrementTurnTime()
        {
            // A clock at 0 is never decremented, so the turns-ended step below runs once per
            // countdown.
            if (getTurnTime() > 0)
            {
                setTurnTime(getTurnTime() - 1);
                // Example: from 1 the clock drops to 0 and every player on turn is marked ended.
                // From 2 it only drops to 1.
                if (getTurnTime() == 0)
                {
                    for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
                    {
                        if (isCurrentPlayerTurn(ePlayer))
                        {
                            player(ePlayer).loadTurnEnded(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves play on once every living player whose turn it is has ended it (a player the AI
        /// plays ends it by playing): to the next player or team, and after the last one through
        /// the tribes to a new turn.
        /// </summary>
        protected virtual void testTurn()
        {
            // Paused or locked play never advances, even when every player is done.
            if (isPaused() || isTurnLock())
            {
                return;
            }

            for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
            {
                Player pPlayer = player(ePlayer);
                // Dead players and players who have ended their turn do not hold the turn.
                if (isCurrentPlayerTurn(ePlayer) && pPlayer.isAlive() && !pPlayer.isTurnEnded())
                {
                    // A waiting player who is not AI-driven stops the whole test; nothing advances
                    // this call.
                    if (!pPlayer.isAIPlaying())
                    {
                        return;
                    }
                    // An AI player plays its turn, through its units' AI, when the game waits for it.
                    pPlayer.AI.playTurn();
                }
            }

            // bLastTurn is true when the player or team sequence has run past its end and a new
            // game turn starts.
            bool bLastTurn;
            if (isSimultaneous())
            {
                // In simultaneous play, everyone being done always ends the game turn.
                bLastTurn = true;
            }
            else if (turnStyle().mbTeamSplit)
            {
                int iNext = (int)getPlayerTurn() + 1;
                // Example: 3 players on player 1's turn gives next 2, not last; on player 2 next
                // is 3, which is at least 3, so the turn is last.
                bLastTurn = (iNext >= getNumPlayersInt());
                if (!bLastTurn)
                {
                    loadPlayerTurn((PlayerType)iNext);
                    // The team on turn follows the new player's team.
                    loadTeamTurn(player((PlayerType)iNext).getTeam());
                }
            }
            else
            {
                int iNext = (int)getTeamTurn() + 1;
                // Without team split, the sequence steps by team number in the same way.
                bLastTurn = (iNext >= getNumTeamsInt());
                if (!bLastTurn)
                {
                    loadTeamTurn((TeamType)iNext);
                }
            }

            if (bLastTurn)
            {
                // Tribe units move before the turn number advances.
                AI_moveTribeUnits();

                updateLastData(DirtyType.miTurn, mpCurrentData.miTurn, ref mpLastUpdateData.miTurn);
                // The increment is recorded before it is written, like the other setters.
                mpCurrentData.miTurn++;
                // Tiles are updated before units and players act in the new turn.
                updateTilesTurn();
                foreach (Unit pUnit in getUnits())
                {
                    pUnit.doTurn();
                }

                // The sequence restarts at team 0, and at player 0 under team split.
                loadTeamTurn(0);
                if (turnStyle().mbTeamSplit)
                {
                    loadPlayerTurn(0);
                }

                // Players take their new-turn step before victory is tested.
                for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
                {
                    player(ePlayer).doTurn();
                }
                doVictory();
            }

            // The clock restarts on every advance, whether or not the game turn ended.
            resetTurnTime();

            for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
            {
                // Players not on turn are marked ended, so the next testTurn waits only for those
                // now on turn.
                player(ePlayer).loadTurnEnded(!isCurrentPlayerTurn(ePlayer));
            }
        }

        /// <summary>
        /// Each tile records the turn's owner and first reveals; what a team saw only earlier in
        /// the last turn is no longer visible to it.
        /// </summary>
        protected virtual void updateTilesTurn()
        {
            for (int i = 0; i < getNumTiles(); i++)
            {
                // Boundary tiles give null from tile(), and the null-conditional skips them.
                tile(i)?.updateHistory();
                for (TeamType eTeam = 0; eTeam < getNumTeams(); eTeam++)
                {
                    // Clears the visible-this-turn flag for every team on each playable tile.
                    tile(i)?.setWasVisibleThisTurn(eTeam, false);
                }
            }
        }

        /// <summary>
        /// The game ends when only one team has living players; that team wins.
        /// </summary>
        public virtual void doVictory()
        {
            // Once over, the winner is not reconsidered.
            if (isGameOver())
            {
                return;
            }

            TeamType eAliveTeam = TeamType.NONE;
            for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
            {
                Player pPlayer = player(ePlayer);
                if (pPlayer.isAlive())
                {
                    // Two living players on different teams mean the game goes on; returns at
                    // once.
                    if (eAliveTeam != TeamType.NONE && eAliveTeam != pPlayer.getTeam())
                    {
                        return;
                    }
                    eAliveTeam = pPlayer.getTeam();
                }
            }

            // When more than one team exists, the single living team wins. When nobody is alive,
            // the game ends with winner NONE. With only one team and someone alive, the game does
            // not end.
            if (getNumTeamsInt() > 1 || eAliveTeam == TeamType.NONE)
            {
                // Winner and game-over each record their last value before being written.
                updateLastData(DirtyType.meWinnerTeam, mpCurrentData.meWinnerTeam, ref mpLastUpdateData.meWinnerTeam);
                mpCurrentData.meWinnerTeam = eAliveTeam;
                updateLastData(DirtyType.mbGameOver, mpCurrentData.mbGameOver, ref mpLastUpdateData.mbGameOver);
                mpCurrentData.mbGameOver = true;
            }
        }

        public virtual void doAchievement(AchievementType eAchievement, Player pPlayer)
        {
            // Only human players are sent achievements.
            if (pPlayer != null && pPlayer.isHuman())
            {
                sendUnlockAchievement(pPlayer.getPlayer(), infos().achievement(eAchievement).mzType);
            }
        }

        public virtual int turnsToYears(int iTurns)
        {
            // Example: 5 turns at 2 years per turn gives 10.
            return iTurns * infos().turnScale(mzGameParameters.eTurnScale).miYearsPerTurn;
        }
        public virtual TextVariable turnScaleName(int iTurns)
        {
            InfoTurnScale pInfo = infos().turnScale(mzGameParameters.eTurnScale);
            // Only exactly one turn uses the singular name; 0 and 2 use the plural.
            return HelpText.TEXTVAR_TYPE(iTurns == 1 ? pInfo.mName : pInfo.mNamePlural);
        }
        public virtual TextVariable turnScaleNameShort()
        {
            return HelpText.TEXTVAR_TYPE(infos().turnScale(mzGameParameters.eTurnScale).mNameShort);
        }

        //
        // NETWORK
        //
        public virtual bool canUndo()
        {
            return mbCanUndo;
        }
        public virtual bool canRedo()
        {
            return mbCanRedo;
        }

        protected virtual void resetMemoryStream()
        {
            // Truncates and rewinds so the shared stream can be reused from the start.
            memoryStream.SetLength(0);
            memoryStream.Position = 0;
        }

        protected virtual void clearAllDirty()
        {
            // Clears the game itself and then every object that writeDirty visits, boundary tiles
            // included.
            clearDirty();
            foreach (Player pPlayer in getPlayers())
            {
                // Null player slots are tolerated here.
                pPlayer?.clearDirty();
            }
            foreach (Tribe pTribe in mapTribes.Values)
            {
                pTribe.clearDirty();
            }
            for (int i = 0; i < (mapTiles?.Length ?? 0); i++)
            {
                // Walks the raw tile array, so ring tiles are cleared too.
                mapTiles[i].clearDirty();
            }
            foreach (Unit pUnit in getUnits())
            {
                pUnit.clearDirty();
            }
            foreach (City pCity in getCities())
            {
                pCity.clearDirty();
            }
            foreach (Character pCharacter in getCharacters())
            {
                pCharacter.clearDirty();
            }
        }

        protected virtual void writeHeader(Ixretec.SystemCore.BinaryWriter pWriter, MessageType eMessage)
        {
            // Every section starts with the message type as an int, then a uint written as 0.
            pWriter.Write((int)eMessage);
            pWriter.Write((uint)0);
        }

        /// <summary>
        /// Every object with changed values writes them; with the dirty override on, everything is
        /// written, after the init message a client needs to size its arrays (unless bInitClient is
        /// false, as for a save, which is read into a game already sized).
        /// </summary>
        public virtual byte[] writeDirty(bool bCurrent, bool bInitClient = true)
        {
            using (MemoryStream pStream = new MemoryStream())
            {
                using (Ixretec.SystemCore.BinaryWriter pWriter = new Ixretec.SystemCore.BinaryWriter(pStream, true))
                {
                    // Opens with the override flag so the reader knows whether a full state
                    // follows.
                    writeHeader(pWriter, MessageType.FORCE_DIRTY_ALL);
                    pWriter.Write(IsDirtyOverride);

                    // The size section goes out only with a full write and when the reader needs
                    // to build its arrays.
                    if (IsDirtyOverride && bInitClient)
                    {
                        writeHeader(pWriter, MessageType.INIT_CLIENT);
                        pWriter.Write((int)getNumPlayers());
                        pWriter.Write((int)getNumTeams());
                        pWriter.Write(getWidth());
                        pWriter.Write(getHeight());
                    }

                    // The game's own values are written only when it has any changed.
                    if (isAnyDirty())
                    {
                        writeHeader(pWriter, MessageType.GAME_DIRTY);
                        dirtyValuesIO(pWriter, bCurrent);
                    }
                    // Sections are written in a fixed order: players, tribes, tiles by ID (ring
                    // included), units, characters, cities, and then END.
                    for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
                    {
                        writeDirty(pWriter, MessageType.PLAYER_DIRTY, player(ePlayer), (int)ePlayer, bCurrent);
                    }
                    foreach (KeyValuePair<TribeType, Tribe> pPair in mapTribes)
                    {
                        writeDirty(pWriter, MessageType.TRIBE_DIRTY, pPair.Value, (int)pPair.Key, bCurrent);
                    }
                    for (int i = 0; i < getNumTiles(); i++)
                    {
                        // tileBoundary is used so ring tiles are written as well.
                        writeTile(pWriter, tileBoundary(i), bCurrent);
                    }
                    foreach (Unit pUnit in getUnits())
                    {
                        writeUnit(pWriter, pUnit, bCurrent);
                    }
                    foreach (Character pCharacter in getCharacters())
                    {
                        writeCharacter(pWriter, pCharacter, bCurrent);
                    }
                    foreach (City pCity in getCities())
                    {
                        writeCity(pWriter, pCity, bCurrent);
                    }

                    writeHeader(pWriter, MessageType.END);
                }
                return pStream.ToArray();
            }
        }

        /// <summary>
        /// One object's changed values after its message type and ID; nothing when it is null or
        /// unchanged.
        /// </summary>
        protected virtual void writeDirty(Ixretec.SystemCore.BinaryWriter pWriter, MessageType eType, GameCoreObject pObject, int iID, bool bCurrent)
        {
            // A null or unchanged object writes nothing, so the -1 IDs that callers pass for null
            // never reach the stream.
            if (pObject != null && pObject.isAnyDirty())
            {
                writeHeader(pWriter, eType);
                // The ID follows the header so the reader can find the object.
                pWriter.Write(iID);
                // bCurrent chooses between the current values and the values held at the last
                // send.
                pObject.dirtyValuesIO(pWriter, bCurrent);
            }
        }
        protected virtual void writeTile(Ixretec.SystemCore.BinaryWriter pWriter, Tile pTile, bool bCurrent)
        {
            writeDirty(pWriter, MessageType.TILE_DIRTY, pTile, pTile?.getID() ?? -1, bCurrent);
        }
        protected virtual void writeUnit(Ixretec.SystemCore.BinaryWriter pWriter, Unit pUnit, bool bCurrent)
        {
            writeDirty(pWriter, MessageType.UNIT_DIRTY, pUnit, pUnit?.getID() ?? -1, bCurrent);
        }
        protected virtual void writeCharacter(Ixretec.SystemCore.BinaryWriter pWriter, Character pCharacter, bool bCurrent)
        {
            writeDirty(pWriter, MessageType.CHARACTER_DIRTY, pCharacter, pCharacter?.getID() ?? -1, bCurrent);
        }
        protected virtual void writeCity(Ixretec.SystemCore.BinaryWriter pWriter, City pCity, bool bCurrent)
        {
            writeDirty(pWriter, MessageType.CITY_DIRTY, pCity, pCity?.getID() ?? -1, bCurrent);
        }

        /// <summary>
        /// The full state of a unit and what it stands with (its tile and general), as one message;
        /// bCurrent false writes the values the last send held, for undo.
        /// </summary>
        protected virtual byte[] writeUnitAll(Unit pUnit, Tile pTile, Character pCharacter, bool bOverride, bool bCurrent)
        {
            // The tile and general may be null; writeDirty skips them.
            return writeObjectsAll(bOverride, pWriter =>
            {
                writeUnit(pWriter, pUnit, bCurrent);
                writeTile(pWriter, pTile, bCurrent);
                writeCharacter(pWriter, pCharacter, bCurrent);
            });
        }
        protected virtual byte[] writeCharacterAll(Character pCharacter, Unit pUnit, City pGovernor, City pAgent, bool bOverride, bool bCurrent)
        {
            // Writes the character and the unit and cities tied to it, any of which may be null.
            return writeObjectsAll(bOverride, pWriter =>
            {
                writeCharacter(pWriter, pCharacter, bCurrent);
                writeUnit(pWriter, pUnit, bCurrent);
                writeCity(pWriter, pGovernor, bCurrent);
                writeCity(pWriter, pAgent, bCurrent);
            });
        }
        /// <summary>
        /// The list arguments must not be null: both are iterated directly.
        /// </summary>
        protected virtual byte[] writeCityAll(City pCity, Player pPlayer, Tribe pTribe, Character pGovernor, List<int> aiAgentIDs, List<int> aiTerritory, bool bOverride, bool bCurrent)
        {
            return writeObjectsAll(bOverride, pWriter =>
            {
                writeCity(pWriter, pCity, bCurrent);
                // A null player or tribe gives a NONE ID, but writeDirty skips null objects
                // anyway.
                writeDirty(pWriter, MessageType.PLAYER_DIRTY, pPlayer, (int)(pPlayer?.getPlayer() ?? PlayerType.NONE), bCurrent);
                writeDirty(pWriter, MessageType.TRIBE_DIRTY, pTribe, (int)(pTribe?.getTribe() ?? TribeType.NONE), bCurrent);
                writeCharacter(pWriter, pGovernor, bCurrent);
                foreach (int iAgentID in aiAgentIDs)
                {
                    writeCharacter(pWriter, character(iAgentID), bCurrent);
                }
                foreach (int iTileID in aiTerritory)
                {
                    writeTile(pWriter, tileBoundary(iTileID), bCurrent);
                }
            });
        }
        protected virtual byte[] writeObjectsAll(bool bOverride, Action<Ixretec.SystemCore.BinaryWriter> pWrite)
        {
            // The previous override is kept and restored in the finally block, even if a write
            // throws.
            bool bOldOverride = IsDirtyOverride;
            IsDirtyOverride = bOverride;
            try
            {
                using (MemoryStream pStream = new MemoryStream())
                {
                    using (Ixretec.SystemCore.BinaryWriter pWriter = new Ixretec.SystemCore.BinaryWriter(pStream, true))
                    {
                        writeHeader(pWriter, MessageType.FORCE_DIRTY_ALL);
                        // The stream opens with the requested override.
                        pWriter.Write(bOverride);
                        pWrite(pWriter);
                        // It closes with the override set false, so a reader ends in normal dirty
                        // mode.
                        writeHeader(pWriter, MessageType.FORCE_DIRTY_ALL);
                        pWriter.Write(false);
                        writeHeader(pWriter, MessageType.END);
                    }
                    return pStream.ToArray();
                }
            }
            finally
            {
                IsDirtyOverride = bOldOverride;
            }
        }

        /// <summary>
        /// Sends what changed since the last send, and starts a new change set.
        /// </summary>
        protected virtual void sendDirtyGame()
        {
            // Both images are written before clearAllDirty. Clearing first would leave both empty.
            // aData holds the new values and aOldData the values from the last send.
            byte[] aData = writeDirty(true);
            byte[] aOldData = writeDirty(false);
            clearAllDirty();
            // Queued only; takeMessagesToClients hands them out.
            sendToClients(aData);
            // The replay keeps old and new data together, tagged with the current turn.
            addReplayMessage(getTurn(), aData, aOldData, false);
        }
        protected virtual void sendToClients(byte[] aData)
        {
            maMessagesToClients.Add(aData);
        }
        /// <summary>
        /// The messages sent since the last call, for the host to pass on to its clients.
        /// </summary>
        public virtual List<byte[]> takeMessagesToClients()
        {
            // Copies and then clears, so each queued message is returned once.
            List<byte[]> aMessages = new List<byte[]>(maMessagesToClients);
            maMessagesToClients.Clear();
            return aMessages;
        }
        protected virtual void addReplayMessage(int iTurn, byte[] aNewData, byte[] aOldData, bool bUndo)
        {
            // bUndo is stored as given; sendDirtyGame always passes false.
            maReplayMessages.Add(new ReplayMessage() { miTurn = iTurn, maNewData = aNewData, maOldData = aOldData, mbUndo = bUndo });
        }
        protected virtual void doNetwork()
        {
            // Each network step sends the current change set.
            sendDirtyGame();
        }

        protected virtual void sendUpdate(UpdateData pUpdate)
        {
            using (MemoryStream pStream = new MemoryStream())
            {
                using (Ixretec.SystemCore.BinaryWriter pWriter = new Ixretec.SystemCore.BinaryWriter(pStream, true))
                {
                    // The update body follows the header.
                    writeHeader(pWriter, MessageType.UPDATE);
                    pWriter.Flush();
                    new BinaryFormatter().Serialize(pStream, pUpdate);
                    writeHeader(pWriter, MessageType.END);
                }
                sendToClients(pStream.ToArray());
            }
        }
        public virtual void sendTileText(string zText, int iTileID, TeamType eTeam)
        {
            sendUpdate(new UpdateData(UpdateType.TILE_TEXT) { mzText = zText, miTileID = iTileID, meTeam = eTeam });
        }
        protected virtual void sendExit()
        {
            sendUpdate(new UpdateData(UpdateType.EXIT));
        }
        protected virtual void sendPlayerConnectionStatus(PlayerType ePlayer)
        {
            using (MemoryStream pStream = new MemoryStream())
            {
                using (Ixretec.SystemCore.BinaryWriter pWriter = new Ixretec.SystemCore.BinaryWriter(pStream, true))
                {
                    writeHeader(pWriter, MessageType.PLAYER_CONNECTION);
                    pWriter.Write((int)ePlayer);
                    // Without a ServerNetwork the player is reported as connected.
                    pWriter.Write(ServerNetwork?.isPlayerConnected(ePlayer) ?? true);
                    writeHeader(pWriter, MessageType.END);
                }
                sendToClients(pStream.ToArray());
            }
        }
        public virtual void sendUnlockAchievement(PlayerType ePlayer, string zAchievement)
        {
            using (MemoryStream pStream = new MemoryStream())
            {
                using (Ixretec.SystemCore.BinaryWriter pWriter = new Ixretec.SystemCore.BinaryWriter(pStream, true))
                {
                    writeHeader(pWriter, MessageType.UNLOCK_ACHIEVEMENT);
                    // The player number comes before the achievement string.
                    pWriter.Write((int)ePlayer);
                    pWriter.Write(zAchievement);
                    writeHeader(pWriter, MessageType.END);
                }
                sendToClients(pStream.ToArray());
            }
        }

        /// <summary>
        /// Reads one message stream into this (client) game, yielding the camera updates it
        /// asks for.
        /// </summary>
        public virtual IEnumerator<ICameraUpdate> handleMessageClient(byte[] aData, bool bUndoRedo, bool bShowUpdates, bool bDetectMoves, bool bDebug)
        {
            // An iterator: nothing is read until the caller enumerates. The stream is disposed
            // when enumeration ends or the enumerator is disposed.
            using (MemoryStream pStream = new MemoryStream(aData))
            {
                foreach (ICameraUpdate pUpdate in readMessages(pStream, bUndoRedo, bShowUpdates, bDetectMoves, false, bDebug))
                {
                    yield return pUpdate;
                }
            }
        }
        public virtual void handleMessageServer(byte[] aData)
        {
            using (MemoryStream pStream = new MemoryStream(aData))
            {
                // The loop body is empty because the loop exists only to run every message through
                // readMessages. Only the fifth flag is true, which marks the server path.
                foreach (ICameraUpdate pUpdate in readMessages(pStream, false, false, false, true, false))
                {
                }
            }
        }

        protected virtual ICameraUpdate handleUpdate(UpdateData pUpdate)
        {
            switch (pUpdate.meType)
            {
                case UpdateType.TILE_TEXT:
                    // Only the team the client shows gets the camera move.
                    if (manager() != null && manager().getActiveTeam() == pUpdate.meTeam)
                    {
                        Tile pTile = tileBoundary(pUpdate.miTileID);
                        if (pTile != null)
                        {
                            // Moves the camera to the tile with no sound; any other update type
                            // returns null.
                            return new LookAtSoundUpdate(pTile.getWorldPosition(), null, manager().Interfaces?.Camera, null, 0, false);
                        }
                    }
                    break;

                case UpdateType.EXIT:
                    // Without an app nothing happens.
                    App?.ExitToMenu();
                    break;
            }
            return null;
        }

        /// <summary>
        /// Compares this game with another field by field; a difference throws
        /// GameCoreObjectCompareException.
        /// </summary>
        protected virtual void tryReflectionEqualityCheck(Game pOtherGame)
        {
            // The game's own fields come first, then tiles by ID (ring included), players, units,
            // cities and characters.
            compareTo(pOtherGame);
            for (int i = 0; i < getNumTiles(); i++)
            {
                tileBoundary(i).compareTo(pOtherGame.tileBoundary(i));
            }
            for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
            {
                player(ePlayer).compareTo(pOtherGame.player(ePlayer));
            }
            // Walks this game's dictionaries, so an object that exists only in the other game is
            // never visited. One missing there is passed on as null.
            foreach (Unit pUnit in getUnits())
            {
                pUnit.compareTo(pOtherGame.unit(pUnit.getID()));
            }
            foreach (City pCity in getCities())
            {
                pCity.compareTo(pOtherGame.city(pCity.getID()));
            }
            foreach (Character pCharacter in getCharacters())
            {
                pCharacter.compareTo(pOtherGame.character(pCharacter.getID()));
            }
        }

        //
        // SAVES
        //
        protected virtual string getMapSavePath()
        {
            // Without an app the folder is empty and the path is just the file name.
            return Path.Combine(App?.AutoSavesFolder ?? "", "Map.xml");
        }
        protected virtual string getStartAutoSavePath()
        {
            return Path.Combine(App?.AutoSavesFolder ?? "", "Start.xml");
        }
        protected virtual string getDisconnectedSavePath(PlayerType ePlayer)
        {
            // Example: player 2 gives "Disconnected2.xml".
            return Path.Combine(App?.MPAutoSavesFolder ?? "", "Disconnected" + ((int)ePlayer).ToString() + ".xml");
        }

        /// <summary>
        /// Writes the map and, unless bMapOnly, the game: parameters, turn, random seed, next IDs,
        /// every object's state and the units' AI, all of which readGameXML restores.
        /// </summary>
        public virtual void writeXML(XmlWriter pWriter, bool bMapOnly)
        {
            pWriter.WriteStartElement("Root");
            // The root attributes carry the map size and settings that initFromMapFile reads back.
            pWriter.WriteAttributeString("MapWidth", getWidth().ToString());
            pWriter.WriteAttributeString("MapHeight", getHeight().ToString());
            pWriter.WriteAttributeString("MinCitySiteDistance", getMinCitySiteDistance().ToString());
            pWriter.WriteAttributeString("MapEdgesSafe", isMapEdgesRaidSafe().ToString());

            for (int i = 0; i < getNumTiles(); i++)
            {
                // Every tile, ring included, is written in ID order, which is the order
                // initFromMapFile reads them back in.
                tileBoundary(i).writeXML(pWriter);
            }

            if (!bMapOnly)
            {
                pWriter.WriteStartElement("Game");
                mzGameParameters.writeGameXML(pWriter, infos());
                pWriter.WriteElementString("Turn", getTurn().ToString());
                pWriter.WriteElementString("FirstSeed", getFirstSeed().ToString());
                // The current seed is saved alongside the first seed so the random stream resumes
                // where it stood.
                pWriter.WriteElementString("Seed", mpRandom.GetSeed().ToString());
                pWriter.WriteElementString("NextUnitID", miNextUnitID.ToString());
                pWriter.WriteElementString("NextCityID", miNextCityID.ToString());
                pWriter.WriteElementString("NextCharacterID", miNextCharacterID.ToString());

                // Every object's synced state as the server streams it, then each unit's and player's AI.
                IsDirtyOverride = true;
                // With the override on, every value is written. bInitClient false leaves out the
                // size section, since a loading game already has its map. The override is set
                // false afterwards instead of being restored to an earlier value.
                pWriter.WriteElementString("State", Convert.ToBase64String(writeDirty(true, false)));
                IsDirtyOverride = false;
                foreach (Unit pUnit in getUnits())
                {
                    pWriter.WriteStartElement("UnitAI");
                    pWriter.WriteAttributeString("ID", pUnit.getID().ToString());
                    // Each unit's AI writes inside its own element, keyed by unit ID.
                    pUnit.AI.writeGameXML(pWriter);
                    pWriter.WriteEndElement();
                }
                for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
                {
                    pWriter.WriteStartElement("PlayerAI");
                    pWriter.WriteAttributeString("ID", ((int)ePlayer).ToString());
                    player(ePlayer).AI.writeGameXML(pWriter);
                    pWriter.WriteEndElement();
                }
                pWriter.WriteEndElement();
            }

            pWriter.WriteEndElement();
        }

        /// <summary>
        /// Builds the map of a save: the size from the root, then each tile from its node.
        /// </summary>
        protected virtual bool initFromMapFile(GameParameters pGameParams, XmlNode pRoot, bool bMapOnly)
        {
            // Parameters are initialised first; a failure stops the load.
            if (!init(pGameParams))
            {
                return false;
            }

            int iWidth = XmlUtilities.GetIntAttribute(pRoot, "MapWidth", 0);
            int iHeight = XmlUtilities.GetIntAttribute(pRoot, "MapHeight", 0);
            // A missing or non-positive size fails the load; 0 is the default.
            if (iWidth <= 0 || iHeight <= 0)
            {
                return false;
            }

            initMap(iWidth, iHeight, XmlUtilities.GetIntAttribute(pRoot, "MinCitySiteDistance", 0), XmlUtilities.GetBoolAttribute(pRoot, "MapEdgesSafe", false));

            XmlNodeList pTileNodes = pRoot.SelectNodes("Tile");
            // Tile nodes are matched to IDs by position. Extra nodes are ignored, and tiles beyond
            // the nodes keep their initial state.
            for (int i = 0; i < pTileNodes.Count && i < getNumTiles(); i++)
            {
                tileBoundary(i).readXML(pTileNodes[i]);
            }

            // Areas are built only after every tile is read.
            buildAreas();
            return true;
        }

        protected virtual void readGameXML(XmlNode pRoot)
        {
            XmlNode pGameNode = pRoot.SelectSingleNode("Game");
            // A map-only save has no Game element, and nothing more is read.
            if (pGameNode == null)
            {
                return;
            }

            int iTurn;
            // An unparsable or missing turn leaves the current turn unchanged.
            if (int.TryParse(pGameNode.SelectSingleNode("Turn")?.InnerText, out iTurn))
            {
                updateLastData(DirtyType.miTurn, mpCurrentData.miTurn, ref mpLastUpdateData.miTurn);
                mpCurrentData.miTurn = iTurn;
            }

            // Players are created before the state is applied, so its player sections find their
            // objects.
            initPlayers();
            setupNewPlayers();

            XmlNode pState = pGameNode.SelectSingleNode("State");
            if (pState != null)
            {
                // The saved stream goes through the server path, which fills every object.
                handleMessageServer(Convert.FromBase64String(pState.InnerText));
                // Override is set false after the stream, matching how writeXML wrapped it.
                IsDirtyOverride = false;
            }
            // AI data comes after the state so the units and players exist. Unknown IDs are
            // skipped.
            foreach (XmlNode pNode in pGameNode.SelectNodes("UnitAI"))
            {
                unit(XmlUtilities.GetIntAttribute(pNode, "ID", -1))?.AI.readGameXML(pNode);
            }
            foreach (XmlNode pNode in pGameNode.SelectNodes("PlayerAI"))
            {
                player((PlayerType)XmlUtilities.GetIntAttribute(pNode, "ID", -1))?.AI.readGameXML(pNode);
            }
            // A missing Seed element falls back to the first seed; a present but malformed value
            // makes ulong.Parse throw.
            mpRandom.SetSeed(ulong.Parse(pGameNode.SelectSingleNode("Seed")?.InnerText ?? getFirstSeed().ToString()));
            // TryParse sets the out field to 0 on failure. Example: a missing NextUnitID makes the
            // next unit ID 0.
            int.TryParse(pGameNode.SelectSingleNode("NextUnitID")?.InnerText, out miNextUnitID);
            int.TryParse(pGameNode.SelectSingleNode("NextCityID")?.InnerText, out miNextCityID);
            int.TryParse(pGameNode.SelectSingleNode("NextCharacterID")?.InnerText, out miNextCharacterID);
        }

        /// <summary>
        /// A game read from a save document (the consistency check's second copy).
        /// </summary>
        public virtual void createFromXML(XmlNode pRoot)
        {
            GameParameters pGameParams = new GameParameters();
            // When parameters cannot be read from the document, the game's own parameters are used
            // if present.
            if (!pGameParams.readGameXML(pRoot, infos()))
            {
                pGameParams = mzGameParameters ?? pGameParams;
            }
            // Passes null as the middle argument and the whole document as the root.
            initFromSaveFile(pGameParams, null, pRoot);
        }
    }

    /// <summary>
    /// The game server's view of its connections, handed in by the host that runs the server.
    /// </summary>
    public interface IServerNetwork
    {
        /// <summary>
        /// true when the player's connection is present on the server.
        /// </summary>
        bool isPlayerConnected(PlayerType ePlayer);
    }

    /// <summary>
    /// A one-off event sent to clients inside an UPDATE message (tile text, sounds, exit).
    /// </summary>
    [Serializable]
    public class UpdateData
    {
        /// <summary>
        /// The kind of update, given at construction and chosen by handleUpdate's switch.
        /// </summary>
        public UpdateType meType;
        public string mzText;
        /// <summary>
        /// -1 and NONE mark no tile and no team for updates that do not use them.
        /// </summary>
        public int miTileID = -1;
        public TeamType meTeam = TeamType.NONE;

        public UpdateData(UpdateType eType)
        {
            meType = eType;
        }
    }
}
