using System;

namespace Ixretec.SystemCore
{
    /// <summary>
    /// A wrapper around bit masks to allow interfacing via enumerations instead of
    /// numeric types.
    /// </summary>
    public class BitMaskEnum<T> where T: struct, IComparable, IConvertible, IFormattable
    {
        /// <summary>
        /// The underlying data behind this bit mask.
        /// </summary>
        private BitMask data;

        /// <summary>
        /// Initialises a new <see cref="BitMaskEnum{T}"/> with no bits set.
        /// </summary>
        public BitMaskEnum()
        {
            this.data = new BitMask();
        }

        /// <summary>
        /// Checks whether the bit mask is empty, i.e. none of the bit flags have been set.
        /// </summary>
        public bool IsEmpty()
        {
            return this.data.IsEmpty();
        }

        /// <summary>
        /// Clears all the bits back to false.
        /// </summary>
        public void Clear()
        {
            this.data.Clear();
        }

        /// <summary>
        /// Gets the raw 32-bit value of the bit mask.
        /// </summary>
        /// <returns>The raw 32-bit value of the mask.</returns>
        public int GetRaw()
        {
            return this.data.GetRaw();
        }

        /// <summary>
        /// Sets the raw 32-bit value of the bit mask.
        /// </summary>
        /// <param name="data">The raw data to set the bit mask to.</param>
        public void SetRaw(int data)
        {
            this.data.SetRaw(data);
        }

        /// <summary>
        /// Sets a specified bit to true or false.
        /// </summary>
        /// <param name="bit">The bit number we are interested in; valid ranges are defined by <typeparamref name="T"/>.</param>
        /// <param name="value">Should the bit be set or unset.</param>
        public void SetBit(T bit, bool value)
        {
            // The enum member's numeric value is used as the bit position, not as a flag mask.
            // Members must therefore be 0 to 31.
            data.SetBit(CastTo<int>.From<T>(bit), value);
        }

        /// <summary>
        /// Checks whether a specified bit is true or false.
        /// </summary>
        /// <param name="bit">The bit number we are interested in; valid ranges are defined by <typeparamref name="T"/>.</param>
        /// <returns>True if the bit is set otherwise false.</returns>
        public bool GetBit(T bit)
        {
            return data.GetBit(CastTo<int>.From<T>(bit));
        }
    }
}
