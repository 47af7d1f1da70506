/*
 * Checks that stored data matches current state. Each Read override reads the stored value from
 * the stream and compares it with the value already held in the ref argument, which it leaves as
 * it is, and it throws BinaryReaderException at the first difference. Scalar overrides read the
 * raw primitive themselves. Array, list, set and dictionary overrides let the base reader load a
 * fresh copy into a local, then compare that copy with IxretecComparer through the Check helpers.
 * Object collections read only a count and then call Data(this) on each existing element, so
 * nested objects check themselves through this same reader.
 */
using System;
using UnityEngine;
using System.IO;
using System.Globalization;
using System.Collections.Generic;

namespace Ixretec.SystemCore
{
	/// <summary>
	/// Callers pass the in-memory value as expected and the stream's value as actual; the message
	/// shows actual under Current State and expected under From XML.
	/// </summary>
	public class BinaryReaderException : Exception
	{
		public BinaryReaderException(string expected, string actual)
			: base(String.Format("Load / Save inconsistency detected (Current State: {0}, From XML: {1})", actual, expected))
		{}
	}

	/// <summary>
	/// The base class supplies the virtual Read overloads overridden here and the collection
	/// loaders reached through base.Read; the constructor only forwards the stream.
	/// </summary>
	public class DebugBinaryReader : BinaryReader
	{
		public DebugBinaryReader(Stream stream) : base(stream)
		{}

		/// <summary>
		/// The ref value is only read, never written: one byte is consumed and must equal it, so an
		/// in-memory 5 against a stored 7 throws.
		/// </summary>
		public override void Read(ref byte value)
		{
			byte loadedValue = this.ReadByte();
			if(value != loadedValue)
				throw new BinaryReaderException(value.ToString(), loadedValue.ToString());
		}

		public override void Read(ref sbyte value)
		{
			sbyte loadedValue = this.ReadSByte();
			if(value != loadedValue)
				throw new BinaryReaderException(value.ToString(), loadedValue.ToString());
		}

		public override void Read(ref short value)
		{
			short loadedValue = this.ReadInt16();
			if(value != loadedValue)
				throw new BinaryReaderException(value.ToString(), loadedValue.ToString());
		}

		public override void Read(ref int value)
		{
			int loadedValue = this.ReadInt32();
			if(value != loadedValue)
				throw new BinaryReaderException(value.ToString(), loadedValue.ToString());
		}

		public override void Read(ref uint value)
		{
			uint loadedValue = this.ReadUInt32();
			if(value != loadedValue)
				throw new BinaryReaderException(value.ToString(), loadedValue.ToString());
		}

		public override void Read(ref ulong value)
		{
			ulong loadedValue = this.ReadUInt64();
			if(value != loadedValue)
				throw new BinaryReaderException(value.ToString(), loadedValue.ToString());
		}

		/// <summary>
		/// Floats must match exactly under !=, so a NaN never matches even itself; InvariantCulture
		/// keeps the decimal point in the message independent of locale.
		/// </summary>
		public override void Read(ref float value)
		{
			float loadedValue = this.ReadSingle();
			if(value != loadedValue)
				throw new BinaryReaderException(value.ToString(CultureInfo.InvariantCulture), loadedValue.ToString(CultureInfo.InvariantCulture));
		}

		public override void Read(ref bool value)
		{
			bool loadedValue = this.ReadBoolean();
			if(value != loadedValue)
				throw new BinaryReaderException(value.ToString(), loadedValue.ToString());
		}

		/// <summary>
		/// String != compares contents, so two nulls or two equal strings pass; a null side is
		/// shown as an empty string in the message.
		/// </summary>
		public override void Read(ref string value)
		{
			string loadedValue = this.ReadString();
			if(value != loadedValue)
				throw new BinaryReaderException(value?.ToString() ?? "", loadedValue?.ToString() ?? "");
		}

		/// <summary>
		/// The mask is stored as its raw 32-bit value, so only GetRaw() is compared.
		/// </summary>
		public override void Read(ref BitMask value)
		{
			int loadedValue = this.ReadInt32();
			if(value.GetRaw() != loadedValue)
				throw new BinaryReaderException(value.ToString(), loadedValue.ToString());
		}


		/// <summary>
		/// The value is stored as a 32-bit int; Convert.ChangeType turns value into an int and
		/// throws if T cannot be converted that way.
		/// </summary>
		public override void Read<T>(ref T value)
		{
			int loadedValue = this.ReadInt32();
			if((int)Convert.ChangeType(value, typeof(int)) != loadedValue)
				throw new BinaryReaderException(value.ToString(), loadedValue.ToString());
		}

