/*
 * Presents an existing List<T> as IReadOnlyList<T> by keeping the caller's reference, not a copy,
 * so later changes to that list show through Count, the indexer and enumeration. The public
 * GetEnumerator returns the struct enumerator, so foreach runs without boxing.
 */
using System.Collections.Generic;
using System.Collections;

namespace Ixretec.SystemCore
{
    public class ReadOnlyList<T> : IReadOnlyList<T>
    {
        private List<T> list = new List<T>();

        public ReadOnlyList(List<T> list)
        {
            this.list = list;
        }

        public int Count
        {
            get { return list.Count; }
        }

        public T this[int index]
        {
            get { return list[index]; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public List<T>.Enumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
