/*
 * Holds data for buttons and labels, plus WidgetData, the value that identifies a widget.
 * WidgetData pairs a type string with an ordered list of data strings. It converts to and from a
 * comma-joined form "type,d1,d2", and its hash is built from that form. WidgetDataScope holds up
 * to five data fields and writes their joined text into a pooled StringBuilder only after a field
 * changes; it returns the builder to the pool on Dispose. UIButtonData, UIActionButtonData and
 * UILabelData bundle display text and state with the WidgetData for their widget.
 */
using Ixretec.SystemCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixretec.UIInterfaces
{
    public class UIButtonData
    {
        public string SpriteName;
        public string Label;
        public WidgetData Data;
        public bool IsInteractable;

        /// <summary>
        /// Default data has Type "" (not null), so IsNull() is false; Clear instead uses
        /// default(WidgetData).
        /// </summary>
        public UIButtonData()
        {
            this.SpriteName = "";
            this.Label = "";
            this.Data = new WidgetData("");
            this.IsInteractable = true;
        }

        public UIButtonData(string label, WidgetData data, bool isInteractable)
        {
            this.SpriteName = "";
            this.Label = label;
            this.Data = data;
            this.IsInteractable = isInteractable;
        }

        public UIButtonData(string label, string spriteName, WidgetData data, bool isInteractable)
        {
            this.SpriteName = spriteName;
            this.Label = label;
            this.Data = data;
            this.IsInteractable = isInteractable;
        }
        
        /// <summary>
        /// Resets in place and returns this for chaining. Data becomes default(WidgetData), with
        /// Type null and no list, so IsNull() is true and DataCount is 0, unlike the parameterless
        /// constructor's empty-type data.
        /// </summary>
        public UIButtonData Clear()
        {
            this.SpriteName = "";
            this.Label = "";
            this.Data = new WidgetData();
            this.IsInteractable = true;
            return this;
        }


    }

    public struct UIActionButtonData
    {
        public string Label;
        public string Label2;
        public string Cost;
        public string IconName;
        public string IconColorHex;
        public string State;
        public WidgetData Data;
        public bool IsInteractable;
        public bool IsHighlit;

        public string AudioClickOverride;

        public string HelpData;

        /// <summary>
        /// Only label2 and cost are turned into "" when null; label, iconName and the other strings
        /// are stored as passed. AudioClickOverride always starts as the fixed tag and can be
        /// changed afterwards through the public field.
        /// </summary>
        public UIActionButtonData(string label, string label2, string cost, WidgetData data, bool isInteractable = true, string iconName = "", bool isHighlit = false, string iconColorHex = "#ffffff", string state = "Normal", string helpData = "")
        {
            AudioClickOverride = "AUDIO_UI_MOUSE_CLICKED";
            if (label2 == null)
                label2 = "";
            if (cost == null)
                cost = "";
            this.Label = label;
            this.Label2 = label2;
            this.Cost = cost;
            this.Data = data;
            this.IconName = iconName;
            this.IconColorHex = iconColorHex;
            this.IsInteractable = isInteractable;
            this.IsHighlit = isHighlit;
            this.State = state;
            this.HelpData = helpData;
        }
    }

    public struct UILabelData
    {
        public string Label;
        public WidgetData Data;

        public UILabelData(string label, WidgetData data)
        {
            this.Label = label;
            Data = data;
        }

    }

    /// <summary>
    /// Type and the five data fields can be set only through the constructors or SetData, and each
    /// of those marks the joined text for rebuilding.
    /// </summary>
    public class WidgetDataScope : IDisposable
    {
        public string Type
        {
            get;
            private set;
        }

        public string Data1
        {
            get; private set;
        }

        public string Data2 { get; private set; }
        public string Data3 { get; private set; }
        public string Data4 { get; private set; }
        public string Data5 { get; private set; }
        /// <summary>
        /// True whenever a field has changed since DataList last built the text; starts true so the
        /// first read always builds.
        /// </summary>
        private bool bDirty = true;

        /// <summary>
        /// Pooled builder, taken from CollectionCache on the first DataList read and handed back by
        /// Dispose or the finalizer.
        /// </summary>
        private StringBuilder _dataList = null;
        public StringBuilder DataList
        {
            get
            {
                // On first access, fetch a builder and force a build, because a freshly pooled
                // builder holds no text for this scope.
                if (_dataList == null)
                {
                    _dataList = CollectionCache.GetStringBuilder();
                    bDirty = true;
                }

                if (bDirty)
                {
                    _dataList.Clear();
                    // The nested checks stop at the first null or empty field. For example, Data1
                    // "a", Data2 "b", Data3 null and Data4 "d" give "a,b", and Data4 is dropped.
                    // An empty Data1 yields empty text.
                    if (!string.IsNullOrEmpty(Data1))
                    {
                        _dataList.Append(Data1);
                        if (!string.IsNullOrEmpty(Data2))
                        {
                            _dataList.Append(",").Append(Data2);
                            if (!string.IsNullOrEmpty(Data3))
                            {
                                _dataList.Append(",").Append(Data3);
                                if (!string.IsNullOrEmpty(Data4))
                                {
                                    _dataList.Append(",").Append(Data4);
                                    if (!string.IsNullOrEmpty(Data5))
                                    {
                                        _dataList.Append(",").Append(Data5);
                                    }
                                }
                            }
                        }
                    }

                    bDirty = false;
                }
                // Returns the cached builder itself, not a copy, so a caller holding it sees its
                // content change after the next rebuild.
                return _dataList;
            }
        }

        public WidgetDataScope()
        {
            Type = null;
            Data5 = Data4 = Data3 = Data2 = Data1 = null;
            bDirty = true;
            _dataList = null;
        }

        public WidgetDataScope(string zType)
        {
            Type = zType;
            Data5 = Data4 = Data3 = Data2 = Data1 = null;
            bDirty = true;
            _dataList = null;
        }

        public WidgetDataScope(string zType, string zData1 = null, string zData2 = null, string zData3 = null, string zData4 = null, string zData5 = null)
        {
            this.Type = zType;
            this.Data1 = zData1;
            this.Data2 = zData2;
            this.Data3 = zData3;
            this.Data4 = zData4;
            this.Data5 = zData5;
            bDirty = true;
            _dataList = null;
        }
        /// <summary>
        /// Copies the other scope's type and fields only; each scope keeps its own builder.
        /// </summary>
        public void SetData(WidgetDataScope other)
        {
            SetData(other.Type, other.Data1, other.Data2, other.Data3, other.Data4, other.Data5);
        }

        /// <summary>
        /// Keeps the current builder and only marks it dirty, so the next DataList read rebuilds.
        /// Omitted arguments become null and clear values set earlier.
        /// </summary>
        public void SetData(string zType, string zData1 = null, string zData2 = null, string zData3 = null, string zData4 = null, string zData5 = null)
        {
            this.Type = zType;
            this.Data1 = zData1;
            this.Data2 = zData2;
            this.Data3 = zData3;
            this.Data4 = zData4;
            this.Data5 = zData5;
            bDirty = true;
        }

        ~WidgetDataScope()
        {
            if (_dataList != null)
            {
                CollectionCache.ReleaseStringBuilder(ref _dataList);
            }
            _dataList = null;
        }
        /// <summary>
        /// Returns the builder to the pool, and a later DataList read takes a fresh one. A second
        /// call does nothing because the field is already null.
        /// </summary>
        public void Dispose()
        {
            if (_dataList != null)
            {
                CollectionCache.ReleaseStringBuilder(ref _dataList);
            }
            _dataList = null;
        }
    }

    /// <summary>
    /// Value type. default(WidgetData) has a null type and a null list, and DataCount and the
    /// indexer both handle that case.
    /// </summary>
    public struct WidgetData
    {
        private readonly string type;
        public readonly string Type {
            get => type;
        }

        private readonly List<string> lzData;

        /// <summary>
        /// Single-entry form: DataCount is 1 even when zData is null or empty.
        /// </summary>
        public WidgetData(string zType, string zData)
        {
            this.type = zType;
            this.lzData = new List<string>();
            this.lzData.Add(zData);


        }

        /// <summary>
        /// Always creates its own list and copies into it, so the caller may change the passed list
        /// afterwards without affecting this value.
        /// </summary>
        public WidgetData(string zType, List<string> lzData = null)
        {
            this.type = zType;
            this.lzData = new List<string>();
            if (lzData != null)
            {
                this.lzData.AddRange(lzData);
            }
        }

        public int DataCount
        {
            get
            {
                if (lzData == null)
                {
                    return 0;
                }
                return lzData.Count;
            }
        }

        /// <summary>
        /// Indices at or past DataCount return "" instead of throwing. For example, data ["a"] read
        /// at index 3 gives "".
        /// </summary>
        public string this[int index]
        {
            get
            {
                return index < DataCount ? lzData[index] : "";
            }
        }

        /// <summary>
        /// True for default values and FromString(null); a Type of "" counts as not null.
        /// </summary>
        public bool IsNull()
        {
            return Type == null;
        }

        /// <summary>
        /// Equal when the types match and the data entries match in order. new WidgetData(null)
        /// equals default(WidgetData), even though one holds an empty list and the other holds
        /// none.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            WidgetData other = (WidgetData)obj;
            if (Type != other.Type)
                return false;
            if (!(DataCount == other.DataCount))
                return false;
            if (DataCount > 0 && !lzData.SequenceEqual(other.lzData))
                return false;
            return true;
        }
        /// <summary>
        /// Hashing the joined string gives values that Equals accepts the same hash. Different
        /// values can still collide: type "a,b" with no data and type "a" with data ["b"] both give
        /// "a,b".
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
        /// <summary>
        /// Joins the entries with commas and leaves out the type: ["1","x"] gives "1,x", and empty
        /// data gives "". The pooled builder is released when the method's scope ends.
        /// </summary>
        public string FormatDataString()
        {
            using var profiled = new UnityProfileScope("WidgetData.FormatDataString");
            using var scopedStringBuilder = CollectionCache.GetStringBuilderScoped();
            var sb = scopedStringBuilder.Value;
            for (int i = 0; i < DataCount; i++)
            {
                if (i > 0)
                {
                    sb.Append(",");
                }
                sb.Append(lzData[i]);
            }
            return StringUtilities.ProfiledToString(sb);
        }
        /// <summary>
        /// Same joining as FormatDataString, but it appends to the caller's builder instead of
        /// producing a new string.
        /// </summary>
        public void AppendDataString(StringBuilder output)
        {
            using var profiled = new UnityProfileScope("WidgetData.AppendDataString");
            for (int i = 0; i < DataCount; i++)
            {
                if (i > 0)
                {
                    output.Append(",");
                }
                output.Append(lzData[i]);
            }
        }
        /// <summary>
        /// Writes the ToString form into the caller's builder: the type, then a comma and the
        /// entries only if there is data.
        /// </summary>
        public void AppendTo(StringBuilder output)
        {
            output.Append(Type);
            if (DataCount > 0)
            {
                output.Append(",");
                AppendDataString(output);
            }
        }
        /// <summary>
        /// Type "btn" with ["3","a"] gives "btn,3,a"; with no data it gives just "btn", with no
        /// trailing comma.
        /// </summary>
        public override string ToString()
        {
            using (var sb = CollectionCache.GetStringBuilderScoped())
            {
                sb.Value.Append(Type);
                if (DataCount > 0)
                {
                    sb.Value.Append(",").Append(FormatDataString());
                }
                return StringUtilities.ProfiledToString(sb.Value);
            }
        }

        /// <summary>
        /// Reverses ToString: the first comma-separated piece becomes the type and the rest become
        /// data, so "btn,3,a" gives type "btn" and ["3","a"]. A data entry that contained a comma
        /// comes back as two entries, "" gives type "" with no data, and null gives a default value
        /// whose IsNull is true.
        /// </summary>
        public static WidgetData FromString(string id)
        {
            if (id == null)
                return new WidgetData();
            var split = id.Split(',');
            if (split.Length == 0)
                return new WidgetData();
            string newType = split[0];
            List<string> newDataList = new List<string>();
            for (int i = 1; i < split.Length; i++)
            {
                newDataList.Add(split[i]);
            }
            return new WidgetData(newType, newDataList);
        }
    }
}
