/*
 * Partial ClientUI holds handles to UI attribute tags, static helpers that pack typed values into
 * string-based WidgetData, shortcut properties that reach game state through mManager, and the
 * dirty-flag refresh loop. Callers mark work with makeDirty or by adding IDs to the per-entity
 * dirty sets, and nothing is redrawn until updateDirty runs. updateDirty first drains the tile,
 * city, character and unit sets, which can raise WORKER_RECOMMENDATIONS, then copies and clears
 * mseDirty and dispatches each flag to its update routine. Flags raised during that dispatch stay
 * in mseDirty and wait for the next updateDirty call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using UnityEngine;
using UnityEngine.UI;
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.ClientCore
{
	public partial class ClientUI : TextHelper, IUIEventListener 
	{
		protected TurnStateInfo mLastTurnLabel;
		protected UIAttributeTag mGameUI;
		protected UIAttributeTag mLuxuryButton;
		protected UIAttributeTag mCharacters;
		protected UIAttributeTag mUnits;
		protected UIAttributeTag mTribes;
		protected UIAttributeTag mLawsButton;
		protected UIAttributeTag mNumGoods;
		protected UIAttributeTag mResearchButton;
		protected UIAttributeTag mRedrawTechButton;
		protected UIAttributeTag mTechScreenButton;
		protected UIAttributeTag mAutoplayButton;
		protected UIAttributeTag mSelectedPanel;
		protected UIAttributeTag mQuickActionsPanel;
		protected UIAttributeTag mQueuePanel;
		protected UIAttributeTag mQueueHurryButtons;
		protected UIAttributeTag mChooseResearchPanel;
		protected UIAttributeTag mTurnNotification;
		protected UIAttributeTag mOverviewMap;
		protected UIAttributeTag mFamilyOpinions;
		protected UIAttributeTag mPlayerFamily;
		protected UIAttributeTag mUndoButton;
		protected UIAttributeTag mRedoButton;
		protected UIAttributeTag mReplayTurnButton;
		protected UIAttributeTag mCycleTurnButton;
		protected UIAttributeTag mIsTeamGame;
		protected UIAttributeTag mNumTeams;
		protected UIAttributeTag SelectedCharacter;
		protected UIAttributeTag SelectedCharacterPanel;
		protected UIAttributeTag SelectedPlayer;
		protected UIAttributeTag SelectedTribe;
		protected UIAttributeTag SelectedFamily;
		protected UIAttributeTag SelectedFamilyPanel;
		protected UIAttributeTag SelectedDecisionPanel;
		protected UIAttributeTag SelectedPanelActionButtons;
		protected UIAttributeTag SelectedPanelBasicActionButtons;
		List<int> previousDismissedCategories = new List<int>() { };
		List<int> dismissedCategories = new List<int>() { };
		/// <summary>
		/// One slot per CouncilType, indexed by the enum's integer value; NUM_TYPES gives the
		/// length.
		/// </summary>
		protected int[] maiCouncilMembers = new int[(int)CouncilType.NUM_TYPES];
		const string YIELD_ARROW = "Sprites/GuitarPickUp";
		const string YIELD_NORMAL = "Sprites/GuitarPick";

		private UIAttributeTag mOrdersWidget;
		/// <summary>
		/// Asks every queued tag update to check itself against the event. The list's lock is held
		/// for the whole loop, so other code that locks the same list cannot change it mid-walk.
		/// </summary>
		protected void invalidateQueuedUpdates(QueuedTagUpdateInvalidation invalidationEvent)
		{
			using (new UnityProfileScope("ClientUI.update:InvalidateQueuedUpdates"))
			{
				lock (mQueuedTagUpdates)
				{
					for (int i = 0; i < mQueuedTagUpdates.Count; i++)
					{
						mQueuedTagUpdates[i].CheckValid(invalidationEvent);
					}
				}
			}
		}

		/// <summary>
		/// Turns one widget argument into a string. The InfoBase test uses the static type T, not
		/// the runtime type, so a value whose T is object or exactly InfoBase takes the ToString
		/// path. A null value whose T is not an InfoBase subclass becomes an empty string.
		/// </summary>
		public static string WidgetDataDataToString<T>(T data)
		{
			if (typeof(T).IsSubclassOf(typeof(InfoBase)))
			{
				return (data as InfoBase).SafeTypeString();
			}
			else if (data == null)
			{
				return "";
			}

			return data.ToString();
		}
		/// <summary>
		/// No arguments, so the WidgetData gets a null data list instead of an empty one.
		/// </summary>
		public static WidgetData CreateWidgetData(ItemType eType)
		{
			return new WidgetData(eType.ToStringCached(), (List<string>)null);
		}
		/// <summary>
		/// Single argument: the converted string goes to WidgetData directly, with no list.
		/// </summary>
		public static WidgetData CreateWidgetData<T>(ItemType eType, T data)
		{
			return new WidgetData(eType.ToStringCached(), WidgetDataDataToString(data));
		}
		/// <summary>
		/// The list is borrowed from CollectionCache and given back when the using block ends,
		/// after WidgetData has been built from it. Arguments keep their order, so data1 is always
		/// element 0.
		/// </summary>
		public static WidgetData CreateWidgetData<T, U>(ItemType eType, T data1, U data2)
		{
			using (var dataList = CollectionCache.GetListScoped<string>())
			{
				dataList.Value.Add(WidgetDataDataToString(data1));
				dataList.Value.Add(WidgetDataDataToString(data2));
				return new WidgetData(eType.ToStringCached(), dataList.Value);
			}
		}
		public static WidgetData CreateWidgetData<T, U, V>(ItemType eType, T data1, U data2, V data3)
		{
			using (var dataList = CollectionCache.GetListScoped<string>())
			{
				dataList.Value.Add(WidgetDataDataToString(data1));
				dataList.Value.Add(WidgetDataDataToString(data2));
				dataList.Value.Add(WidgetDataDataToString(data3));
				return new WidgetData(eType.ToStringCached(), dataList.Value);
			}
		}
		/// <summary>
		/// Same as the three-value overload plus a fourth argument fixed to AssetType. It converts
		/// that argument with the same WidgetDataDataToString rules.
		/// </summary>
		public static WidgetData CreateWidgetData<T, U, V>(ItemType eType, T data1, U data2, V data3, AssetType data4)
		{
			using (var dataList = CollectionCache.GetListScoped<string>())
			{
				dataList.Value.Add(WidgetDataDataToString(data1));
				dataList.Value.Add(WidgetDataDataToString(data2));
				dataList.Value.Add(WidgetDataDataToString(data3));
				dataList.Value.Add(WidgetDataDataToString(data4));
				return new WidgetData(eType.ToStringCached(), dataList.Value);
			}
		}
		public static WidgetData CreateWidgetData<T, U, V, W>(ItemType eType, T data1, U data2, V data3, W data4)
		{
			using (var dataList = CollectionCache.GetListScoped<string>())
			{
				dataList.Value.Add(WidgetDataDataToString(data1));
				dataList.Value.Add(WidgetDataDataToString(data2));
				dataList.Value.Add(WidgetDataDataToString(data3));
				dataList.Value.Add(WidgetDataDataToString(data4));
				return new WidgetData(eType.ToStringCached(), dataList.Value);
			}
		}
		public static WidgetData CreateWidgetData<T, U, V, W, X>(ItemType eType, T data1, U data2, V data3, W data4, X data5)
		{
			using (var dataList = CollectionCache.GetListScoped<string>())
			{
				dataList.Value.Add(WidgetDataDataToString(data1));
				dataList.Value.Add(WidgetDataDataToString(data2));
				dataList.Value.Add(WidgetDataDataToString(data3));
				dataList.Value.Add(WidgetDataDataToString(data4));
				dataList.Value.Add(WidgetDataDataToString(data5));
				return new WidgetData(eType.ToStringCached(), dataList.Value);
			}
		}
		/// <summary>
		/// One leading value plus up to ten values of the same type I. Null arguments are left out
		/// rather than stored as empty strings, so the list length varies. For example, data1 set,
		/// data2 to data4 set and the rest null gives four entries. For a non-nullable value type
		/// the null checks are always true, so every argument is added.
		/// </summary>
		public static WidgetData CreateWidgetData<T, I>(ItemType eType, T data1, I data2, I data3, I data4, I data5, I data6, I data7, I data8, I data9, I data10, I data11)
		{
			using (var dataList = CollectionCache.GetListScoped<string>())
			{
				if (data1 != null) dataList.Value.Add(WidgetDataDataToString(data1));
				if (data2 != null) dataList.Value.Add(WidgetDataDataToString(data2));
				if (data3 != null) dataList.Value.Add(WidgetDataDataToString(data3));
				if (data4 != null) dataList.Value.Add(WidgetDataDataToString(data4));
				if (data5 != null) dataList.Value.Add(WidgetDataDataToString(data5));
				if (data6 != null) dataList.Value.Add(WidgetDataDataToString(data6));
				if (data7 != null) dataList.Value.Add(WidgetDataDataToString(data7));
				if (data8 != null) dataList.Value.Add(WidgetDataDataToString(data8));
				if (data9 != null) dataList.Value.Add(WidgetDataDataToString(data9));
				if (data10 != null) dataList.Value.Add(WidgetDataDataToString(data10));
				if (data11 != null) dataList.Value.Add(WidgetDataDataToString(data11));
				return new WidgetData(eType.ToStringCached(), dataList.Value);
			}
		}

		/// <summary>
		/// These three return null when mManager is null, because of the ?. operator.
		/// </summary>
		protected Game Game { get { return mManager?.GameClient; } }
		protected Infos Infos { get { return mManager?.Infos; } }
		protected GameInterfaces Interfaces { get { return mManager?.Interfaces; } }
		protected IGameSpriteRepository spriteRepo { get { return ui.GetGameSpriteRepository(); } }
		protected TechTree techTree { get { return mManager.TechTree; } }
		protected IUserInterface ui { get { return Interfaces.UserInterface; } }
		/// <summary>
		/// The idle-cycling order depends on whether the game is multiplayer, and it is fetched
		/// fresh on every read.
		/// </summary>
		protected List<IdleTurnState> IdleCyclePriority { get { return Interfaces.UserInterface.GetIdleStateOrder(mManager.GameClient.isMultiplayer()); } }
		public TabPanelState CurrentTabPanelState { get { return mCurrentTabPanel; } }
		public TabOverlayState CurrentTabOverlay { get { return mCurrentTabOverlay; } }
		/// <summary>
		/// Write-only: callers can only set the flag. Reading happens elsewhere through
		/// hasNextCycleChanged.
		/// </summary>
		public bool NextCycleDirty { set { hasNextCycleChanged = value; } }
		/// <summary>
		/// Setting this also marks the renderer's tile paths and tile edges dirty, so path and edge
		/// drawing is rebuilt for the new road-to state.
		/// </summary>
		public bool RoadToActive {
			get { return isRoadTo; }
			set
			{
				isRoadTo = value;
				mManager.Renderer.makeDirty(ClientRenderer.DirtyType.TILE_PATHS);
				mManager.Renderer.makeDirty(ClientRenderer.DirtyType.TILE_EDGES);
			}
		}
		public bool ChatActive { get { return isChatActive; } }
		public bool PopupActive { get { return ui.IsPopupActive(); } }
		public ChatType ChatType { get { return mChatType; } }
		public PlayerType ChatPlayer { get { return mChatPlayer; } }
		public virtual HelpText HelpText { get { return mManager.HelpText; } }
		public virtual ColorManager ColorManager { get { return mManager.ColorManager; } }

		/// <summary>
		/// Only records the flag. The matching refresh happens the next time updateDirty runs, and
		/// a repeated mark before then does not cause a second refresh.
		/// </summary>
		public virtual void makeDirty(DirtyType eDirty)
		{
			mseDirty.Add(eDirty);
		}
		protected virtual bool isDirty(DirtyType eDirty)
		{
			return mseDirty.Contains(eDirty);
		}
		/// <summary>
		/// Marks every DirtyType from TECH_PANEL up to, but not including, NUM_TYPES. That forces a
		/// full refresh on the next updateDirty.
		/// </summary>
		public virtual void makeAllDirty()
		{
			for (DirtyType i = DirtyType.TECH_PANEL; i < DirtyType.NUM_TYPES; i++)
			{
				makeDirty(i);
			}
		}



		/// <summary>
		/// Runs the refreshes queued since the last call, working first on single entities and then
		/// on whole panels.
		/// </summary>
		protected virtual void updateDirty()
		{
			// Returns before clearing anything, so all marks survive until the game is ready.
			if (!mManager.isGameReady())
			{
				return;
			}

			// Each dirty tile refreshes its widgets. If it belongs to the city whose worker
			// recommendations are cached, that cache is also marked stale.
			foreach (int iTile in msiDirtyTiles)
			{
				Tile pTile = Game.tile(iTile);
				updateTileWidgets(pTile);

				// This is null when the tile is missing or has no city territory. A null never
				// equals the cached int ID, so such tiles never invalidate the cache.
				int? tileTerritoryID = pTile?.cityTerritory()?.getID();
				if (tileTerritoryID == cachedRecommendationCityID)
					makeDirty(DirtyType.WORKER_RECOMMENDATIONS);
			}
			msiDirtyTiles.Clear();

			// Forgets that a rename popup was opened for a tile once the tile is no longer
			// revealed to the active team.
			foreach (int iTile in msiDirtyRenameTiles)
			{
				if (msiRenamePopupsOpened.Contains(iTile) && !Game.tileBoundary(iTile).isRevealed(mManager.getActiveTeam()))
				{
					msiRenamePopupsOpened.Remove(iTile);
				}
			}
			msiDirtyRenameTiles.Clear();

			foreach (int iCity in msiDirtyCities)
			{
				updateCity(Game.city(iCity));
				if (iCity == cachedRecommendationCityID)
					makeDirty(DirtyType.WORKER_RECOMMENDATIONS);
			}
			msiDirtyCities.Clear();

			// Attack-preview cities go through updateCityWidget with true, which is separate from
			// the full updateCity pass above.
			foreach (int iCity in msiDirtyAttackPreviewCities)
			{
				updateCityWidget(Game.city(iCity), true);
			}
			msiDirtyAttackPreviewCities.Clear();

			// IDs whose character no longer exists are skipped but still cleared from the set.
			foreach (int iChar in msiDirtyCharacters)
			{
				Character pChar = Game.character(iChar);
				if (pChar != null)
				{
					updateCharacterListData(pChar);
				}
			}
			msiDirtyCharacters.Clear();

			foreach (int iChar in msiDirtyCharactersIgnoreReminders)
			{
				Character pChar = Game.character(iChar);
				if (pChar != null)
				{
					updateIgnoreReminders(pChar);
				}
			}
			msiDirtyCharactersIgnoreReminders.Clear();

			// Units are handled like characters. In addition, a change to the unit whose
			// recommendations are cached invalidates that cache.
			foreach (int iUnit in msiDirtyUnits)
			{
				Unit pUnit = Game.unit(iUnit);
				if (pUnit != null)
				{
					updateUnitInfo(pUnit);
					
					if (iUnit == cachedRecommendationWorkerID)
						makeDirty(DirtyType.WORKER_RECOMMENDATIONS);
				}
			}
			msiDirtyUnits.Clear();

			// The flags are copied to a pooled list and mseDirty is cleared before dispatch. That
			// way, handlers that call makeDirty or re-add a flag queue work for the next
			// updateDirty call instead of changing the collection being walked.
			using (var listScoped = CollectionCache.GetListScoped<DirtyType>())
			{
				listScoped.Value.AddSet(mseDirty);
				mseDirty.Clear();
				foreach (DirtyType dirtyValue in listScoped.Value)
				{
					switch (dirtyValue)
					{
						case DirtyType.TECH_PANEL:
							updateTechPanel();
							break;
						case DirtyType.MUSIC_BUTTON:
							ui.SetUIAttribute("MusicPlayer-MusicUnlocked", mManager.activePlayer().isStartMusicUnlock().ToStringCached(), false);
							break;
						// The panel refresh passes true, while YIELD_STOCKPILES passes false and
						// also refreshes the city agent and governor indicators.
						case DirtyType.YIELD_PANEL:
							updateYieldPanel(true);
							break;
						case DirtyType.YIELD_STOCKPILES:
							updateYieldPanel(false);
							updateCityAgents();
							updateCityGovernors();
							break;
						case DirtyType.SELECTION_PANEL:
							updateSelectionPanel();
							break;
						case DirtyType.ACTION_PANEL:
							updateActionPanel();
							break;
						case DirtyType.QUEUE_PANEL:
							updateHurryButtons();
							updateQueuePanel();
							updateSpecialistWidgets();
							break;
						case DirtyType.COMPLETED_BUILDS_PANEL:
							updateCompletedBuildsPanel();
							break;
						// The character list is refreshed whatever tab is open. The family,
						// religion, tribe, player and unit cases below only rebuild their panel
						// when its tab is the current one. They still update whether the tab can
						// be opened.
						case DirtyType.CHARACTERS_PANEL:
							updateCharacters(true);
							updateCanOpenTabPanel(ClientUI.TabPanelState.CHARACTERS);
							updateTabPanelState(false);
							break;
						// FAMILY_PANEL and RELIGION_PANEL both belong to the RELATIONSHIPS tab,
						// and TRIBE_PANEL and PLAYER_PANEL both belong to DIPLOMACY.
						case DirtyType.FAMILY_PANEL:
							updateCanOpenTabPanel(ClientUI.TabPanelState.RELATIONSHIPS);
							if (CurrentTabPanelState == ClientUI.TabPanelState.RELATIONSHIPS)
							{
								updateFamilyPanel();
								updateTabPanelState(false);
							}
							break;
						case DirtyType.RELIGION_PANEL:
							updateCanOpenTabPanel(ClientUI.TabPanelState.RELATIONSHIPS);
							if (CurrentTabPanelState == ClientUI.TabPanelState.RELATIONSHIPS)
							{
								updateReligionPanel();
								updateTabPanelState(false);
							}
							break;
						case DirtyType.TRIBE_PANEL:
							updateCanOpenTabPanel(ClientUI.TabPanelState.DIPLOMACY);
							if (CurrentTabPanelState == ClientUI.TabPanelState.DIPLOMACY)
							{
								updateTribePanel();
								updateTabPanelState(false);
							}
							break;
						case DirtyType.PLAYER_PANEL:
							updateCanOpenTabPanel(ClientUI.TabPanelState.DIPLOMACY);
							if (CurrentTabPanelState == ClientUI.TabPanelState.DIPLOMACY)
							{
								updatePlayerPanel();
								updateTabPanelState(false);
							}
							break;
						case DirtyType.GOAL_PANEL:
							updateGoalPanel();
							ui.SetUIAttribute("VictoryPopup-IsDirty", true.ToStringCached(), false);
							break;
						case DirtyType.LEADER_PANEL:
							updateLeaderPanel();
							break;
						// The log is rebuilt only on the active player's turn or in simultaneous
						// play. Otherwise the flag is dropped, because mseDirty was already
						// cleared.
						case DirtyType.LOG_PANEL:
							if (Game.isCurrentPlayerTurn(mManager.getActivePlayer()) || Game.isSimultaneous())
								updateLogPanel();
							break;
						case DirtyType.CITY_LIST_PANEL:
							updateCityListPanel();
							updateCanOpenTabPanel(ClientUI.TabPanelState.CITIES);
							if (CurrentTabPanelState == ClientUI.TabPanelState.CITIES)
							{
								updateTabPanelState(false);
							}
							break;
						case DirtyType.TRIBE_WIDGETS:
							updateAllTribeWidgets();
							break;
						case DirtyType.IDLE_BUTTONS:
							updateIdleButtons();
							updateIdleButtonLabel(true);
							break;
						case DirtyType.TILE_WIDGETS:
							updateTileWidgets();
							break;
						case DirtyType.CHAT_TYPES:
							updateChatTypes();
							break;
						case DirtyType.CHAT_LIST:
							updateEventLogPanel();
							break;
						case DirtyType.UNIT_LIST:
							updateCanOpenTabPanel(ClientUI.TabPanelState.UNITS);
							if (CurrentTabPanelState == ClientUI.TabPanelState.UNITS)
							{
								updateUnitList();
								updateTabPanelState(false);
							}
							break;
						case DirtyType.UNDO_BUTTONS:
							updateUndoRedoButtons();
							break;
						// After an undo, the remembered decision may no longer exist or be valid.
						// In that case it is reset to -1 and the selection panel is rebuilt, so it
						// does not show the stale decision.
						case DirtyType.MOVE_UNDO:
							updateNotificationsPanel(true, false);
							updateAILogPanel();
							updateUndoRedoButtons();
							DecisionData pDecision = mManager.activePlayer().getDecisionData(miLastDecision);
							if (pDecision == null || !mManager.activePlayer().isDecisionValid(pDecision, true))
							{
								miLastDecision = -1;
								updateSelectionPanel();
							}
							break;
						case DirtyType.TAB_PANEL:
							updateTabPanelState(true);
							break;
						// Ordered cycle queues are cleared only during the active team's turn.
						// Otherwise the flag is dropped.
						case DirtyType.CYCLE_QUEUES:
							if (Game.isTeamTurn(mManager.getActiveTeam()))
							{
								mManager.Selection.clearOrderedCycleQueues();
							}
							break;
						case DirtyType.NEW_TURN:
							updateTurnText();
							updateCharacterPortraits();
							updateCyclerState();
							updateIgnoreRemindersAdult();
							updateRemindersPanel();
							ui.SetUIAttribute("TurnTimer-IsActive", Game.isTurnTimer().ToStringCached(), false);
							break;
						case DirtyType.TURN_TIMER:
							updateTurnTimer();
							break;
						case DirtyType.TURN_TEXT:
							updateTurnText();
							ui.SetUIAttribute("VictoryPopup-IsDirty", true.ToStringCached(), false);
							break;
						// Research selection opens when a redraw is pending or nothing is being
						// researched. The second argument is true only when both hold. For
						// example, redraw true with TechType.NONE gives (true, true), and redraw
						// alone gives (true, false). With no active player both flags are false.
						case DirtyType.CHOOSE_RESEARCH:
							Player pActivePlayer = mManager.activePlayer();
							bool bRedraw = pActivePlayer != null && pActivePlayer.isTechRedraw();
							bool bResearch = pActivePlayer != null && pActivePlayer.getTechResearching() == TechType.NONE;
							mManager.Selection.selectResearch(bRedraw || bResearch, bRedraw && bResearch);
							break;
						case DirtyType.NOTIFICATIONS:
							resetNotifications(true);
							updateNotificationsPanel(true, false);
							break;
						// The AI caches are refreshed only when no background tasks are running.
						// Otherwise the flag is re-added to mseDirty and retried on the next
						// updateDirty.
						case DirtyType.RECOMMENDATIONS:
							if (!mManager.AreTasksRunning())
							{
								mManager.activePlayer()?.AI.refreshCachedValues();
								mManager.activePlayer()?.AI.setCurrentUnitDangers();
								mManager.activePlayer()?.AI.updateCityDanger();
							}
							else
							{
								mseDirty.Add(DirtyType.RECOMMENDATIONS);
							}
							break;
						// Marks the tooltip for rebuild, then re-sends whichever tooltip type is
						// active, using the ID cached when it was shown. Unit and city tooltips
						// carry a HELP_LINK payload, while tile tooltips pass only the tile ID. A
						// missing entity leaves the tooltip unchanged.
						case DirtyType.MOUSEOVER_TOOLTIP:
							mbTooltipNeedsUpdate = true;
							if (ui.IsTooltipTypeActive("TOOLTIP_UNIT"))
							{
								Unit pUnit = Game.unit(unitTooltipDataCache.UnitID);
								if (pUnit != null)
								{
									using (WidgetDataScope dataScope = new WidgetDataScope(
										"HELP_LINK",
										"HELP_UNIT",
										pUnit.getID().ToStringCached()
									))
									{
										ui.SetTooltip(tooltipID => populateUnitTooltip(tooltipID, pUnit), dataScope.DataList.ProfiledToString(), null, "TOOLTIP_UNIT", mbTooltipNeedsUpdate);
									}
								}
							}
							else if (ui.IsTooltipTypeActive("TOOLTIP_TILE"))
							{
								Tile pTile = Game.tile(tileTooltipDataCache.TileID);
								if (pTile != null)
								{
									ui.SetTooltip(tooltipID => populateTileTooltip(tooltipID, pTile), tileTooltipDataCache.TileID.ToStringCached(), null, "TOOLTIP_TILE", mbTooltipNeedsUpdate);
								}
							}
							else if (ui.IsTooltipTypeActive("TOOLTIP_CITY"))
							{
								City pCity = Game.city(lastCityTooltipID);
								if (pCity != null)
								{
									using (WidgetDataScope dataScope = new WidgetDataScope(
										"HELP_LINK",
										"HELP_CITY",
										pCity.getID().ToStringCached()
									))
									{
										ui.SetTooltip(tooltipID => populateCityTooltip(tooltipID, pCity, false), dataScope.DataList.ProfiledToString(), null, "TOOLTIP_CITY", mbTooltipNeedsUpdate);
									}
								}
							}
							else if (ui.IsTooltipTypeActive("TOOLTIP_CITY_FIXED"))
							{
								City pCity = Game.city(lastCityTooltipID);
								if (pCity != null)
								{
									using (WidgetDataScope dataScope = new WidgetDataScope(
										"HELP_LINK",
										"HELP_CITY",
										pCity.getID().ToStringCached()
									))
									{
										ui.SetTooltip(tooltipID => populateCityTooltip(tooltipID, pCity, false), dataScope.DataList.ProfiledToString(), null, "TOOLTIP_CITY_FIXED", mbTooltipNeedsUpdate);
									}
								}
							}
							break;
						// Clearing this flag lets decision cycling resume after it was locked
						// elsewhere.
						case DirtyType.DECISION_LOCK:
							isDecisionCyclingLocked = false;
							break;
						case DirtyType.MISSION_INDICATORS:
							updateCharacterMissions();
							break;
						case DirtyType.AGENT_INDICATORS:
							updateCityAgents();
							updateAgentCityList();
							break;
						case DirtyType.GOVERNOR_INDICATORS:
							updateCityGovernors();
							break;
						case DirtyType.CHARACTER_OPINION:
							updateCharacterOpinions();
							break;
						case DirtyType.LUXURY_BUTTON:
							updateLuxuryPanel();
							break;
						case DirtyType.LAWS_BUTTON:
							updateLawsButton();
							break;
						case DirtyType.WATER_CONTROL_PREVIEW:
							updateWaterControlPreview();
							break;
						// Forgets the cached worker and city IDs (-1 matches no entity) and queues
						// TILE_WIDGETS. Because mseDirty was already copied, the tile widgets
						// refresh on the next updateDirty call, not this one.
						case DirtyType.WORKER_RECOMMENDATIONS:
							cachedRecommendationWorkerID = -1;
							cachedRecommendationCityID = -1;
							makeDirty(DirtyType.TILE_WIDGETS);
							break;
						case DirtyType.REMINDERS:
							updateRemindersPanel();
							break;
						// The tech tree, laws and stats screens are not rebuilt here. Each only
						// gets an IsDirty attribute set to true, with true as the third argument,
						// unlike the other SetUIAttribute calls here.
						case DirtyType.TECH_TREE:
							ui.SetUIAttribute("TechTree-IsDirty", true.ToStringCached(), true);
							break;
						case DirtyType.LAWS_POPUP:
							ui.SetUIAttribute("LawsPopup-IsDirty", true.ToStringCached(), true);
							break;
						case DirtyType.STATS_SCREEN:
							ui.SetUIAttribute("StatsPopup-IsDirty", true.ToStringCached(), true);
							break;
					}
				}
			}
		}
	}
}
