using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixretec.SystemCore {
	/// <summary>
	/// A 2-dimensional version of SparseList
	/// </summary>
	/// <typeparam name="K1">The first key type.  Collections will only initialize and store non-Defaut values.</typeparam>
	/// <typeparam name="K2">The second key type.  Collections will only initialize and store non-Defaut values.</typeparam>
	/// <typeparam name="V">The value type.  Collections will use underlying Equals() comparisons, so beware calculations that don't return exactly the same; for example, equivalent 1D Vectors 3.3e-7 apart.</typeparam>
	public class SparseList2D<K1, K2, V> : IEnumerable<TripleStruct<K1, K2, V>> {
		/// <summary>
		/// Return values instead of KeyValuePairs in KeyPlist2Ds
		/// </summary>
		public struct Enumerator : IEnumerator<TripleStruct<K1, K2, V>> {
			/// <summary>
			/// Wraps the dictionary enumerator so callers see flat (key1, key2, value) triples
			/// instead of nested pairs.
			/// </summary>
			private Dictionary<PairStruct<K1, K2>, V>.Enumerator enumerator;

			/// <summary>
			/// Initializes a new instance of the <see cref="SparseList2D`3.Enumerator"/> struct.
			/// </summary>
			/// <param name="data">Data.</param>
			public Enumerator(Dictionary<PairStruct<K1, K2>, V> data) {
				// The enumerator is copied into a field, so it must not be readonly; otherwise
				// each MoveNext would advance a copy.
				this.enumerator = data.GetEnumerator();
			}

			/// <summary>
			/// Gets the current.
			/// </summary>
			/// <value>The current.</value>
			public TripleStruct<K1, K2, V> Current {
				get {
					var v = enumerator.Current;
					// A new TripleStruct is built for every access, so changing it never writes
					// back to the list.
					return TripleStruct.Create(v.Key.First, v.Key.Second, v.Value);
				}
			}

			/// <summary>
			/// Moves the next.
			/// </summary>
			/// <returns><c>true</c>, if next was moved, <c>false</c> otherwise.</returns>
			public bool MoveNext() {
				return enumerator.MoveNext();
			}

			TripleStruct<K1, K2, V> IEnumerator<TripleStruct<K1, K2, V>>.Current => Current;
			object System.Collections.IEnumerator.Current => Current;

			/// <summary>
			/// Releases all resources used by this <see cref="SparseList2D`3.Enumerator"/> object.
			/// </summary>
			public void Dispose() => enumerator.Dispose();

			/// <summary>
			/// Resetting is not supported by this enumerator.
			/// </summary>
			public void Reset() {
				// The wrapped dictionary enumerator cannot be rewound in place, so Reset is
				// refused.
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// One shared empty dictionary lets GetEnumerator work before any storage is allocated.
		/// </summary>
		private static readonly Dictionary<PairStruct<K1, K2>, V> cEmptyDictionary = new Dictionary<PairStruct<K1, K2>, V>();

		/// <summary>
		/// Both keys are combined into one PairStruct key. Storage stays null until the first
		/// non-Default Set.
		/// </summary>
		private Dictionary<PairStruct<K1, K2>, V> data;

		/// <summary>
		/// The amount of elements currently set to a non-Default value.
		/// </summary>
		public int Count => data?.Count ?? 0;

		/// <summary>
		/// The Default value of this collection
		/// </summary>
		public V Default { get; set; }

		/// <summary>
		/// Get or set one of the values in this collection.
		/// </summary>
		/// <param name="key1">key1</param>
		/// <param name="key2">key2</param>
		/// <returns>value in this SparseList2D</returns>
		public V this[K1 key1, K2 key2] {
			get => Get(key1, key2);
			set => Set(key1, key2, value);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SparseList2D"/> class.
		/// </summary>
		/// <param name="defaultValue">
		/// Any future calls to Get() with this as the value will return this value.
		/// Any future calls to Set() with this as the value will remove it from this SparseList2D.
		/// </param>
		public SparseList2D(V defaultValue = default(V)) {
			this.Default = defaultValue;
		}

		/// <summary>
		/// Remove all assigned Non-Default elements from this list.
		/// </summary>
		public void Clear() {
			data?.Clear();
		}

		/// <summary>
		/// Returns simply whether or not this instance has any non-Default (i.e. assigned) elements.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this instance is empty; otherwise, <c>false</c>.
		/// </returns>
		public bool IsEmpty() {
			return Count == 0;
		}

		/// <summary>
		/// Get the key/value element at a specific position.
		/// </summary>
		/// <param name="key1">key1</param>
		/// <param name="key2">key2</param>
		/// <returns>value in this SparseList</returns>
		public V Get(K1 key1, K2 key2) {
			// A missing (key1, key2) pair reads as Default.
			return DictionaryUtilities.GetOrDefault(this.data, PairStruct.Create(key1, key2), this.Default);
		}

		/// <summary>
		/// Get the key/value element at a specific position, or return the defaultvalue provided.
		/// </summary>
		/// <param name="key1">key1</param>
		/// <param name="key2">key2</param>
		/// <returns>value in this SparseList2D</returns>
		public V GetOrDefault(K1 key1, K2 key2, V defaultValue) {
			return DictionaryUtilities.GetOrDefault(this.data, PairStruct.Create(key1, key2), defaultValue);
		}

		/// <summary>
		/// Sets the key and value.
		/// </summary>
		/// <param name="key1">Key.</param>
		/// <param name="key2">Key.</param>
		/// <param name="value">Value.</param>
		public void Set(K1 key1, K2 key2, V value) {
			// Storing Default removes the pair, so Count only counts non-Default entries.
			if(EqualityComparer<V>.Default.Equals(this.Default, value)) {
				if(data != null)
					data.Remove(PairStruct.Create(key1, key2));
			} else {
				if(data == null)
					data = new Dictionary<PairStruct<K1, K2>, V>();
				data[PairStruct.Create(key1, key2)] = value;
			}
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An enumerator that can be used to iterate through the collection.</returns>
		public Enumerator GetEnumerator() {
			// A null store falls back to the shared empty dictionary, so enumeration yields
			// nothing instead of throwing.
			return new Enumerator(data ?? cEmptyDictionary);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		IEnumerator<TripleStruct<K1, K2, V>> IEnumerable<TripleStruct<K1, K2, V>>.GetEnumerator() {
			// The cast boxes the struct enumerator when it is reached through the interface.
			return (IEnumerator<TripleStruct<K1, K2, V>>)GetEnumerator();
		}
	}

	/// <summary>
	/// Utility class providing Sum()
	/// </summary>
	public static class SparseListUtilities {
		/// <summary>
		/// Sum all elemenes together
		/// </summary>
		/// <param name="list">list</param>
		/// <typeparam name="K">The 1st type parameter.</typeparam>
		/// <returns>The sum.</returns>
		public static int Sum<K>(this SparseList<K, int> list) {
			var sum = 0;

			// Only stored entries are summed, so a non-zero Default is not counted for any key.
			foreach(var kvp in list) {
				sum += kvp.Value;
			}

			return sum;
		}

		/// <summary>
		/// Sum all elemenes together where the first key is the same
		/// </summary>
		/// <param name="list">list</param>
		/// <typeparam name="K1">The first key type.  Collections will only initialize and store non-Defaut values.</typeparam>
		/// <typeparam name="K2">The second key type.  Collections will only initialize and store non-Defaut values.</typeparam>
		/// <returns>The sum.</returns>
		public static int Sum<K1, K2>(this SparseList2D<K1, K2, int> list, K1 key1) {
			var sum = 0;

			// Every stored entry is scanned, so the cost is O(Count) whatever key1 is.
			foreach(var kvp in list) {
				// Entries left at Default are not stored, so they add nothing, even if Default is
				// not zero.
				if(EqualityComparer<K1>.Default.Equals(kvp.First, key1))
					sum += kvp.Third;
			}

			return sum;
		}
	}
}
