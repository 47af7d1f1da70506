/*
 * Routes UI host events into ClientUI. A left click is switched on the widget's item type and
 * either changes client state and marks a DirtyType for the next update pass, or opens a popup
 * whose close or submit callback is a small context object holding this ClientUI and the widget.
 * Text links and the help hotkey rebuild a WidgetData from the link's id string and reuse the
 * widget path. The other mouse, drag, input, slider and colour handlers do nothing here.
 */
using System;
using System.Collections.Generic;
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;
using UnityEngine;

namespace WelmeZa.ClientCore
{
	public partial class ClientUI : TextHelper, IUIEventListener
	{
		public virtual void OnWidgetClicked(WidgetData pWidget)
		{
			// An item type with no case falls through the switch, and the click does nothing.
			switch (pWidget.GetWidgetType())
			{
			// The inner widget is rebuilt from this widget's data string and dispatched again, so
			// a reminder acts as a click on the widget it points at; a reminder with no data does
			// nothing.
			case ItemType.REMINDERS:
				// A reminder carries the widget it points at, as the hover help reads it.
				if (pWidget.DataCount > 0)
					OnWidgetClicked(WidgetData.FromString(pWidget.FormatDataString()));
				break;
			case ItemType.CYCLE_IDLE_BUILD:
				// The clicked group is recorded before cycling, and the idle buttons are redrawn
				// on the next pass; the military and exploration cases follow the same order.
				lastUnitCycleType = UnitCycleGroupType.CIVILIAN;
				cycleIdleUnits(IdleTurnState.UNIT_CIVILIAN, UnitCycleGroupType.CIVILIAN);
				makeDirty(DirtyType.IDLE_BUTTONS);
				break;
			case ItemType.CYCLE_IDLE_MILITARY:
				lastUnitCycleType = UnitCycleGroupType.MILITARY;
				cycleIdleUnits(IdleTurnState.UNIT_MILITARY, UnitCycleGroupType.MILITARY);
				makeDirty(DirtyType.IDLE_BUTTONS);
				break;
			case ItemType.CYCLE_IDLE_EXPLORATION:
				lastUnitCycleType = UnitCycleGroupType.EXPLORATION;
				cycleIdleUnits(IdleTurnState.UNIT_EXPLORATION, UnitCycleGroupType.EXPLORATION);
				makeDirty(DirtyType.IDLE_BUTTONS);
				break;
			case ItemType.CYCLE_IDLE_CITIES:
				// Cities and decisions cycle through the selection directly and leave
				// lastUnitCycleType unchanged.
				mManager.Selection.cycleGroup(IdleTurnState.CITY, false);
				makeDirty(DirtyType.IDLE_BUTTONS);
				break;
			case ItemType.CYCLE_IDLE_DECISIONS:
				mManager.Selection.cycleGroup(IdleTurnState.DECISION, false);
				makeDirty(DirtyType.IDLE_BUTTONS);
				break;
			case ItemType.CHOOSE_RESEARCH:
				ShowChooseResearchPopup(true, true, true);
				break;
			case ItemType.CITY_LIST_MODE:
				// Toggles between the own-city list and the agent list; each list keeps its own
				// sort column and direction.
				isShowOwnCities = !isShowOwnCities;
				makeDirty(DirtyType.CITY_LIST_PANEL);
				break;
			case ItemType.CITY_LIST_SORT:
				{
					// The column data is the sort type and, for yield columns, the yield.
					CityListSortType eSort = (CityListSortType)pWidget.GetDataInt(0);
					if (isShowOwnCities)
					{
						// Clicking the column already sorted flips the direction, and any other
						// column starts descending (false). Starting descending on column X, a
						// second click on X gives ascending and a third gives descending again.
						isCitySortAscending = (eSort == currentCityListSort) && !isCitySortAscending;
						currentCityListSort = eSort;
					}
					else
					{
						// A second data entry picks the yield, and without one the yield is NONE;
						// the direction flips only when both the column and the yield match the
						// current ones.
						YieldType eYield = (pWidget.DataCount > 1) ? (YieldType)pWidget.GetDataInt(1) : YieldType.NONE;
						isAgentSortAscending = (eSort == currentAgentListSort && eYield == currentAgentYieldSort) && !isAgentSortAscending;
						currentAgentListSort = eSort;
						currentAgentYieldSort = eYield;
					}
					makeDirty(DirtyType.CITY_LIST_PANEL);
					break;
				}
			case ItemType.TAB_PANEL_TAB:
				if (pWidget.DataCount > 0)
				{
					// The data is an enum name; Enum.Parse throws ArgumentException for a name
					// that TabPanelState does not have.
					TabPanelState eState = (TabPanelState)Enum.Parse(typeof(TabPanelState), pWidget[0]);
					// Clicking the open tab closes it, and clicking any other tab switches to that
					// tab.
					mCurrentTabPanel = (mCurrentTabPanel == eState) ? TabPanelState.NONE : eState;
					makeDirty(DirtyType.TAB_PANEL);
				}
				break;
			case ItemType.RESTART_GAME:
				{
					WidgetActionContext context = new WidgetActionContext { owner = this, pWidget = pWidget };
					// A true first data value shows the new-game text, otherwise the restart text;
					// the restart itself runs only from the context's close callback.
					ui.CreatePopup("", TEXT(pWidget.GetDataBool(0) ? "TEXT_HELPTEXT_POPUP_MAIN_MENU_NEW_GAME_HELP" : "TEXT_HELPTEXT_POPUP_MAIN_MENU_RESTART_GAME_HELP"), null, onClose: context.OnConfirmRestart);
					break;
				}
			case ItemType.CLOUD_CONTINUE:
				{
					WidgetActionContext context = new WidgetActionContext { owner = this, pWidget = pWidget };
					ui.CreatePopup("", TEXT("TEXT_HELPTEXT_POPUP_MAIN_MENU_CLOUD_CONTINUE_HELP"), null, onClose: context.OnConfirmCloudContinue);
					break;
				}
			case ItemType.RENAME_RELIGION:
				ShowRenameReligionPopup(pWidget.GetDataEnum<ReligionType>(0, Infos));
				break;
			case ItemType.RENAME_CITY:
				{
					// A city, character or unit that no longer resolves from its ID opens no
					// popup; the same holds in the two cases that follow.
					City pCity = Game.city(pWidget.GetDataInt(0));
					if (pCity != null)
					{
						CityRenameContext context = new CityRenameContext { context = new WidgetActionContext { owner = this, pWidget = pWidget }, pCity = pCity };
						ui.CreateInputPopup("", TEXT("TEXT_UI_RENAME_CITY_POPUP"), pCity.getName(), context.OnCityRenamed, 20, true);
					}
					break;
				}
			case ItemType.RENAME_CHARACTER:
				{
					Character pCharacter = Game.character(pWidget.GetDataInt(0));
					if (pCharacter != null)
					{
						CharacterRenameContext context = new CharacterRenameContext { context = new WidgetActionContext { owner = this, pWidget = pWidget }, pCharacter = pCharacter };
						ui.CreateInputPopup("", TEXT("TEXT_UI_RENAME_CHARACTER_POPUP"), pCharacter.getFirstName(), context.OnCharacterRenamed, 20, true);
					}
					break;
				}
			case ItemType.RENAME_UNIT:
				{
					Unit pUnit = Game.unit(pWidget.GetDataInt(0));
					if (pUnit != null)
					{
						UnitRenameContext context = new UnitRenameContext { context = new WidgetActionContext { owner = this, pWidget = pWidget }, pUnit = pUnit };
						// The unit popup starts empty, while the city and character popups start
						// from the current name.
						ui.CreateInputPopup("", TEXT("TEXT_UI_RENAME_UNIT_POPUP"), "", context.OnUnitRenamed, 20, true);
					}
					break;
				}
			case ItemType.RENAME_LANDMARK:
				{
					// Opened popups are remembered per tile until the tile is no longer revealed.
					int iTile = pWidget.GetDataInt(0);
					LandmarkRenameContext context = new LandmarkRenameContext { tileID = iTile, owner = this };
					msiRenamePopupsOpened.Add(iTile);
					ui.CreateInputPopup("", TEXT("TEXT_UI_RENAME_LANDMARK_POPUP"), "", context.OnLandmarkRenamed, 20, true);
					break;
				}
			case ItemType.KICK_PLAYER:
				{
					PlayerType ePlayer = (PlayerType)pWidget.GetDataInt(0);
					WidgetActionContext widgetContext = new WidgetActionContext { owner = this, pWidget = pWidget };
					// Kicking the active player confirms through the widget context alone; any
					// other player is carried in a PlayerKickContext for its confirm callback.
					if (ePlayer == mManager.getActivePlayer())
					{
						ui.CreatePopup("", TEXT("TEXT_UI_KICK_PLAYER_POPUP"), null, onClose: widgetContext.OnConfirmKickActivePlayer);
					}
					else
					{
						PlayerKickContext context = new PlayerKickContext { context = widgetContext, ePlayer = ePlayer };
						ui.CreatePopup("", TEXT("TEXT_UI_KICK_PLAYER_POPUP"), null, onClose: context.OnConfirmKick);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Does nothing here; subclasses can override it, as they can the other empty handlers
		/// below.
		/// </summary>
		public virtual void OnWidgetRightClicked(WidgetData pWidget)
		{
		}

		public virtual void OnWidgetMiddleClicked(WidgetData pWidget)
		{
		}

		public virtual void OnWidgetMouseDown(WidgetData pWidget)
		{
		}

		public virtual void OnWidgetMouseUp(WidgetData pWidget)
		{
		}

		public virtual void OnWidgetDragBegin(WidgetData pWidget)
		{
		}

		public virtual void OnWidgetDrag(WidgetData pWidget)
		{
		}

		public virtual void OnWidgetDragEnd(WidgetData pWidget)
		{
		}

		/// <summary>
		/// A text link's id is the text form of its widget data, as the hover tooltips use it.
		/// </summary>
		public virtual void OnTextLinkClicked(string linkID)
		{
			OnWidgetClicked(WidgetData.FromString(linkID));
		}

		public virtual void OnTextLinkRightClicked(string linkID)
		{
			// Right-clicks go to OnWidgetRightClicked, which does nothing here.
			OnWidgetRightClicked(WidgetData.FromString(linkID));
		}

		public virtual void OnTextLinkHover(string linkID, Func<Vector2, float, Vector2> positionFunc)
		{
			OnWidgetHover(WidgetData.FromString(linkID), positionFunc);
		}

		public virtual void OnHelpHotkey(string linkID)
		{
			// The help tooltip is shown with no position function, whereas the hover path passes
			// the caller's function.
			TooltipContext context = new TooltipContext { owner = this, pWidget = WidgetData.FromString(linkID), positionFunc = null };
			context.ShowWidgetHelpTooltip();
		}

		public virtual void OnInputChanged(WidgetData pWidget, string inputValue)
		{
		}

		public virtual void OnInputSubmitted(WidgetData pWidget, string inputValue)
		{
		}

		public virtual void OnSliderChanged(WidgetData pWidget, float value)
		{
		}

		public virtual void OnColorChanged(WidgetData pWidget, Color color)
		{
		}

		/// <summary>
		/// Dragging an idle-cycle button to another slot stores the new button order.
		/// </summary>
		public virtual void OnReorderList(WidgetData pWidget, int oldIndex, int newIndex)
		{
			switch (pWidget.GetWidgetType())
			{
			case ItemType.CYCLE_IDLE_BUILD:
			case ItemType.CYCLE_IDLE_MILITARY:
			case ItemType.CYCLE_IDLE_EXPLORATION:
			case ItemType.CYCLE_IDLE_CITIES:
			case ItemType.CYCLE_IDLE_DECISIONS:
				{
					// Works on a copy of IdleCyclePriority, and indices outside it leave the order
					// unchanged. Moving index 0 to 2 in [A, B, C, D] removes A to give [B, C, D],
					// then inserts it at 2 to give [B, C, A, D].
					List<IdleTurnState> order = new List<IdleTurnState>(IdleCyclePriority);
					if (oldIndex < 0 || oldIndex >= order.Count || newIndex < 0 || newIndex >= order.Count)
						break;
					IdleTurnState eState = order[oldIndex];
					order.RemoveAt(oldIndex);
					order.Insert(newIndex, eState);
					// The new order goes to the UI host together with the multiplayer flag, and
					// the idle buttons are then redrawn on the next pass.
					ui.SetIdleStateOrder(order, mManager.GameClient.isMultiplayer());
					makeDirty(DirtyType.IDLE_BUTTONS);
					break;
				}
			}
		}
	}
}