		/// <summary>
		/// Null must match null, then lengths must match, then elements are compared in order with
		/// IxretecComparer. The first difference throws.
		/// </summary>
		void CheckArray<T>(T[] value, T[] newValue)
		{
			// The stream's copy decides the branch: a loaded null passes only if the in-memory
			// array is also null.
			if(newValue == null)
			{
				if(value != null)
					throw new BinaryReaderException("not null", "null");
				return;
			}
			else
			{
				if(value == null)
					throw new BinaryReaderException("null", "not null");
				if(newValue.Length != value.Length)
					throw new BinaryReaderException(value.Length.ToString(), newValue.Length.ToString());
				// The lengths already match at this point, so indexing both arrays by i stays in
				// range.
				for(int i = 0; i < value.Length; ++i)
				{
					if(IxretecComparer<T>.Default.Compare(newValue[i], value[i]) != 0)
						throw new BinaryReaderException(value[i].ToString(), newValue[i].ToString());
				}
			}
		}

		public override void Read(ref short[] value)
		{
			short[] newValue = null;
			// base.Read loads the stream's copy into a fresh local, so value stays untouched for
			// the comparison.
			base.Read(ref newValue);
			CheckArray(value, newValue);
		}

		public override void Read(ref int[] value)
		{
			int[] newValue = null;
			base.Read(ref newValue);
			CheckArray(value, newValue);
		}

		public override void Read(ref bool[] value)
		{
			bool[] newValue = null;
			base.Read(ref newValue);
			CheckArray(value, newValue);
		}

		public override void Read<T>(ref T[] value)
		{
			T[] newValue = null;
			base.Read(ref newValue);
			CheckArray(value, newValue);
		}

		void Check2DArray<T>(T[,] value, T[,] newValue)
		{
			if(newValue == null)
			{
				if(value != null)
					throw new BinaryReaderException("not null", "null");
				value = null;
			}
			else
			{
				if(value == null)
					throw new BinaryReaderException("null", "not null");
				// Both dimensions must match: a 3x4 array against a stored 3x5 throws with (3, 4)
				// and (3, 5) in the message.
				if(newValue.GetLength(0) != value.GetLength(0) || newValue.GetLength(1) != value.GetLength(1))
				{
					string dims = "({0}, {1})";
					throw new BinaryReaderException(String.Format(dims, value.GetLength(0), value.GetLength(1)), String.Format(dims, newValue.GetLength(0), newValue.GetLength(1)));
				}
				// The walk goes row by row, and the first differing cell throws with both of its
				// values.
				for(int i = 0; i < value.GetLength(0); ++i)
				for(int j = 0; j < value.GetLength(1); ++j)
				{
					if(IxretecComparer<T>.Default.Compare(newValue[i, j], value[i, j]) != 0)
						throw new BinaryReaderException(value[i, j].ToString(), newValue[i, j].ToString());
				}
			}
		}

		public override void Read(ref int[,] value)
		{
			int[,] newValue = null;
			base.Read(ref newValue);
			Check2DArray(value, newValue);
		}

		public override void Read(ref bool[,] value)
		{
			bool[,] newValue = null;
			base.Read(ref newValue);
			Check2DArray(value, newValue);
		}

		public override void Read<T>(ref T[,] value)
		{
			T[,] newValue = null;
			base.Read(ref newValue);
			Check2DArray(value, newValue);
		}

		/// <summary>
		/// Follows the same rules as CheckArray, using Count instead of Length.
		/// </summary>
		void CheckList<T>(List<T> value, List<T> newValue)
		{
			if(newValue == null)
			{
				if(value != null)
					throw new BinaryReaderException("not null", "null");
				return;
			}
			else
			{
				if(value == null)
					throw new BinaryReaderException("null", "not null");
				if(newValue.Count != value.Count)
					throw new BinaryReaderException(value.Count.ToString(), newValue.Count.ToString());
				for(int i = 0; i < value.Count; ++i)
				{
					if(IxretecComparer<T>.Default.Compare(newValue[i], value[i]) != 0)
						throw new BinaryReaderException(value[i].ToString(), newValue[i].ToString());
				}
			}
		}

		public override void Read(ref List<int> value)
		{
			List<int> newValue = null;
			base.Read(ref newValue);
			CheckList(value, newValue);
		}

		public override void Read(ref List<float> value)
		{
			List<float> newValue = null;
			base.Read(ref newValue);
			CheckList(value, newValue);
		}

		public override void Read(ref List<bool> value)
		{
			List<bool> newValue = null;
			base.Read(ref newValue);
			CheckList(value, newValue);
		}

		public override void Read<T>(ref List<T> value)
		{
			List<T> newValue = null;
			base.Read(ref newValue);
			CheckList(value, newValue);
		}

		public override void Read(ref List<string> value)
		{
			List<string> newValue = null;
			base.Read(ref newValue);
			CheckList(value, newValue);
		}

