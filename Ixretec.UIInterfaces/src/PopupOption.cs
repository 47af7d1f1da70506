/*
 * Describes popup menu entries and a base class for UI event listeners. PopupOption holds an
 * option's label, sub-label, icon name, enabled flag, close and process flags, and a WidgetData
 * payload. CharacterPopupOption adds a name and passes everything else to the base constructor.
 * BaseUiListener implements every IUIEventListener callback as an empty virtual method, so a
 * subclass overrides only the events it handles.
 */
using Ixretec.SystemCore;
using System;
using System.Collections.Generic;

namespace Ixretec.UIInterfaces
{
    public class PopupOption
    {
        public string text = "";
        public string subText = "";
        public WidgetData widgetData;
        public bool enabled = true;
        /// <summary>
        /// Predicate and argument list stored with the option; this class only keeps them and never
        /// calls the predicate itself.
        /// </summary>
        public Func<List<object>, bool> enabledAction = null;
        /// <summary>
        /// Stays null unless the constructor receives a list, in which case it is a new list with
        /// the same items, so later edits to the caller's list do not show here.
        /// </summary>
        public List<object> enabledParameters = null;
        public bool closesPopup = true;
        public bool processesPopup = false;
        public int optionID = -1;
        public string spriteName = "";


        /// <summary>
        /// pWidgetData is nullable so callers can omit it; without it the option still gets a
        /// non-null WidgetData with an empty type and no data.
        /// </summary>
        public PopupOption(string text,
                           WidgetData? pWidgetData = null,
                           bool enabled = true,
                           Func<List<object>, bool> enabledAction = null,
                           List<object> enabledParameters = null,
                           bool closesPopup = true,
                           bool processesPopup = false,
                           int optionID = -1,
                           string subText = "",
                           string spriteName = "")
        {
            this.text = text;
            this.subText = subText;
            this.enabled = enabled;
            this.enabledAction = enabledAction;
            this.closesPopup = closesPopup;
            this.processesPopup = processesPopup;
            this.optionID = optionID;
            this.spriteName = spriteName;


            // Missing widget data gives type "" rather than null, so the stored WidgetData never
            // reports IsNull.
            string type = pWidgetData.HasValue ? pWidgetData.Value.Type : "";

            if (enabledParameters != null)
            {
                this.enabledParameters = new List<object>();
                this.enabledParameters.AddRange(enabledParameters);
            }

            // Entries are read one by one through the indexer into a new list. For example, data
            // of type "opt" with entries "2" and "x" becomes a new WidgetData("opt", ["2","x"])
            // owned by this option.
            List<string> dataList = new List<string>();

            if (pWidgetData.HasValue)
            {
                for (int i = 0; i < pWidgetData.Value.DataCount; i++)
                {
                    dataList.Add(pWidgetData.Value[i]);
                }
            }

            this.widgetData = new WidgetData(type, dataList);
        }
    }

    public class CharacterPopupOption : PopupOption
    {
        public string name = "";

        public CharacterPopupOption(string name,
                                    string text,
                                    WidgetData? pWidgetData = null,
                                    bool enabled = true,
                                    Func<List<object>, bool> enabledAction = null,
                                    List<object> enabledParameters = null,
                                    bool closesPopup = true,
                                    bool processesPopup = false,
                                    int optionID = -1,
                                    string subText = "",
                                    string spriteName = "")
            : base(text, pWidgetData, enabled, enabledAction, enabledParameters, closesPopup, processesPopup, optionID, subText, spriteName)
        {
            this.name = name;
        }

    }

    /// <summary>
    /// Every body is empty, so events a subclass does not override are silently ignored rather than
    /// forcing each listener to implement all of IUIEventListener.
    /// </summary>
    public abstract class BaseUiListener : IUIEventListener
    {
        public virtual void OnWidgetClicked(WidgetData data) { }
        public virtual void OnWidgetRightClicked(WidgetData data) { }
        public virtual void OnWidgetMiddleClicked(WidgetData data) { }
        public virtual void OnWidgetMouseEnter(WidgetData data) { }
        public virtual void OnWidgetMouseExit(WidgetData data) { }
        public virtual void OnWidgetMouseDown(WidgetData data) { }
        public virtual void OnWidgetMouseUp(WidgetData data) { }
        public virtual void OnWidgetHover(WidgetData data, Func<UnityEngine.Vector2, float, UnityEngine.Vector2> positionFunc) { }

        public virtual void OnWidgetDragBegin(WidgetData data) { }

        public virtual void OnWidgetDrag(WidgetData data) { }

        public virtual void OnWidgetDragEnd(WidgetData data) { }
        public virtual void OnTextLinkClicked(string linkID) { }
        public virtual void OnTextLinkRightClicked(string linkID) { }
        public virtual void OnTextLinkHover(string linkID, Func<UnityEngine.Vector2, float, UnityEngine.Vector2> positionFunc) { }

        public virtual void OnHelpHotkey(string linkID) { }

        public virtual void OnInputChanged(WidgetData data, string inputValue) { }
        public virtual void OnInputSubmitted(WidgetData data, string inputValue) { }

        public virtual void OnSliderChanged(WidgetData data, float value) { }

        public virtual void OnColorChanged(WidgetData data, UnityEngine.Color color) { }

        public virtual void OnReorderList(WidgetData data, int oldIndex, int newIndex) { }
    }
}
