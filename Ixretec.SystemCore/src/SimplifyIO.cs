/*
 * Serializes and deserializes with one call per field: each Data overload takes a stream that is
 * either a BinaryWriter or a BinaryReader plus the value by ref, writing the value in the first
 * case and filling it through the reader's Read extension overloads in the second. A type can
 * describe its layout once and reuse it for saving and loading, as long as fields are visited in
 * the same order both times. Any other stream object leaves the value untouched. Collections are
 * written as a four byte count, -1 for null, then their elements; generic element types are
 * written as four byte ints.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using UnityEngine;

namespace Ixretec.SystemCore
{
	public static class SimplifyIO
	{
        /// <summary>
        /// Lets an item serialize itself: its Data(stream) is called with the same writer or
        /// reader, and the collection overloads that take a ctor rely on it for each element.
        /// </summary>
        public interface ListMember
        {
            void Data(object stream);
        }

        /// <summary>
        /// One byte unsigned.
        /// </summary>
        public static void Data(object stream, ref byte value)
        {
            // The writer test comes first; a stream that is neither writer nor reader falls
            // through both branches and leaves value as it was.
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);
                // BinaryWriter.Write(byte) emits exactly one byte, so 0 to 255 round-trip
                // unchanged.
                writer.Write(value);
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        /// <summary>
        /// One byte signed.
        /// </summary>
        public static void Data(object stream, ref sbyte value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);
                // Also one byte; -1 is stored as 0xFF.
                writer.Write(value);
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        /// <summary>
        /// Two byte signed, (b1, b0)
        /// </summary>
        public static void Data(object stream, ref short value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);
                // BinaryWriter stores integers little-endian, so for 0x1234 the byte 0x34 reaches
                // the stream before 0x12.
                writer.Write(value);
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        /// <summary>
        /// Four byte signed, (b3, b2, b1, b0)
        /// </summary>
        public static void Data(object stream, ref int value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);
                // Four bytes little-endian; 1 is written as 01 00 00 00.
                writer.Write(value);
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        /// <summary>
        /// Four byte unsigned, (b3, b2, b1, b0)
        /// </summary>
        public static void Data(object stream, ref uint value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);
                // Same four bytes as an int; only the interpretation differs, so 4294967295 and -1
                // share one bit pattern.
                writer.Write(value);
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        /// <summary>
        /// Eight byte unsigned, (b7, b6, b5, b4, b3, b2, b1, b0)
        /// </summary>
        public static void Data(object stream, ref ulong value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);
                // Eight bytes, least significant first.
                writer.Write(value);
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        /// <summary>
        /// Four byte floating point.
        /// </summary>
        public static void Data(object stream, ref float value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);
                // Four byte IEEE 754 single precision, written bit for bit.
                writer.Write(value);
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        /// <summary>
        /// Literally false or true (two values).
        /// </summary>
        public static void Data(object stream, ref bool value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);
                // BinaryWriter writes a bool as one byte, 1 for true and 0 for false.
                writer.Write(value);
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        /// <summary>
        /// Not-null flag, then the string if it is not null.
        /// </summary>
        public static void Data(object stream, ref string value)
        {
            // A null string costs a single false byte; "ab" under a UTF-8 writer costs 1 + 1 + 2 =
            // 4 bytes.
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);
                // Write whether it is not null.
                writer.Write(value != null);

                // Test if null, then don't write.
                if (value != null)
                {
                    // BinaryWriter prefixes the string with its byte length as a 7-bit encoded
                    // int; an empty string still gets the true flag and a zero length, so it stays
                    // distinct from null.
                    writer.Write(value);
                }
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);

                // If a value was written, then read it, else null.
                if (reader.ReadBoolean()) { reader.Read(ref value); }
                else value = null;
            }
        }

        /// <summary>
        /// Writes only the mask's raw form; reading fills value through the Read extension for
        /// BitMask.
        /// </summary>
        public static void Data(object stream, ref BitMask value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);
                // Goes through whichever BinaryWriter.Write overload matches GetRaw's return type,
                // and the reader must consume that same width.
                writer.Write(value.GetRaw());
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        /// <summary>
        /// [Four Byte Array Size][Four Byte Value Each]
        /// </summary>
        public static void Data(object stream, ref BitMaskMulti value)
        {
            // One path serves both directions: when writing, the int[] overload emits the raw
            // array and SetRaw gets the same array back; when reading, that overload replaces mask
            // with the array it read and SetRaw applies it to value.
            int[] mask = value.GetRaw();
            SimplifyIO.Data(stream, ref mask);
            value.SetRaw(mask);
        }

        /// <summary>
        /// Any value convertible to a four byte int.
        /// </summary>
        public static void Data<T>(object stream, ref T value)
        {
            // C# prefers the non-generic overloads above when the argument type matches exactly,
            // so this generic one only catches other types such as enums.
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);
                // An enum whose value is 3 is written as the four byte int 3, whatever the enum's
                // underlying size.
                writer.Write(ConvertToInt(value));
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read<T>(ref value);
            }
        }

        private static int ConvertToInt<T>(T val)
        {
            // Convert.ChangeType works through IConvertible, so enums and numeric types convert,
            // floating point rounding to nearest even (2.5 becomes 2); a value outside int range
            // throws OverflowException and a type without IConvertible throws
            // InvalidCastException.
            return (int) Convert.ChangeType(val, typeof (int), CultureInfo.InvariantCulture);
        }

        private static T ConvertFromInt<T>(int intVal)
        {
            // For an enum the int is first converted to the underlying type, so a byte-backed enum
            // unboxes from a boxed byte; for any other T the boxed int is cast straight to T, so T
            // must be int.
            return (T) (typeof (T).IsEnum ? Convert.ChangeType(intVal, Enum.GetUnderlyingType(typeof (T))) : (object) intVal);
        }

        #region Array Overloads
        public static void Data(object stream, ref short[] value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int numEle = (value != null) ? value.Length : -1;
                writer.Write(numEle);

                // With numEle at -1 the loop never runs, so null costs only the count; three
                // shorts take 4 + 3 × 2 = 10 bytes.
                for (int i = 0; i < numEle; i++)
                {
                    writer.Write(value[i]);
                }
            }
            else if (stream is BinaryReader)
            {

                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        public static void Data(object stream, ref int[] value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int numEle = (value != null) ? value.Length : -1;
                writer.Write(numEle);

                // Count first, then four bytes per element: {7, 8} becomes 12 bytes, and an empty
                // array is just the count 0.
                for (int i = 0; i < numEle; i++)
                {
                    writer.Write(value[i]);
                }
            }
            else if (stream is BinaryReader)
            {

                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        public static void Data(object stream, ref bool[] value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int numEle = (value != null) ? value.Length : -1;
                writer.Write(numEle);

                // Each bool takes one byte after the count.
                for (int i = 0; i < numEle; i++)
                {
                    writer.Write(value[i]);
                }
            }
            else if (stream is BinaryReader)
            {

                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        /// <summary>
        /// short[], int[] and bool[] pick their own overloads; any other array type, such as an
        /// enum array, lands here.
        /// </summary>
        public static void Data<T>(object stream, ref T[] value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int numEle = (value != null) ? value.Length : -1;
                writer.Write(numEle);

                for (int i = 0; i < numEle; i++)
                {
                    // Every element is widened to a four byte int, even for a byte-backed enum, so
                    // five elements cost 4 + 20 = 24 bytes.
                    writer.Write(ConvertToInt(value[i]));
                }
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }
        #endregion

        #region 2D Array Overloads

        /// <summary>
        /// Serializes Multidimensional Arrays.
        /// </summary>
        public static void Data(object stream, ref int[,] value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int numX = (value != null) ? value.GetLength(0) : -1;
                // Both lengths are -1 for null; a 2x3 array writes 2 and 3, then elements row by
                // row with the first index outer: [0,0], [0,1], [0,2], [1,0], [1,1], [1,2].
                int numY = (value != null) ? value.GetLength(1) : -1;
                writer.Write(numX);
                writer.Write(numY);
                // With -1 lengths the outer loop is skipped; with zero rows the inner loop never
                // starts, so only the two lengths are written.
                for (int i = 0; i < numX; i++)
                {
                    for (int j = 0; j < numY; j++)
                    {
                        writer.Write(value[i, j]);
                    }
                }
            }
            else if (stream is BinaryReader)
            {

                // The reader's Read overload for int[,] has to expect the same two lengths and
                // row-major order.
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        /// <summary>
        /// Serializes mutlti-dimension arrays.
        /// </summary>
        public static void Data(object stream, ref bool[,] value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int numX = (value != null) ? value.GetLength(0) : -1;
                // Same layout as the int overload, but each element takes one byte.
                int numY = (value != null) ? value.GetLength(1) : -1;
                writer.Write(numX);
                writer.Write(numY);
                for (int i = 0; i < numX; i++)
                {
                    for (int j = 0; j < numY; j++)
                    {
                        writer.Write(value[i, j]);
                    }
                }
            }
            else if (stream is BinaryReader)
            {

                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        /// <summary>
        /// Serializes multi-dimension arrays of values convertible to int.
        /// </summary>
        public static void Data<T>(object stream, ref T[,] value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int numX = (value != null) ? value.GetLength(0) : -1;
                // Same row-major layout, each element converted to a four byte int.
                int numY = (value != null) ? value.GetLength(1) : -1;
                writer.Write(numX);
                writer.Write(numY);
                for (int i = 0; i < numX; i++)
                {
                    for (int j = 0; j < numY; j++)
                    {
                        writer.Write(ConvertToInt(value[i, j]));
                    }
                }
            }
            else if (stream is BinaryReader)
            {

                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }
        #endregion

        #region List Overloads
        
        public static void Data(object stream, ref List<int> value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Lists use the same -1-for-null count as the arrays.
                int numEle = (value != null) ? value.Count : -1;
                writer.Write(numEle);

                for (int i = 0; i < numEle; i++)
                    writer.Write(value[i]);
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        public static void Data(object stream, ref List<float> value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                int numEle = (value != null) ? value.Count : -1;
                writer.Write(numEle);

                // Each float is four bytes after the count.
                for (int i = 0; i < numEle; i++)
                    writer.Write(value[i]);
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        public static void Data(object stream, ref List<bool> value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                int numEle = (value != null) ? value.Count : -1;
                writer.Write(numEle);

                // One byte per bool.
                for (int i = 0; i < numEle; i++)
                    writer.Write(value[i]);
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }
        
        /// <summary>
        /// Lists of int, float, bool and string pick their own overloads; other element types land
        /// here.
        /// </summary>
        public static void Data<T>(object stream, ref List<T> value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                int numEle = (value != null) ? value.Count : -1;
                writer.Write(numEle);

                // Elements go through ConvertToInt, so T must be convertible to int as with the
                // array overload.
                for (int i = 0; i < numEle; i++)
                    writer.Write(ConvertToInt(value[i]));
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }
        
        public static void Data(object stream, ref List<string> value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                int numEle = (value != null) ? value.Count : -1;
                writer.Write(numEle);

                // Elements are written with BinaryWriter.Write(string) and no not-null flag, so
                // every element must be non-null; a null element makes the writer throw
                // ArgumentNullException.
                for (int i = 0; i < numEle; i++)
                    writer.Write(value[i]);
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        public static void Data(object stream, ref SetList<int> value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int count = (value != null) ? value.Count : -1;
                writer.Write(count);

                // Write each element, if anything to write.
                if (count > 0)
                {
                    // A SetList enumerates its backing list, so elements go out in the set's
                    // sorted order.
                    foreach (int ele in value)
                        writer.Write(ele);
                }
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        public static void Data<T>(object stream, ref SetList<T> value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int count = (value != null) ? value.Count : -1;
                writer.Write(count);

                // Write each element as an int, if anything to write.
                if (count > 0)
                {
                    // Same sorted order, each element converted to four bytes.
                    foreach (T ele in value)
                        writer.Write(ConvertToInt(ele));
                }
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        /// <summary>
        /// Chosen over the plain SetList&lt;T&gt; overload for pair elements because its parameter
        /// type is more specific.
        /// </summary>
        public static void Data<T, U>(object stream, ref SetList<PairStruct<T, U>> value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int count = (value != null) ? value.Count : -1;
                writer.Write(count);

                // Write each pair as two ints, if anything to write.
                if (count > 0)
                {
                    foreach (PairStruct<T, U> ele in value)
                    {
                        // Each pair takes eight bytes, First before Second.
                        writer.Write(ConvertToInt(ele.First));
                        writer.Write(ConvertToInt(ele.Second));
                    }
                }
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }
        #endregion

        #region Dictionary Overloads

        public static void Data(object stream, ref DictionaryList<string, string> value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int count = (value != null) ? value.Count : -1;
                // Count, then each entry as its key string followed by its value string.
                writer.Write(count);

                // Write each string pair, if anything to write.
                if (count > 0)
                {
                    foreach (KeyValuePair<string, string> pair in value)
                    {
                        // Keys and values go straight to Write(string), so neither may be null.
                        writer.Write(pair.Key);
                        writer.Write(pair.Value);
                    }
                }
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read(ref value);
            }
        }

        public static void Data<T>(object stream, ref DictionaryList<int, int> value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int count = (value != null) ? value.Count : -1;
                // Each entry is eight bytes, key then value; the reader side is called with int as
                // its type argument.
                writer.Write(count);

                // Write each int pair, if anything to write.
                if (count > 0)
                {
                    foreach (KeyValuePair<int, int> pair in value)
                    {
                        writer.Write(pair.Key);
                        writer.Write(pair.Value);
                    }
                }
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read<int>(ref value);
            }
        }

        public static void Data<T>(object stream, ref DictionaryList<T, int> value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int count = (value != null) ? value.Count : -1;
                writer.Write(count);

                // Write each enum int pair, if anything to write.
                if (count > 0)
                {
                    foreach (KeyValuePair<T, int> pair in value)
                    {
                        // Only the key is converted; the value is already an int.
                        writer.Write(ConvertToInt(pair.Key));
                        writer.Write(pair.Value);
                    }
                }
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read<T>(ref value);
            }
        }

        /// <summary>
        /// Catch-all for dictionaries whose key and value types have no more specific overload.
        /// </summary>
        public static void Data<T, U>(object stream, ref DictionaryList<T, U> value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int count = (value != null) ? value.Count : -1;
                writer.Write(count);

                // Write each pair as two ints, if anything to write.
                if (count > 0)
                {
                    foreach (KeyValuePair<T, U> pair in value)
                    {
                        // Key and value are both converted, so each entry is eight bytes whatever
                        // T and U are.
                        writer.Write(ConvertToInt(pair.Key));
                        writer.Write(ConvertToInt(pair.Value));
                    }
                }
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read<T, U>(ref value);
            }
        }

        public static void Data<T, U>(object stream, ref DictionaryList<PairStruct<T, U>, int> value)
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int count = (value != null) ? value.Count : -1;
                writer.Write(count);

                // Write each key pair and its int, if anything to write.
                if (count > 0)
                {
                    foreach (KeyValuePair<PairStruct<T, U>, int> pair in value)
                    {
                        // Twelve bytes per entry: the key's First, its Second, then the int value.
                        writer.Write(ConvertToInt(pair.Key.First));
                        writer.Write(ConvertToInt(pair.Key.Second));
                        writer.Write(pair.Value);
                    }
                }
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read<T, U>(ref value);
            }
        }

        #endregion

        #region
        /// <summary>
        /// Items write themselves after the count with no per-item length, so the reader must
        /// consume exactly what each item's Data wrote; ctor is only passed to the reader's Read
        /// overload.
        /// </summary>
        public static void Data<T>(object stream, ref ArrayDeque<T> value, Func<T> ctor) where T: ListMember
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int count = (value != null) ? value.Count : -1;
                writer.Write(count);

                // Write each item, if anything to write.
                if (count > 0)
                {
                    // For reference types each item must be non-null, since its own Data method is
                    // called.
                    foreach (T item in value)
                        item.Data(stream);
                }
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read<T>(ref value, ctor);
            }
        }

        public static void Data<T>(object stream, ref List<T> value, Func<T> ctor) where T : ListMember
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int count = (value != null) ? value.Count : -1;
                // Same layout as the ArrayDeque overload.
                writer.Write(count);

                // Write each item, if anything to write.
                if (count > 0)
                {
                    foreach (T item in value)
                        item.Data(stream);
                }
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read<T>(ref value, ctor);
            }
        }

        public static void Data<T>(object stream, ref T[] value, Func<T> ctor) where T : ListMember
        {
            if (stream is BinaryWriter)
            {
                var writer = (stream as BinaryWriter);

                // Collection might be null, returning -1 helps signify this with minimal bytes wasted (4bytes).
                int length = (value != null) ? value.Length : -1;
                // A -1 length makes the loop below run zero times, so a null array writes only the
                // count.
                writer.Write(length);

                // Write each item, if anything to write.
                for (int numCT = 0; numCT < length; ++numCT)
                    value[numCT].Data(stream);
            }
            else if (stream is BinaryReader)
            {
                var reader = (stream as BinaryReader);
                reader.Read<T>(ref value, ctor);
            }
        }
        #endregion
	}
}
