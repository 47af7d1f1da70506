/*
 * Every lookup, insert and removal goes through GetIndex, whose BinarySearch returns either the
 * key's index or the bitwise complement of its insertion point; AddInternal and GetLowerBoundValue
 * both decode that negative result. The indexer setter replaces an existing value, while both Add
 * overloads throw on a duplicate key. Removal takes the same index out of both lists so the
 * pairing holds, and the enumerator walks both lists in step.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System;

namespace Ixretec.SystemCore
{
	/// <summary>
	/// A sorted map on two parallel lists. Keys stay in IxretecComparer order and values[i] always
	/// belongs to keys[i]. Lookup is a binary search, while inserts and removals shift later
	/// elements.
	/// </summary>
	public class DictionaryList<T, U> : IDictionary<T, U>
	{
		List<T> keys = new List<T>();
		List<U> values = new List<U>();
		ReadOnlyList<T> readOnlyKeys = null;
		ReadOnlyList<U> readOnlyValues = null; 

		public int Count { get { return keys.Count; } }

		public U this[T key]
		{
			get { return values[GetIndex(key)]; }
			set { AddInternal(key, value, true); }
		}
		/// <summary>
		/// The read-only wrapper is built on first access, and the same instance is returned on
		/// later calls.
		/// </summary>
		public ReadOnlyList<T> Keys
		{
			get { if(readOnlyKeys == null) readOnlyKeys = new ReadOnlyList<T>(keys); return readOnlyKeys; }
		}

		public ReadOnlyList<U> Values
		{
			get { if(readOnlyValues == null) readOnlyValues = new ReadOnlyList<U>(values); return readOnlyValues; }
		}

		ICollection<T> IDictionary<T, U>.Keys { get { return keys; } }

		ICollection<U> IDictionary<T, U>.Values { get { return values; } }

		public bool IsReadOnly { get { return false; } }

		public bool ContainsKey(T key)
		{
			return GetIndex(key) >= 0;
		}

		public bool Contains(KeyValuePair<T, U> pair)
		{
			U value;
			return TryGetValue(pair.Key, out value) && EqualityComparer<U>.Default.Equals(value, pair.Value);
		}

		public bool TryGetValue(T key, out U value)
		{
			var index = GetIndex(key);
			if(index < 0)
			{
				value = default(U);
				return false;
			}
			else
			{
				value = this.values[index];
				return true;
			}
		}

		public void Add(KeyValuePair<T, U> newPair)
		{
			AddInternal(newPair.Key, newPair.Value, false);
		}

		public void Add(T key, U value)
		{
			AddInternal(key, value, false);
		}

		public bool Remove(T key)
		{
			var index = GetIndex(key);
			if(index < 0)
				return false;
			else
			{
				keys.RemoveAt(index);
				values.RemoveAt(index);
				return true;
			}
		}

		public bool Remove(KeyValuePair<T, U> pair)
		{
			// Removes the entry only when the stored value also matches, so a pair with the right
			// key but a different value returns false.
			if(!Contains(pair))
				return false;
			return this.Remove(pair.Key);
		}

		public void CopyTo(KeyValuePair<T, U>[] array, int index)
		{
			// Writes Count pairs in key order starting at index; the target needs room for index +
			// Count items, or the array indexer throws.
			for(int i = 0; i < this.Count; ++i)
				array[index+i] = new KeyValuePair<T, U>(this.keys[i], this.values[i]); 
		}

		public void Clear()
		{
			keys.Clear();
			values.Clear();
		}

		void AddInternal(T key, U value, bool overrideExisting)
		{
			var index = GetIndex(key);
			if(index < 0)
			{
				//Add new 
				var insert = -index - 1;
				// insert is ~index: adding 7 to keys [2, 5, 9] gives -3 from BinarySearch, so
				// insert is 2 and both lists get the new item at 2, keeping them aligned.
				keys.Insert(insert, key);
				values.Insert(insert, value);
			}
			else if (overrideExisting)
				values[index] = value;
			else
				throw new System.InvalidOperationException("DictionaryList: Failed to Add() because key already exists. If you want to replace the value, use dictionay[key] = value;");
		}

		/// <summary>
		/// This comparer is static per closed T and is shared by every instance for all of its
		/// binary searches.
		/// </summary>
		static readonly System.Collections.Generic.IComparer<T> enumComparer = IxretecComparer<T>.Default;
		int GetIndex(T key)
		{
			return keys.BinarySearch(key, enumComparer);
		}
		/// <summary>
		/// Returns the value of the greatest key not above key: 7 in [2, 5, 9] gives ~(-3) - 1 = 1,
		/// the value for 5; a key below the first gives index -1 and the list indexer throws.
		/// </summary>
		public U GetLowerBoundValue(T key)
		{
			IxretecAssert.Assert(values.Count > 0);
			var index = GetIndex(key);
			if(index >=0)
				return values[index];
			return values[~index-1];
		}

		public struct Enumerator : IEnumerator<KeyValuePair<T, U>>
		{
			public KeyValuePair<T, U> Current
			{
				get { return new KeyValuePair<T, U>(keys.Current, values.Current); }
			}

			/// <summary>
			/// These mutable struct enumerators sit in non-readonly fields so that MoveNext
			/// advances the stored copies in place.
			/// </summary>
			System.Collections.Generic.List<T>.Enumerator keys;
			System.Collections.Generic.List<U>.Enumerator values;
			object System.Collections.IEnumerator.Current
			{
				get { return this.Current; }
			}

			public bool MoveNext()
			{
				// Keys advance first, and since both lists have the same length they finish
				// together; changing the map during a loop makes List's enumerator throw.
				return keys.MoveNext() && values.MoveNext();
			}

			public void Reset()
			{
				AssertUtilities.Unimplemented();
			}

			public void Dispose()
			{
				keys.Dispose();
				values.Dispose();
			}

			internal Enumerator(List<T> keys, List<U> values)
			{
				this.keys = keys.GetEnumerator();
				this.values = values.GetEnumerator();
			}
		}

		public Enumerator GetEnumerator()
		{
			return new Enumerator(keys, values);
		}

		System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<T, U>> System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<T, U>>.GetEnumerator()
		{
			return new Enumerator(keys, values);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new Enumerator(keys, values);
		}
	}
}
