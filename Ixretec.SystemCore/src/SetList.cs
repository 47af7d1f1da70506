/*
 * A set backed by a List kept sorted by IxretecComparer, so Add, Remove and Contains use binary
 * search and indexing walks elements in sorted order. Add inserts at the position BinarySearch
 * reports for a miss, which keeps the list sorted and free of duplicates. The bulk set operations
 * copy the other sequence into a HashSet and delegate to it, so they use T's default equality
 * rather than the comparer. Enumeration returns the List's struct enumerator, so a foreach over a
 * SetList does not allocate.
 */
using System;
using System.Collections.Generic;

namespace Ixretec.SystemCore
{
    // A lot like a HashSet, but it keeps it's index order sorted.
    public class SetList<T> : ISet<T>, IReadOnlyList<T>
    {
        private List<T> elements = new List<T>();

        /// <summary>
        /// Every binary search shares this comparer; the list stays sorted because every insertion
        /// goes through Add.
        /// </summary>
        static readonly IComparer<T> enumComparer = IxretecComparer<T>.Default;

        /// <summary>
        /// Removing by position cannot break the sort order; returns the removed element and throws
        /// for an index out of range.
        /// </summary>
        public T RemoveAt(int index) 
        { 
            T	e = elements[index];

                elements.RemoveAt(index);

            return e;
        }

        public T this[int index] { get { return elements[index]; } }
        public int Count { get { return elements.Count; } }

        public bool IsReadOnly { get { return false; } }

        public bool Add(T value)
        {
            // On a miss BinarySearch returns the bitwise complement of the insertion point, so -3
            // means insert at index 2, which is what -result - 1 gives.
            int result = elements.BinarySearch(value, enumComparer);

                if (result < 0)
                {
                    elements.Insert(-result - 1, value);
                    return true;
                }

                return false;
                
        }

        /// <summary>
        /// The interface version drops the bool that tells whether the value was new.
        /// </summary>
        void ICollection<T>.Add(T value) { Add(value); }

        public void Clear()
        {
            elements.Clear();
        }

        public void CopyTo(T[] array, int index)
        {
                elements.CopyTo(array, index);
        }

        public bool Remove(T value)
        {
            int result = elements.BinarySearch(value, enumComparer);
                if (result < 0) return false;

                elements.RemoveAt(result);

                return true;
        }

        public void ExceptWith(IEnumerable<T> other)
        {
            HashSet<T> cache = new HashSet<T>(other);
            // Walks backward so RemoveAt only shifts elements that have already been checked.
            for (int i = elements.Count - 1; i >= 0; i--)
            {
                if (cache.Contains(elements[i]))
                    elements.RemoveAt(i);
            }
        }

        public void IntersectWith(IEnumerable<T> other)
        {
            HashSet<T> cache = new HashSet<T>(other);
            for (int i = elements.Count - 1; i >= 0; i--)
            {
                if (!cache.Contains(elements[i]))
                    elements.RemoveAt(i);
            }
        }

        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            HashSet<T> cache = new HashSet<T>(other);
            // This set is a proper subset of other exactly when other is a proper superset of
            // this, so each of these checks flips direction when handed to the HashSet.
            return cache.IsProperSupersetOf(this);
        }

        public bool IsSubsetOf(IEnumerable<T> other)
        {
            HashSet<T> cache = new HashSet<T>(other);
            return cache.IsSupersetOf(this);
        }

        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            HashSet<T> cache = new HashSet<T>(other);
            return cache.IsProperSubsetOf(this);
        }

        public bool IsSupersetOf(IEnumerable<T> other)
        {
            HashSet<T> cache = new HashSet<T>(other);
            return cache.IsSubsetOf(this);
        }

        public bool Overlaps(IEnumerable<T> other)
        {
            HashSet<T> cache = new HashSet<T>(other);
            return cache.Overlaps(this);
        }

        public bool SetEquals(IEnumerable<T> other)
        {
            HashSet<T> cache = new HashSet<T>(other);
            return cache.SetEquals(this);
        }

        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            HashSet<T> cache = new HashSet<T>(other);
            // Iterating the HashSet instead of other collapses duplicates, so a value listed twice
            // in other is toggled only once.
            foreach (T value in cache)
            {
                if (Contains(value)) Remove(value);
                else Add(value);
            }
        }

        public void UnionWith(IEnumerable<T> other)
        {
            foreach (T t in other) Add(t);
        }


        public bool Contains(T value)
        {
            // A hit returns an index of zero or more; every miss is negative.
            return elements.BinarySearch(value, enumComparer) > -1;
        }

        public List<T>.Enumerator GetEnumerator()
        {
            return elements.GetEnumerator();
        }
        
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return elements.GetEnumerator();
        }
    }
}
