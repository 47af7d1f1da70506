namespace Ixretec.SystemCore
{
    using System;

	/// <summary>A collection of utility methods for creating and managing primitive arrays.</summary>
	public static class ArrayUtilities
    {
		/// <summary>
		/// Fills an entire array with a specified value
		/// </summary>
		/// <typeparam name="T">The type of the array</typeparam>
		/// <param name="array">The array to modify</param>
		/// <param name="value">The value to fill the array with</param>
		public static void Fill<T>(this T[] array, T value)
        {
#if UNITY_EDITOR
			IxretecAssert.IsNotNull(array);
#endif
			for (int i = 0; i < array.Length; i++)
            {
                array[i] = value;
            }
        }

		/// <summary>Fills an entire 2D array with a specified value</summary>
		public static void Fill<T>(this T[,] array, T value)
        {
            int sizeX = array.GetLength(0);
            int sizeY = array.GetLength(1);
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    array[x, y] = value;
                }
            }
        }

		/// <summary>Creates an array of the specified size, filled with the specified default value</summary>
		public static T[] Create<T>(int size, T value)
		{
			T[] array = new T[size];
			Fill(array, value);
			return array;
		}

		/// <summary>Creates a 2D array of the specified size, filled with the specified default value</summary>
		public static T[,] Create<T>(int size0, int size1, T value)
		{
			T[,] array = new T[size0, size1];
			Fill(array, value);
			return array;
		}

        /// <summary>Creates a copy of all the source array's elements in a new array of equal size.</summary>
        public static T[] CreateCopy<T>(this T[] source)
        {
            return source != null ? (T[])source.Clone() : null;
        }

        /// <summary>
        /// Checks if an array's reference is null or if its length matches another size.
        /// If that criteria is not met, then it will allocate a new array with the correct size.
        /// </summary>
        public static void SetSize<T>(ref T[] array, int size)
        {
            if (array == null || array.Length != size)
            {
                array = new T[size];
            }
        }

        /// <summary>
        /// Checks if an array's reference is null or if its length matches another size.
        /// If that criteria is not met, then it will allocate a new array with the correct size.
        /// </summary>
        public static void SetSize<T>(ref T[,] array, int size0, int size1)
        {
            if (array == null || array.GetLength(0) != size0 || array.GetLength(1) != size1)
            {
                array = new T[size0, size1];
            }
        }

        /// <summary>
        /// Like <code>array.Length</code>, but automatically returns 0 if the array itself is null.
        /// </summary>
        public static int SafeLength<T>(this T[] source)
        {
            return source != null ? source.Length : 0;
        }

        /// <summary>
        /// Copies all the elements of <paramref name="source"/> into <paramref name="destination"/>.
        /// The arrays must be the same length.
        /// </summary>
        public static void Copy<T>(T[] source, T[] destination)
        {
            Array.Copy(source, destination, source.Length);
        }

		/// <summary>
		/// Copies all the elements of <paramref name="source"/> into <paramref name="destination"/>.
		/// The arrays must be the same size.
		/// </summary>
		public static void Copy<T>(T[,] source, T[,] destination)
        {
            Array.Copy(source, destination, source.Length);
        }

        /// <summary>
		/// Copies <paramref name="length"/> elements from <paramref name="source"/> into
		/// <paramref name="destination"/> starting at <paramref name="sourceIndex"/>
		/// and <paramref name="destinationIndex"/> respectively.
		/// </summary>
		public static void Copy<T>(T[] source, int sourceIndex, T[] destination, int destinationIndex, int length)
        {
            Array.Copy(source, sourceIndex, destination, destinationIndex, length);
        }

        /// <summary>
        /// Swaps the elements at <paramref name="index1"/> and <paramref name="index2"/>.
        /// </summary>
        public static void Swap<T>(this T[] array, int index1, int index2)
        {
            T temp = array[index1];
            array[index1] = array[index2];
            array[index2] = temp;
        }

        /// <summary>
        /// Returns <c>True</c> if <paramref name="array"/> is empty.
        /// </summary>
        public static bool IsEmpty<T>(this T[] array)
        {
            return array.Length == 0;
        }

        /// <summary>
        /// Returns the value of the last element in <paramref name="array"/> or <c>default(T)</c>
        /// if the array is empty or null.
        /// </summary>
        public static T Last<T>(this T[] array)
        {
            return (array == null || array.IsEmpty()) ? default(T) : array[array.Length - 1];
        }

        /// <summary>
        /// Returns the value of the last element in <paramref name="array"/> or <paramref name="defaultValue"/>
        /// if the array is empty or null.
        /// </summary>
        public static T Last<T>(this T[] array, T defaultValue)
        {
            return (array == null || array.IsEmpty()) ? defaultValue : array[array.Length - 1];
        }

        /// <summary>
        /// Returns the value at <paramref name="index"/> or <paramref name="defaultValue"/> if the index is out of range.
        /// </summary>
        public static T GetOrDefault<T>(this T[] array, int index, T defaultValue = default(T))
        {
            return (index < 0 || index >= array.Length) ? defaultValue : array[index];
        }

        /// <summary>
        /// Returns the value at the given indices or <paramref name="defaultValue"/> if either index is out of range.
        /// </summary>
        public static T GetOrDefault<T>(this T[,] array, int index1, int index2, T defaultValue = default(T))
        {
            return (index1 < 0 || index1 >= array.GetLength(0) || index2 < 0 || index2 >= array.GetLength(1)) ? defaultValue : array[index1, index2];
        }
    }
}
