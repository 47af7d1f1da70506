/*
 * Groups three values into one object, either as a mutable class or as a struct, with element-wise
 * equality and hashing so either form can serve as a dictionary key or set member. Both forms
 * compare elements through EqualityComparer.Default and fold the three element hashes through
 * HashCombiner in the same order. The static Triple and TripleStruct classes let type arguments be
 * inferred from the arguments passed to Create.
 */
using System;
using System.Collections.Generic;

namespace Ixretec.SystemCore
{
    /// <summary>
    /// The setters are public, so a triple must not be modified while it is stored as a key, or its
    /// hash would no longer match its bucket.
    /// </summary>
    [Serializable]
    public class Triple<T, U, V> : IEquatable<Triple<T, U, V>>
    {
        #region Values
        public T First { get; set; }
        public U Second { get; set; }
        public V Third { get; set; }
        #endregion

        #region Constructors
        public Triple() { }
        public Triple(T first, U second, V third)
        {
            this.First = first;
            this.Second = second;
            this.Third = third;
        }
        #endregion

        #region Operators
        /// <summary>
        /// Calls Equals on lhs when it is not null; two null operands compare equal.
        /// </summary>
        public static bool operator==(Triple<T, U, V> lhs, Triple<T, U, V> rhs)
        {
            return ReferenceEquals(lhs, null) ? ReferenceEquals(rhs, null) : lhs.Equals(rhs);
        }
        public static bool operator !=(Triple<T, U, V> lhs, Triple<T, U, V> rhs)
        {
            return !(lhs == rhs);
        }
        #endregion

        #region Equality Comparison
        /// <summary>
        /// Returns false for a null argument; each element is compared with its type's
        /// default comparer.
        /// </summary>
        public bool Equals(Triple<T, U, V> other)
        {
            if (ReferenceEquals(other, null))
                return false;
            // Short-circuits, so Second and Third are only compared when the earlier elements
            // match; null elements are equal to each other under the default comparer.
            return EqualityComparer<T>.Default.Equals(First, other.First)
                && EqualityComparer<U>.Default.Equals(Second, other.Second)
                && EqualityComparer<V>.Default.Equals(Third, other.Third);
        }

        public override bool Equals(object obj)
        {
            // The is-check turns a different instantiation into a false result rather than a cast
            // exception; for example, a Triple<int,int,string> passed to a Triple<int,int,int>
            // returns false.
            if (obj == null || !(obj is Triple<T, U, V>))
                return false;
            return Equals((Triple<T, U, V>)obj);
        }

        public override int GetHashCode()
        {
            int t = EqualityComparer<T>.Default.GetHashCode(First);
            int u = EqualityComparer<U>.Default.GetHashCode(Second);
            int v = EqualityComparer<V>.Default.GetHashCode(Third);
            // Uses the same chain as TripleStruct, so a class and a struct holding equal values
            // produce the same hash.
            return HashCombiner.Default.Add(t).Add(u).Add(v).GetHashCode();
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            // Concatenation turns a null element into an empty string, so (null, 2, 3) prints as
            // ", 2, 3".
            return First + ", " + Second + ", " + Third;
        }
        #endregion
    }

    /// <summary>
    /// Value-type form that is copied on assignment and has no null case, so its operators call
    /// Equals directly.
    /// </summary>
    public struct TripleStruct<T, U, V> : IEquatable<TripleStruct<T, U, V>>
    {
        #region Values
        public T First { get; set; }
        public U Second { get; set; }
        public V Third { get; set; }
        #endregion

        #region Constructors
        public TripleStruct(T first, U second, V third)
        {
            this.First = first;
            this.Second = second;
            this.Third = third;
        }
        #endregion

        #region Operators
        public static bool operator==(TripleStruct<T, U, V> lhs, TripleStruct<T, U, V> rhs)
        {
            return lhs.Equals(rhs);
        }
        public static bool operator !=(TripleStruct<T, U, V> lhs, TripleStruct<T, U, V> rhs)
        {
            return !lhs.Equals(rhs);
        }
        #endregion

        #region Equality Comparison
        public bool Equals(TripleStruct<T, U, V> other)
        {
            return EqualityComparer<T>.Default.Equals(First, other.First)
                && EqualityComparer<U>.Default.Equals(Second, other.Second)
                && EqualityComparer<V>.Default.Equals(Third, other.Third);
        }

        public override bool Equals(object obj)
        {
            // A boxed TripleStruct passes the is-check and is unboxed by the cast; a Triple class
            // instance with the same type arguments returns false.
            if (obj == null || !(obj is TripleStruct<T, U, V>))
                return false;
            return Equals((TripleStruct<T, U, V>)obj);
        }

        public override int GetHashCode()
        {
            int t = EqualityComparer<T>.Default.GetHashCode(First);
            int u = EqualityComparer<U>.Default.GetHashCode(Second);
            int v = EqualityComparer<V>.Default.GetHashCode(Third);
            return HashCombiner.Default.Add(t).Add(u).Add(v).GetHashCode();
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            return First + ", " + Second + ", " + Third;
        }
        #endregion
    }

    public static class Triple
    {
        /// <summary>
        /// Allows Triple.Create(1, "a", 2.0) to be written without spelling out T, U and V.
        /// </summary>
        public static Triple<T, U, V> Create<T, U, V>(T first, U second, V third)
        {
            return new Triple<T, U, V>(first, second, third);
        }
    }

    public static class TripleStruct
    {
        public static TripleStruct<T, U, V> Create<T, U, V>(T first, U second, V third)
        {
            return new TripleStruct<T, U, V>(first, second, third);
        }
    }
}
