/*
 * Sets up, starts and runs a game session, on the server and on clients. New games go through
 * initFromMapScript: init, setupNew, map building, buildAreas, then initPlayers and
 * setupNewPlayers, then finishMapPlacement. Save or map files go through initFromSaveFile, which
 * merges the incoming player slots into the saved ones before loading. start then calls postStart
 * and player start-up, and updateServer runs every frame after that. Most state is shared through
 * fields: mzGameParameters is the same object as the caller's parameters, mpCurrentData marks
 * initialization, and mzQueuedSave is written only by the next updateServer call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using WelmeZa.ClientCore;
using System.Xml;
using Ixretec.SystemCore;
using WelmeZa.AppCore;
using UnityEngine;                     // For Color, Quaternion, Debug libraries, among others

namespace WelmeZa.GameCore
{
    public partial class Game : GameCoreObject
    {
        /// <summary>
        /// Returns false for a null root or unreadable game settings. A root with a "Game" node is
        /// a full save; without one it is treated as a map-only file that still needs new-game
        /// setup and player placement.
        /// </summary>
        public virtual bool initFromSaveFile(GameParameters pGameParams, MapBuilder mapBuilder, XmlNode pRoot)
        {
            using (new UnityProfileScope("Game.initFromSaveFile"))
            {
                if (pRoot == null)
                {
                    return false;
                }
                bool hasGameTag = pRoot.SelectSingleNode("Game") != null;
                // Load Game Section
                if (hasGameTag)
                {
                    GameParameters readGameParams = new GameParameters();
                    // Saved settings are parsed into a separate object. Only the map class, size
                    // and map options are copied across at once, because the player list still has
                    // to be merged with the caller's players.
                    if (!readGameParams.readGameXML(pRoot, infos()))
                    {
                        return false;
                    }
                    pGameParams.eRandomMapClass = readGameParams.eRandomMapClass;
                    pGameParams.eMapSize = readGameParams.eMapSize;
                    pGameParams.mapMapMultiOptions = readGameParams.mapMapMultiOptions;
                    pGameParams.mapMapSingleOptions = readGameParams.mapMapSingleOptions;

                    // Check that all assigned nations are in pGameParams, if not, assign them randomly
                    List<int> randomNationIndices = new List<int>();
                    // Each saved slot with an assigned nation takes the first incoming player of
                    // that nation and keeps the saved Team. The incoming entry is removed so it
                    // cannot match a second slot. Removing at j is safe only because of the break
                    // that follows. Unmatched slot indices are collected for the random fill
                    // below.
                    for (int i = 0; i < readGameParams.lPlayerParameters.Count; i++)
                    {
                        PlayerParameters readPlayerParams = readGameParams.lPlayerParameters[i];
                        bool foundPlayer = false;
                        for (int j = 0; j < pGameParams.lPlayerParameters.Count; j++)
                        {
                            PlayerParameters playerParams = pGameParams.lPlayerParameters[j];
                            if (readPlayerParams.IsAssignedNation(infos()) && readPlayerParams.Nation == playerParams.Nation)
                            {
                                playerParams.Team = readPlayerParams.Team;
                                readGameParams.lPlayerParameters[i] = playerParams;
                                pGameParams.lPlayerParameters.RemoveAt(j);
                                foundPlayer = true;
                                break;
                            }
                        }
                        if (!foundPlayer)
                        {
                            randomNationIndices.Add(i);
                        }
                    }
                    // The shuffle is seeded with the first seed, so the same seed gives the same
                    // slot order.
                    randomNationIndices.Shuffle(pGameParams.ulFirstSeed);
                    // Walking backwards lets RemoveAt(i) drop finished slots without skipping any.
                    // Each remaining slot, last shuffled first, takes the first human still in the
                    // incoming list, with the saved nation and team. Once no humans remain, the
                    // inner loop finds nothing and those slots wait for the next pass.
                    for (int i = randomNationIndices.Count - 1; i >= 0; --i)
                    {
                        int nationIndex = randomNationIndices[i];
                        PlayerParameters readPlayerParams = readGameParams.lPlayerParameters[nationIndex];
                        for (int j = 0; j < pGameParams.lPlayerParameters.Count; j++)
                        {
                            PlayerParameters playerParams = pGameParams.lPlayerParameters[j];
                            if (playerParams.IsHuman())
                            {
                                playerParams.Team = readPlayerParams.Team;
                                playerParams.Nation = readPlayerParams.Nation;
                                readGameParams.lPlayerParameters[nationIndex] = playerParams;
                                pGameParams.lPlayerParameters.RemoveAt(j);
                                randomNationIndices.RemoveAt(i);
                                break;
                            }
                        }
                    }
                    // Slots left over are filled from the end of the remaining incoming list. For
                    // example, with two unmatched slots and one human and two AI players left: the
                    // human fills one slot in the pass above, and the last AI entry fills the
                    // other. If the incoming list runs out, a slot keeps its saved parameters.
                    for (int i = randomNationIndices.Count - 1; i >= 0; --i)
                    {
                        int nationIndex = randomNationIndices[i];
                        PlayerParameters readPlayerParams = readGameParams.lPlayerParameters[nationIndex];
                        if (pGameParams.lPlayerParameters.Count > 0)
                        {
                            PlayerParameters playerParams = pGameParams.lPlayerParameters.Last();
                            playerParams.Team = readPlayerParams.Team;
                            playerParams.Nation = readPlayerParams.Nation;
                            readGameParams.lPlayerParameters[nationIndex] = playerParams;
                            pGameParams.lPlayerParameters.RemoveLast();
                        }
                    }
                    // The merged list keeps the saved slot order. Any incoming entries that were
                    // never placed are dropped here.
                    pGameParams.lPlayerParameters = readGameParams.lPlayerParameters;
                    pGameParams.setVictoryEnabled = readGameParams.setVictoryEnabled;
                }

                using (new GameInitializingScope(this))
                {
                    // The last argument tells the map loader whether this is a map-only file.
                    if (!initFromMapFile(pGameParams, pRoot, !hasGameTag))
                    {
                        return false;
                    }
                    // Do not set up players, because of random nation setup issues, populate the setup screen with setup settings instead
                    if (!hasGameTag)
                    {
                        // Only map-only files need a fresh family, diplomacy and yield setup plus
                        // nation assignment. A full save restores these through readGameXML below.
                        setupNew();
                        setupNewPlayers();
                    }
                }

                // New/Load Game
                if (hasGameTag)
                {
                    using (new GameInitializingScope(this))
                    {
                        // Saved state is read after the map is loaded, inside its own initializing
                        // scope.
                        readGameXML(pRoot);
                    }
                    // This runs after readGameXML, so AI control follows isHuman even when the
                    // slot merge above put a human into a slot that was AI in the save.
                    for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
                    {
                        // if you are AI, you are AI
                        player(ePlayer).setAIControlled(!player(ePlayer).isHuman());
                    }
                    postStart();
                }
                else
                {
                    using (new GameInitializingScope(this))
                    {
                        // A map-only file has no saved players, so players are placed on the map
                        // here, as for a new game.
                        finishMapPlacement(mapBuilder);
                    }
                }

                // Clears the dirty flags raised while loading, including the FIRST flag that
                // setupNew sets.
                clearAllDirty();
                return true;
            }
        }

        /// <summary>
        /// Returns false if init rejects the parameters, the map script cannot be assigned, or the
        /// map cannot be built. Players are created only after the map and its areas exist, and are
        /// placed last.
        /// </summary>
        public virtual bool initFromMapScript(GameParameters pGameParams, MapBuilder pMapBuilder)
        {
            using (new UnityProfileScope("Game.initFromMapScript"))
            {
                // setup pieces
                if (!init(pGameParams))
                {
                    return false;
                }

                // setup game
                setupNew();

                // setup random maps
                if (pGameParams.IsRandomMap(infos()))
                {
                    // error check
                    pGameParams.eRandomMapClass = GetRandomMapClass();
                    // init stored pGameParams as mzGameParameters, so the option writes below
                    // change the caller's object too.
                    InfoMapClass infoClass = infos().mapClass(pGameParams.eRandomMapClass);

                    // Apply Map-Class Defaults
                    mzGameParameters.mapMapSingleOptions.Clear();
                    foreach (MapOptionsSingleType eOptionSingle in infoClass.maeCustomOptionsSingle)
                    {
                        InfoMapOptionsSingle infoOption = infos().mapOptionsSingle(eOptionSingle);

                        // Every single option the class lists gets an entry. It is 1 only when it
                        // is valid for the current single- or multiplayer mode and on by default;
                        // otherwise it is 0.
                        if ((isMultiplayer() ? infoOption.mbMultiPlayerValid : infoOption.mbSinglePlayerValid) && infoOption.mbDefault)
                        {
                            mzGameParameters.mapMapSingleOptions[eOptionSingle] = 1;
                        }
                        else
                        {
                            mzGameParameters.mapMapSingleOptions[eOptionSingle] = 0;
                        }
                    }

                    mzGameParameters.mapMapMultiOptions.Clear();
                    foreach (MapOptionsMultiType eOptionMulti in infoClass.maeCustomOptionsMulti)
                    {
                        InfoMapOptionsMulti infoOption = infos().mapOptionsMulti(eOptionMulti);

                        // Multi options invalid for the current mode get no entry at all, unlike
                        // single options, which are stored as 0.
                        if (isMultiplayer() ? infoOption.mbMultiPlayerValid : infoOption.mbSinglePlayerValid)
                        {
                            mzGameParameters.mapMapMultiOptions.Add(eOptionMulti, infoOption.meDefault);
                        }
                    }
                }
                else
                {
                    // Non-random maps drop any map class left in the parameters.
                    pGameParams.eRandomMapClass = MapClassType.NONE;
                }

                // A script is assigned only when the builder has none and the game has a map
                // class. A failed assignment is logged and aborts setup.
                if (!pMapBuilder.HasMapScript())
                {
                    if (getMapClass() != MapClassType.NONE)
                    {
                        MapParameters parameters = new MapParameters(pGameParams, infos());
                        if (!pMapBuilder.assignMapScript(mapClass().mzScriptType, ref parameters, infos()))
                        {
                            Debug.LogError("[Game] Failed to assign map (" + mapClass().mzScriptType + ").");
                            return false;
                        }
                    }
                }

                // place map
                if (!pMapBuilder.buildMap(this))
                {
                    return false;
                }

                // Build Areas
                buildAreas();

                // Save the Map-Only File
                if (getGameMode() != GameModeType.PLAY_BY_CLOUD)
                {
                    // The map-only save is written before any player exists, except in
                    // play-by-cloud mode. The null-conditional skips it when App is null.
                    App?.SaveGame(new SaveParameters() { path = getMapSavePath(), mapOnly = true, replay = false, compress = false, savePath = false }, this, null);
                }
                // setup players
                initPlayers();
                // initPlayers must come first: setupNewPlayers calls loadNation on the Player
                // objects it creates.
                setupNewPlayers();

                // The no-fog option reveals the whole map before players are placed.
                if (isGameOption(infos().Globals.GAMEOPTION_NO_FOG_OF_WAR))
                {
                    makeFullyRevealedMap(true);
                }

                // place players
                finishMapPlacement(pMapBuilder);

                return true;
            }
        }

        public virtual GameParameters getGameParameters()
        {
            return mzGameParameters;
        }

        // new game
        protected virtual void setupNew()
        {
            // For each nation, gives each of its families a family class. ownedFamilyClasses is
            // per nation, so under the randomize option two families of one nation never draw the
            // same class unless every class is taken.
            for (NationType eNation = 0; eNation < infos().nationsNum(); eNation++)
            {
                SetList<FamilyClassType> ownedFamilyClasses = new SetList<FamilyClassType>();

                // Each nation's generator is rebuilt from the first seed, so in the two-player
                // competitive case every nation replays the same draw sequence.
                Ixretec.SystemCore.Random nationRandom = new Ixretec.SystemCore.Random(getFirstSeed());

                for (FamilyType eFamily = 0; eFamily < infos().familiesNum(); eFamily++)
                {
                    if (infos().family(eFamily).mabNation[(sbyte)eNation])
                    {
                        FamilyClassType eBestFamilyClass = FamilyClassType.NONE;
                        if (isGameOption(infos().Globals.GAMEOPTION_RANDOMIZE_FAMILIES))
                        {
                            int bestValue = 0;

                            for (FamilyClassType eFamilyClass = 0; eFamilyClass < infos().familyClassesNum(); eFamilyClass++)
                            {
                                if (!ownedFamilyClasses.Contains(eFamilyClass))
                                {
                                    // Scores start at 1 and bestValue at 0, so the first unowned
                                    // class always wins at least once. The strict comparison keeps
                                    // the earlier class on a tie.
                                    int candidateValue = 1;

                                    if (isMultiCompetitive() && getNumPlayersInt() == 2)
                                    {
                                        candidateValue += nationRandom.Next(1000);
                                    }
                                    else
                                    {
                                        candidateValue += randomNext(1000);
                                    }

                                    if (candidateValue > bestValue)
                                    {
                                        eBestFamilyClass = eFamilyClass;
                                        bestValue = candidateValue;
                                    }
                                }
                            }
                        }

                        // Reached when the option is off or every class is already owned. The
                        // family then gets its own default class, which may repeat one already
                        // used.
                        if (eBestFamilyClass == FamilyClassType.NONE)
                        {
                            eBestFamilyClass = infos().family(eFamily).meFamilyClass;
                        }

                        loadFamilyClass(eFamily, eBestFamilyClass);

                        ownedFamilyClasses.Add(eBestFamilyClass);
                    }
                }
            }

            for (TeamType eTeam = 0; eTeam < getNumTeams(); eTeam++)
            {
                for (TeamType eTeam2 = 0; eTeam2 < getNumTeams(); eTeam2++)
                {
                    // Same team gets TEAM diplomacy. Different teams get WAR only when there are
                    // no characters and exactly two teams, otherwise TRUCE. For example, two teams
                    // without characters start at war, and three teams start at truce.
                    loadTeamDiplomacy(eTeam, eTeam2, (eTeam == eTeam2 ? infos().Globals.TEAM_DIPLOMACY : (!(isCharacters() || getNumTeamsInt() != 2) ? infos().Globals.WAR_DIPLOMACY : infos().Globals.TRUCE_DIPLOMACY)));
                }
                for (TribeType eTribe = 0; eTribe < infos().tribesNum(); eTribe++)
                {
                    // Each tribe starts every team at the tribe's own default diplomacy.
                    loadTribeDiplomacy(eTribe, eTeam, infos().tribe(eTribe).meDiplomacy);
                }
            }

            for (YieldType eYield = 0; eYield < infos().yieldsNum(); eYield++)
            {
                // For example, a yield with miPrice 5 gets 5 * 10 * 1000 = 50000. The current
                // price and the turn price start equal.
                int iYieldPrice = (infos().yield(eYield).miPrice * 10) * 1000;
                setYieldPrice(eYield, iYieldPrice);
                setYieldPriceTurn(eYield, iYieldPrice);
            }

            // dirty
            makeDirty(DirtyType.FIRST);

            modSettings().ModEntryPoint.OnPreGameServer();
        }

        // CLIENT AND SERVER

        public virtual bool isInitialized()
        {
            // True once init or initClientValues has created the network data.
            return (mpCurrentData != null);
        }

        // shared client/server init
        protected virtual bool init(GameParameters pGameParams)
        {
            // Rejects a second call, zero players, and any team index from 0 to NumTeams-1 with no
            // player on it. Each rejection asserts and returns false before more state is built.
            using (new UnityProfileScope("Game.init"))
            {
                if (isInitialized())
                {
                    IxretecAssert.Assert(false, "Game.init called more than once");
                    return false;
                }

                if (pGameParams.NumPlayers == 0)
                {
                    IxretecAssert.Assert(false, "Game.init: need at least one player");
                    return false;
                }

                mzGameParameters = pGameParams;

                meNumPlayers = pGameParams.NumPlayers;
                meNumTeams = pGameParams.NumTeams;

                for (TeamType i = 0; i < meNumTeams; ++i)
                {
                    bool found = false;
                    foreach (PlayerParameters playerParameters in pGameParams.lPlayerParameters)
                    {
                        if (playerParameters.Team == i)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        IxretecAssert.Assert(false, "Game.init: no player on Team " + ((int)i).ToString());
                        return false;
                    }
                }

                int numHumans = 0;
                foreach (PlayerParameters playerParameters2 in pGameParams.lPlayerParameters)
                {
                    if (playerParameters2.IsHuman())
                    {
                        numHumans++;
                    }
                }

                // Counts only humans: one human with three AI players is not multiplayer.
                mbMultiplayer = (numHumans > 1);

                // Create Network Data after we know team count
                mpCurrentData = createNetworkData(pGameParams.NumTeams, pGameParams.eGameMode);
                mpLastUpdateData = createNetworkData(pGameParams.NumTeams, pGameParams.eGameMode);

                // The game's generator is seeded from ulFirstSeed, so the same seed can repeat the
                // same draws.
                mpRandom = new Ixretec.SystemCore.Random(pGameParams.ulFirstSeed);

                mLastUpdate = DateTime.Now;

                // have to make these before loading anything, because there are probably structures in these arrays needed at load time
                mapPlayers = new Player[getNumPlayersInt()];
                // The player array is only allocated here; initPlayers fills it. Tribes are
                // created now.
                for (TribeType i = 0; i < infos().tribesNum(); ++i)
                {
                    Tribe p = modSettings().Factory.CreateTribe();
                    p.init(this, i, false);
                    mapTribes[i] = p;
                }
            }
            return true;
        }

        // Initializes the map

        public virtual void initMap(int iWidth, int iHeight, int iMinCitySiteDistance, bool bMapEdgesSafe)
        {
            // Stores the dimensions before the tiles are created, because getNumTiles sizes the
            // array. Tiles receive the player and team counts that init stored.
            miWidth = iWidth;
            miHeight = iHeight;
            miMinCitySiteDistance = iMinCitySiteDistance;
            mbMapEdgesRaidSafe = bMapEdgesSafe;

            mapTiles = new Tile[getNumTiles()];
            for (int i = 0; i < getNumTiles(); ++i)
            {
                Tile p = modSettings().Factory.CreateTile();
                p.init(this, i, getNumPlayers(), getNumTeams());
                mapTiles[i] = p;
            }
        }

        /// <summary>
        /// nationsUsed starts as each parameter slot's requested nation, so parameter order must
        /// match PlayerType order.
        /// </summary>
        protected virtual void setupNewPlayers()
        {
            using (new UnityProfileScope("Game.setupNewPlayers"))
            {
                using (var nationsUsedList = CollectionCache.GetListScoped<int>())
                {
                    List<int> nationsUsed = nationsUsedList.Value;
                    int playerIndex;
                    for (playerIndex = 0; playerIndex < mzGameParameters.lPlayerParameters.Count; playerIndex++)
                    {
                        nationsUsed.Add((int)mzGameParameters.lPlayerParameters[playerIndex].Nation);
                    }
                    using (var listScoped = CollectionCache.GetListScoped<int>())
                    {
                        List<int> nations = listScoped.Value;
                        for (NationType eNation = 0; eNation < infos().nationsNum(); eNation++)
                        {
                            // The pool holds only nations that are enabled and whose required
                            // content is owned.
                            if (!infos().nation(eNation).mbDisabled && App.CheckContentOwnership(infos().nation(eNation).meGameContentRequired))
                            {
                                nations.Add((int)eNation);
                            }
                        }
                        nations.Shuffle(nextSeed());
                        for (playerIndex = 0; playerIndex < nationsUsed.Count; playerIndex++)
                        {
                            // A random-nation slot takes the first shuffled candidate that
                            // IsValidNationForIndex accepts, and the pool is then reshuffled. If
                            // no candidate passes, the slot keeps its requested value.
                            if (mzGameParameters.lPlayerParameters[playerIndex].IsRandomNation(infos()))
                            {
                                // Try every nation until we find one that works.
                                foreach (int candidate in nations)
                                {
                                    if (IsValidNationForIndex((NationType)candidate, playerIndex, nationsUsed))
                                    {
                                        nationsUsed[playerIndex] = candidate;
                                        nations.Shuffle(nextSeed());
                                        break;
                                    }
                                }
                            }
                        }
                        for (PlayerType eLoadPlayer = 0; eLoadPlayer < getNumPlayers(); ++eLoadPlayer)
                        {
                            player(eLoadPlayer).loadNation((NationType)nationsUsed[(sbyte)eLoadPlayer]);
                            // A null option set leaves the player's options alone. Otherwise only
                            // gameplay options are set, each to whether the set contains it.
                            if (getGameParameters().lPlayerParameters[(sbyte)eLoadPlayer].sePlayerOptions != null)
                            {
                                for (PlayerOptionType ePlayerOption = 0; (int)ePlayerOption < (int)infos().playerOptionsNum(); ePlayerOption++)
                                {
                                    if (infos().playerOption(ePlayerOption).mbGameplay)
                                    {
                                        player(eLoadPlayer).setPlayerOption(ePlayerOption, getGameParameters().lPlayerParameters[(sbyte)eLoadPlayer].sePlayerOptions.Contains(ePlayerOption));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Players are created with no nation; setupNewPlayers or loaded data supplies it later.
        /// Team colours are set once every player exists.
        /// </summary>
        protected virtual void initPlayers()
        {
            using (new UnityProfileScope("Game.initPlayers"))
            {
                for (int playerIndex = 0; playerIndex < getNumPlayersInt(); ++playerIndex)
                {
                    mapPlayers[playerIndex] = modSettings().Factory.CreatePlayer();
                    PlayerType ePlayer = (PlayerType)playerIndex;
                    player(ePlayer).init(this, ePlayer, NationType.NONE);
                }
                setTeamColors();
            }
        }

        /// <summary>
        /// Shared by start and by loading a full save. mbSeedLock is held from here to the end of
        /// this method.
        /// </summary>
        protected virtual void postStart()
        {
            using (new UnityProfileScope("Game.postStart"))
            {
                mLastUpdate = DateTime.Now;

                mbSeedLock = true;

                // Whenever the turn timer is on, the game starts paused.
                if (!turnTimer().mbOff)
                {
                    setPaused(true);
                }

                // A multiplayer game that already has a winner shows the whole map.
                if (isMultiplayer() && getWinnerTeam() != TeamType.NONE)
                {
                    makeFullyRevealedMap(true);
                }

                rebuildTradeNetwork();

                for (PlayerType i = 0; i < getNumPlayers(); ++i)
                {
                    player(i).updateSuccession();
                }

                for (TribeType i = 0; i < infos().tribesNum(); ++i)
                {
                    tribe(i).updateDead();
                }

                updateCharacterOpinionAll();
                updateReligionOpinionAll();
                updateFamilyOpinionAll();

                // ancient urban sites
                for (int i = 0; i < getNumTiles(); i++)
                {
                    Tile pLoop = tile(i);
                    if (pLoop != null)
                    {
                        // Only urban tiles with an owner and no recorded original owner are
                        // recorded, so values already set are kept.
                        if (pLoop.getOrigUrbanOwner() == PlayerType.NONE)
                        {
                            if (pLoop.isUrban())
                            {
                                if (pLoop.hasOwner())
                                {
                                    pLoop.setOrigUrbanOwner(pLoop.getOwner());
                                }
                            }
                        }
                    }
                }
                mbSeedLock = false;
            }
        }

        /// <summary>
        /// Each team's trade network is solved from a list holding tileBoundary for every tile
        /// index, in index order.
        /// </summary>
        protected virtual void rebuildTradeNetwork()
        {
            // Build the trade networks before the first turn
            for (TeamType eTeam = 0; eTeam < getNumTeams(); ++eTeam)
            {
                using (var listScoped = CollectionCache.GetListScoped<Tile>())
                {
                    List<Tile> markers = listScoped.Value;
                    for (int i = 0; i < getNumTiles(); ++i)
                    {
                        markers.Add(tileBoundary(i));
                    }
                    tradeNetworkSolver().buildTradeNetwork(eTeam, markers, false);
                }
            }
        }

        // Server do start
        // Must be in sync with client doStart!
        public virtual void start()
        {
            // Must match the client doStart. Team turn 0, and player turn 0 when teams are split,
            // are set before any player's turn-ended flag is derived from isCurrentPlayerTurn.
            Debug.Log("Game Seed: " + getFirstSeed().ToString());

            loadTeamTurn(0);
            if (turnStyle().mbTeamSplit)
            {
                loadPlayerTurn(0);
            }

            // reset start times all together so turn start offsets don't accumulate
            resetTurnTime();

            for (PlayerType eLoadPlayer = 0; eLoadPlayer < getNumPlayers(); ++eLoadPlayer)
            {
                // Every player whose turn it is not starts with its turn already ended.
                player(eLoadPlayer).loadTurnEnded(!isCurrentPlayerTurn(eLoadPlayer));
            }

            if (getNumHumans() == 0)
            {
                // With no humans, player 0 is still switched off AI control.
                player(0).setAIControlled(false);
            }

            postStart();

            for (PlayerType i = 0; i < getNumPlayers(); ++i)
            {
                player(i).start();
            }
            updateTilesTurn();

            // The start autosave is only queued here. The next updateServer call writes it and
            // clears the field.
            mzQueuedSave = new SaveParameters() { path = getStartAutoSavePath(), replay = false };
            modSettings().TextManager.InitGame(this);
            modSettings().ModEntryPoint.OnGameServerReady();
        }

        /// <summary>
        /// Wonders are disabled before players are placed. Then the map builder adds players,
        /// players and tribes finish placement, and borders are filled.
        /// </summary>
        public virtual void finishMapPlacement(MapBuilder pMapBuilder)
        {
            // Disable useless wonders
            if (infos().Globals.NO_WONDERS == 1)
            {
                for (ImprovementType eImprovement = 0; eImprovement < infos().improvementsNum(); eImprovement++)
                {
                    if (infos().improvement(eImprovement).mbWonder)
                    {
                        makeImprovementDisabled(eImprovement);
                    }
                }
            }
            else
            {
                List<PairStruct<ImprovementType, int>> wonders = new List<PairStruct<ImprovementType, int>>();
                for (ImprovementType eImprovement = 0; eImprovement < infos().improvementsNum(); eImprovement++)
                {
                    if (infos().improvement(eImprovement).mbWonder)
                    {
                        // Wonders that are invalid in cities and holy cities and have a valid
                        // percent of 0 get 1000 added to their random priority, which pushes them
                        // to the front of the descending sort.
                        int iPriority = (randomNext(1000) + 1);
                        if (!infos().improvement(eImprovement).mbCityValid && !infos().improvement(eImprovement).mbHolyCityValid && calculateImprovementValidPercent(eImprovement) == 0)
                        {
                            iPriority += 1000;
                        }
                        wonders.Add(PairStruct.Create(eImprovement, iPriority));
                    }
                }

                // For example, 12 wonders with AVAILABLE_WONDERS 8 disables 4. These are the
                // highest priorities; ties go to the lower improvement type. When there are not
                // more wonders than allowed, none is disabled.
                int iNumToDelete = Math.Max(0, wonders.Count - infos().Globals.AVAILABLE_WONDERS);
                if (iNumToDelete > 0)
                {
                    wonders.Sort((a, b) => (a.Second != b.Second) ? b.Second.CompareTo(a.Second) : a.First.CompareTo(b.First));

                    for (int i = 0; i < iNumToDelete; i++)
                    {
                        makeImprovementDisabled(wonders[i].First);
                    }
                }
            }

            // players
            pMapBuilder.addPlayers(this);

            pMapBuilder.postPlayerPlacement(this);

            for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
            {
                player(ePlayer).finishMapPlacement();
            }

            for (TribeType eTribe = 0; eTribe < infos().tribesNum(); eTribe++)
            {
                tribe(eTribe).finishMapPlacement();
            }

            doBorderFill();
        }

        // Calculates land and water areas across the map
        public virtual void buildAreas()
        {
            using (new UnityProfileScope("Game.buildAreas"))
            {
                for (int i = 0; i < getNumTiles(); i++)
                {
                    Tile pLoop = tile(i);
                    if (pLoop != null)
                    {
                        // Every tile is cleared first, so each one is reassigned in this pass.
                        pLoop.resetArea();
                    }
                }

                clearLandAreaCount();
                clearWaterAreaCount();

                int iNumLandSections = 0;

                for (int i = 0; i < getNumTiles(); i++)
                {
                    Tile pLoop = tile(i);
                    if (pLoop != null)
                    {
                        if (pLoop.getArea() == -1)
                        {
                            // The new area takes the current count of areas of its kind as its ID.
                            int iNewArea = (pLoop.isWater() ? getNumWaterAreas() : getNumLandAreas());

                            using (var visitedHolder = CollectionCache.GetHashSetScoped<int>())
                            {
                                using (var queueHolder = CollectionCache.GetArrayDequeScoped<int>())
                                {
                                    HashSet<int> apVisitedList = visitedHolder.Value;
                                    ArrayDeque<int> aTilesVisited = queueHolder.Value;
                                    apVisitedList.Add(i);
                                    aTilesVisited.AddBack(i);

                                    pLoop.makeArea(iNewArea);

                                    while (!aTilesVisited.IsEmpty())
                                    {
                                        int iTileID = aTilesVisited.RemoveFront();
                                        Tile pTile = tile(iTileID);

                                        for (DirectionType e = 0; e < DirectionType.NUM_TYPES; e++)
                                        {
                                            Tile pAdjacentTile = pTile.tileAdjacent(e, false);
                                            if (pAdjacentTile != null)
                                            {
                                                if (!apVisitedList.Contains(pAdjacentTile.getID()))
                                                {
                                                    // A neighbour is marked visited even when it is the
                                                    // other kind, so one fill checks it only once. It
                                                    // can still seed its own area later.
                                                    apVisitedList.Add(pAdjacentTile.getID());
                                                    // The comparison is with the seed tile pLoop, not
                                                    // the tile being expanded.
                                                    if (pAdjacentTile.isWater() == pLoop.isWater())
                                                    {
                                                        aTilesVisited.AddBack(pAdjacentTile.getID());
                                                        pAdjacentTile.makeArea(iNewArea);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Impassable land and water never get a land section and stay at -1. The
                        // section counter is local, numbering sections from 0 in tile order.
                        if (pLoop.getLandSection() == -1)
                        {
                            if (pLoop.isLand() && !pLoop.impassable())
                            {
                                int iNewLandSection = iNumLandSections++;

                                using (var visitedHolder = CollectionCache.GetHashSetScoped<int>())
                                {
                                    using (var queueHolder = CollectionCache.GetArrayDequeScoped<int>())
                                    {
                                        HashSet<int> apVisitedList = visitedHolder.Value;
                                        ArrayDeque<int> aTilesVisited = queueHolder.Value;
                                        apVisitedList.Add(i);
                                        aTilesVisited.AddBack(i);

                                        pLoop.makeLandSection(iNewLandSection);

                                        while (!aTilesVisited.IsEmpty())
                                        {
                                            int iTileID = aTilesVisited.RemoveFront();
                                            Tile pTile = tile(iTileID);

                                            for (DirectionType e = 0; e < DirectionType.NUM_TYPES; e++)
                                            {
                                                Tile pAdjacentTile = pTile.tileAdjacent(e, false);
                                                if (pAdjacentTile != null)
                                                {
                                                    if (!apVisitedList.Contains(pAdjacentTile.getID()))
                                                    {
                                                        apVisitedList.Add(pAdjacentTile.getID());
                                                        if (pAdjacentTile.isLand() && !pAdjacentTile.impassable())
                                                        {
                                                            aTilesVisited.AddBack(pAdjacentTile.getID());
                                                            pAdjacentTile.makeLandSection(iNewLandSection);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The schedule is created on the first added pause and wired to onPauseScheduled. The
        /// return value is the event ID from the schedule.
        /// </summary>
        public virtual int AddScheduledPause(CalendarEvent pause)
        {
            if (mpPauseSchedule == null)
            {
                mpPauseSchedule = new EventSchedule();
                mpPauseSchedule.OnEventTriggered += onPauseScheduled;
            }
            return mpPauseSchedule.AddEvent(pause);
        }
        /// <summary>
        /// Does nothing when no pause was ever scheduled.
        /// </summary>
        public virtual void RemoveSceduledPause(int iId)
        {
            if (mpPauseSchedule != null)
            {
                mpPauseSchedule.RemoveEvent(iId);
            }
        }
        public virtual int GetNumScheduledPauses()
        {
            return mpPauseSchedule == null ? 0 : mpPauseSchedule.GetNumEvents();
        }
        public virtual CalendarEvent GetScheduledPause(int iId)
        {
            // Returns null when no schedule exists.
            return mpPauseSchedule == null ? null : mpPauseSchedule.GetEvent(iId);
        }

        protected virtual void onPauseScheduled(bool bPause)
        {
            // Events fire from mpPauseSchedule.Update, which updateServer calls on each one-second
            // tick, and pass their pause flag here.
            setPaused(bPause);
        }

        // CLIENT FUNCTIONS
        public virtual void initClientInterfaces(ClientManager pClientManager)
        {
            // Asserts that the client manager is set only once.
            IxretecAssert.IsNull(mpClientManager);
            mpClientManager = pClientManager;
        }
        // init for client (stuff empty client-side that is filled by server messages)
        public virtual void initClientValues(PlayerType eNumPlayers, TeamType eNumTeams, int iWidth, int iHeight)
        {
            // Client counterpart of init and initMap: game mode NONE, no last-update data and no
            // seeded random. Tiles, players and tribes use their client init paths and stay empty
            // until server messages fill them.
            mpCurrentData = createNetworkData(eNumTeams, GameModeType.NONE);

            meNumPlayers = eNumPlayers;
            meNumTeams = eNumTeams;
            miWidth = iWidth;
            miHeight = iHeight;

            mLastUpdate = DateTime.Now;

            mapTiles = new Tile[getNumTiles()];

            for (int i = 0; i < getNumTiles(); ++i)
            {
                Tile p = modSettings().Factory.CreateTile();
                p.initClient(this, i, eNumPlayers, eNumTeams);
                mapTiles[i] = p;
            }
            mapPlayers = new Player[getNumPlayersInt()];

            for (int i = 0; i < getNumPlayersInt(); ++i)
            {
                Player p = modSettings().Factory.CreatePlayer();
                p.initClient(this);
                mapPlayers[i] = p;
            }

            for (TribeType i = 0; i < infos().tribesNum(); ++i)
            {
                Tribe tribe = modSettings().Factory.CreateTribe();
                tribe.init(this, i, true);
                mapTribes[i] = tribe;
            }

            // Unit, city and character dictionaries are emptied, so no entries from an earlier
            // session remain.
            clearClientValues();

            if (mpClientManager != null)
            {
                if (mpClientManager.isObserving())
                {
                    mpClientManager.Renderer.setObserverMap(true);
                }
            }
        }

        public virtual void clearClientValues()
        {
            mdUnits.Clear();
            mdCities.Clear();
            mdCharacters.Clear();
        }

        public virtual void shutdown()
        {
            // Removes the "is_sub" text predicate and runs the mod exit hook, then stops the
            // client game when a client manager exists.
            modSettings().TextManager.RemovePredicate("is_sub");
            modSettings().ModEntryPoint.OnExitGame();
            if (mpClientManager != null)
            {
                mpClientManager.stopGame();
            }
        }

        // load UI, on client only
        protected virtual void showGame()
        {
            if (mpClientManager != null)
            {
                mpClientManager.startGame();
            }
        }


        public virtual void onClientDisconnected(PlayerType eDisconnectedPlayer)
        {
            // Acts only in a network game, when this process has a server network and the player
            // is no longer connected. The disconnect save is queued for the next updateServer
            // call.
            if (isNetwork())
            {
                // IF ServerNetwork is null that means we were a disconnected player
                if (ServerNetwork != null && !ServerNetwork.isPlayerConnected(eDisconnectedPlayer))
                {
                    mzQueuedSave = new SaveParameters() { path = getDisconnectedSavePath(eDisconnectedPlayer) };

                    // With PlayerType.NONE the save is still queued but no popups are sent.
                    // Otherwise every other connected player gets a popup naming the player who
                    // dropped.
                    if (eDisconnectedPlayer != PlayerType.NONE)
                    {
                        foreach (Player pLoopPlayer in getPlayers())
                        {
                            if (pLoopPlayer.ConnectedToServer && pLoopPlayer.getPlayer() != eDisconnectedPlayer)
                            {
                                pLoopPlayer.pushNextPopupText(textManager().TEXT("TEXT_MP_PLAYER_DISCONNECTED", player(eDisconnectedPlayer).getPlayerNameVariable(), null, null, null), false, CIQEventType.NONE);
                            }
                        }
                    }
                }
            }
        }

        protected virtual int getNumConnectedPlayers()
        {
            // Counts the players whose ConnectedToServer is set.
            int iFound = 0;
            foreach (Player player in getPlayers())
            {
                if (player.ConnectedToServer)
                {
                    iFound++;
                }
            }
            return iFound;
        }

        // SERVER FUNCTIONS

        // Process an update if it is time.
        public virtual void updateServer()
        {
            // The mod hook, queued save and goal update run on every call. The pause schedule,
            // turn timer, network and connection status run only once more than zOneSecond has
            // passed since the last tick.
            using (new UnityProfileScope("Game.updateServer"))
            {
                modSettings().ModEntryPoint.OnServerUpdate();
                // When the game is over and no human is alive, neither turns nor the turn timer
                // advance.
                bool isGameOverLoser = isGameOver() && !isHumanAlive();
                if (!isGameOverLoser)
                {
                    testTurn();
                }

                if (mzQueuedSave != null)
                {
                    if (getGameMode() != GameModeType.PLAY_BY_CLOUD)
                    {
                        // Play-by-cloud games drop the queued save without writing it.
                        App.SaveGame(mzQueuedSave, this, null);
                    }
                    mzQueuedSave = null;
                }

                DateTime now = DateTime.Now;
                TimeSpan delta = now - mLastUpdate;
                if (delta > zOneSecond)
                {
                    // The tick time is reset to now, not advanced by a fixed step, so the lateness
                    // of one tick is not made up later.
                    mLastUpdate = now;

                    if (mpPauseSchedule != null)
                    {
                        mpPauseSchedule.Update();
                    }

                    if (!isGameOverLoser)
                    {
                        // The timer counts down only when a turn timer exists, the game is not
                        // paused, and it is not the tribes' turn.
                        if (isTurnTimer() && !isPaused() && !isTribeTurn())
                        {
                            decrementTurnTime();
                        }
                    }

                    doNetwork();
                    for (PlayerType i = 0; i < getNumPlayers(); i++)
                    {
                        // Connection status is sent for each human player on every tick.
                        if (player(i).isHuman())
                        {
                            sendPlayerConnectionStatus(i);
                        }
                    }
                }
                updateGoals(false);
            }
        }
    }
}
