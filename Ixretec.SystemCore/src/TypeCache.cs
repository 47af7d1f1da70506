/*
 * Caches, once per type argument, whether T is a value type.
 */
using UnityEngine;

namespace Ixretec.SystemCore
{
    public static class TypeCache<T>
    {
        public static bool IsValueType { get; }

        static TypeCache()
        {
            IsValueType = typeof(T).IsValueType;
        }
    }
}
