// Stand-in for the game host's UI widget host (the engine-side user interface): keeps the attributes, popups, tooltips and listeners the client sets, and draws nothing.
using System;
using System.Collections.Generic;
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;
using UnityEngine;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.ClientCore
{
	public class HostUserInterface : IUserInterface
	{
		/// <summary>
		/// An open popup: its options and what to call when it closes.
		/// </summary>
		public class Popup
		{
			public string mzID;
			public string mzTitle;
			public string mzBody;
			public List<PopupOption> maOptions;
			public Action<bool> mpOnClose;
			public Action<string> mpOnInputClosed;
			public bool mbBlockInput;
		}

		protected TextManager mpTextManager;
		protected IGameSpriteRepository mpSprites;
		protected Dictionary<string, string> mapAttributes = new Dictionary<string, string>();
		protected List<IUIEventListener> maListeners = new List<IUIEventListener>();
		protected Dictionary<string, Func<string[], string>> mapConsoleCommands = new Dictionary<string, Func<string[], string>>();
		protected Dictionary<string, Dictionary<string, string>> mapTemplateObjects = new Dictionary<string, Dictionary<string, string>>();
		protected Dictionary<MapType, Rect> mapMapExtents = new Dictionary<MapType, Rect>();
		protected HashSet<MapType> mseMaxMaps = new HashSet<MapType>();
		protected HashSet<string> mseHiddenMapLayers = new HashSet<string>();
		protected List<IdleTurnState>[] maaeIdleStateOrder = new List<IdleTurnState>[2];
		protected AspectRatioType meAspectRatio = AspectRatioType.NONE;
		protected bool mbConsoleActive;
		protected bool mbGameEditorActive;

		/// <summary>
		/// Open popups, the top one last.
		/// </summary>
		public List<Popup> maPopups = new List<Popup>();
		public string mzTooltipLinkID;
		public string mzTooltipText;
		public List<string> mazFloatyTexts = new List<string>();

		public HostUserInterface(TextManager pTextManager, IGameSpriteRepository pSprites)
		{
			mpTextManager = pTextManager;
			mpSprites = pSprites;
			for (int i = 0; i < maaeIdleStateOrder.Length; i++)
			{
				maaeIdleStateOrder[i] = new List<IdleTurnState> { IdleTurnState.DECISION, IdleTurnState.UNIT_CIVILIAN, IdleTurnState.UNIT_MILITARY, IdleTurnState.UNIT_EXPLORATION, IdleTurnState.CITY };
			}
		}

		public virtual IGameSpriteRepository GetGameSpriteRepository() { return mpSprites; }

		// attributes
		public virtual void SetUIAttribute(string attributeTag, string strValue, bool forceSet = false) { mapAttributes[attributeTag] = strValue ?? ""; }
		/// <summary>
		/// The text is turned into a string and sent to the string overload, which in this stub
		/// ignores forceSet and stores null as an empty string.
		/// </summary>
		public virtual void SetUIAttribute(string attributeTag, StringBuilder strValue, bool forceSet = false) { SetUIAttribute(attributeTag, strValue?.ToString(), forceSet); }
		public virtual string GetUIAttribute(string attributeTag) { return mapAttributes.TryGetValue(attributeTag, out string zValue) ? zValue : null; }
		public virtual void RemoveUIAttribute(string attributeTag) { mapAttributes.Remove(attributeTag); }
		public virtual UIAttributeTag GetUIAttributeTag(string tagName) { return new UIAttributeTag(this, mpTextManager, tagName); }
		public virtual UIAttributeTag GetUIAttributeTag(string tagName, string id) { return GetUIAttributeTag(tagName + "-" + id); }
		public virtual UIAttributeTag GetUIAttributeTag(string tagName, int id) { return GetUIAttributeTag(tagName + "-" + id); }

		public virtual List<Pair<string, string>> GetUIAttributeValues()
		{
			List<Pair<string, string>> aValues = new List<Pair<string, string>>();
			foreach (KeyValuePair<string, string> pair in mapAttributes)
			{
				aValues.Add(new Pair<string, string>(pair.Key, pair.Value));
			}
			return aValues;
		}

		public virtual AspectRatioType GetAspectRatio() { return meAspectRatio; }
		public virtual void UpdateAspectRatio(int width, int height, bool updateScale = false) { }
		public virtual void SetCursor(CursorStateType type, CursorMode mode) { }

		// popups
		protected virtual Popup findPopup(string popupID)
		{
			return maPopups.Find(p => p.mzID == popupID);
		}

		protected virtual void closePopup(Popup pPopup, bool bCancel)
		{
			maPopups.Remove(pPopup);
			pPopup.mpOnClose?.Invoke(bCancel);
		}

		public virtual void TogglePopup(string popupID)
		{
			Popup pPopup = findPopup(popupID);
			if (pPopup != null)
			{
				closePopup(pPopup, true);
			}
			else
			{
				SetPopupActive(popupID, false);
			}
		}

		public virtual void CreatePopup(string zTitle, string zBody, List<PopupOption> options, bool blockInput = true, PopupOverlayType overlayType = PopupOverlayType.NORMAL, int iTileID = -1, string popupType = "POPUP_DEFAULT", Action<bool> onClose = null, int sortModifier = 0)
		{
			// In this stub the popup type doubles as the popup's ID, and the overlay, tile and
			// sort arguments are ignored.
			maPopups.Add(new Popup { mzID = popupType, mzTitle = zTitle, mzBody = zBody, maOptions = options ?? new List<PopupOption>(), mpOnClose = onClose, mbBlockInput = blockInput });
		}

		public virtual void CreateInputPopup(string zTitle, string zBody, string zInitText, Action<string> onClosed, int maxLength = -1, bool showOverlay = true, PopupOverlayType overlayType = PopupOverlayType.NORMAL, string popupType = "POPUP_INPUT", int sortModifier = 0)
		{
			maPopups.Add(new Popup { mzID = popupType, mzTitle = zTitle, mzBody = zBody ?? zInitText, maOptions = new List<PopupOption>(), mpOnInputClosed = onClosed, mbBlockInput = true });
		}

		public virtual void CreateEditHotkeyPopup(string zTitle, string zBody, HotkeyType eHotkey, Action<bool, List<KeyCode>> onClosed, bool showOverlay = true, PopupOverlayType overlayType = PopupOverlayType.NORMAL, string popupType = "POPUP_EDIT_HOTKEY", int sortModifier = 0)
		{
			// Closing this stub's hotkey popup always hands onClosed an empty key list, with
			// success meaning the close was not a cancel.
			maPopups.Add(new Popup { mzID = popupType, mzTitle = zTitle, mzBody = zBody, maOptions = new List<PopupOption>(), mpOnClose = bCancel => onClosed?.Invoke(!bCancel, new List<KeyCode>()), mbBlockInput = true });
		}

		/// <summary>
		/// The host enters text into the top input popup; its callback sees the popup still open, as the callers that close it expect.
		/// </summary>
		public virtual void SubmitInputPopup(string zText)
		{
			Popup pPopup = maPopups.FindLast(p => p.mpOnInputClosed != null);
			if (pPopup != null)
			{
				pPopup.mpOnInputClosed(zText);
				maPopups.Remove(pPopup);
			}
		}

		public virtual void SetPopupActive(string popupID, bool clearSelection, List<PopupOption> options = null, Action<bool> onClose = null)
		{
			Popup pPopup = findPopup(popupID);
			if (pPopup == null)
			{
				maPopups.Add(new Popup { mzID = popupID, maOptions = options ?? new List<PopupOption>(), mpOnClose = onClose });
			}
			else if (options != null)
			{
				pPopup.maOptions = options;
			}
		}

		public virtual void SetPopupInactive(string popupID, bool bCancel)
		{
			Popup pPopup = findPopup(popupID);
			if (pPopup != null)
			{
				closePopup(pPopup, bCancel);
			}
		}

		/// <summary>
		/// Choosing an option of the top popup clicks its widget for the listeners.
		/// </summary>
		public virtual void SelectPopupOption(int option)
		{
			if (maPopups.Count == 0)
			{
				return;
			}
			Popup pPopup = maPopups[maPopups.Count - 1];
			if (option < 0 || option >= pPopup.maOptions.Count || !pPopup.maOptions[option].enabled)
			{
				return;
			}
			PopupOption pOption = pPopup.maOptions[option];
			if (pOption.closesPopup)
			{
				closePopup(pPopup, false);
			}
			if (!string.IsNullOrEmpty(pOption.widgetData.Type))
			{
				ClickWidget(pOption.widgetData);
			}
		}

		public virtual void UpdatePopupOptions(string popupID) { }

		public virtual void TryEscapeToCloseTopPopup()
		{
			if (maPopups.Count > 0)
			{
				closePopup(maPopups[maPopups.Count - 1], true);
			}
		}

		public virtual bool IsPopupActive(string popupID = null) { return (popupID == null) ? maPopups.Count > 0 : findPopup(popupID) != null; }
		public virtual bool IsFileBrowserActive() { return false; }
		public virtual bool IsBugReportingActive() { return false; }
		public virtual bool DoesPopupBlockInput() { return maPopups.Exists(p => p.mbBlockInput); }
		public virtual void SetPopupScale(float scale) { }

		// tooltips
		public virtual void SetTooltipScale(float scale) { }

		public virtual void ClearTooltip()
		{
			mzTooltipLinkID = null;
			mzTooltipText = null;
		}

		public virtual void SetSimpleTooltip(StringBuilder text, string linkId, Func<Vector2, float, Vector2> positionConverter = null, bool bForce = false)
		{
			mzTooltipLinkID = linkId;
			mzTooltipText = text?.ToString();
		}

		public virtual void SetSimpleTooltip(StringBuilder text, string linkId, Func<Vector2, float, Vector2> positionConverter, string tooltipType, string tooltipAttributeName, bool bForce = false)
		{
			SetSimpleTooltip(text, linkId, positionConverter, bForce);
		}

		/// <summary>
		/// The tooltip is filled at once by its populate function.
		/// </summary>
		public virtual void SetTooltip(Func<int, bool> populateFunc, string linkId, Func<Vector2, float, Vector2> positionConverter)
		{
			mzTooltipLinkID = linkId;
			// In this stub the populate function runs once with 0, and its result is ignored.
			populateFunc?.Invoke(0);
		}

		public virtual void SetTooltip(Func<int, bool> populateFunc, string linkId, Func<Vector2, float, Vector2> positionConverter, string tooltipType, bool bForce = false) { SetTooltip(populateFunc, linkId, positionConverter); }
		public virtual void SetWorldPositionTooltip(Func<int, bool> populateFunc, string linkId, Vector3 position, Vector2 offset, TooltipLocation tooltipLocation) { SetTooltip(populateFunc, linkId, null); }
		public virtual void SetWorldPositionTooltip(Func<int, bool> populateFunc, string linkId, Vector3 position, Vector2 offset, TooltipLocation tooltipLocation, string tooltipType, bool bForce = false) { SetTooltip(populateFunc, linkId, null); }
		public virtual void SetLockedTooltip(Func<int, bool> populateFunc, string linkId, Func<Vector2, float, Vector2> positionConverter) { SetTooltip(populateFunc, linkId, positionConverter); }
		public virtual void ClearFrozenTooltips() { }
		public virtual bool IsLockedTooltipActive() { return false; }
		public virtual bool IsTooltipFrozen() { return false; }
		public virtual bool ShouldLockMouseover(string zLinkId) { return false; }
		public virtual bool IsTooltipTypeUnderMouse(string tooltipType) { return false; }
		public virtual bool IsFixedTooltipActive() { return false; }
		/// <summary>
		/// The tooltip type is ignored in this stub; any tooltip with a link ID counts as active.
		/// </summary>
		public virtual bool IsTooltipTypeActive(string tooltipType) { return mzTooltipLinkID != null; }

		// templates and listeners
		public virtual void LoadInterfaceXml(string path) { }
		public virtual bool TemplateObjectExists(string id) { return mapTemplateObjects.ContainsKey(id); }

		public virtual bool CreateTemplateObject(string templateName, string id, Dictionary<string, string> replacementStrings)
		{
			if (mapTemplateObjects.ContainsKey(id))
			{
				return false;
			}
			mapTemplateObjects[id] = replacementStrings;
			return true;
		}

		public virtual void RemoveTemplateObject(string id) { mapTemplateObjects.Remove(id); }
		public virtual void AddListener(IUIEventListener listener) { if (!maListeners.Contains(listener)) maListeners.Add(listener); }
		public virtual void RemoveListener(IUIEventListener listener) { maListeners.Remove(listener); }

		/// <summary>
		/// The host clicks a widget: every listener hears it.
		/// </summary>
		public virtual void ClickWidget(WidgetData pWidget)
		{
			foreach (IUIEventListener pListener in maListeners.ToArray())
			{
				pListener.OnWidgetClicked(pWidget);
			}
		}

		public virtual bool InterfaceVisible { get; set; } = true;
		public virtual bool TooltipsVisible { get; set; } = true;

		public virtual void SetShowUI(bool bShow, bool includeWorldSpace = true) { InterfaceVisible = bShow; }
		public virtual bool IsGameEditorActive() { return mbGameEditorActive; }
		public virtual void ToggleGameEditor(Game game, bool isConsole = false) { mbGameEditorActive = !mbGameEditorActive; }

		// console
		public virtual void SetConsoleActive(bool bActive) { mbConsoleActive = bActive; }
		public virtual void ToggleConsoleActive() { mbConsoleActive = !mbConsoleActive; }
		public virtual void AddConsoleCommand(string commandString, Func<string[], string> action, string helpText = "") { mapConsoleCommands[commandString] = action; }
		public virtual List<string> GetConsoleCommands() { return new List<string>(mapConsoleCommands.Keys); }
		public virtual bool IsConsoleActive() { return mbConsoleActive; }
		/// <summary>
		/// This stub counts the console as focused whenever it is active.
		/// </summary>
		public virtual bool IsConsoleFocused() { return mbConsoleActive; }
		public virtual bool IsInputFieldFocused(string inputID = null) { return false; }

		// mouse
		public virtual bool IsMouseOnUI() { return false; }
		public virtual bool IsMouseOnScrollRect() { return false; }
		public virtual bool IsDraggingUI() { return false; }

		public virtual void AddFloatyText(string text, Vector3 position) { mazFloatyTexts.Add(text); }
		public virtual void AddFloatyText(string text, Vector3 position, Color color) { mazFloatyTexts.Add(text); }

		// minimaps
		public virtual bool IsMapMaxExtents(MapType eMapType) { return mseMaxMaps.Contains(eMapType); }

		public virtual void SetMapMaxExtents(MapType eMapType, bool bMax)
		{
			if (bMax)
			{
				mseMaxMaps.Add(eMapType);
			}
			else
			{
				mseMaxMaps.Remove(eMapType);
			}
		}

		public virtual void SetMapVisibleExtents(MapType eMapType, Rect bound) { }
		public virtual void SetMapWorldExtents(MapType eMapType, Rect bounds) { mapMapExtents[eMapType] = bounds; }
		public virtual Rect GetMapExtents(MapType eMapType) { return mapMapExtents.TryGetValue(eMapType, out Rect bounds) ? bounds : new Rect(); }
		/// <summary>
		/// This stub maps no minimap point: this and the next two calls always give null.
		/// </summary>
		public virtual Vector3? GetMapWorldPoint(MapType eMapType, Vector2 posViewport) { return null; }
		public virtual Vector3? GetMapViewportPoint(MapType eMapType, Vector3 worldPosition) { return null; }
		public virtual Vector2? GetMapViewport(MapType eMapType, Vector3 posWorld) { return null; }
		public virtual void DirtyMap(MapType eMapType) { }
		public virtual bool IsMapLayerVisible(MapType eMapType, string layer) { return !mseHiddenMapLayers.Contains(eMapType + "-" + layer); }

		public virtual void SetMapLayerVisible(MapType eMapType, string layer, bool visible)
		{
			if (visible)
			{
				mseHiddenMapLayers.Remove(eMapType + "-" + layer);
			}
			else
			{
				mseHiddenMapLayers.Add(eMapType + "-" + layer);
			}
		}

		public virtual List<IdleTurnState> GetIdleStateOrder(bool multiplayer) { return maaeIdleStateOrder[multiplayer ? 1 : 0]; }
		public virtual void SetIdleStateOrder(List<IdleTurnState> stateOrder, bool multiplayer) { maaeIdleStateOrder[multiplayer ? 1 : 0] = stateOrder; }

		public virtual void TriggerOnHelpHotkey()
		{
			foreach (IUIEventListener pListener in maListeners.ToArray())
			{
				pListener.OnHelpHotkey(mzTooltipLinkID);
			}
		}

		public virtual void Update() { }
	}
}
