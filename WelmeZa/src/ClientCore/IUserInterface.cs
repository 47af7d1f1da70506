/*
 * Declares the game's user interface surface: attribute strings keyed by tag, popups, tooltips,
 * templates loaded from XML, a console, map viewports and UI visibility, with event listeners
 * added through AddListener. A static extension adds a generic SetUIAttribute for bools and
 * numbers, which turns the value into text and forwards it to the string overload.
 */
using System;
using System.Collections.Generic;
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;
using WelmeZa.GameCore;
using UnityEngine;

namespace WelmeZa.ClientCore
{
    public interface IUserInterface
    {
        IGameSpriteRepository GetGameSpriteRepository();

        /// <summary>
        /// The two setters take the value as a string or as a StringBuilder, and in both forceSet
        /// is false by default.
        /// </summary>
        void SetUIAttribute(string attributeTag, string strValue, bool forceSet = false);
        void SetUIAttribute(string attributeTag, StringBuilder strValue, bool forceSet = false);
        string GetUIAttribute(string attributeTag);
        void RemoveUIAttribute(string attributeTag);

        UIAttributeTag GetUIAttributeTag(string tagName);
        UIAttributeTag GetUIAttributeTag(string tagName, string id);
        UIAttributeTag GetUIAttributeTag(string tagName, int id);

        List<Pair<string, string>> GetUIAttributeValues();

        AspectRatioType GetAspectRatio();
        void UpdateAspectRatio(int width, int height, bool updateScale = false);

        void SetCursor(CursorStateType type, CursorMode mode);

        void TogglePopup(string popupID);
        /// <summary>
        /// Defaults: input blocked, NORMAL overlay, tile id -1, type POPUP_DEFAULT, no close
        /// callback and sort modifier 0. The close callback takes a bool.
        /// </summary>
        void CreatePopup(string zTitle, string zBody, List<PopupOption> options, bool blockInput = true, PopupOverlayType overlayType = PopupOverlayType.NORMAL, int iTileID = -1, string popupType = "POPUP_DEFAULT", Action<bool> onClose = null, int sortModifier = 0);
        /// <summary>
        /// onClosed is given a string, and maxLength defaults to -1.
        /// </summary>
        void CreateInputPopup(string zTitle, string zBody, string zInitText, Action<string> onClosed, int maxLength = -1, bool showOverlay = true, PopupOverlayType overlayType = PopupOverlayType.NORMAL, string popupType = "POPUP_INPUT", int sortModifier = 0);
        /// <summary>
        /// onClosed takes a bool and a List of KeyCode values.
        /// </summary>
        void CreateEditHotkeyPopup(string zTitle, string zBody, HotkeyType eHotkey, Action<bool, List<KeyCode>> onClosed, bool showOverlay = true, PopupOverlayType overlayType = PopupOverlayType.NORMAL, string popupType = "POPUP_EDIT_HOTKEY", int sortModifier = 0);
        void SetPopupActive(string popupID, bool clearSelection, List<PopupOption> options = null, Action<bool> onClose = null);
        void SetPopupInactive(string popupID, bool bCancel);
        void SelectPopupOption(int option);
        void UpdatePopupOptions(string popupID);
        void TryEscapeToCloseTopPopup();
        bool IsPopupActive(string popupID = null);
        bool IsFileBrowserActive();
        bool IsBugReportingActive();
        bool DoesPopupBlockInput();

        void SetPopupScale(float scale);

        void SetTooltipScale(float scale);

        void ClearTooltip();
        /// <summary>
        /// Simple tooltips take ready-made text; the other tooltip setters take a populateFunc that
        /// is given an int and returns a bool.
        /// </summary>
        void SetSimpleTooltip(StringBuilder text, string linkId, Func<Vector2, float, Vector2> positionConverter = null, bool bForce = false);
        void SetSimpleTooltip(StringBuilder text, string linkId, Func<Vector2, float, Vector2> positionConverter, string tooltipType, string tooltipAttributeName, bool bForce = false);
        /// <summary>
        /// positionConverter maps a Vector2 and a float to a Vector2.
        /// </summary>
        void SetTooltip(Func<int, bool> populateFunc, string linkId, Func<Vector2, float, Vector2> positionConverter);
        void SetTooltip(Func<int, bool> populateFunc, string linkId, Func<Vector2, float, Vector2> positionConverter, string tooltipType, bool bForce = false);
        /// <summary>
        /// World-position tooltips take a 3D point, an offset and a TooltipLocation in place of a
        /// position converter.
        /// </summary>
        void SetWorldPositionTooltip(Func<int, bool> populateFunc, string linkId, Vector3 position, Vector2 offset, TooltipLocation tooltipLocation);
        void SetWorldPositionTooltip(Func<int, bool> populateFunc, string linkId, Vector3 position, Vector2 offset, TooltipLocation tooltipLocation, string tooltipType, bool bForce = false);
        void SetLockedTooltip(Func<int, bool> populateFunc, string linkId, Func<Vector2, float, Vector2> positionConverter);
        void ClearFrozenTooltips();

