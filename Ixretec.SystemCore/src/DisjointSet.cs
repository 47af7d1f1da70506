/*
 * Union-find over values of T, where sets maps each key to a parent and a key mapped to itself
 * represents its set. GetSet adds a key it has not seen as its own single-member set.
 */
using System;
using System.Collections.Generic;


namespace Ixretec.SystemCore {
    public class DisjointSet<T> {
        public DisjointSet() {}

        private static EqualityComparer<T> comparer = EqualityComparer<T>.Default;
        private Dictionary<T, T> sets = new Dictionary<T, T>();

        public T this[T key] => GetSet(key);
        public T GetSet(T key) {
            if (!sets.ContainsKey(key))
                sets[key] = key;
            
            T value = sets[key];
            // If the parent is not a root, the root is found recursively and stored for key, so
            // later lookups take one step.
            if (!comparer.Equals(sets[value], value)) {
                value = GetSet(value);
                sets[key] = value;
            }

            return value;
        }
        
        public void Join(T key1, T key2) {
            T set1 = GetSet(key1);
            T set2 = GetSet(key2);
            
            if (!comparer.Equals(set1, set2))
                sets[set2] = set1;
        }
    }
}