		/// <summary>
		/// SetList is compared by position, so the same elements in a different order count as a
		/// difference.
		/// </summary>
		void CheckHashSet<T>(SetList<T> value, SetList<T> newValue)
		{
			if(newValue == null)
			{
				if(value != null)
					throw new BinaryReaderException("not null", "null");
				return;
			}
			else
			{
				if(value == null)
					throw new BinaryReaderException("null", "not null");
				if(newValue.Count != value.Count)
					throw new BinaryReaderException(value.Count.ToString(), newValue.Count.ToString());
				for(int i = 0; i < value.Count; ++i)
				{
					if(IxretecComparer<T>.Default.Compare(newValue[i], value[i]) != 0)
						throw new BinaryReaderException(value[i].ToString(), newValue[i].ToString());
				}
			}
		}

		public override void Read(ref SetList<int> value)
		{
			SetList<int> newValue = null;
			base.Read(ref newValue);
			CheckHashSet(value, newValue);
		}

		public override void Read<T>(ref SetList<T> value)
		{
			SetList<T> newValue = null;
			base.Read(ref newValue);
			CheckHashSet(value, newValue);
		}

		/// <summary>
		/// Keys and values are compared pairwise at each index; because DictionaryList keeps its
		/// keys sorted, two maps with equal contents line up index by index.
		/// </summary>
		void CheckDictionaryList<T, U>(DictionaryList<T, U> value, DictionaryList<T, U> newValue)
		{
			if(newValue == null)
			{
				if(value != null)
					throw new BinaryReaderException("not null", "null");
				return;
			}
			else
			{
				if(value == null)
					throw new BinaryReaderException("null", "not null");
				if(newValue.Count != value.Count)
					throw new BinaryReaderException(value.Count.ToString(), newValue.Count.ToString());
				for(int i = 0; i < value.Count; ++i)
				{
					if(IxretecComparer<T>.Default.Compare(value.Keys[i], newValue.Keys[i]) != 0)
						throw new BinaryReaderException(value.Keys[i].ToString(), newValue.Keys[i].ToString());
					if(IxretecComparer<U>.Default.Compare(value.Values[i], newValue.Values[i]) != 0)
						throw new BinaryReaderException(value.Values[i].ToString(), newValue.Values[i].ToString());
				}
			}
		}

		public override void Read(ref DictionaryList<string, string> value)
		{
			DictionaryList<string, string> newValue = null;
			base.Read(ref newValue);
			CheckDictionaryList(value, newValue);
		}

		public override void Read<T>(ref DictionaryList<T, int> value)
		{
			DictionaryList<T, int> newValue = null;
			base.Read(ref newValue);
			CheckDictionaryList(value, newValue);
		}

		public override void Read<T>(ref ArrayDeque<T> value, Func<T> ctor)
		{
			// A count of -1 is treated as a null deque; any other count must equal the current
			// Count.
			int loadedCount = this.ReadInt32();
			if(loadedCount == -1)
			{
				if(value != null)
					throw new BinaryReaderException("not null", "null");
				return;
			}

			if(value == null)
				throw new BinaryReaderException("null", "not null");

			if(loadedCount != value.Count)
				throw new BinaryReaderException(value.Count.ToString(), loadedCount.ToString());

			// Elements are not rebuilt: each existing element runs Data(this) with this reader, so
			// its own fields are checked against the stream data that follows.
			foreach(var cur in value)
				cur.Data(this);
		}

		/// <summary>
		/// Uses the deque version's count protocol: -1 means null, then Data(this) runs on each
		/// element in list order.
		/// </summary>
		public override void Read<T>(ref List<T> value, Func<T> ctor)
		{
			int loadedCount = this.ReadInt32();
			if(loadedCount == -1)
			{
				if(value != null)
					throw new BinaryReaderException("not null", "null");
				return;
			}

			if(value == null)
				throw new BinaryReaderException("null", "not null");

			if(loadedCount != value.Count)
				throw new BinaryReaderException(value.Count.ToString(), loadedCount.ToString());

			foreach(var cur in value)
				cur.Data(this);
		}
		
		public override void Read<T>(ref T[] value, Func<T> ctor)
		{
			int loadedCount = this.ReadInt32();
			// Unlike the list and deque versions, any negative count is treated as null here, not
			// just -1.
			if(loadedCount < 0)
			{
				if(value != null)
					throw new BinaryReaderException("not null", "null");
				return;
			}

			if(value == null)
				throw new BinaryReaderException("null", "not null");

			if(loadedCount != value.Length)
				throw new BinaryReaderException(value.Length.ToString(), loadedCount.ToString());

			foreach(var cur in value)
				cur.Data(this);
		}
	}
}
