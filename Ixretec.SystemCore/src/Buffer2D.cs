namespace Ixretec.SystemCore
{
    /// <summary>
    /// Represents a store of generic values arranged using an x/y coordinate system.
    /// </summary>
    /// <typeparam name="T">The stored data format.</typeparam>
    public class Buffer2D<T>
    {
        /// <summary>
        /// The width of the buffer.
        /// </summary>
        private readonly int width;

        /// <summary>
        /// The height of the buffer.
        /// </summary>
        private readonly int height;

        /// <summary>
        /// The contiguous data buffer which is organised by columns from left to right and rows in ascending order.
        /// </summary>
        private T[] buffer;

        /// <summary>
        /// Gets the width of the buffer.
        /// </summary>
        public int Width
        {
            get
            {
                return this.width;
            }
        }

        /// <summary>
        /// Gets the height of the buffer.
        /// </summary>
        public int Height
        {
            get
            {
                return this.height;
            }
        }

        /// <summary>
        /// Gets the number of elements contained inside the buffer.
        /// </summary>
        public int Length
        {
            get
            {
                return this.buffer.Length;
            }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Buffer2D{T}"/> class.
        /// </summary>
        /// <param name="width">The width (columns) of the buffer.</param>
        /// <param name="height">The height (rows) of the buffer.</param>
        /// <param name="value">An initial default value to assigned to all elements.</param>
        public Buffer2D(int width, int height, T value)
        {
            this.width = width;
            this.height = height;
            // Allocates width × height slots, all set to value.
            this.buffer = ArrayUtilities.Create(width * height, value);
        }

        /// <summary>
        /// Gets a data value from the buffers given coordinates.
        /// </summary>
        /// <param name="x">The column to access.</param>
        /// <param name="y">The row to access.</param>
        /// <returns>The requested data value.</returns>
        public T Get(int x, int y)
        {
            // Row-major layout: index = y × width + x. For example, with width 4, (1, 2) is index
            // 9. x is not checked against width, so an x at or past width lands in the next row.
            return this.buffer[(y * this.width) + x];
        }

        /// <summary>
        /// Sets a data value inside the buffer to the given value.
        /// </summary>
        /// <param name="x">The column.</param>
        /// <param name="y">The row.</param>
        /// <param name="value">The new value to set.</param>
        public void Set(int x, int y, T value)
        {
            this.buffer[(y * this.width) + x] = value;
        }

        /// <summary>
        /// Gets a data value from the buffer via a contiguous index.
        /// </summary>
        /// <param name="index">The 1-dimensional index to the value to access.</param>
        /// <returns>The requested data value.</returns>
        public T Get(int index)
        {
            return this.buffer[index];
        }

        /// <summary>
        /// Sets a data value inside the buffer via a contiguous index.
        /// </summary>
        /// <param name="index">The 1-dimensional index to the value to access.</param>
        /// <param name="value">The new value to set.</param>
        public void Set(int index, T value)
        {
            this.buffer[index] = value;
        }

        /// <summary>
        /// Copies the contents of the data buffer into an external buffer.
        /// </summary>
        /// <param name="destination">The destination buffer.</param>
        public void CopyBuffer(T[] destination)
        {
            // The destination must hold at least Length elements.
            ArrayUtilities.Copy(buffer, destination);
        }
    }
}