        bool IsLockedTooltipActive();
        bool IsTooltipFrozen();

        bool ShouldLockMouseover(string zLinkId);

        bool IsTooltipTypeUnderMouse(string tooltipType);
        bool IsFixedTooltipActive();
        bool IsTooltipTypeActive(string tooltipType);

        void LoadInterfaceXml(string path);
        bool TemplateObjectExists(string id);

        /// <summary>
        /// replacementStrings is a string-to-string dictionary passed with the template name, and
        /// the method returns a bool.
        /// </summary>
        bool CreateTemplateObject(string templateName, string id, Dictionary<string, string> replacementStrings);
        void RemoveTemplateObject(string id);

        void AddListener(IUIEventListener listener);
        void RemoveListener(IUIEventListener listener);

        bool InterfaceVisible { get; set; }
        bool TooltipsVisible { get; set; }

        /// <summary>
        /// includeWorldSpace defaults to true.
        /// </summary>
        void SetShowUI(bool bShow, bool includeWorldSpace = true);

        bool IsGameEditorActive();
        /// <summary>
        /// Takes the Game to edit; isConsole defaults to false.
        /// </summary>
        void ToggleGameEditor(Game game, bool isConsole = false);

        // Console
        void SetConsoleActive(bool bActive);
        void ToggleConsoleActive();

        /// <summary>
        /// The handler is given the argument strings and returns a string; helpText defaults to
        /// empty.
        /// </summary>
        void AddConsoleCommand(string commandString, Func<string[], string> action, string helpText = "");
        List<string> GetConsoleCommands();

        bool IsConsoleActive();
        bool IsConsoleFocused();
        /// <summary>
        /// inputID defaults to null.
        /// </summary>
        bool IsInputFieldFocused(string inputID = null);

        // mouse

        bool IsMouseOnUI();
        bool IsMouseOnScrollRect();
        bool IsDraggingUI();

        void AddFloatyText(string text, Vector3 position);
        void AddFloatyText(string text, Vector3 position, Color color);

        bool IsMapMaxExtents(MapType eMapType);
        void SetMapMaxExtents(MapType eMapType, bool bMax);

        void SetMapVisibleExtents(MapType eMapType, Rect bound);

        void SetMapWorldExtents(MapType eMapType, Rect bounds);
        Rect GetMapExtents(MapType eMapType);

        /// <summary>
        /// The conversions between world and viewport return nullable vectors, so callers must
        /// check for null before using the result.
        /// </summary>
        Vector3? GetMapWorldPoint(MapType eMapType, Vector2 posViewport);
        Vector3? GetMapViewportPoint(MapType eMapType, Vector3 worldPosition);

        Vector2? GetMapViewport(MapType eMapType, Vector3 posWorld);

        void DirtyMap(MapType eMapType);

        bool IsMapLayerVisible(MapType eMapType, string layer);
        void SetMapLayerVisible(MapType eMapType, string layer, bool visible);

        /// <summary>
        /// Idle state order is read and written separately for single-player and for multiplayer,
        /// chosen by the multiplayer flag.
        /// </summary>
        List<IdleTurnState> GetIdleStateOrder(bool multiplayer);
        void SetIdleStateOrder(List<IdleTurnState> stateOrder, bool multiplayer);

        void TriggerOnHelpHotkey();
        void Update();



    }

    /// <summary>
    /// Extension methods are chosen only when no instance method fits. A bool or number matches
    /// neither the string nor the StringBuilder overload, so calls with such values reach this
    /// method.
    /// </summary>
    public static class UserInterfaceExtensions
    {
        /// <summary>
        /// Sets an attribute from a bool or number in the same text form as ToStringCached.
        /// </summary>
        public static void SetUIAttribute<T>(this IUserInterface ui, string attributeTag, T value, bool forceSet = false) where T : struct
        {
            // T is constrained to struct, so a string argument can never bind here and still goes
            // to the instance overload.
            ui.SetUIAttribute(attributeTag, value.ToStringCached(), forceSet);
        }
    }
}
