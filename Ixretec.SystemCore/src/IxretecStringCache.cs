/*
 * Tracks how many strings have been cached and their total length, per cache and across all
 * caches. Each time a count or length crosses its threshold, it logs a warning along with the
 * sorted cache keys. StringCache hands any struct value to the per-type StringCache<T> instance
 * and returns that instance's string for it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Ixretec.SystemCore
{
    public class StringCacheBase
    {
        /// <summary>
        /// Counted per instance. The Global totals below are static and sum over every cache of
        /// every type.
        /// </summary>
        public int NumStrings { get; private set; } = 0;
        private int NUM_STRINGS_WARNING_SIZE = 10000;

        private static int GLOBAL_STRING_LENGTH_WARNING_SIZE = 1000000;
        private static int GLOBAL_NUM_STRINGS_WARNING_SIZE = 100000;
        
        /// <summary>
        /// Reports the number of characters summed over all cached strings, not a size in bytes.
        /// </summary>
        public static int MemoryUse                     => GlobalStringLength;
        public static int GlobalStringLength { get; private set; } = 0;
        public static int GlobalNumStrings { get; private set; } = 0;

        /// <summary>
        /// Once a threshold is crossed it is multiplied by ten, so each warning fires once per
        /// tenfold growth. For example, the per-cache count warns at 10000 entries, then at 100000,
        /// then at 1000000. The keys that are logged come from cacheContents, sorted.
        /// </summary>
        protected void OnStringAdded<T>(string value, Dictionary<T, string> cacheContents)
        {
            GlobalStringLength += value.Length;
            GlobalNumStrings++;
            NumStrings++;

            // Check if we've gone over the defined size.
            if (GlobalStringLength >= GLOBAL_STRING_LENGTH_WARNING_SIZE)
            {
                Debug.LogWarning($"[System] StringCache reached the global string size warning of {GLOBAL_STRING_LENGTH_WARNING_SIZE} characters.");
                Debug.Log("[System] StringCache contents: " + cacheContents.Keys.OrderBy(x => x).ToStringIxretec());
                GLOBAL_STRING_LENGTH_WARNING_SIZE *= 10;
            }

            if (GlobalNumStrings >= GLOBAL_NUM_STRINGS_WARNING_SIZE)
            {
                Debug.LogWarning($"[System] StringCache reached the global string count warning of {GLOBAL_NUM_STRINGS_WARNING_SIZE} strings.");
                Debug.Log("[System] StringCache contents: " + cacheContents.Keys.OrderBy(x => x).ToStringIxretec());
                GLOBAL_NUM_STRINGS_WARNING_SIZE *= 10;
            }
            
            if (NumStrings >= NUM_STRINGS_WARNING_SIZE)
            {
                Debug.LogWarning($"[System] StringCache<{typeof(T).Name}> reached the warning size of {NUM_STRINGS_WARNING_SIZE} entries.");
                Debug.Log("[System] StringCache contents: " + cacheContents.Keys.OrderBy(x => x).ToStringIxretec());
                NUM_STRINGS_WARNING_SIZE *= 10;
            }
        }
    }

    public static class StringCache
    {
        public static string Get<T>(T value) where T : struct
        {
            return StringCache<T>.Instance.Get(value);    
        }

        public static string ToStringCached<T>(this T value) where T : struct
        {
            return StringCache<T>.Instance.Get(value);                
        }
    }
}
