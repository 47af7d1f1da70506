using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixretec.SystemCore {
	/// <summary>
	/// A List-like storage object containing elements of the same type, but doesn't initialize every element.
	/// All unassigned elements are said to be "Default", and if an element is ever assigned to the same value as "Default", it becomes "Default" again.
	/// </summary>
	/// <typeparam name="K">The key type.  Collections will only initialize and store non-Defaut values.</typeparam>
	/// <typeparam name="V">The value type.  Collections will use underlying Equals() comparisons, so beware calculations that don't return exactly the same; for example, equivalent 1D Vectors 3.3e-7 apart.</typeparam>
	public class SparseList<K, V> : System.Collections.Generic.IEnumerable<KeyValuePair<K, V>> {
		/// <summary>
		/// One shared empty dictionary serves every list that has not allocated storage yet, so
		/// enumeration needs no per-instance allocation.
		/// </summary>
		private static readonly Dictionary<K, V> cEmptyDictionary = new Dictionary<K, V>();

		/// <summary>
		/// Stays null until the first non-Default Set, so lists that never hold an entry allocate
		/// nothing.
		/// </summary>
		private Dictionary<K, V> data;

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
		/// <param name="key">key</param>
		/// <returns>value in this SparseList</returns>
		public V this[K key] {
			get => Get(key);
			set => Set(key, value);
		}

		/// <summary>
		/// Return the first key-value-pair stored in this list
		/// If this list has a Count of Zero, then it returns default(K) and Default
		/// </summary>
		public KeyValuePair<K, V> First { 
			get {
				if(IsEmpty()) {
					return new KeyValuePair<K, V>(default(K), this.Default);
				} else {
					// Dictionary order is not insertion order, so "first" is whatever entry the
					// dictionary yields first.
					using(var enumerator = data.GetEnumerator()) {
						enumerator.MoveNext();
						return enumerator.Current;
					}
				}
			}
		}

		/// <summary>
		/// Construct a new SparseList and optionally provide the Default value
		/// </summary>
		/// <param name="defaultValue">
		/// Any future calls to Get() with this as the value will return this value.
		/// Any future calls to Set() with this as the value will remove it from this SparseList.
		/// </param>
		public SparseList(V defaultValue = default(V)) {
			this.Default = defaultValue;
		}

		/// <summary>
		/// Remove all assigned Non-Default elements from this list.
		/// </summary>
		public void Clear() {
			data?.Clear();
		}

		/// <summary>
		/// Returns Count == 0
		/// </summary>
		/// <returns>
		/// <c>true</c> if this instance is empty; otherwise, <c>false</c>.
		/// </returns>
		public bool IsEmpty() {
			return Count == 0;
		}

		/// <summary>
		/// Get the key/value element at a specific position
		/// </summary>
		/// <param name="key">key</param>
		/// <returns>value in this SparseList</returns>
		public V Get(K key) {
			// A missing key reads as Default, so unassigned and Default-assigned keys cannot be
			// told apart.
			return DictionaryUtilities.GetOrDefault(this.data, key, this.Default);
		}

		/// <summary>
		/// Get the key/value element at a specific position, or return the defaultvalue provided
		/// </summary>
		/// <param name="key">key</param>
		/// <returns>value in this SparseList</returns>
		public V GetOrDefault(K key, V defaultValue) {
			return DictionaryUtilities.GetOrDefault(this.data, key, defaultValue);
		}

		/// <summary>
		/// Sets the key and value.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public void Set(K key, V value) {
			// Storing a value equal to Default removes the key instead, which keeps Count equal to
			// the number of non-Default entries.
			if(EqualityComparer<V>.Default.Equals(this.Default, value)) {
				if(data != null)
					data.Remove(key);
			} else {
				if(data == null)
					data = new Dictionary<K, V>();
				data[key] = value;
			}
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An enumerator that can be used to iterate through the collection.</returns>
		public Dictionary<K, V>.Enumerator GetEnumerator() {
			// The struct enumerator is returned so foreach over this list avoids boxing.
			return data?.GetEnumerator() ?? cEmptyDictionary.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		IEnumerator<KeyValuePair<K, V>> IEnumerable<KeyValuePair<K, V>>.GetEnumerator() {
			// The cast boxes the struct enumerator, which is the cost of enumerating through the
			// interface.
			return (IEnumerator<KeyValuePair<K, V>>)GetEnumerator();
		}
	}
}
