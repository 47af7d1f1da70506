namespace Ixretec.SystemCore
{
    /// <summary>
    /// Static class for serialisation conversions
    /// </summary>
    public static class ByteOperationsUnsafe
    {
        /// <summary>Converts an 32-bit integer into an array of 4 bytes.</summary>
        /// <remarks>This get around limitation in Unity and Mono when using BitConverter which is excruciatingly slow in AOT situations.</remarks>
        public static unsafe void PopulateBytesFromInt(int value, byte[] buffer)
        {
            // Writes the int in the machine's native byte order. The buffer must hold at least 4
            // bytes.
            fixed (byte* ptr = buffer)
            {
                *(int*)ptr = value;
            }
        }

        /// <summary>Converts an 32-bit floating point number into an array of 4 bytes.</summary>
        /// <remarks>This get around limitation in Unity and Mono when using BitConverter which is excruciatingly slow in AOT situations.</remarks>
        public static unsafe void PopulateBytesFromFloat(float value, byte[] buffer)
        {
            // Reinterprets the float's bits rather than converting its value. For example, 1.0f is
            // written as its IEEE bit pattern, not as 1.
            PopulateBytesFromInt(*(int*)&value, buffer);
        }
    }
}
