/*
 * Carries this game's state between the server, clients and replays, and reads it back. Each
 * full-state sender takes a snapshot before and after a caller's change, sends the second to
 * clients and files both as a replay step. readMessages reads typed records until END, applies
 * dirty values to the game, players, tribes, tiles, units, characters and cities, adds or drops
 * dictionary entries, and yields camera updates as the caller enumerates. The consistency checks
 * rebuild a second game from a dirty stream or an XML save and compare it with this one. The
 * remaining helpers rank candidate load players, measure turn distance and choose map and border
 * colors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;

using Ixretec.SystemCore;

using UnityEngine;

using WelmeZa.ClientCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.GameCore
{
	public partial class Game : GameCoreObject
	{
		/// <summary>
		/// Pending dirty values go out before any snapshot is taken. The before and after writes
		/// both run around stateChange, and the before data is kept only for the replay record.
		/// </summary>
		virtual public void sendUnitFullState(Unit pUnit, Action stateChange)
		{
			// update existing state
			sendDirtyGame();

			// The tile and general are captured before stateChange runs. Both snapshots therefore
			// describe the same related objects, even if the change moves the unit or reassigns
			// its general.
			var pTile = pUnit.tile();
			Character pCharacter = pUnit.general();
			// The two writes differ only in their last flag. The first result is kept as oldData
			// for the replay, and the second is broadcast.
			var oldData = writeUnitAll(pUnit, pTile, pCharacter, true, false);

			// update all dirty values
			stateChange();

			var newData = writeUnitAll(pUnit, pTile, pCharacter, true, true);
			sendToClients(newData);

			// add to replay
			addReplayMessage(getTurn(), newData, oldData, false);
		}

		/// <summary>
		/// Follows the same before/after pattern as sendUnitFullState. The unit, governed city and
		/// agent city are fixed before the change so both writes cover the same set.
		/// </summary>
		virtual public void sendCharacterFullState(Character pCharacter, Action stateChange)
		{
			// update existing state
			sendDirtyGame();

			var pUnit = pCharacter.unitGeneral();
			var pGovernor = pCharacter.cityGovernor();
			var pAgent = pCharacter.cityAgent();
			var oldData = writeCharacterAll(pCharacter, pUnit, pGovernor, pAgent, true, false);

			// update all dirty values
			stateChange();

			var newData = writeCharacterAll(pCharacter, pUnit, pGovernor, pAgent, true, true);
			sendToClients(newData);

			// add to replay
			addReplayMessage(getTurn(), newData, oldData, false);
		}

		/// <summary>
		/// Follows the same before/after pattern for a city. Agent IDs and territory tiles are
		/// copied into pooled lists first, so both writes see the pre-change collections.
		/// </summary>
		virtual public void sendCityFullState(City pCity, Action stateChange)
		{
			// update existing state
			sendDirtyGame();

			Player pPlayer = pCity.player();
			Tribe pTribe = pCity.tribe();
			Character pGovernor = pCity.governor();

			// The scoped lists go back to CollectionCache when the using block ends, so both
			// writes and the replay call must stay inside it.
			using (var releaseAgentIDList = CollectionCache.GetListScoped<int>())
			using (var releaseTerritory = CollectionCache.GetListScoped<int>())
			{
				var aiAgentIDs = releaseAgentIDList.Value;

				for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
				{
					// There is one entry per player index, so the list position equals the
					// PlayerType value.
					aiAgentIDs.Add(pCity.getAgentCharacterID(ePlayer));
				}

				var aeTerritory = releaseTerritory.Value;
				foreach (var iTileID in pCity.getTerritoryTiles())
				{
					aeTerritory.Add(iTileID);
				}

				var oldData = writeCityAll(pCity, pPlayer, pTribe, pGovernor, aiAgentIDs, aeTerritory, true, false);

				// update all dirty values
				stateChange();

				var newData = writeCityAll(pCity, pPlayer, pTribe, pGovernor, aiAgentIDs, aeTerritory, true, true);
				sendToClients(newData);

				// add to replay
				addReplayMessage(getTurn(), newData, oldData, false);
			}
		}

		/// <summary>
		/// This is an iterator, so nothing is read until the caller enumerates it, and the reader
		/// is disposed when enumeration finishes. Each record is an Int32 type, then a UInt32 id,
		/// then a type-specific payload. An unknown type throws InvalidDataException, and showGame
		/// waits until END has been read.
		/// </summary>
		virtual protected IEnumerable<ICameraUpdate> readMessages(MemoryStream pStream, bool bUndoRedo, bool bShowUpdates, bool bDetectMoves, bool bServer, bool bDebug)
		{
			// bDebug selects DebugBinaryReader, and it also stops INIT_CLIENT values from being
			// applied.
			using (Ixretec.SystemCore.BinaryReader pReader = bDebug ? new DebugBinaryReader(pStream) : new Ixretec.SystemCore.BinaryReader(pStream))
			{
				bool bShowGame = false;

				while (true)
				{
					// END carries no message id, so the loop stops before reading one.
					MessageType eDirtyClass = (MessageType)pReader.ReadInt32();
					if (eDirtyClass == MessageType.END)
					{
						break;
					}

					uint iMessageId = pReader.ReadUInt32();

					switch (eDirtyClass)
					{
						case MessageType.FORCE_DIRTY_ALL:
							{
								IsDirtyOverride = pReader.ReadBoolean();
							}
							break;

						case MessageType.SHOW_GAME:
							{
								// SHOW_GAME has no payload. The flag is set only when a manager
								// exists and no replay is running, because a null manager makes
								// the expression !(true), which is false.
								bShowGame = !(manager()?.ClientNetwork.isReplayInProgress() ?? true);
							}
							break;

						case MessageType.INIT_CLIENT:
							{
								PlayerType eNumPlayers = (PlayerType)pReader.ReadInt32();
								TeamType eNumTeams = (TeamType)pReader.ReadInt32();
								int iWidth = pReader.ReadInt32();
								int iHeight = pReader.ReadInt32();

								// The four values are read whatever the mode, so the stream stays
								// aligned for the next record.
								if (!bDebug)
								{
									initClientValues(eNumPlayers, eNumTeams, iWidth, iHeight);
								}
							}
							break;

						case MessageType.GAME_DIRTY:
							{
								dirtyValuesIO(pReader, true);
							}
							break;

						case MessageType.PLAYER_DIRTY:
							{
								PlayerType ePlayer = (PlayerType)pReader.ReadInt32();
								player(ePlayer).dirtyValuesIO(pReader, true);
							}
							break;

						case MessageType.TRIBE_DIRTY:
							{
								TribeType eTribe = (TribeType)pReader.ReadInt32();
								tribe(eTribe).dirtyValuesIO(pReader, true);
							}
							break;

						case MessageType.TILE_DIRTY:
							{
								var pTile = tileBoundary(pReader.ReadInt32());
								pTile.dirtyValuesIO(pReader, true);
							}
							break;

						case MessageType.UNIT_DIRTY:
							{
								// An unknown ID makes a new unit through the factory, registered
								// before its values are read. A unit that reads back as not alive
								// is removed. A mismatch between the header ID and the unit's own
								// ID throws.
								int iUnitId = pReader.ReadInt32();

								var pUnit = unit(iUnitId);
								// The previous tile is taken before the values are read, so a move
								// can be detected afterward.
								var pOldTile = pUnit?.tile();

								bool bNewUnit = (pUnit == null);
								if (bNewUnit)
								{
									pUnit = modSettings().Factory.CreateUnit();

									pUnit.initClient(this, bServer);

									mdUnits.Add(iUnitId, pUnit);
								}

								pUnit.dirtyValuesIO(pReader, true);

								bool bRemovedUnit = !pUnit.isAlive();
								if (bRemovedUnit)
								{
									mdUnits.Remove(iUnitId);
								}

								if (iUnitId != pUnit.getID())
								{
									throw new Exception("Unit serialization error");
								}

								// The audio, path clearing and camera effects run only on a client
								// reader, and only for units of the active player.
								if (!bServer && isClient())
								{
									if (pUnit.getPlayer() == manager().getActivePlayer())
									{
										if (bNewUnit)
										{
											if (!manager().ClientNetwork.isReplayInProgress())
											{
												interfaces().Audio.PlayAudio(@"AUDIO_UNIT_CREATED");
											}

											manager().pathfinder().clearPath();
										}

										if (bRemovedUnit)
										{
											// dead unit pathfinding will be wrong so clear it
											manager().pathfinder().clearPath();
										}

										// A camera look-at is yielded when the unit landed on a
										// different tile and its owner is not processing a turn.
										// For example, a unit moving from tile 10 to tile 11
										// during a replayed move yields one update.
										if (bDetectMoves && !pUnit.player().isProcessingTurn())
										{
											Tile pTile = pUnit.tile();
											if (pTile != null && pTile != pOldTile)
											{
												yield return new LookAtSoundUpdate(pTile.getWorldPosition(), null, manager().Interfaces.Camera, null, infos().Globals.ACTION_LOOK_AT_DELAY, false);
											}
										}
									}
								}
							}
							break;

						case MessageType.CHARACTER_DIRTY:
							{
								// Birth turn int.MinValue marks a character that should not be
								// listed. A new character is added only when its birth turn
								// differs from that value. An existing character is removed once
								// its birth turn reads back as that value.
								Character pCharacter = character(pReader.ReadInt32());
								if (pCharacter == null)
								{
									pCharacter = modSettings().Factory.CreateCharacter();

									pCharacter.initClient(this, bServer);

									// NOTE: The dirtyValuesIO must be called here since initClient can cause recursion if the owning unit requests the character.
									// Don't trust the dirtyValuesIO to make the valid objects in the game structure since some things(unit) can already have been created
									pCharacter.dirtyValuesIO(pReader, true);

									if (pCharacter.getBirthTurn() != int.MinValue)
										mdCharacters.Add(pCharacter.getID(), pCharacter);
								}
								else
								{
									pCharacter.dirtyValuesIO(pReader, true);
									if (pCharacter.getBirthTurn() == int.MinValue)
										mdCharacters.Remove(pCharacter.getID());
								}

							}
							break;

						case MessageType.CITY_DIRTY:
							{
								// Cities use the same add/remove rule, keyed on a founded turn of
								// int.MinValue.
								City pCity = city(pReader.ReadInt32());
								if (pCity == null)
								{
									pCity = modSettings().Factory.CreateCity();

									pCity.initClient(this, bServer);

									pCity.dirtyValuesIO(pReader, true);

									if (pCity.getFoundedTurn() != int.MinValue)
										mdCities.Add(pCity.getID(), pCity);
								}
								else
								{
									pCity.dirtyValuesIO(pReader, true);
								
									if (pCity.getFoundedTurn() == int.MinValue)
										mdCities.Remove(pCity.getID());
								}
							}
							break;

						case MessageType.UPDATE:
							{
								// The update payload is deserialized straight from pStream rather
								// than through pReader, so both rely on the same stream position.
								// The binder limits which types may be built. A failure is logged
								// and rethrown, which ends the enumeration.
								BinaryFormatter formatter = new BinaryFormatter();
								formatter.Binder = new UpdateDataTypeBinder();

								UpdateData pUpdate;
								
								try
								{
									 pUpdate = (UpdateData)formatter.Deserialize(pStream);
								}
								catch (System.Runtime.Serialization.SerializationException e)
								{
									Debug.LogError(@"Game.handleMessageServer: failed to read message: " + e.Message);

									throw;
								}

								// The update is deserialized even when bShowUpdates is false, so
								// the stream advances past it.
								if (bShowUpdates)
								{
									ICameraUpdate pAction = handleUpdate(pUpdate);
									if (pAction != null)
									{
										yield return pAction;
									}
								}
							}
							break;

						case MessageType.PLAYER_CONNECTION:
							{
								Player pPlayer = player((PlayerType)pReader.ReadInt32());
								if (pPlayer != null)
								{
									pPlayer.ConnectedToServer = pReader.ReadBoolean();
								}
							}
							break;

						case MessageType.COMPLETE_SCENARIO:
							{
								Player pPlayer = player((PlayerType)pReader.ReadInt32());
								string scenario = pReader.ReadString();

								if (pPlayer != null)
								{
									IxretecAssert.Assert(String.IsNullOrEmpty(pPlayer.getOnlineID()) || App.OnlineID == pPlayer.getOnlineID(), "Can only save scenario completion on local players");

									App.SetLocalPlayerCompletedScenario(scenario);
								}
							}
							break;

						case MessageType.UNLOCK_ACHIEVEMENT:
							{
								Player pPlayer = player((PlayerType)pReader.ReadInt32());
								string achievement = pReader.ReadString();

								if (pPlayer != null)
								{
									IxretecAssert.Assert(String.IsNullOrEmpty(pPlayer.getOnlineID()) || App.OnlineID == pPlayer.getOnlineID(), 
										"Can only unlock achievements on local players, see game().sendUnlockAchievement");

									// The log entry is written only when SetLocalPlayerAchievement
									// returns true. When the name matches no AchievementType, the
									// raw string is shown instead of the localized name.
									if (App.SetLocalPlayerAchievement(achievement))
									{
										AchievementType eAchievement = infos().getTypeFromSave<AchievementType>(achievement);
										
										var achievementVar =
											eAchievement == AchievementType.NONE
												? achievement.TEXTVAR()
												: infos().achievement(eAchievement).mName.TEXTVAR(textManager());
										manager().sendPlayerLogData(pPlayer.getPlayer(), textManager().TEXT("TEXT_GAME_PLAYER_ACHIEVEMENT_UNLOCKED", achievementVar), GameLogType.ACHIEVEMENT);
									}
								}
							}
							break;

						case MessageType.MOVE_UNDO:
							{
								// The team value is read to keep the stream aligned, but only the
								// two flags are stored. The UI is then marked dirty so undo/redo
								// controls refresh.
								TeamType eTeam = (TeamType)pReader.ReadInt32();
								mbCanUndo = pReader.ReadBoolean();
								mbCanRedo = pReader.ReadBoolean();

								manager().UI.makeDirty(ClientUI.DirtyType.MOVE_UNDO);
							}
							break;

						default:
							IxretecAssert.Assert(false, "invalid game message type - corrupt data");
							throw new InvalidDataException("Invalid game message type - corrupt data");
					}

					// State-change handling is skipped for undo/redo reads and on non-client
					// games.
					if (!bUndoRedo && isClient() && isStateChangeMessage(eDirtyClass))
					{
						handleStateChangeMessage(eDirtyClass);
					}
				}

				if (bShowGame)
				{
					showGame();
				}
			}
		}

		/// <summary>
		/// The listed types fall through to break and return false. Every other type returns true,
		/// including all *_DIRTY messages, INIT_CLIENT and MOVE_UNDO.
		/// </summary>
		virtual protected bool isStateChangeMessage(MessageType eMsgType)
		{
			switch (eMsgType)
			{
				// special purpose
				case MessageType.FORCE_DIRTY_ALL:
				case MessageType.SHOW_GAME:
				case MessageType.END:
				
				// sound handling only
				case MessageType.UPDATE:
				
				// UI update only
				case MessageType.PLAYER_CONNECTION:
				case MessageType.COMPLETE_SCENARIO:
				case MessageType.UNLOCK_ACHIEVEMENT:
					break;

				default:
					return true;
			}

			return false;
		}

		virtual protected bool isAudioGameStateMessage(MessageType eMsgType)
		{
			return eMsgType == MessageType.TILE_DIRTY || eMsgType == MessageType.MOVE_UNDO;
		}

		/// <summary>
		/// Only TILE_DIRTY and MOVE_UNDO reach the audio consumer, with true passed for MOVE_UNDO
		/// and false for TILE_DIRTY.
		/// </summary>
		virtual protected void handleStateChangeMessage(MessageType eMsgType)
		{
			if (isAudioGameStateMessage(eMsgType))
			{
				manager().Interfaces.Audio?.GameStateConsumer?.OnGameStateChange(eMsgType == MessageType.MOVE_UNDO);
			}
		}

		/// <summary>
		/// Forces every value to count as dirty while writing, then clears the override before the
		/// other game reads the bytes. A BinaryReaderException during the read counts as a mismatch
		/// and returns false. The optional reflection check then compares the objects field by
		/// field.
		/// </summary>
		virtual public bool isEqualTo(Game pOtherGame, bool bUseReflection, bool bShowError)
		{
			using (new UnityProfileScope("Game.isEqualTo"))
			{
				IsDirtyOverride = true;
				byte[] byData = writeDirty(true);
				IsDirtyOverride = false;

				try
				{
					// MoveNext is called until the end so every update is processed. The yielded
					// camera updates themselves are discarded.
					var pUpdates = pOtherGame.handleMessageClient(byData, false, false, false, true);
					while (pUpdates.MoveNext())
					{
					}
				}
				catch (BinaryReaderException e)
				{
					if (bShowError)
					{
						Debug.LogError(e);
					}
					return false;
				}

				if (bUseReflection)
				{
					Debug.LogWarning(@"Checking full save consistency...");

					try
					{
						tryReflectionEqualityCheck(pOtherGame);
					}
					catch (GameCoreObjectCompareException)
					{
						Debug.LogError(@"Current game state not consistent with loaded state");
						return false;
					}
				}
			}

			return true;

		}

		/// <summary>
		/// Saves this game as XML into the shared memoryStream and loads it into a fresh game
		/// created with a NullApplication. Paused and turn-lock state are copied across explicitly,
		/// and then isEqualTo compares the two with errors logged.
		/// </summary>
		virtual public bool testSaveConsistency(bool bUseReflection)
		{
			using (new UnityProfileScope("Game.testSaveConsistency"))
			{
				XmlDocument pSaveGameDoc = new XmlDocument();

				resetMemoryStream();
				var writer = XmlWriter.Create(memoryStream);

				writeXML(writer, false);
				writer.Flush();

				// The stream is rewound after writing so Load starts at the first byte.
				memoryStream.Position = 0;

				pSaveGameDoc.Load(memoryStream);

				var pRootNode = pSaveGameDoc.SelectSingleNode(@"Root");

				var settings = new ModSettings(new NullApplication(), modSettings());

				var pGameData = settings.CreateGame();
				pGameData.createFromXML(pRootNode);
				pGameData.setPaused(isPaused());
				pGameData.setTurnLock(isTurnLock());

				return isEqualTo(pGameData, bUseReflection, true);
			}
		}

		/// <summary>
		/// Returns true when every living player is on AI autoplay. Dead players are ignored, so a
		/// game with no living humans playing by hand counts as autoplay.
		/// </summary>
		virtual protected bool isAutoplay()
		{
			for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
			{
				Player pPlayer = player(ePlayer);
				if (pPlayer.isAlive() && !pPlayer.isAIAutoPlay())
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Each tribe's units move with the tribe turn set to that tribe, and it is reset to NONE
		/// after each one.
		/// </summary>
		virtual protected void AI_moveTribeUnits()
		{
			using (new UnityProfileScope("Game.AI_moveTribeUnits"))
			{
				for (TribeType eTribe = 0; eTribe < infos().tribesNum(); eTribe++)
				{
					setTribeTurn(eTribe);
					tribe(eTribe).moveUnits();
					setTribeTurn(TribeType.NONE);
				}
			}
		}

		/// <summary>
		/// Only players whose turn it currently is act. Players not yet on autoplay are handed to
		/// the AI until turn getTurn() + iNumTurns and manage their nation first. Every acting
		/// player then plays its turn.
		/// </summary>
		virtual public void AI_finishTurn(int iNumTurns)
		{
			using (new UnityProfileScope("Game.AI_finishTurn"))
			{
				for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
				{
					Player pPlayer = player(ePlayer);
					if (isCurrentPlayerTurn(ePlayer))
					{
						if (!pPlayer.isAIAutoPlay())
						{
							pPlayer.setAIControlledToTurn(getTurn() + iNumTurns);

							pPlayer.AI.manageNation(true);
						}

						pPlayer.AI.playTurn();
					}
				}
			}
		}

		/// <summary>
		/// Returns whether pPlayer should be preferred over pOtherPlayer. Online non-hotseat games
		/// prefer the player whose online ID equals playerId, then one with an empty ID. Other
		/// games prefer not-autoplay, then not-surrendered, then human players. Ties go to the
		/// fewest turns away, then the lower index.
		/// </summary>
		virtual protected bool isBetterLoadPlayer(Player pPlayer, Player pOtherPlayer, string playerId)
		{
			if (pPlayer != pOtherPlayer)
			{
				if (isMultiplayer() && getGameMode() != GameModeType.HOTSEAT)
				{
					if (pPlayer.getOnlineID() != pOtherPlayer.getOnlineID())
					{
                        if (pPlayer.getOnlineID() == playerId)
                        {
                            return true;
                        }

                        if (pOtherPlayer.getOnlineID() == playerId)
                        {
                            return false;
                        }

                        if (String.IsNullOrEmpty(pPlayer.getOnlineID()))
						{
							return true;
						}

						if (String.IsNullOrEmpty(pOtherPlayer.getOnlineID()))
						{
							return false;
						}
					}
				}
				else
				{
					if (pPlayer.isAIAutoPlay() != pOtherPlayer.isAIAutoPlay())
					{
						return !pPlayer.isAIAutoPlay();
					}

					if (pPlayer.isSurrendered() != pOtherPlayer.isSurrendered())
					{
						return !pPlayer.isSurrendered();
					}

					if (pPlayer.isHuman() != pOtherPlayer.isHuman())
					{
						return pPlayer.isHuman();
					}
				}

				// For example, with turnsToPlayer values of 0 and 2 the difference is -2, so
				// pPlayer wins.
				int iTurns = turnsToPlayer(pPlayer.getPlayer()) - turnsToPlayer(pOtherPlayer.getPlayer());
				if (iTurns != 0)
				{
					// sooner is better
					return iTurns < 0;
				}

				return pPlayer.getPlayer() < pOtherPlayer.getPlayer();
			}

			return true;
		}

		/// <summary>
		/// Counts how many turn slots back from ePlayer the current turn is. For example, with 4
		/// players and player 1 to move, asking for player 3 checks 3, then 2, then 1, and returns
		/// 2. It returns -1 when no player or team has the turn.
		/// </summary>
		virtual protected int turnsToPlayer(PlayerType ePlayer)
		{
			if (isSimultaneous())
			{
				// simultaneous turns are easy, everyone is 0 turns away
				return 0;
			}
			else if (turnStyle().mbTeamSplit)
			{
				for (int i = 0; i < getNumPlayersInt(); i++)
				{
					// Adding the player count before the modulo keeps the index non-negative. For
					// example, (0 - 1 + 4) % 4 = 3.
					var eCheckedPlayer = (PlayerType)(((int)ePlayer - i + getNumPlayersInt()) % getNumPlayersInt());
					if (isCurrentPlayerTurn(eCheckedPlayer))
					{
						return i;
					}
				}
			}
			else // team turns, just count teams
			{
				var checkedTeam = player(ePlayer).getTeam();

				for (int i = 0; i < getNumTeamsInt(); i++)
				{
					TeamType eCheckedTeam = (TeamType)(((int)checkedTeam - i + getNumTeamsInt()) % getNumTeamsInt());
					if (isTeamTurn(eCheckedTeam))
					{
						return i;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Packs team and player turn into one number, with each part shifted by one. For example,
		/// team 1 and player 2 with 4 players gives 2 * 4 + 3 = 11.
		/// </summary>
		virtual protected int getCurrentPlayerTurnIndex()
		{
			int iTeamTurn = (int)getTeamTurn() + 1;
			int iPlayerTurn = (int)getPlayerTurn() + 1;

			return iTeamTurn * getNumPlayersInt() + iPlayerTurn;
		}

		/// <summary>
		/// Uses the same packing as getCurrentPlayerTurnIndex. In simultaneous mode both parts stay
		/// NONE. In team turns without a split the player part stays NONE, so every member of a
		/// team gets the same index.
		/// </summary>
		virtual public int getPlayerTurnIndex(PlayerType ePlayer)
		{
			TeamType eTeamTurn = TeamType.NONE;
			PlayerType ePlayerTurn = PlayerType.NONE;

			if (!isSimultaneous())
			{
				eTeamTurn = player(ePlayer).getTeam();

				if (turnStyle().mbTeamSplit)
				{
					ePlayerTurn = ePlayer;
				}
			}

			return ((int)eTeamTurn + 1) * getNumPlayersInt() + (int)ePlayerTurn + 1;
		}

		/// <summary>
		/// A linear scan keeps the best candidate by isBetterLoadPlayer and returns NONE when there
		/// are no players.
		/// </summary>
		virtual public PlayerType getLoadPlayer(string playerId)
		{
			Player pLoadPlayer = null;

			for (PlayerType ePlayer = 0; ePlayer < getNumPlayers(); ePlayer++)
			{
				var pPlayer = player(ePlayer);

				if (pLoadPlayer == null || isBetterLoadPlayer(pPlayer, pLoadPlayer, playerId)) {
					pLoadPlayer = pPlayer;
				}
			}

			return pLoadPlayer != null ? pLoadPlayer.getPlayer() : PlayerType.NONE;
		}

        /// <summary>
        /// A visible tile needs an actual city, while any other visibility needs a city revealed to
        /// the active team. Projects with a visual asset are appended to eVisualProject without
        /// clearing it first. Returns false, with all outputs at NONE, when no city qualifies.
        /// </summary>
        virtual public bool getCityDataForTerrain(int iTileID, VisibilityType eVisibility, out NationType eCityNation, out bool bIsCapital, List<ProjectType> eVisualProject, out ColorType eMinimapColor)
		{
			eCityNation = NationType.NONE;
			bIsCapital = false;
			eMinimapColor = ColorType.NONE;

			Player pActivePlayer = manager()?.activePlayer();
			
            Tile pTile = tileBoundary(iTileID);
            if (pTile == null)
            {
                return false;
            }
          
			var eEyeTeam = manager().getActiveTeam();

            if (eVisibility == VisibilityType.VISIBLE ? !pTile.hasCity() : !pTile.isRevealedCity(eEyeTeam))
            {
                return false;
            }
            
            City pCity = pTile.city();
			if (pCity == null)
            {
                return false;
            }

			InfoNation pCityNation = pCity.firstNation();
			eCityNation = pCityNation?.meType ?? NationType.NONE;
			bIsCapital = pCity.isCapital();

			if (eVisualProject != null)
			{
				foreach (var infoProject in infos().projects())
				{
					if (pCity.getProjectCount(infoProject.meType) > 0)
					{
						if (infoProject.meProjectAsset != AssetVariationType.NONE)
						{
							eVisualProject.Add(infoProject.meType);
						}
					}
				}
			}

			if (pCity.isTribe())
			{
				var infoColor = infos().teamColor(pCity.tribeInfo().meTeamColor);
				// Tribe cities use the team color's shared player color when team colors are on,
				// and otherwise the first player color in the list.
				eMinimapColor = isTeamColors() ? infos().playerColor(infoColor.meTeamPlayerColor).meBorderColor : infos().playerColor(infoColor.maePlayerColors[0]).meBorderColor;
			}
			else if (pCity.hasPlayer())
			{
				eMinimapColor = pCity.player().getPlayerNameColor(pActivePlayer);
			}
			else
			{
				eMinimapColor = infos().Globals.COLOR_UNDEFINED;
			}
										
			return true;
		}

		/// <summary>
		/// Falls back to the selection color when the religion has no holy city or that city has no
		/// player.
		/// </summary>
		virtual public ColorType getHolyCityColor(ReligionType eReligion)
		{
			Player pPlayer = manager()?.activePlayer();
			City pCity = religionHolyCity(eReligion);
			if (pCity == null || pCity.getPlayer() == PlayerType.NONE)
				return infos().Globals.COLOR_SELECTION;

			return pCity.player().getPlayerNameColor(pPlayer);
		}

		/// <summary>
		/// The first player holding the nation decides the color, and COLOR_UNDEFINED is returned
		/// when no player holds it.
		/// </summary>
		virtual public ColorType getNationColor(NationType eNation)
		{
			Player pPlayer = manager()?.activePlayer();

			for (PlayerType eLoopPlayer = 0; eLoopPlayer < getNumPlayers(); eLoopPlayer++)
			{
				Player pLoopPlayer = player(eLoopPlayer);
				if (pLoopPlayer.getNation() == eNation)
				{
					return pLoopPlayer.getPlayerNameColor(pPlayer);
				}
			}
			return infos().Globals.COLOR_UNDEFINED;
		}

		/// <summary>
		/// A real city supplies its colors and pattern as seen by the active player. Without one, a
		/// founding or expansion preview on the tile uses the active player's colors plus the
		/// preview multiplier. The result is true only when a primary color was set.
		/// </summary>
		virtual public bool getBorderColors(int iTileID, int iCityID, out ColorType ePrimaryColor, out ColorType eSecondaryColor, out ColorType eMultiplierColor, out BorderPatternType eBorderPattern)
		{
			ePrimaryColor = ColorType.NONE;
			eSecondaryColor = ColorType.NONE;
			eBorderPattern = BorderPatternType.NONE;
			eMultiplierColor = ColorType.NONE;

			Player pActivePlayer = manager()?.activePlayer();

			City pCity = city(iCityID);
			if (pCity != null)
			{
				var ePrimaryPlayerColor = pCity.getPrimaryPlayerColor(pActivePlayer);
				var eSecondaryPlayerColor = pCity.getSecondaryPlayerColor(pActivePlayer);

				ePrimaryColor = ePrimaryPlayerColor != PlayerColorType.NONE ? infos().playerColor(ePrimaryPlayerColor).meBorderColor: infos().Globals.COLOR_UNDEFINED;
				eSecondaryColor = eSecondaryPlayerColor != PlayerColorType.NONE ? infos().playerColor(eSecondaryPlayerColor).meBorderColor : infos().Globals.COLOR_UNDEFINED;
				eBorderPattern = pCity.getBorderPattern(pActivePlayer);
			}
			else if (manager().Selection.isFoundPreview(tile(iTileID)) || manager().UI.isExpansionPreview(iTileID) || manager().UI.isBorderExpansionPreview(iTileID))
			{
				var ePrimaryPlayerColor = pActivePlayer.getPrimaryPlayerColor(pActivePlayer);

				if (ePrimaryPlayerColor == PlayerColorType.NONE)
				{
					ePrimaryColor = infos().Globals.COLOR_UNDEFINED;
				}
				else
				{
					ePrimaryColor = infos().playerColor(ePrimaryPlayerColor).meBorderColor;
				}

				var eSecondaryPlayerColor = pActivePlayer.getSecondaryPlayerColor(pActivePlayer);

				if (eSecondaryPlayerColor == PlayerColorType.NONE)
				{
					eSecondaryColor = infos().Globals.COLOR_UNDEFINED;
				}
				else
				{
					eSecondaryColor = infos().playerColor(eSecondaryPlayerColor).meBorderColor;
				}

				eMultiplierColor = infos().Globals.COLOR_MULTIPLIER_FOUND_BORDER_PREVIEW;
				eBorderPattern = 0;
			}

			return ePrimaryColor != ColorType.NONE;
		}

		/// <summary>
		/// The set is cleared first, so an unfounded player or no selection leaves it empty. Beyond
		/// the null check, the selected unit does not affect which tiles glow.
		/// </summary>
		virtual public void getSelectionHighlightImprovements(PlayerType eActivePlayer, Unit pSelectedUnit, HashSet<int> siGlowTiles)
		{
			siGlowTiles.Clear();

			if (!player(eActivePlayer).isFounded())
			{
				return;
			}

			if (pSelectedUnit == null)
			{
				return;
			}

			for (int iI = 0; iI < getNumTiles(); iI++)
			{
				Tile pLoopTile = tileBoundary(iI);

				if (pLoopTile.isBonusImprovement(player(eActivePlayer).getTeam()))
				{
					siGlowTiles.Add(iI);
				}
			}
		}

		/// <summary>
		/// Every tile whose name equals oldName is renamed, so duplicate names are all updated.
		/// </summary>
		virtual public void renameMapElement(string newName, string oldName)
		{
			for (var i = 0; i < getNumTiles(); ++i)
			{
				var pTile = tileBoundary(i);
				if (pTile.getMapElementName() == oldName)
				{
					pTile.setMapElementName(newName);
				}
			}
		}
		
		/// <summary>
		/// A nation is rejected when it is disabled or its content is not owned. With duplicates
		/// allowed, the mode and parameters accept it at once. Otherwise every other slot holding
		/// the same nation is checked against the unique-nation rules. In team-unique mode,
		/// duplicates are refused only within the same team.
		/// </summary>
		protected virtual bool IsValidNationForIndex(NationType eNation, int iIndex, List<int> aiNations)
		{
			IxretecAssert.Assert(eNation >= 0 && (int)eNation < (int)infos().nationsNum(), "invalid nation");

			if (infos().nation(eNation).mbDisabled)
			{
				return false;
			}

            if (!App.CheckContentOwnership(infos().nation(eNation).meGameContentRequired))
            {
                return false;
            }

			// dup nations are always allowed in this mode:
			if (getTeamNation() == infos().Globals.ALLOW_DUPLICATE_NATIONS && mzGameParameters.CanHaveDuplicateNations(infos()))
			{
				return true;
			}

			for (int i = 0; i < aiNations.Count; i++)
			{
				// The slot being validated is skipped so a nation does not conflict with itself.
				if (i == iIndex)
				{
					continue;
				}

				if (aiNations[i] == (int)eNation)
				{
					if (getTeamNation() == infos().Globals.GAME_UNIQUE_NATIONS)
					{
						return false;
					}

					if (!mzGameParameters.CanHaveDuplicateNations(infos()))
					{
						return false;
					}

					if (getTeamNation() == infos().Globals.TEAM_UNIQUE_NATIONS)
					{
						if (mzGameParameters.lPlayerParameters[iIndex].Team == mzGameParameters.lPlayerParameters[i].Team)
						{
							return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Picks uniformly from maps that are not hidden, random or special. It returns NONE when
		/// the list is empty, which also avoids calling randomNext with zero.
		/// </summary>
		protected virtual MapClassType GetRandomMapClass()
		{
			using (var releaseMapList = CollectionCache.GetListScoped<MapClassType>())
			{
				var aeAvailableMaps = releaseMapList.Value;
				infos().Helpers.GetAvailableMapsScripts(aeAvailableMaps, InfoHelpers.MapShowOptions.HIDE_HIDDEN | InfoHelpers.MapShowOptions.HIDE_RANDOM | InfoHelpers.MapShowOptions.HIDE_SPECIAL);
				return aeAvailableMaps.Count == 0 ? MapClassType.NONE : aeAvailableMaps[randomNext(aeAvailableMaps.Count)];
			}
		}

		/// <summary>
		/// Returns the first non-hidden map class flagged as random, or NONE when there is none.
		/// </summary>
		protected virtual MapClassType FindRandomMapClass()
		{
			using (var releaseMapList = CollectionCache.GetListScoped<MapClassType>())
			{
				var aeAvailableMaps = releaseMapList.Value;
				infos().Helpers.GetAvailableMapsScripts(aeAvailableMaps, InfoHelpers.MapShowOptions.HIDE_HIDDEN);
				foreach (var eMapClass in aeAvailableMaps)
				{
					if (infos().mapClass(eMapClass).mbRandom)
						return eMapClass;
				}
				return MapClassType.NONE;
			}
		}
		
		// Used when loading and resuming a game - re save the loaded file with a new counter.
		public virtual void incrementActivePlayerReloads(string playerId)
		{
			// Load counting only happens with the locked-save option, and only when it is the
			// reloading player's turn. Play-by-cloud games then re-upload the save with the new
			// count.
			if (isGameOption(infos().Globals.GAMEOPTION_LOCKED_SAVE))
			{
				var pPlayer = getPlayer(playerId);
				if (pPlayer != null && isCurrentPlayerTurn(pPlayer.getPlayer()))
				{
					pPlayer.setNumGameLoads(pPlayer.getNumGameLoads() + 1);

					if (getGameMode() == GameModeType.PLAY_BY_CLOUD)
					{
						App.SaveCloudGame(this, pPlayer.getPlayer());
					}
				}
			}
		}

		/// <summary>
		/// After a successful upload, a living, non-surrendered active player exits to the menu.
		/// With no active player, sendExit runs instead. A failed upload shows a popup.
		/// </summary>
		public virtual void onCloudSave(bool bSuccess)
		{
			if (bSuccess)
			{
				PlayerType eUploadingPlayer = App.GetClient()?.getActivePlayer() ?? PlayerType.NONE;
				if (eUploadingPlayer != PlayerType.NONE)
				{
					Player pPlayer = player(eUploadingPlayer);
					if (pPlayer.isAlive() && !pPlayer.isSurrendered())
					{
						App.ExitToMenu();
					}
				}
				else
				{
					sendExit();
				}
			}
			else
			{
				App.CreateSimplePopup(textManager().TEXT("TEXT_GAME_PLAYER_FAILED_TO_UPLOAD_TO_CLOUD_POPUP"));
			}
		}

		/// <summary>
		/// Resolves each serialized type name and throws SerializationException for any type
		/// outside the allowed set, which aborts deserialization of that UPDATE record.
		/// </summary>
		private sealed class UpdateDataTypeBinder : System.Runtime.Serialization.SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type pType = Type.GetType(typeName + ", " + assemblyName);
				if (pType == null || !isAllowedType(pType))
				{
					throw new System.Runtime.Serialization.SerializationException("Type not allowed in update data: " + typeName);
				}
				return pType;
			}

			/// <summary>
			/// Arrays are judged by their element type. Primitives, enums, string, decimal,
			/// DateTime, TimeSpan and Guid are accepted. Generics need a definition from
			/// System.Collections.Generic, Nullable or this assembly, with every type argument also
			/// allowed. Any other type must come from the Game assembly.
			/// </summary>
			private static bool isAllowedType(Type pType)
			{
				if (pType.IsArray)
				{
					return isAllowedType(pType.GetElementType());
				}
				if (pType.IsPrimitive || pType.IsEnum || pType == typeof(string) || pType == typeof(decimal) || pType == typeof(DateTime) || pType == typeof(TimeSpan) || pType == typeof(Guid))
				{
					return true;
				}
				if (pType.IsGenericType)
				{
					Type pDef = pType.GetGenericTypeDefinition();
					bool bKnownDef = pDef.Namespace == typeof(List<>).Namespace || pDef == typeof(Nullable<>) || pDef.Assembly == typeof(Game).Assembly;
					return bKnownDef && pType.GetGenericArguments().All(isAllowedType);
				}
				return pType.Assembly == typeof(Game).Assembly;
			}
		}

		private static TimeSpan zOneSecond = new TimeSpan(0, 0, 1);
		
		/// <summary>
		/// Builds the text with a text manager for the requested language. The AI count is the
		/// player count minus the number of humans.
		/// </summary>
		public string getDescription(LanguageType eLanguage)
		{
			using var pTextBuilder = TextBuilder.GetTextBuilder(modSettings().Factory.CreateTextManager(infos(), eLanguage));

			int iNumAIPlayers = getNumPlayersInt() - getNumHumans();
			modSettings().HelpText.buildGameParametersDesc(pTextBuilder, getGameParameters(), iNumAIPlayers, PlayerType.NONE, getGameMode(), this);

			return pTextBuilder.StringBuilder.ToString();
		}
	}
}
