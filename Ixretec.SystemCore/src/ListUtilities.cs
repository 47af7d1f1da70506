/*
 * List helpers for element-wise equality, hashing and printing, resizing, null-tolerant accessors,
 * copying, seeded shuffling and random picks. Most are extension methods. EnsureCapacity, Resize
 * and Fill return the list for chaining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Ixretec.SystemCore
{
    public static class ListUtilities
    {
        static System.Random globalRandom = new System.Random();

        public static bool Equals<T>(List<T> lhs, List<T> rhs)
        {
            if (lhs.Count != rhs.Count)
                return false;

            for (int i = 0; i < lhs.Count; ++i)
            {
                T l = lhs[i];
                T r = rhs[i];
                // Two nulls at the same position count as equal. A single null makes the lists
                // differ.
                if (l == null && r == null)
                    continue;
                else if (l == null || r == null)
                    return false;
                else if (l.Equals(r) == false)
                    return false;
            }
            return true;
        }

		public static bool Any<T>(List<T> list, Predicate<T> predicate)
		{
			for (int i = 0; i < list.Count; ++i)
			{
				if (predicate(list[i]))
					return true;
			}
			return false;
		}

		public static int GetHashCode<T>(List<T> list)
		{
			// Each element folds in as hc*31 plus its hash, with null counting as 0, and overflow
			// wraps.
			int hc = unchecked(757602046);
			foreach (var item in list)
				hc = unchecked(hc * 31 + (item == null ? 0 : item.GetHashCode()));
			return hc;
		}

		public static string ToString<T>( List<T> list )
		{
			return "{" + String.Join( ", ", list.Select( x => x.ToString() ).ToArray() ) + "}";
		}

		public static void Swap<T>( List<T> list, int i, int j ) {
			var temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
		public static List<T> EnsureCapacity<T>( this List<T> list, int capacity ) {
			if(list.Capacity < capacity)
				list.Capacity = (3*capacity)/2;
			return list;
		}

		public static List<T> Resize<T>( this List<T> list, int newSize, T defaultValue )
		{
			// Trims from the end or pads with defaultValue until Count equals newSize.
			while( list.Count > newSize )
				list.RemoveAt( list.Count - 1 );
			EnsureCapacity( list, newSize );
			while( list.Count < newSize )
				list.Add( defaultValue );
			return list;
		}

		public static List<T> Fill<T>( this List<T> list, T value ) {
			for ( int i = 0; i < list.Count; ++i )
				list[ i ] = value;
			return list;
		}

		public static T SumValues<T>( this List<T> list, Func<T, T, T> adder )
		{
			// Folds from default(T) by calling adder(item, sum), so an empty list yields default.
			T sum = default;
			for ( int i = 0; i < list.Count; ++i )
				sum = adder( list[ i ], sum );
			return sum;
		}

		public static bool IsEmpty<T>( this List<T> list ) {
			return list == null || list.Count == 0;
		}

		public static T Last<T>( this List<T> list ) {
			if( list == null || list.IsEmpty() )
				return default( T );
			return list[ list.Count - 1 ];
		}

		public static T Last<T>( this List<T> list, T defaultValue ) {
			if ( list == null || list.IsEmpty() )
				return defaultValue;
			return list[ list.Count - 1 ];
		}

		public static bool RemoveLast<T>(this List<T> list) {
			if(list.Count == 0) {
				return false;
			}
			list.RemoveAt(list.Count-1);
			return true;
		}

		public static T GetOrDefault<T>(this List<T> list, int index, T defaultValue = default) {
			if(index < 0 || index >= list.Count)
				return defaultValue;

			return list[index];
		}
		
		public static void CopyTo<T>(this List<T> source, ref List<T> destination) {
			// A null source clears a non-null destination. A null destination is allocated, then
			// sized to the source and copied element by element.
			if(source == null) {
				destination.SafeClear();
				return;
			}

			if(destination == null)
				destination = new List<T>();
			destination.Resize(source.Count, default);
			for(int i = 0; i < source.Count; ++i)
				destination[i] = source[i];
		}

		public static int SafeLength<T>( this List<T> source ) {
			return source != null ? source.Count : 0;
		}

		public static void SafeClear<T>(this List<T> source) {
			if( source != null )
				source.Clear();
		}

		/// <summary>
		/// A Fisher–Yates shuffle over count items from fromIndex, where -1 means to the end of the
		/// list. Lists with zero or one items return at once.
		/// </summary>
		public static void Shuffle<T>( this List<T> list, ulong seed, int fromIndex = 0, int count = -1 )
		{
			if ( list.Count <= 1 )
			{
				return;
			}

			var random = new RandomStruct( seed );

			// realCount is the last offset in the range. Each step swaps offset i with an offset
			// drawn using the bound i+1.
			int realCount = ( count == -1 ? ( list.Count - fromIndex ) : count ) - 1;
			for ( int i = realCount; i > 0; --i )
			{
				Swap( list, fromIndex + random.Next( i + 1 ), fromIndex + i );
			}
		}

		public static T RandomValue<T>( this List<T> list )
		{
			if ( list.SafeLength() == 0 )
			{
				return default( T );
			}

			int index;
			// System.Random is not thread-safe, so the shared instance is locked.
			lock ( globalRandom )
			{
				index = MathUtilities.Range( globalRandom, 0, list.Count );
			}
			return list[ index ];
		}

		public static void AddSet<T>( this List<T> list, HashSet<T> set )
		{
			// Items are appended in the set's enumeration order.
			foreach( T item in set )
				list.Add( item );
		}
	}
}
