namespace Ixretec.SystemCore
{
    /// <summary>
    /// Represents a bit mask that allows up to 32 bit flags and can be used to query multiple flags quickly by
    /// AND'ing the result with a mask. It can also be serialised easily to and from disk, making it easier to
    /// save/restore data.
    /// </summary>
    public class BitMask
    {
        /// <summary>
        /// The underlying binary data being used to represent the state of this bit mask.
        /// </summary>
        private int data = 0;

        /// <summary>
        /// Initialises a new <see cref="BitMask"/> with no bits set.
        /// </summary>
        public BitMask()
        {
        }

        /// <summary>
        /// Checks whether the bit mask is empty, i.e. none of the bit flags have been set.
        /// </summary>
        public bool IsEmpty()
        {
            return this.data == 0;
        }

        /// <summary>
        /// Clears all the bits back to false.
        /// </summary>
        public void Clear()
        {
            this.data = 0;
        }

        /// <summary>
        /// Gets the raw 32-bit value of the bit mask.
        /// </summary>
        /// <returns>The raw 32-bit value of the mask.</returns>
        public int GetRaw()
        {
            return this.data;
        }

        /// <summary>
        /// Sets the raw 32-bit value of the bit mask.
        /// </summary>
        /// <param name="data">The raw data to set the bit mask to.</param>
        public void SetRaw(int data)
        {
            this.data = data;
        }

        /// <summary>
        /// Sets a specified bit to true or false.
        /// </summary>
        /// <param name="bit">The bit number we are interested in; valid ranges from [0-32).</param>
        /// <param name="value">Should the bit be set or unset.</param>
        public void SetBit(int bit, bool value)
        {
            IxretecAssert.IsTrue(0 <= bit && bit < 32, "");
            if (value)
            {
                // Setting bit 31 makes the raw int negative. IsEmpty and GetRaw still work because
                // they compare and return the whole int.
                this.data |= 1 << bit;
            }
            else
            {
                // Clears only the chosen bit and leaves the other 31 as they are.
                this.data &= ~(1 << bit);
            }
        }

        /// <summary>
        /// Checks whether a specified bit is true or false.
        /// </summary>
        /// <param name="bit">The bit number we are interested in; valid ranges from [0-32).</param>
        /// <returns>True if the bit is set otherwise false.</returns>
        public bool GetBit(int bit)
        {
            IxretecAssert.IsTrue(0 <= bit && bit < 32, "");
            int checkValue = 1 << bit;
            // A single-bit mask, so a nonzero result and an equality check agree.
            return (this.data & checkValue) == checkValue;
        }
    }
}
