/*
 * Turns the string slots of a WidgetData into typed values: an ItemType from its Type text, and an
 * int, bool or enum from an indexed slot. Empty or unparseable text returns a fallback (NONE, -1,
 * false or default) instead of throwing, and the int and bool readers also log the bad text.
 */
using System;
using UnityEngine;
using Ixretec.UIInterfaces;

namespace WelmeZa.ClientCore
{
    public static class WidgetDataExtensions
    {
        public static GameCore.ItemType GetWidgetType(this WidgetData widgetData)
        {
            if (!string.IsNullOrEmpty(widgetData.Type))
            {
                // Strips the nine-character "ItemType." prefix, so "ItemType.X" and "X" give the
                // same result.
                if (widgetData.Type.StartsWith("ItemType."))
                {
                    if (Enum.TryParse(widgetData.Type.Substring(9), out GameCore.ItemType result))
                        return result;
                }
                else if (Enum.TryParse(widgetData.Type, out GameCore.ItemType result))
                    return result;
            }
            return GameCore.ItemType.NONE;
        }

        public static int GetDataInt(this WidgetData widgetData, int iIndex)
        {
            string data = widgetData[iIndex];
            // -1 also marks a missing slot, so a stored "-1" looks the same as an empty one.
            if (string.IsNullOrEmpty(data))
                return -1;

            if (!int.TryParse(data, out int value))
            {
                Debug.LogError($"[UI] Error parsing {nameof(widgetData)}[{iIndex}]: {data}");
                return -1;
            }
            return value;
        }

        public static bool GetDataBool(this WidgetData widgetData, int iIndex)
        {
            string data = widgetData[iIndex];
            if (string.IsNullOrEmpty(data))
                return false;

            if (!bool.TryParse(data, out bool value))
            {
                Debug.LogError($"[UI] Error parsing {nameof(widgetData)}[{iIndex}]: {data}");
                return false;
            }
            return value;
        }

        public static T GetDataEnum<T>(this WidgetData widgetData, int iIndex = 0, GameCore.Infos pInfos = null) where T : struct
        {
            string data = widgetData[iIndex];
            // A numeric slot takes priority over pInfos: "3" gives the value whose underlying
            // number is 3, and for a non-enum T the int is unboxed into T.
            if (int.TryParse(data, out int idxValue))
            {
                if (typeof(T).IsEnum)
                    return (T)Convert.ChangeType(idxValue, Enum.GetUnderlyingType(typeof(T)));
                else
                    return (T)(object)idxValue;
            }
            else
            {
                // Without pInfos the text is read as an enum name, and empty or unknown names give
                // default(T).
                if (pInfos == null)
                {
                    if (!string.IsNullOrEmpty(data))
                    {
                        if (Enum.TryParse<T>(data, out T result))
                            return result;
                    }
                }
                else if (pInfos != null)
                {
                    return pInfos.getType<T>(data);
                }
                return default(T);
            }
        }
    }
}
