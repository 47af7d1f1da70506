/*
 * Defines the contracts between UI code and the game. IUIManager gathers handlers for game state,
 * events, assets, text, audio and color, and each handler is defined as its own interface here.
 * IUIEventHandler's Trigger methods mirror the widget callbacks of IUIEventListener one for one.
 * The listener also has text-link and help-hotkey callbacks that have no Trigger counterpart.
 * Readiness is signalled to listener objects that are added and removed in pairs on
 * IUIGameHandler.
 */
using UnityEngine;

namespace Ixretec.UIInterfaces
{
	public interface IUIManager
	{
        bool IsMouseOnUI();

        IUIGameHandler GameHandler { get; }
        IUIEventHandler EventHandler { get; }
        IUIAssetHandler AssetHandler { get; }
        IUITextHandler TextHandler { get; }
        /// <summary>
        /// Typed as IUIAudioHandler, which also carries the click and hover methods of
        /// IUIButtonAudioHandler through inheritance.
        /// </summary>
        IUIAudioHandler AudioManager { get; }
        IUIColorHandler ColorManager { get; }

    }

    public interface IUITextHandler
    {
        void Uninit();

        void RegisterLanguageChange(System.Action onLanguageChange);

        void UnregisterLanguageChange(System.Action onLanguageChange);

        bool IsLocalized(string textTag);

        string GetText(string textTag);
    }

    public interface IUIAssetHandler
    {
        string GetAssetPath(string assetTag);
        string GetFontPath(string fontTag);
        string GetFontMaterialPath(string fontTag);
    }

    public interface IUIColorHandler
    {
        /// <summary>
        /// Try pattern: the return value tells whether the string parsed, and the result comes back
        /// through color.
        /// </summary>
        bool TryParseColorFromString(string colorString, out Color color);
    }

    public interface IUIAudioHandler : IUIButtonAudioHandler
    {
        void PlaySound(string audioTypeName, bool immediatelyBufferPlayback = false);
    }

    public interface IUIButtonAudioHandler
    {
        /// <summary>
        /// Both parameters have defaults, so a caller can play the standard click with no
        /// arguments.
        /// </summary>
        void PlayUiElementClick(string audioType = "", bool isDeactivated = false);
        void PlayUiElementHover(string audioType = "");
    }

    /// <summary>
    /// Each Trigger method takes the same arguments as the IUIEventListener callback with the
    /// matching name.
    /// </summary>
    public interface IUIEventHandler
    {
        void TriggerOnWidgetClicked(WidgetData data);
        void TriggerOnWidgetRightClicked(WidgetData data);
        void TriggerOnWidgetMiddleClicked(WidgetData data);
        void TriggerOnWidgetMouseEnter(WidgetData data);
        void TriggerOnWidgetMouseExit(WidgetData data);
        void TriggerOnWidgetMouseDown(WidgetData data);
        void TriggerOnWidgetMouseUp(WidgetData data);
        void TriggerOnWidgetDragBegin(WidgetData data);
        void TriggerOnWidgetDrag(WidgetData data);
        void TriggerOnWidgetDragEnd(WidgetData data);
        void TriggerOnWidgetHover(WidgetData data, System.Func<Vector2, float, Vector2> positionFunc);
        void TriggerOnInputChanged(WidgetData data, string inputValue);
        void TriggerOnInputSubmitted(WidgetData data, string inputValue);
        void TriggerOnSliderChanged(WidgetData data, float value);
        void TriggerOnColorChanged(WidgetData data, Color color);
        void TriggerOnReorderList(WidgetData data, int oldIndex, int newIndex);
    }

    /// <summary>
    /// BaseUiListener gives all of these empty virtual bodies, so implementers can derive from it
    /// and override only a subset.
    /// </summary>
    public interface IUIEventListener
    {
        void OnWidgetClicked(WidgetData data);
        void OnWidgetRightClicked(WidgetData data);
        void OnWidgetMiddleClicked(WidgetData data);
        void OnWidgetMouseEnter(WidgetData data);
        void OnWidgetMouseExit(WidgetData data);
        void OnWidgetMouseDown(WidgetData data);
        void OnWidgetMouseUp(WidgetData data);
        void OnWidgetHover(WidgetData data, System.Func<Vector2, float, Vector2> positionFunc);

        void OnWidgetDragBegin(WidgetData data);

        void OnWidgetDrag(WidgetData data);

        void OnWidgetDragEnd(WidgetData data);
        void OnTextLinkClicked(string linkID);
        void OnTextLinkRightClicked(string linkID);
        void OnTextLinkHover(string linkID, System.Func<Vector2, float, Vector2> positionFunc);

        void OnHelpHotkey(string linkID);

        void OnInputChanged(WidgetData data, string inputValue);
        void OnInputSubmitted(WidgetData data, string inputValue);

        void OnSliderChanged(WidgetData data, float value);

        void OnColorChanged(WidgetData data, Color color);

        void OnReorderList(WidgetData data, int oldIndex, int newIndex);
    }

    public interface IUIGameHandler
    {
        bool IsGameReady();

        bool ShowGame();

        /// <summary>
        /// Add and Remove come in pairs for both listener kinds; IGameReadyListener and
        /// IUIReadyListener each expose a single callback with no arguments.
        /// </summary>
        void AddGameReadyListener(IGameReadyListener listener);

        void RemoveGameReadyListener(IGameReadyListener listener);

        void AddUIReadyListener(IUIReadyListener listener);

        void RemoveUIReadyListener(IUIReadyListener listener);
    }

    public interface IGameReadyListener
    {
        void OnGameReady();
    }

    public interface IUIReadyListener
    {
        void OnUIReady();
    }
}
