/*
 * Fixes priorities to int, ordered by the default int comparer; IsEmpty just tests Count against
 * zero.
 */
using System.Collections.Generic;

namespace Ixretec.SystemCore
{
    // Uses Integer priority by default
    public class PriorityQueue<T> : PriorityQueue<T, int>
    {
        public PriorityQueue() : base(Comparer<int>.Default) { }

        public bool IsEmpty() { return Count == 0; }
    }
}
