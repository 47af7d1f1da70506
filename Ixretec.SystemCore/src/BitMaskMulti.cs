namespace Ixretec.SystemCore
{
    /// <summary>
    /// Represents a bit mask that allows a variable number of bit flags to a multiple of 32 (32, 64, 96, 128, etc)
    /// and an be used to query multiple flags quickly by AND'ing the result with a mask. It can also be serialised
    /// easily to and from disk, making it easier to save/restore data.
    /// </summary>
    public class BitMaskMulti
    {
        /// <summary>
        /// The underlying binary data being used to represent the state of this bit mask.
        /// </summary>
        private int[] data = null;

        public BitMaskMulti(int numBits)
        {
            // Rounds up to whole 32-bit words. For example, 32 bits needs 1 word and 33 bits needs
            // 2. A numBits of 0 still gives 1 word.
            int numWords = ((numBits - 1) / 32) + 1;
            this.data = new int[numWords];
        }

        /// <summary>
        /// Checks whether the bit mask is empty, i.e. none of the bit flags have been set.
        /// </summary>
        public bool IsEmpty()
        {
            for (int i = 0; i < this.data.Length; ++i)
            {
                if (this.data[i] != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clears all the bits back to false.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < this.data.Length; ++i)
            {
                this.data[i] = 0;
            }
        }

        /// <summary>
        /// Gets the raw 32-bit values of the bit mask.
        /// </summary>
        /// <returns>The raw 32-bit values of the mask.</returns>
        public int[] GetRaw()
        {
            // Returns the live array, so changes the caller makes alter this mask.
            return this.data;
        }

        /// <summary>
        /// Sets the raw 32-bit values of the bit mask.
        /// </summary>
        public void SetRaw(int[] data)
        {
            // The array is stored by reference. Its length becomes the new valid bit range of 32 ×
            // Length.
            this.data = data;
        }

        /// <summary>
        /// Sets a specified bit to true or false.
        /// </summary>
        /// <param name="bit">The bit number we are interested in; valid ranges from 0 up to 32 times the number of stored words.</param>
        /// <param name="value">Should the bit be set or unset.</param>
        public void SetBit(int bit, bool value)
        {
            IxretecAssert.IsTrue(0 <= bit && bit < 32 * data.Length, "");
            // The word is bit / 32 and the bit within it is bit % 32. For example, bit 40 is word
            // 1, bit 8.
            int wordIndex = bit >> 5;
            int setBits = bit & 31;
            if (value)
            {
                this.data[wordIndex] |= 1 << setBits;
            }
            else
            {
                this.data[wordIndex] &= ~(1 << setBits);
            }
        }

        /// <summary>
        /// Checks whether a specified bit is true or false.
        /// </summary>
        /// <param name="bit">The bit number we are interested in; valid ranges from 0 up to 32 times the number of stored words.</param>
        /// <returns>True if the bit is set otherwise false.</returns>
        public bool GetBit(int bit)
        {
            IxretecAssert.IsTrue(0 <= bit && bit < 32 * data.Length, "");
            int wordIndex = bit >> 5;
            int checkBits = bit & 31;
            int checkValue = 1 << checkBits;
            return (this.data[wordIndex] & checkValue) == checkValue;
        }
    }
}
