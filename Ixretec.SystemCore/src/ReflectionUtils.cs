/*
 * Turns configuration text into typed values: it resolves type names to Type objects, parses
 * bools, ints, floats, enums, colours, vectors and key codes, and compiles setter delegates for
 * fields and properties by name. Type lookups and enum parses are memoised in static dictionaries
 * shared by every caller, failed enum parses included, until ClearCachedValues empties them. The
 * key code table is built once on first use and is never cleared. The int and float parsers fall
 * back to enum names when a namespace list is given, and the generic enum parser goes through the
 * int parser first.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;
using System.Linq.Expressions;

namespace Ixretec.SystemCore
{
    public static class ReflectionUtils
    {
        #region Variables
        /// <summary>
        /// Comma and space both separate items, and SplitListString drops the empty pieces between
        /// repeated separators, so "1, 2,,3" yields the three tokens "1", "2", "3".
        /// </summary>
        private static readonly char[] cLIST_SPLIT_CHARACTERS = new char[] { ',', ' ' };

        /// <summary>
        /// Keyed by the exact name passed to GetTypeFromString; only successful lookups are stored,
        /// so an unknown name is searched in full again on every call.
        /// </summary>
        static readonly Dictionary<string, Type> typeDictionary = new Dictionary<string, Type>();
        /// <summary>
        /// Keyed by the raw input text. First holds the enum's int value and Second whether parsing
        /// succeeded; failures are stored as (int.MinValue, false), so the same bad text is neither
        /// retried nor logged again until the cache is cleared.
        /// </summary>
        static readonly Dictionary<string, PairStruct<int, bool>> enumValueDictionary = new Dictionary<string, PairStruct<int, bool>>();
        /// <summary>
        /// Maps lower-cased KeyCode names to values; stays null until the first TryParseKeyCode
        /// call builds it.
        /// </summary>
        static Dictionary<string, KeyCode> keyCodeStringDictionary = null;
        #endregion
        /// <summary>
        /// Cached entries ignore the namespaces argument of later calls, so clearing is the only
        /// way to resolve a name again against a different namespace list.
        /// </summary>
        public static void ClearCachedValues()
        {
            typeDictionary.Clear();
            enumValueDictionary.Clear();
        }

        /// <summary>
        /// First tries each pair as (assembly name, namespace prefix), building "prefix + type,
        /// assembly" for Type.GetType, then asks every loaded assembly for the bare name. For type
        /// "Foo" and pair ("Game", "Game.Data."), the string is "Game.Data.Foo, Game". Second is
        /// concatenated as is, so it must carry its own trailing dot. The first hit wins, and later
        /// hits of a different type only feed the warning.
        /// </summary>
        public static Type GetTypeFromString(string type, List<Pair<string, string>> namespaces)
        {            
            // A cached hit returns before the namespaces list is read, so a different list passed
            // now has no effect.
            if (typeDictionary.TryGetValue(type, out Type value))
                return value;


            Type returnValue = null;

            // Both strings exist only to build the duplicate warning.
            string foundInLocation = "";
            string duplicates = "";

            foreach (var ns in namespaces)
            {
                Type findType = Type.GetType(ns.Second + type + ", " + ns.First);
                if (findType != null)
                {
                    if (returnValue == null)
                    {
                        returnValue = findType;
                        foundInLocation = ns.First;
                    }
                    else if(findType != returnValue)
                        duplicates += ns.First + ",";
                }
            }

            // Runs even after a namespace hit, only to detect duplicates or to find a type when no
            // pair matched. Assembly.GetType needs the namespace-qualified name here, because no
            // prefix is applied.
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type findType = assembly.GetType(type);
                if(findType != null)
                {
                    if (returnValue == null)
                    {
                        returnValue = findType;
                        foundInLocation = assembly.FullName;
                    }
                    else if(findType != returnValue)
                    {
                        duplicates += assembly.FullName + ",";
                    }
                    

                }
            }


            // The lookup still succeeds; the warning only names where else the type was found,
            // with a trailing comma.
            if (!string.IsNullOrEmpty(duplicates))
                UnityEngine.Debug.LogWarning("Duplicate type " + type + " found in " + duplicates + ". Using first instance in " + foundInLocation +".");

            if (returnValue != null)
            {
                // Only found types are cached; a miss returns null below and repeats the whole
                // search next time.
                typeDictionary[type] = returnValue;
                return typeDictionary[type];
            }


            return null;
        }

        /// <summary>
        /// Always reports success, because StringToBool maps unreadable text to false, so callers
        /// cannot tell bad input from "false".
        /// </summary>
        public static bool TryParseValue(string strValue, out bool value)
        {
            using (new UnityProfileScope("ReflectionUtils:TryParseValue(bool)"))
            {
                value = StringToBool(strValue);
            }
            return true;
        }

        /// <summary>
        /// Plain integer text is tried first. Only if that fails and namespaces is supplied is the
        /// text treated as an enum name such as "Colour.Red", whose int value is returned.
        /// </summary>
        public static bool TryParseValue(string strValue, out int value, List<Pair<string, string>> namespaces = null)
        {
            using (new UnityProfileScope("ReflectionUtils:TryParseValue(int)"))
            {
                if (int.TryParse(strValue, out value))
                {
                    return true;
                }

                if (namespaces != null && TryParseEnum(strValue, out value, namespaces))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Goes through the int overload first, so "3" and a qualified name found via namespaces
        /// both work, and the number is cast to T even when T defines no member with that value. A
        /// name resolved through namespaces may belong to a different enum type; only its int value
        /// is carried over. The fallback parses the text against T itself.
        /// </summary>
        public static bool TryParseValue<T>(string strValue, out T enumValue, List<Pair<string, string>> namespaces = null) where T : struct, IConvertible
        {
            using (new UnityProfileScope("ReflectionUtils:TryParseValue(Enum)"))
            {
                IxretecAssert.IsTrue(typeof(T).IsEnum);
                enumValue = default(T);
                int value;
                if (TryParseValue(strValue, out value, namespaces))
                {
                    enumValue = (T)Enum.ToObject(typeof(T), value);
                    return true;
                }

                // enumValueDictionary is shared with the int overload and keyed only by strValue,
                // so if the int path already cached this text, that entry, success or failure, is
                // what this call returns.
                if (TryParseEnum<T>(strValue, out enumValue))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Parses with the invariant culture, so "1,234.5" reads as 1234.5 and a comma is never a
        /// decimal separator. On failure it tries an enum name when namespaces is given, then plain
        /// int text.
        /// </summary>
        public static bool TryParseValue(string strValue, out float value, List<Pair<string, string>> namespaces = null)
        {
            using (new UnityProfileScope("ReflectionUtils:TryParseValue(float)"))
            {
                if (float.TryParse(strValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
                {
                    return true;
                }
                else
                {
                    //Some settings in ere are floats when they should be enums with numeric values. (ex: choplList) So they will throw an error saying they will treat them as floats, which is wrong.
                    int enumValue;

                    if ((namespaces != null && TryParseEnum(strValue, out enumValue, namespaces)) || int.TryParse(strValue, out enumValue))
                    {
                        // The enum's int value widens to float, so a member with value 2 gives 2f.
                        value = enumValue;
                        return true;
                    }
                    return false;
                }
            }
        }//TryPasreFloat
        /// <summary>
        /// Accepts either one token, read as an HTML colour with '#' prepended if missing, or 3 or
        /// 4 numbers written to r, g, b and optionally a through Color's indexer. Two or five
        /// tokens fail. With three numbers alpha keeps magenta's 1, so "1 0 0" gives opaque red.
        /// </summary>
        public static bool TryParseValue(string strValue, out UnityEngine.Color value)
        {
            using (new UnityProfileScope("ReflectionUtils:TryParseValue(Color)"))
            {
                // Value starts as magenta, and that is what it holds on every failure, except for
                // components already written by the numeric loop.
                value = Color.magenta;
                if (string.IsNullOrEmpty(strValue))
                {
                    Debug.LogError($"[ReflectionUtils] TryParseValue(Color) failed: input was null or empty");
                    return false;
                }

                bool success = false;
                string[] array = SplitListString(strValue);
                // A single token is always treated as HTML text, even if numeric: "255" is passed
                // on as "#255".
                if (array.Length == 1 && !string.IsNullOrEmpty(array[0]))
                {
                    string htmlString = array[0];
                    if(htmlString[0] != '#')
                        htmlString = "#" + htmlString;
                    if (IxretecColorUtility.TryParseHtmlString(htmlString, out var newColor))
                    {
                        value = newColor;
                        success = true;

                    }
                }
                else if (array.Length == 3 || array.Length == 4)
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        float parsedValue = 0f;
                        // Unlike the float overload, this parse uses the current culture's number
                        // format.
                        bool parseSuccess = float.TryParse(array[i], out parsedValue);
                        if (!parseSuccess)
                        {
                            // Components parsed before this one stay in value, so a failed "0 x 0"
                            // returns magenta with red set to 0.
                            success = false;
                            break;
                        }
                        else
                        {
                            value[i] = parsedValue;
                            // success turns true only after the last component parses, so leaving
                            // the loop early keeps it false.
                            if (i == array.Length - 1) success = true;
                        }
                    }
                }
                else
                {
                    success = false;
                }

                if (!success) Debug.LogError("[ReflectionUtils] TryParseValue(Color) failed: Invalid input " + strValue);
                return success;
            }
        }//TryParseColor

        /// <summary>
        /// Fills x, y, z, w in order from up to four tokens; extra tokens are ignored and missing
        /// ones stay 0. It succeeds if any single token parses, and a bad token becomes 0, so "1 x
        /// 3" gives (1, 0, 3, 0) and returns true.
        /// </summary>
        public static bool TryParseValue(string strValue, out Vector4 value)
        {
            using (new UnityProfileScope("ReflectionUtils:TryParseValue(Vector3)"))
            {
                value = Vector4.zero;
                bool isSuccess = true;
                string[] array = SplitListString(strValue);
                // Reached only for empty text or text made solely of commas and spaces.
                if (array.Length == 0)
                {
                    float num = 0f;
                    if (float.TryParse(strValue, out num))
                    {
                        value.x = num;
                        value.y = num;
                        value.z = num;
                        value.w = num;
                    }
                    else
                    {
                        isSuccess = false;
                    }
                }
                else
                {
                    bool anyParsed = false;
                    for (int i = 0; i < array.Length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                if (float.TryParse(array[i], out value.x))
                                {
                                    anyParsed = true;
                                }

                                break;
                            case 1:
                                if (float.TryParse(array[i], out value.y))
                                {
                                    anyParsed = true;
                                }

                                break;
                            case 2:
                                if (float.TryParse(array[i], out value.z))
                                {
                                    anyParsed = true;
                                }

                                break;
                            case 3:
                                if (float.TryParse(array[i], out value.w))
                                {
                                    anyParsed = true;
                                }

                                break;
                        }
                    }

                    if (!anyParsed)
                    {
                        isSuccess = false;
                    }
                }

                if (!isSuccess)
                {
                    Debug.LogError($"[ReflectionUtils] TryParseValue(Vector4) failed to read Vector4 from {strValue}");
                    return false;
                }

            }
            return true;
        }//TryParseVector4

        /// <summary>
        /// Same rules as the Vector4 overload with three components: a fourth token is ignored, and
        /// "2" alone gives (2, 0, 0).
        /// </summary>
        public static bool TryParseValue(string strValue, out Vector3 value)
        {
            using (new UnityProfileScope("ReflectionUtils:TryParseValue(Vector3)"))
            {
                value = Vector3.zero;
                bool isSuccess = true;
                string[] array = SplitListString(strValue);
                if (array.Length == 0)
                {
                    float num = 0f;
                    if (float.TryParse(strValue, out num))
                    {
                        value.x = num;
                        value.y = num;
                        value.z = num;
                    }
                    else
                    {
                        isSuccess = false;
                    }
                }
                else
                {
                    bool anyParsed = false;
                    for (int i = 0; i < array.Length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                if (float.TryParse(array[i], out value.x))
                                {
                                    anyParsed = true;
                                }

                                break;
                            case 1:
                                if (float.TryParse(array[i], out value.y))
                                {
                                    anyParsed = true;
                                }

                                break;
                            case 2:
                                if (float.TryParse(array[i], out value.z))
                                {
                                    anyParsed = true;
                                }

                                break;
                        }
                    }

                    if (!anyParsed)
                    {
                        isSuccess = false;
                    }
                }

                if (!isSuccess)
                {
                    Debug.LogError($"[ReflectionUtils] TryParseValue(Vector3) failed to read Vector3 from {strValue}");
                    return false;
                }

            }
            return true;
        }//TryParseVector3
        /// <summary>
        /// Unlike the float vectors, this needs exactly three int tokens; "1 2" and "1 2 3 4" both
        /// fail.
        /// </summary>
        public static bool TryParseValue(string strValue, out Vector3i value)
        {
            using (new UnityProfileScope("ReflectionUtils:TryParseValue(Vector3i)"))
            {
                value = Vector3i.zero;
                string[] strArray = SplitListString(strValue);
                if (strArray.Length != 3 || !int.TryParse(strArray[0], out value.x) || !int.TryParse(strArray[1], out value.y) || !int.TryParse(strArray[2], out value.z))
                {
                    Debug.LogError($"[ReflectionUtils] TryParseValue(Vector3i) failed to read Vector3i from {strValue}");
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Two-component form of the float vector rule, so "4,5" gives (4, 5) and "4" gives (4, 0).
        /// </summary>
        public static bool TryParseValue(string strValue, out Vector2 value)
        {
            using (new UnityProfileScope("ReflectionUtils:TryParseValue(Vector2)"))
            {
                value = Vector2.zero;
                bool isSuccess = true;
                string[] array = SplitListString(strValue);
                if (array.Length == 0)
                {
                    float num;
                    if (float.TryParse(strValue, out num))
                    {
                        value.x = num;
                        value.y = num;
                    }
                    else
                    {
                        isSuccess = false;
                    }
                }
                else
                {
                    bool anyParsed = false;
                    for (int i = 0; i < array.Length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                if (float.TryParse(array[i], out value.x))
                                {
                                    anyParsed = true;
                                }

                                break;
                            case 1:
                                if (float.TryParse(array[i], out value.y))
                                {
                                    anyParsed = true;
                                }

                                break;
                        }
                    }

                    if (!anyParsed)
                    {
                        isSuccess = false;
                    }
                }

                if (!isSuccess)
                {
                    Debug.LogError($"[ReflectionUtils] TryParseValue(Vector2) failed to read Vector2 from {strValue}");
                    return false;
                }

            }
            return true;
        }//TryParseVector2
        /// <summary>
        /// Requires exactly two int tokens; any other count or a non-integer token fails.
        /// </summary>
        public static bool TryParseValue(string strValue, out Vector2i value)
        {
            using (new UnityProfileScope("ReflectionUtils:TryParseValue(Vector2i)"))
            {
                value = Vector2i.zero;
                string[] strArray = SplitListString(strValue);
                if (strArray.Length != 2 || !int.TryParse(strArray[0], out value.x) || !int.TryParse(strArray[1], out value.y))
                {
                    Debug.LogError($"[ReflectionUtils] TryParseValue(Vector2i) failed to read Vector2i from {strValue}");
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Splits the text at its last dot into a type name and a member name, resolves the type
        /// through GetTypeFromString and converts the member to int. "Game.Colour.Red" looks up
        /// type "Game.Colour" and member "Red". Text without a dot is used as both names.
        /// </summary>
        public static bool TryParseEnum(string strValue, out int value, List<Pair<string, string>> namespaces)
        {
            using (new UnityProfileScope("ReflectionUtils:TryParseEnum(int)"))
            {
                if (!enumValueDictionary.TryGetValue(strValue, out var returnValue))
                {
                    string enumTypeName = strValue;
                    string enumValueName = strValue;
                    int lastDot = strValue.LastIndexOf('.');
                    if (lastDot != -1)
                    {
                        enumTypeName = strValue.Substring(0, lastDot);
                        enumValueName = strValue.Substring(lastDot + 1);
                    }

                    Type enumType = GetTypeFromString(enumTypeName, namespaces);

                    if (enumType != null)
                    {
                        // With a string argument Enum.IsDefined matches member names exactly, case
                        // included, so "red" or "2" fail here.
                        if (Enum.IsDefined(enumType, enumValueName) == true)
                        {
                            object forConversion = Enum.Parse(enumType, enumValueName);
                            if (forConversion != null)
                            {
                                int convertedValue;
                                // Unboxing to int requires the enum's underlying type to be int;
                                // any other underlying type throws InvalidCastException here.
                                convertedValue = (int)forConversion;
                                enumValueDictionary[strValue] = PairStruct.Create(convertedValue, true);
                                returnValue = enumValueDictionary[strValue];
                            }
                        }
                    }

                    // Any failure, whether the type or the member is unknown, is cached as
                    // (int.MinValue, false) and logged once; later calls with the same text return
                    // false silently.
                    if (!enumValueDictionary.ContainsKey(strValue))
                    {
                        enumValueDictionary[strValue] = PairStruct.Create(int.MinValue, false);
                        returnValue = enumValueDictionary[strValue];
                        Debug.LogError("TryParseEnum failed- Invalid enum type (" + strValue + ")");
                    }

                }

                // On failure value is int.MinValue, not 0.
                value = returnValue.First;
                return returnValue.Second;
            }
        }//TryParseEnum
        /// <summary>
        /// Ignores any type prefix and parses only the final dot-separated segment against T, so
        /// "Anything.Red" reads as T's Red. Enum.Parse also accepts numeric text and
        /// comma-separated flag names, which the int overload does not.
        /// </summary>
        public static bool TryParseEnum<T>(string strValue, out T value) where T : struct, System.IConvertible
        {
            using(new UnityProfileScope("ReflectionUtils:TryParseEnum(enum)"))
            {
                if (!enumValueDictionary.TryGetValue(strValue, out var returnValue))
                {
                    if (!string.IsNullOrEmpty(strValue) && typeof(T).IsEnum)
                    {
                        try
                        {
                            string mangledEnumValue = strValue.Split('.').Last();
                            object tempEnumValue = (T)Enum.Parse(typeof(T), mangledEnumValue);
                            // The (int) unbox throws when T's underlying type is not int; the
                            // catch below swallows it and a failure is cached.
                            enumValueDictionary[strValue] = PairStruct.Create((int)tempEnumValue, true);
                            returnValue = enumValueDictionary[strValue];
                        }
                        catch
                        {
                            Debug.LogError("TryParseEnum failed- Invalid enum value: Type=" + typeof(T) + " Value=" + strValue);
                        }
                    }
                    else
                    {
                        // Empty text skips this message but is still cached as a failure and
                        // logged by the check below.
                        if (!string.IsNullOrEmpty(strValue))
                            Debug.LogError("TryParseEnum failed- passed out parameter is not an enum");
                    }

                    if (!enumValueDictionary.ContainsKey(strValue))
                    {
                        enumValueDictionary[strValue] = PairStruct.Create(int.MinValue, false);
                        returnValue = enumValueDictionary[strValue];
                        Debug.LogError("TryParseEnum failed- Invalid enum type (" + strValue + ")");
                    }
                }

                // int.MinValue marks a cached failure and maps to default(T); other values go
                // through CastTo.
                value = returnValue.First == int.MinValue ? default(T) : CastTo<T>.From<int>(returnValue.First);
                return returnValue.Second;
            }
        }//TryParseEnum

        /// <summary>
        /// Matching ignores case, because both the table keys and the input are lower-cased.
        /// Unknown text sets KeyCode.None and returns false.
        /// </summary>
        public static bool TryParseKeyCode(string keycodeString, ref KeyCode eKeycodeValue)
        {

            if (keyCodeStringDictionary == null)
                BuildKeyCodeStringDictionary();

            string lowerCaseInput = keycodeString.ToLower();

            if (keyCodeStringDictionary.ContainsKey(lowerCaseInput))
            {
                eKeycodeValue = keyCodeStringDictionary[lowerCaseInput];
                return true;
            }
            
            eKeycodeValue = KeyCode.None;
            return false;
        }//TryParseKeycode

        /// <summary>
        /// If two values produce the same lower-cased string, the one GetValues lists later
        /// overwrites the earlier entry.
        /// </summary>
        static void BuildKeyCodeStringDictionary()
        {
            keyCodeStringDictionary = new Dictionary<string, KeyCode>();
            System.Array KeyCodeTypeEnumValues = System.Enum.GetValues(typeof(KeyCode));

            for (int i = 0; i < KeyCodeTypeEnumValues.Length; i++)
            {
                KeyCode keycode = (KeyCode)KeyCodeTypeEnumValues.GetValue(i);
                string keycodeString = keycode.ToStringCached().ToLower();
                keyCodeStringDictionary[keycodeString] = keycode;
            }
        }//BuildKeyCodeStringDictionary
        /// <summary>
        /// Leading, trailing and repeated separators produce no empty tokens, so " 1 , 2 " gives
        /// "1" and "2"; empty text gives an empty array.
        /// </summary>
        public static string[] SplitListString(string listString)
        {
            return listString.Split(cLIST_SPLIT_CHARACTERS, StringSplitOptions.RemoveEmptyEntries);
        }//SplitListString


        /// <summary>
        /// Tries to convert a string to a bool value
        /// </summary>
        /// <param name="sourceString">The input string</param>
        /// <returns>The bool value corresponding to the input string. Returns FALSE on invalid input.</returns>
        public static bool StringToBool(string sourceString)
        {
            // bool.TryParse ignores case, so "TRUE" works. After that any integer counts, with
            // nonzero as true: "2" gives true, "0" false, and "yes" false.
            bool result = false;

            if (bool.TryParse(sourceString, out result))
                return result;

            int numberResult;
            if (int.TryParse(sourceString, out numberResult))
                return numberResult != 0;

            return result;
        }//StringToBool

        /// <summary>
        /// Tries to Get the field Info for a specified field/property for a given object type
        /// </summary>
        private static FieldInfo GetFieldInfo(Type source, string name)
        {
            // With no flags, GetField finds only public fields, instance or static.
            FieldInfo fieldInfo = source.GetField(name);
            if (fieldInfo == null) //Search Private Instance (in case our input was a private member
            {
                fieldInfo = source.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            }
            if (fieldInfo == null) //Search Private Static (in case our input was a private static member
            {
                // Adds Static to the non-public search. Private fields declared on base classes
                // are not returned by any of these lookups.
                fieldInfo = source.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            }

            return fieldInfo;
        }//GetFieldInfo


        /// <summary>
        /// Tries to Get the Property Info for a specified property for a given object type
        /// </summary>
        private static PropertyInfo GetPropertyInfo(Type source, string name)
        {
            // Same three-step search as GetFieldInfo: public first, then non-public instance, then
            // non-public static.
            PropertyInfo propertyInfo = source.GetProperty(name);
            if (propertyInfo == null) //Search Private Instance (in case our input was a private member
            {
                propertyInfo = source.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance);
            }
            if (propertyInfo == null) //Search Private Static (in case our input was a private static member
            {
                propertyInfo = source.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            }

            return propertyInfo;
        }//GetPropertyInfo


        /// <summary>
        /// Creates a delegate to a setter method
        /// </summary>
        /// <param name="sourceType">The type whose field or property we look for</param>
        /// <param name="setName">Name of the property/field to create a setter delegate for.</param>
        /// <returns>Returns a delegate to a setter method</returns>
        public static Action<object, object> CreateSetDelegate(Type sourceType, string setName, out System.Type valueType)
        {
            // Compiles a delegate equivalent to (obj, value) => ((sourceType)obj).member =
            // (MemberType)value, trying fields before properties. valueType reports the member's
            // type so callers can parse text into it before calling. If neither a field nor a
            // property matches, it returns null and valueType stays null.
            valueType = null;
            // Both parameters are typed object so one delegate type serves every member; the casts
            // inside the expression do the typing, and a value of the wrong type throws
            // InvalidCastException when the delegate runs.
            ParameterExpression sourceParameter = Expression.Parameter(typeof(object));
            ParameterExpression valueParameter = Expression.Parameter(typeof(object));

            FieldInfo fieldInfo = GetFieldInfo(sourceType, setName);
            if (fieldInfo != null)
            {   
                valueType = fieldInfo.FieldType;
                var expressionValue = Expression.Convert(valueParameter, fieldInfo.FieldType);

                Expression expressionAssign = Expression.Assign(Expression.Field(Expression.Convert(sourceParameter, sourceType), fieldInfo), expressionValue);
                if (!fieldInfo.FieldType.IsClass)
                {
                    expressionAssign = Expression.Convert(expressionAssign, typeof(object));
                }

                var lambdaExpression = Expression.Lambda(typeof(Action<object, object>),expressionAssign,sourceParameter,valueParameter);

                // Each call compiles a new delegate; unlike the type and enum lookups, nothing
                // here is cached.
                return (Action<object, object>)lambdaExpression.Compile();
            }


            // Properties are tried only when no field of that name was found.
            PropertyInfo propInfo = GetPropertyInfo(sourceType, setName);
            if (propInfo != null)
            {
                valueType = propInfo.PropertyType;
                UnaryExpression propertyValue = Expression.Convert(valueParameter, propInfo.PropertyType);

                MemberExpression mem = Expression.Property(Expression.Convert(sourceParameter, sourceType), propInfo);
                // A property without a setter makes Expression.Assign throw ArgumentException
                // while the delegate is being built.
                Expression propertyAssign = Expression.Assign(mem, propertyValue);
                if (!propInfo.PropertyType.IsClass)
                {
                    propertyAssign = Expression.Convert(propertyAssign, typeof(object));
                }

                var lambda = Expression.Lambda(typeof(Action<object, object>), propertyAssign, sourceParameter, valueParameter);

                return (Action<object, object>)lambda.Compile();
            }

            // Callers must check for null here; valueType is also null.
            return null;
        }//CreateSetDelegate
    }//ReflectionUtils
}
