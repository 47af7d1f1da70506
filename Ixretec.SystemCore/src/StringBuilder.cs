/*
 * A growable character buffer that appends strings, characters, cached struct text and floats
 * formatted to at most three decimals. It supports insert, replace and remove in place, and
 * `ToString` builds a string only when asked. A generic per-type cache supplies the text for
 * struct values so repeated values reuse one string.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ixretec.SystemCore {
	public class StringBuilder {
		/// <summary>
		/// Only the first `size` characters are meaningful; the rest is leftover capacity.
		/// </summary>
		private char[] data; 
		
		private int size;
		
		public int Length { get { return this.size; } }
		
		public int Capacity { get { return this.data.Length; } }
		
		/// <summary>
		/// Bounds are checked against `Length`, not `Capacity`.
		/// </summary>
		public char this[int index] {
			get {
				if (index < 0 || index >= this.size) {
					throw new System.IndexOutOfRangeException();
				}
				return this.data[index];
			}
			set {
				if (index < 0 || index >= this.size) {
					throw new System.IndexOutOfRangeException();
				}
				this.data[index] = value;
			}
		}
		
		public StringBuilder() {
			this.data = new char[InitialCapacity];
			this.size = 0;
		}
		
		/// <summary>
		/// Keeps the buffer, so later appends reuse its capacity.
		/// </summary>
		public StringBuilder Clear() {
			this.size = 0;
			return this;
		}
		
		public StringBuilder Append(string value) {
			// A null string is written as the text "null".
			value = value ?? "null";
			this.EnsureCapacity(this.size + value.Length);
			for (int i = 0; i < value.Length; ++i) {
				this.data[this.size++] = value[i];
			}
			return this;
		}
		
		public StringBuilder AppendSubString(string value, int valueStart, int length) {
			value = value ?? "null";
			if ((length < 0) || (valueStart < 0) || (valueStart + length > value.Length)) {
				throw new System.IndexOutOfRangeException();
			}
			this.EnsureCapacity(this.size + length);
			for (int i = 0; i < length; ++i) {
				this.data[this.size++] = value[valueStart + i];
			}
			return this;
		}
		
		public StringBuilder Append(char value) {
			this.EnsureCapacity(this.size + 1);
			this.data[this.size++] = value;
			return this;
		}
		
		/// <summary>
		/// A zero or negative count appends nothing.
		/// </summary>
		public StringBuilder Append(char value, int repeatCount) {
			this.EnsureCapacity(this.size + repeatCount);
			for (int i = 0; i < repeatCount; ++i) {
				this.data[this.size++] = value;
			}
			return this;
		}
		
		// https://stackoverflow.com/questions/1232355/what-is-a-structure-constraint-in-c
		public StringBuilder Append<T>(T value)
				where T : struct {
			// The `Append(left)` and `Append(right)` int calls in the float overload bind here,
			// because the generic match is exact for int.
			return this.Append(StringCache.ToStringCached(value));
		}
		
		/// <summary>
		/// Rounds to three decimals, drops trailing zeros and pads leading zeros after the point.
		/// For example, 2.5 gives right 500, trimmed to 5, producing "2.5". 1.05 gives 50, trimmed
		/// to 5 with two places and one pad zero, producing "1.05". 0.9996 rounds right to 1000,
		/// which carries into left, producing "1".
		/// </summary>
		public StringBuilder Append(float value) {
			int decimalIndex = 0;
			int decimalPlaces = 3;
			if (value < 0) {
				this.Append('-');
				value *= -1.0f;
			}
			int left = (int) value;
			int divisor = MathUtilities.Pow(10, decimalPlaces);
			int right = Mathf.RoundToInt((value - left) * divisor);
			if (right >= divisor) {
				left += 1;
				right -= divisor;
			}
			this.Append(left);
			// When right is 0 this runs until no places remain, so whole numbers get no decimal
			// point.
			while (decimalPlaces > decimalIndex && right % 10 == 0) {
				decimalPlaces -= 1;
				right /= 10;
			}
			if (decimalPlaces > 0) {
				this.Append('.');
				int numDigits = MathUtilities.CountDigits(right);
				this.Append('0', Mathf.Max(decimalPlaces - numDigits, 0));
				this.Append(right);
			}
			return this;
		}
		
		public StringBuilder Append(StringBuilder value) {
			if (value == null) {
				return this.Append("null");
			} else {
				int newSize = this.size + value.size;
				this.EnsureCapacity(newSize);
				ArrayUtilities.Copy(value.data, 0, this.data, this.size, value.size);
				this.size += value.size;
				Assert.AreEqual(this.size, newSize);
				return this;
			}
		}
		
		public StringBuilder AppendLine() {
			return this.Append(Environment.NewLine);
		}
		
		public StringBuilder AppendLine(string value) {
			return this.Append(value).AppendLine();
		}
		
		/// <summary>
		/// The tail is shifted right before the new text is written. An index equal to `Length`
		/// appends.
		/// </summary>
		public StringBuilder Insert(int index, string value) {
			if (index < 0 || index > this.size) {
				throw new System.IndexOutOfRangeException();
			}
			if (value == null) {
				value = "null";
			}
			int newSize = this.size + value.Length;
			this.EnsureCapacity(newSize);
			int copyLength = this.size - index;
			ArrayUtilities.Copy(this.data, index, this.data, index + value.Length, copyLength);
			for (int i = 0; i < value.Length; ++i) {
				this.data[index + i] = value[i];
			}
			this.size += value.Length;
			Assert.AreEqual(this.size, newSize);
			return this;
		}
		
		public StringBuilder Insert(int index, char value) {
			if (index < 0 || index > this.size) {
				throw new System.IndexOutOfRangeException();
			}
			int newSize = this.size + 1;
			this.EnsureCapacity(newSize);
			int copyLength = this.size - index;
			ArrayUtilities.Copy(this.data, index, this.data, index + 1, copyLength);
			this.data[index] = value;
			this.size += 1;
			Assert.AreEqual(this.size, newSize);
			return this;
		}
		
		public StringBuilder Remove(string value) {
			return this.Replace(value, "");
		}
		
		/// <summary>
		/// The search resumes after the inserted text, so a replacement containing `oldValue` is
		/// not matched again. For example, replacing "a" with "aa" in "aXa" gives "aaXaa". Each
		/// match moves the tail by the length difference before writing.
		/// </summary>
		public StringBuilder Replace(string oldValue, string newValue) {
			if (string.IsNullOrEmpty(oldValue)) {
				throw new ArgumentNullException(oldValue);
			}
			newValue = newValue ?? "";
			bool stop = false;
			int startIndex = 0;
			int offset = (newValue.Length - oldValue.Length);
			while (stop == false) {
				int index = this.Find(oldValue, startIndex);
				if (index < 0) {
					stop = true;
				} else {
					this.EnsureCapacity(this.size + offset);
					if (offset != 0) {
						int j = index + oldValue.Length;
						ArrayUtilities.Copy(this.data, j, this.data, j + offset, (this.size - j));
					}
					for (int i = 0; i < newValue.Length; ++i) {
						this.data[index + i] = newValue[i];
					}
					this.size += offset;
					startIndex = index + oldValue.Length + offset;
				}
			}
			return this;
		}
		
		public StringBuilder Replace(char oldValue, char newValue) {
			for (int i = 0; i < this.size; ++i) {
				if (this.data[i] == oldValue) {
					this.data[i] = newValue;
				}
			}
			return this;
		}
		
		/// <summary>
		/// Compacts in a single pass, copying kept characters down over removed ones.
		/// </summary>
		public StringBuilder Remove(char oldValue) {
			int j = 0;
			for (int i = 0; i < this.size; ++i) {
				if (this.data[i] != oldValue) {
					this.data[j] = this.data[i];
					j += 1;
				}
			}
			this.size = j;
			return this;
		}
		
		public void Reverse(int startIndex, int length) {
			Array.Reverse(this.data, startIndex, length);
		}
		
		/// <summary>
		/// Grows to the larger of the request and double the current size, copying only the used
		/// characters.
		/// </summary>
		public void EnsureCapacity(int capacity) {
			if (capacity > this.data.Length) {
				char[] newData = new char[Mathf.Max(capacity, 2 * this.data.Length)];
				ArrayUtilities.Copy(this.data, 0, newData, 0, this.size);
				this.data = newData;
			}
		}
		
		// https://stackoverflow.com/questions/15417540/searching-for-a-string-in-a-character-array
		private int Find(string value, int startIndex) {
			int limit = this.size - value.Length;
			for (int i = startIndex; i <= limit; ++i) {
				bool found = true;
				for (int j = 0; j < value.Length && found == true; ++j) {
					if (this.data[i + j] != value[j]) {
						found = false;
					}
				}
				if (found) {
					return i;
				}
			}
			return -1;
		}
		
		public override string ToString() {
			return new String(this.data, 0, this.size);
		}
		
		/// <summary>
		/// Equal means same length and same characters; unused capacity is ignored.
		/// </summary>
		public bool Equals(StringBuilder other) {
			using (var scope = new UnityProfileScope("StringBuilder.EqualsString")) {
				if (other == null) {
					return false;
				}
				if (other == this) {
					return true;
				}
				if (other.Length != this.Length) {
					return false;
				}
				for (int i = 0; i < other.Length; ++i) {
					if (other[i] != this.data[i]) {
						return false;
					}
				}
				return true;
			}
		}
		
		private const int InitialCapacity = 16;
	}
	
	/// <summary>
	/// One instance per type T keeps each struct value's `ToString` result so it is built once.
	/// Double and `DateTime` trip an assertion and are converted without being stored. Each new
	/// string is passed with the dictionary to `OnStringAdded`.
	/// </summary>
	public class StringCache<T> : StringCacheBase {
		public static StringCache<T> Instance { get; } = new StringCache<T>();
		
		private readonly System.Collections.Generic.Dictionary<T, string> cache = new System.Collections.Generic.Dictionary<T, string>();
		
		public string Get(T value) {
			string str;
			if (!this.cache.TryGetValue(value, out str)) {
				System.Type type = typeof(T);
				if (type == typeof(double) || type == typeof(DateTime)) {
					// Caching doubles is risky, floats are safer, should use it instead. Number ranges also tend to be limited (0-10, 0-100), so caching is often less useful. Same concept with DateTime.
					IxretecAssert.Assert(false, "values of type " + type + " should not be part of the string cache");
					str = value.ToString();
				} else {
					str = this.cache[value] = value.ToString();
					this.OnStringAdded(str, this.cache);
				}
			}
			return str;
		}
	}
}
