/*
 * Extension helpers for Dictionary: removing pairs by a predicate, looking up with a fallback,
 * copying keys into a caller's list, splitting into parallel key and value lists and rebuilding
 * from them, an overwriting merge, and taking the first enumerated pair. Serialize and Deserialize
 * round-trip, because both lists are filled in one enumeration, so index i of each belongs to one
 * pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ixretec.SystemCore {
    public static class DictionaryUtilities
    {
        public static void RemoveAll<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, bool> predicate)
        {
            // Matches are collected into a list before any Remove, so the dictionary is not
            // changed while the lazy Where is still enumerating it.
            List<KeyValuePair<TKey, TValue>> pairsToRemove = dictionary.Where(k => predicate(k)).ToList();
            foreach (KeyValuePair<TKey, TValue> pair in pairsToRemove)
                dictionary.Remove(pair.Key);
        }

        public static TValue GetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
        {
            // A null dictionary or a missing key both give defaultValue.
            return dictionary is not null && dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
        }

        public static void GetKeys<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, List<TKey> list)
        {
            // The caller's list is reused: clearing it first leaves it holding exactly the
            // dictionary's keys.
            list.Clear();
            foreach (KeyValuePair<TKey, TValue> pair in dictionary)
                list.Add(pair.Key);
        }

        public static void Serialize<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, out List<TKey> keys, out List<TValue> values)
        {
            keys = new List<TKey>();
            values = new List<TValue>();
            foreach (KeyValuePair<TKey, TValue> pair in dictionary)
            {
                keys.Add(pair.Key);
                values.Add(pair.Value);
            }
        }

        public static void Deserialize<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, List<TKey> keys, List<TValue> values)
        {
            dictionary.Clear();
            // Only the first Math.Min(keys.Count, values.Count) pairs are added, so 3 keys and 2
            // values give 2 entries; a repeated key makes Add throw.
            for (int i = 0; i != Math.Min(keys.Count, values.Count); i++)
                dictionary.Add(keys[i], values[i]);
        }

        public static void Merge<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> newValues)
        {
            // The indexer overwrites keys that already exist, so shared keys take newValues' value
            // instead of throwing.
            foreach (var newPair in newValues)
                dictionary[newPair.Key] = newPair.Value;
        }

        public static KeyValuePair<TKey, TValue> First<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            foreach (KeyValuePair<TKey, TValue> pair in dictionary)
                return pair;
            
            // An empty dictionary gives a pair of default key and default value.
            return default;
        }
    }
}
