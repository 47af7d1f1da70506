using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixretec.SystemCore
{
    public static class CollectionUtilities
    {
        /// <summary>
        /// Runs action on each item of an untyped collection (for example an XmlNodeList), cast
        /// to T.
        /// </summary>
        public static void ForEach<T>(this IEnumerable source, Action<T> action)
        {
            foreach (T item in source)
                action(item);
        }

        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
        {
            foreach (T item in items)
                set.Add(item);
        }
    }
}
