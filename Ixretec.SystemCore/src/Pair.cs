using System;
using System.Collections.Generic;

namespace Ixretec.SystemCore
{
    /// <summary>
    /// Mutable reference pair; the two-value counterpart of Triple.
    /// </summary>
    [Serializable]
    public class Pair<T, U>
    {
        public T First { get; set; }
        public U Second { get; set; }

        public Pair(T first, U second)
        {
            this.First = first;
            this.Second = second;
        }
    }

    /// <summary>
    /// Value-type pair with value equality, usable as a dictionary key. Ordered by First, then
    /// Second, so it can be kept in a SetList or DictionaryList.
    /// </summary>
    [Serializable]
    public struct PairStruct<T, U> : IEquatable<PairStruct<T, U>>, IComparable<PairStruct<T, U>>
    {
        public T First { get; set; }
        public U Second { get; set; }

        public PairStruct(T first, U second)
        {
            this.First = first;
            this.Second = second;
        }

        public bool Equals(PairStruct<T, U> other)
        {
            return EqualityComparer<T>.Default.Equals(First, other.First)
                && EqualityComparer<U>.Default.Equals(Second, other.Second);
        }

        public override bool Equals(object obj)
        {
            return (obj is PairStruct<T, U>) && Equals((PairStruct<T, U>)obj);
        }

        public override int GetHashCode()
        {
            int t = EqualityComparer<T>.Default.GetHashCode(First);
            int u = EqualityComparer<U>.Default.GetHashCode(Second);
            return HashCombiner.Default.Add(t).Add(u).GetHashCode();
        }

        public int CompareTo(PairStruct<T, U> other)
        {
            int result = IxretecComparer<T>.Default.Compare(First, other.First);
            return (result != 0) ? result : IxretecComparer<U>.Default.Compare(Second, other.Second);
        }
    }

    /// <summary>
    /// Factory so the type arguments are inferred from the arguments.
    /// </summary>
    public static class PairStruct
    {
        public static PairStruct<T, U> Create<T, U>(T first, U second)
        {
            return new PairStruct<T, U>(first, second);
        }
    }
}
