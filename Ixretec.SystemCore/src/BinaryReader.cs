/*
 * Reads values back in the format written by the companion BinaryWriter. Signed ints and shorts
 * are 7-bit variable-length with a +1 offset, so the null marker -1 costs a single zero byte.
 * Every array, list, set, dictionary and deque starts with a count or dimensions read through
 * ReadInt32; a negative count, or exactly -1 for some kinds, yields null. Otherwise the caller's
 * existing instance is cleared or resized and refilled, so a reference can be passed in for reuse.
 * Enum elements go through ConvertFromInt, and ListMember elements are built by a factory and read
 * their own fields. Nothing in the stream tags a value's type, so reads must follow the writer's
 * order and overloads exactly.
 */
namespace Ixretec.SystemCore
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using static SimplifyIO;

    /// <summary>
    /// A custom binary reader with compression for smaller ints and slightly modified interface.
    /// </summary>
    public class BinaryReader : System.IO.BinaryReader
    {
        /// <summary>
        /// The base constructor decodes strings as UTF-8, which matches the writer. Disposing this
        /// reader also disposes the stream.
        /// </summary>
        public BinaryReader(Stream stream) : base(stream)
        {
        }

        /// <summary>
        /// Values are stored as ints. For an enum, the int is converted to the enum's underlying
        /// type and then cast. For any other T, the unboxing cast only succeeds when T is exactly
        /// int.
        /// </summary>
        protected static T ConvertFromInt<T>(int intVal)
        {
            // Convert.ChangeType returns a boxed value of the enum's underlying type, which
            // unboxes into the enum. For example, intVal 3 for a byte-based enum becomes a boxed
            // byte 3. A value outside the underlying type's range, such as 300 for byte, throws
            // OverflowException.
            return typeof(T).IsEnum ?
                (T)Convert.ChangeType(intVal, Enum.GetUnderlyingType(typeof(T))) :
                (T)(object)intVal;
        }

        #region Scalar

        /// <summary>
        /// ReadByte and ReadSByte are not overridden, so each takes one raw byte with no offset.
        /// </summary>
        public virtual void Read(ref byte value)
        {
            value = ReadByte();
        }

        public virtual void Read(ref sbyte value)
        {
            value = ReadSByte();
        }

        /// <summary>
        /// This goes through the overridden ReadInt16, so a short is stored variable-length with
        /// the +1 offset, not as two fixed bytes.
        /// </summary>
        public virtual void Read(ref short value)
        {
            value = ReadInt16();
        }

        /// <summary>
        /// This uses the overridden ReadInt32, which returns the decoded value minus one.
        /// </summary>
        public virtual void Read(ref int value)
        {
            value = ReadInt32();
        }

        public virtual void Read(ref uint value)
        {
            value = ReadUInt32();
        }

        /// <summary>
        /// ReadUInt64 is not overridden, so a ulong takes the base's fixed eight bytes, and a float
        /// from ReadSingle takes four.
        /// </summary>
        public virtual void Read(ref ulong value)
        {
            value = ReadUInt64();
        }

        public virtual void Read(ref float value)
        {
            value = ReadSingle();
        }

        /// <summary>
        /// ReadBoolean takes one byte, and any nonzero byte reads as true.
        /// </summary>
        public virtual void Read(ref bool value)
        {
            value = ReadBoolean();
        }

        /// <summary>
        /// ReadString uses the base's own length prefix, not the overridden ReadInt32, so that
        /// prefix carries no +1 offset.
        /// </summary>
        public virtual void Read(ref string value)
        {
            value = ReadString();
        }

        #endregion

        #region Enums

        public virtual void Read(ref BitMask value)
        {
            // The existing BitMask is filled in place, so the value passed in must already exist.
            value.SetRaw(ReadInt32());
        }

        /// <summary>
        /// For exactly matching types, overload resolution picks the non-generic overloads above,
        /// so an enum argument is what lands here.
        /// </summary>
        public virtual void Read<T>(ref T value)
        {
            value = ConvertFromInt<T>(ReadInt32());
        }

        #endregion

        #region Arrays

        public virtual void Read(ref short[] value)
        {
            // ReadInt32 subtracts 1, so the 0 a writer stores for -1 comes back as a negative size
            // and means null.
            int size = ReadInt32();
            // For example, a stored byte 0 decodes to -1 and gives null, while a stored 1 decodes
            // to 0 and gives an empty array.
            if (size < 0)
            {
                value = null;
            }
            else
            {
                // SetSize reuses the caller's array when its length already matches.
                ArrayUtilities.SetSize(ref value, size);
                for (int i = 0; i < value.Length; ++i)
                {
                    value[i] = ReadInt16();
                }
            }
        }

        /// <summary>
        /// The layout matches the short array: a size, then each element through ReadInt32 with its
        /// own +1 offset.
        /// </summary>
        public virtual void Read(ref int[] value)
        {
            int size = ReadInt32();
            if (size < 0)
            {
                value = null;
            }
            else
            {
                ArrayUtilities.SetSize(ref value, size);
                for (int i = 0; i < value.Length; ++i)
                {
                    value[i] = ReadInt32();
                }
            }
        }

        /// <summary>
        /// The size prefix is variable-length, but each bool takes a full byte.
        /// </summary>
        public virtual void Read(ref bool[] value)
        {
            int size = ReadInt32();
            if (size < 0)
            {
                value = null;
            }
            else
            {
                ArrayUtilities.SetSize(ref value, size);
                for (int i = 0; i < value.Length; ++i)
                {
                    value[i] = ReadBoolean();
                }
            }
        }

        /// <summary>
        /// Each element goes through ConvertFromInt, so the same limits on T apply as for the
        /// generic scalar overload.
        /// </summary>
        public virtual void Read<T>(ref T[] value)
        {
            int size = ReadInt32();
            if (size < 0)
            {
                value = null;
            }
            else
            {
                ArrayUtilities.SetSize(ref value, size);
                for (int i = 0; i < value.Length; ++i)
                {
                    value[i] = ConvertFromInt<T>(ReadInt32());
                }
            }
        }

        #endregion

        #region Two Dimensional Arrays

        public virtual void Read(ref int[,] value)
        {
            int size0 = ReadInt32();
            int size1 = ReadInt32();
            // Only size0 marks null, but size1 is always read so the stream stays aligned with the
            // writer.
            if (size0 < 0)
            {
                value = null;
            }
            else
            {
                ArrayUtilities.SetSize(ref value, size0, size1);
                // Cells are read row-major, with all y for one x before the next x. For example, a
                // 2 by 3 grid reads [0,0], [0,1], [0,2], then [1,0], [1,1], [1,2].
                for (int x = 0; x < size0; ++x)
                {
                    for (int y = 0; y < size1; ++y)
                    {
                        value[x, y] = ReadInt32();
                    }
                }
            }
        }

        /// <summary>
        /// The header matches the int grid, and each cell is one byte.
        /// </summary>
        public virtual void Read(ref bool[,] value)
        {
            int size0 = ReadInt32();
            int size1 = ReadInt32();
            if (size0 < 0)
            {
                value = null;
            }
            else
            {
                ArrayUtilities.SetSize(ref value, size0, size1);
                for (int x = 0; x < size0; ++x)
                {
                    for (int y = 0; y < size1; ++y)
                    {
                        value[x, y] = ReadBoolean();
                    }
                }
            }
        }

        /// <summary>
        /// Each cell goes through ConvertFromInt, as for the one-dimensional generic array.
        /// </summary>
        public virtual void Read<T>(ref T[,] value)
        {
            int size0 = ReadInt32();
            int size1 = ReadInt32();
            if (size0 < 0)
            {
                value = null;
            }
            else
            {
                ArrayUtilities.SetSize(ref value, size0, size1);
                for (int x = 0; x < size0; ++x)
                {
                    for (int y = 0; y < size1; ++y)
                    {
                        value[x, y] = ConvertFromInt<T>(ReadInt32());
                    }
                }
            }
        }

        #endregion

        #region Collections

        /// <summary>
        /// For a new list, count is used as the initial capacity so adds do not reallocate.
        /// </summary>
        private static void ClearList<T>(ref List<T> value, int count)
        {
            if (value == null)
            {
                value = new List<T>(count);
            }
            else
            {
                // An existing list is cleared and reused, so anyone else holding it sees the new
                // contents. List.Clear keeps its capacity.
                value.Clear();
            }
        }

        public virtual void Read(ref List<int> value)
        {
            // Lists treat any negative count as null, so both a stored 0 byte and any larger
            // negative count give null.
            var count = ReadInt32();
            if (count < 0)
            {
                value = null;
            }
            else
            {
                ClearList(ref value, count);
                for (int i = 0; i < count; ++i)
                {
                    // Items are appended in stream order, so the list's order round-trips.
                    value.Add(ReadInt32());
                }
            }
        }

        public virtual void Read(ref List<float> value)
        {
            var count = ReadInt32();
            if (count < 0)
            {
                value = null;
            }
            else
            {
                ClearList(ref value, count);
                for (int i = 0; i < count; ++i)
                {
                    // Each float takes the base's fixed four bytes, not the variable-length int
                    // form.
                    value.Add(ReadSingle());
                }
            }
        }

        public virtual void Read(ref List<bool> value)
        {
            var count = ReadInt32();
            if (count < 0)
            {
                value = null;
            }
            else
            {
                ClearList(ref value, count);
                for (int i = 0; i < count; ++i)
                {
                    value.Add(ReadBoolean());
                }
            }
        }

        public virtual void Read<T>(ref List<T> value)
        {
            var count = ReadInt32();
            if (count < 0)
            {
                value = null;
            }
            else
            {
                ClearList(ref value, count);
                for (int i = 0; i < count; ++i)
                {
                    // Elements are decoded through ConvertFromInt, which suits lists of enums.
                    value.Add(ConvertFromInt<T>(ReadInt32()));
                }
            }
        }

        public virtual void Read(ref List<string> value)
        {
            var count = ReadInt32();
            if (count < 0)
            {
                value = null;
            }
            else
            {
                ClearList(ref value, count);
                for (int i = 0; i < count; ++i)
                {
                    // Each string carries its own base-format length prefix.
                    value.Add(ReadString());
                }
            }
        }

        #endregion

        #region HashSets

        /// <summary>
        /// Unlike ClearList, no capacity hint is passed; the set is created empty or cleared in
        /// place.
        /// </summary>
        private static void ClearHashSet<T>(ref SetList<T> value)
        {
            if (value == null)
            {
                value = new SetList<T>();
            }
            else
            {
                value.Clear();
            }
        }

        public virtual void Read(ref SetList<int> value)
        {
            var count = ReadInt32();
            // Sets, dictionaries and ListMember collections treat only -1 as null. Any other
            // negative count yields an empty collection because the loop never runs.
            if (count == -1)
            {
                value = null;
            }
            else
            {
                ClearHashSet(ref value);
                for (int i = 0; i < count; ++i)
                {
                    // Items are added in the order they appear in the stream.
                    value.Add(ReadInt32());
                }
            }
        }

        public virtual void Read<T>(ref SetList<T> value)
        {
            var count = ReadInt32();
            if (count == -1)
            {
                value = null;
            }
            else
            {
                ClearHashSet(ref value);
                for (int i = 0; i < count; ++i)
                {
                    value.Add(ConvertFromInt<T>(ReadInt32()));
                }
            }
        }

        public virtual void Read<T, U>(ref SetList<PairStruct<T, U>> value)
        {
            var count = ReadInt32();
            if (count == -1)
            {
                value = null;
            }
            else
            {
                ClearHashSet(ref value);
                for (int i = 0; i < count; ++i)
                {
                    // The pair is read as two consecutive ints, first then second, and must match
                    // the writer's order.
                    T firstValue = ConvertFromInt<T>(ReadInt32());
                    U secondValue = ConvertFromInt<U>(ReadInt32());
                    value.Add(PairStruct.Create(firstValue, secondValue));
                }
            }
        }

        #endregion

        #region Dictionaries

        private static void ClearDictionary<T, U>(ref DictionaryList<T, U> value)
        {
            if (value == null)
            {
                value = new DictionaryList<T, U>();
            }
            else
            {
                value.Clear();
            }
        }

        /// <summary>
        /// Each entry is the key string followed by its value string.
        /// </summary>
        public virtual void Read(ref DictionaryList<string, string> value)
        {
            var count = ReadInt32();
            if (count == -1)
            {
                value = null;
            }
            else
            {
                ClearDictionary(ref value);
                for (int i = 0; i < count; ++i)
                {
                    var k = ReadString();
                    var v = ReadString();
                    value.Add(k, v);
                }
            }
        }

        /// <summary>
        /// Only the key passes through ConvertFromInt; the value is taken as a plain int.
        /// </summary>
        public virtual void Read<T>(ref DictionaryList<T, int> value)
        {
            var count = ReadInt32();
            if (count == -1)
            {
                value = null;
            }
            else
            {
                ClearDictionary(ref value);
                for (int i = 0; i < count; ++i)
                {
                    T key = ConvertFromInt<T>(ReadInt32());
                    var val = ReadInt32();
                    value.Add(key, val);
                }
            }
        }

        /// <summary>
        /// The key and the value each take one int, in that order, and both pass through
        /// ConvertFromInt.
        /// </summary>
        public virtual void Read<T, U>(ref DictionaryList<T, U> value)
        {
            var count = ReadInt32();
            if (count == -1)
            {
                value = null;
            }
            else
            {
                ClearDictionary(ref value);
                for (int i = 0; i < count; ++i)
                {
                    T key = ConvertFromInt<T>(ReadInt32());
                    U val = ConvertFromInt<U>(ReadInt32());
                    value.Add(key, val);
                }
            }
        }

        public virtual void Read<T, U>(ref DictionaryList<PairStruct<T, U>, int> value)
        {
            var count = ReadInt32();
            if (count == -1)
            {
                value = null;
            }
            else
            {
                ClearDictionary(ref value);
                for (int i = 0; i < count; ++i)
                {
                    // Each entry is three ints in a fixed order: the pair's first value, its
                    // second value, then the mapped int.
                    T k = ConvertFromInt<T>(ReadInt32());
                    U secondValue = ConvertFromInt<U>(ReadInt32());
                    var val = ReadInt32();
                    value.Add(PairStruct.Create(k, secondValue), val);
                }
            }
        }

        #endregion

        #region ListMember

        /// <summary>
        /// ctor creates each item, and the item reads its own fields through Data(this). Those
        /// reads must consume exactly what the writer emitted.
        /// </summary>
        public virtual void Read<T>(ref ArrayDeque<T> value, Func<T> ctor) where T : SimplifyIO.ListMember
        {
            var count = ReadInt32();
            if (count == -1)
            {
                value = null;
            }
            else
            {
                if (value == null)
                {
                    // A new deque is sized to count so no growth happens while loading.
                    value = new ArrayDeque<T>(count);
                }
                else
                {
                    // Clearing keeps the deque's array, so its capacity survives, and the deque no
                    // longer holds the old items.
                    value.Clear();
                }

                for (int i = 0; i < count; ++i)
                {
                    // Each item is a fresh instance from ctor, and old items are not reused.
                    var item = ctor();
                    // Data runs before the item is added, so its fields are fully read when it
                    // enters the collection.
                    item.Data(this);
                    value.AddBack(item);
                }
            }
        }

        public virtual void Read<T>(ref List<T> value, Func<T> ctor) where T : SimplifyIO.ListMember
        {
            var count = ReadInt32();
            if (count == -1)
            {
                value = null;
            }
            else
            {
                // The count also serves as the new list's initial capacity.
                ClearList(ref value, count);
                for (int i = 0; i < count; ++i)
                {
                    var item = ctor();
                    item.Data(this);
                    value.Add(item);
                }
            }
        }

        public virtual void Read<T>(ref T[] value, Func<T> ctor) where T : SimplifyIO.ListMember
        {
            var count = ReadInt32();
            if (count == -1)
            {
                value = null;
            }
            else
            {
                ArrayUtilities.SetSize(ref value, count);
                // Every slot is overwritten with a new item from ctor, whatever the array held
                // before.
                for (int i = 0; i < value.Length; ++i)
                {
                    var item = ctor();
                    item.Data(this);
                    value[i] = item;
                }
            }
        }

        #endregion

        /// <summary>
        /// Read7BitEncodedInt takes seven bits per byte, with the high bit marking a following
        /// byte. Stored values 0 to 127, which decode to -1 to 126, cost one byte, and 128 needs
        /// two.
        /// </summary>
        public override int ReadInt32()
        {
            // Ints are stored offset by +1 so that -1 (null) encodes as a single 0 byte. For
            // example, 5 is stored as 6.
            return base.Read7BitEncodedInt() - 1;
        }

        public override short ReadInt16()
        {
            // Uses the same +1 offset as ReadInt32. This pairs with BinaryWriter.Write(short).
            return (short)(this.Read7BitEncodedInt() - 1);
        }

        public override uint ReadUInt32()
        {
            // Unsigned values carry no offset, so they must pair with the unsigned Write
            // overloads.
            return (uint)Read7BitEncodedInt();
        }

        /// <summary>
        /// Like ReadUInt32 this has no offset. The cast keeps the low 16 bits of the decoded int,
        /// which pairs with the writer's ushort overload.
        /// </summary>
        public override ushort ReadUInt16()
        {
            return (ushort)Read7BitEncodedInt();
        }
    }
}
