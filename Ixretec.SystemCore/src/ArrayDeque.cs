namespace Ixretec.SystemCore
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a double-ended queue/deque implemented internall utilising an array;
    /// as such it "doubles" in size when more capacity is required during initialisation
    /// to accommodate more items, similar to a <see cref="List{T}"/>.
    /// </summary>
    public class ArrayDeque<T> : IEnumerable<T>
    {
        /// <summary>
        /// The underlying data behind this <see cref="ArrayDeque{T}"/> instance.
        /// </summary>
        private T[] data;

        /// <summary>
        /// The current index of the first valid entry into the <see cref="ArrayDeque{T}"/>.
        /// </summary>
        private int start;

        /// <summary>
        /// The number of valid entries in the <see cref="ArrayDeque{T}"/>.
        /// </summary>
        private int size;

        /// <summary>
        /// Gets the number of valid items in the current <see cref="ArrayDeque{T}"/>.
        /// </summary>
        public int Count
        {
            get
            {
                return this.size;
            }
        }

        /// <summary>
        /// Initialises a new empty <see cref="ArrayDeque{T}"/>.
        /// </summary>
        public ArrayDeque()
        {
        }

        /// <summary>
        /// Initialises a new empty <see cref="ArrayDeque{T}"/> with the given capacity.
        /// </summary>
        /// <param name="capacity">The capacity to which the new <see cref="ArrayDeque{T}"/> will be forced to initialise.</param>
        public ArrayDeque(int capacity)
        {
            // Allocates up front through EnsureCapacity, which never reserves fewer than 10 slots.
            this.EnsureCapacity(capacity);
        }

        /// <summary>
        /// Initialises a new <see cref="ArrayDeque{T}"/> with all of the elements from the given enumerable stream.
        /// </summary>
        /// <param name="values">The values to add to the new <see cref="ArrayDeque{T}"/>.</param>
        public ArrayDeque(IEnumerable<T> values)
        {
            // Items keep the enumeration order. Capacity doubles as needed, so the copy cost is
            // spread across all the adds.
            foreach (var value in values)
            {
                this.AddBack(value);
            }
        }

        /// <summary>
        /// Clears the current <see cref="ArrayDeque{T}"/> of all data.
        /// </summary>
        public void Clear()
        {
            // Only the live slots are reset, walking them through the wrapped index. Slots outside
            // the window already hold default(T), so this drops every stored reference.
            for (int i = 0; i < this.size; i++)
            {
                int writeIndex = this.GetIndexAt(i);
                this.data[writeIndex] = default(T);
            }

            // Resetting start to 0 is safe because every slot is default(T) at this point.
            this.size = 0;
            this.start = 0;
        }

        /// <summary>
        /// Gets whether the current <see cref="ArrayDeque{T}"/> is empty or not.
        /// </summary>
        public bool IsEmpty()
        {
            return this.size == 0;
        }

        /// <summary>
        /// Adds a new value onto the back of the current <see cref="ArrayDeque{T}"/>.
        /// </summary>
        public void AddBack(T value)
        {
            // Capacity is ensured before the write index is computed, because growing re-packs the
            // items so that start becomes 0.
            this.EnsureCapacity(this.size + 1);
            // One subtraction is enough to wrap because start < Length and size < Length. For
            // example, Length 10, start 8, size 3 gives 11, which wraps to 1.
            int writeIndex = this.start + this.size;
            if (writeIndex >= this.data.Length)
            {
                writeIndex -= this.data.Length;
            }

            this.data[writeIndex] = value;
            ++this.size;
        }

        /// <summary>
        /// Adds a new value onto the front of the current <see cref="ArrayDeque{T}"/>.
        /// </summary>
        public void AddFront(T value)
        {
            this.EnsureCapacity(this.size + 1);
            // Stepping back from start 0 wraps to the last slot. The new item becomes the front.
            int writeIndex = this.start - 1;
            if (writeIndex < 0)
            {
                writeIndex += this.data.Length;
            }

            this.data[writeIndex] = value;
            this.start = writeIndex;
            ++this.size;
        }

        /// <summary>
        /// Removes the value at the back of the current <see cref="ArrayDeque{T}"/> and returns it.
        /// </summary>
        public T RemoveBack()
        {
            if (this.IsEmpty())
            {
                throw new InvalidOperationException("ArrayDeque is empty");
            }

            // This is the slot of the last live item. For example, Length 10, start 7, size 5
            // gives 11, which wraps to 1.
            int writeIndex = this.start + this.size - 1;
            if (writeIndex >= this.data.Length)
            {
                writeIndex -= this.data.Length;
            }

            T result = this.data[writeIndex];
            // The vacated slot is cleared so the deque does not keep the removed object alive.
            this.data[writeIndex] = default(T);
            --this.size;
            return result;
        }

        /// <summary>
        /// Removes the value at the front of the current <see cref="ArrayDeque{T}"/> and returns it.
        /// </summary>
        public T RemoveFront()
        {
            if (this.IsEmpty())
            {
                throw new InvalidOperationException("ArrayDeque is empty");
            }

            int writeIndex = this.start;
            T result = this.data[writeIndex];
            // The slot is cleared before start advances, so no stale reference stays behind the
            // window.
            this.data[writeIndex] = default(T);

            ++this.start;
            // Start wraps back to 0 after passing the last slot.
            if (this.start >= this.data.Length)
            {
                this.start -= this.data.Length;
            }

            --this.size;
            return result;
        }

        /// <summary>
        /// Gets the value at the back of the <see cref="ArrayDeque{T}"/>.
        /// </summary>
        public T PeekBack()
        {
            if (this.IsEmpty())
            {
                throw new InvalidOperationException("ArrayDeque is empty");
            }

            // This is position size - 1 counted from the front, wrapped into the array.
            int readIndex = this.GetIndexAt(this.size - 1);
            return this.data[readIndex];
        }

        /// <summary>
        /// Gets the value at the front of the <see cref="ArrayDeque{T}"/>
        /// </summary>
        public T PeekFront()
        {
            if (this.IsEmpty())
            {
                throw new InvalidOperationException("ArrayDeque is empty");
            }

            int readIndex = this.GetIndexAt(0);
            return this.data[readIndex];
        }

        /// <summary>
        /// Gets the value at the the index specified.
        /// </summary>
        public T GetAt(int index)
        {
            // The index is offset from the front and wrapped. It is not checked against Count.
            index = this.GetIndexAt(index);
            return this.data[index];
        }

        /// <summary>
        /// Sets the value at the index specified.
        /// </summary>
        public void SetAt(int index, T value)
        {
            this.data[this.GetIndexAt(index)] = value;
        }

        /// <summary>
        /// Searches for an <paramref name="item"/> in the current <see cref="ArrayDeque{T}"/>.
        /// Returns the index of <paramref name="item"/> starting from the front of the queue or
        /// -1 if <paramref name="item"/> could not be found.
        /// </summary>
        public int IndexOf(T item)
        {
            // A deque built with the parameterless constructor has no array until the first add.
            if (this.data == null)
            {
                return -1;
            }

            // The live items may wrap. The first search covers start up to the array end or up to
            // size items. For example, Length 10, start 7, size 5 searches 3 slots here and 2
            // wrapped slots after.
            int numElementsBeforeLoop = Math.Min(this.size, this.data.Length - this.start);
            int firstSearch = Array.IndexOf(this.data, item, this.start, numElementsBeforeLoop);
            if (firstSearch >= 0)
            {
                // Converts the array index into a position counted from the front.
                return firstSearch - this.start;
            }

            if (this.size > numElementsBeforeLoop)
            {
                int numElementsLooped = this.size - numElementsBeforeLoop;
                int secondSearch = Array.IndexOf(this.data, item, 0, numElementsLooped);
                if (secondSearch >= 0)
                {
                    // Wrapped hits come after the numElementsBeforeLoop items that sit at the
                    // array's end.
                    return secondSearch + numElementsBeforeLoop;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns whether <paramref name="item"/> is contained within the current <see cref="ArrayDeque{T}"/>.
        /// </summary>
        public bool Contains(T item)
        {
            return this.IndexOf(item) >= 0;
        }

        /// <summary>
        /// Removes the element at <paramref name="index"/> from the current <see cref="ArrayDeque{T}"/>.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if <paramref name="index"/> is out of range.</exception>
        public void RemoveAt(int index)
        {
            if (index >= this.size)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (index < this.size - 1)
            {
                int numElementsBeforeLoop = Math.Min(this.size, this.data.Length - this.start);
                if (index < numElementsBeforeLoop)
                {
                    // Remove the element from the array up to the end of the array
                    Array.Copy(this.data, this.start + index + 1, this.data, this.start + index, numElementsBeforeLoop - index - 1);
                    this.data[this.data.Length - 1] = this.data[0];

                    // Copy anything that looped back around
                    int numElementsLooped = this.size - numElementsBeforeLoop;
                    if (numElementsLooped - 1 > 0)
                    {
                        Array.Copy(this.data, 1, this.data, 0, numElementsLooped - 1);
                    }
                }
                else
                {
                    index -= numElementsBeforeLoop;
                    int numElementsLooped = this.size - numElementsBeforeLoop;
                    Array.Copy(this.data, index + 1, this.data, index, numElementsLooped - index - 1);
                }
            }

            --this.size;
            int writeIndex = this.start + this.size;
            if (writeIndex >= this.data.Length)
            {
                writeIndex -= this.data.Length;
            }

            // After shifting, the old last slot still holds a duplicate, so it is cleared.
            this.data[writeIndex] = default(T);
        }

        /// <summary>
        /// Removes <paramref name="item"/> from the current <see cref="ArrayDeque{T}"/>.
        /// </summary>
        /// <returns><c>True</c> if the item was successfully removed; otherwise <c>False</c>.</returns>
        public bool Remove(T item)
        {
            int index = this.IndexOf(item);
            if (index >= 0)
            {
                this.RemoveAt(index);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the value at <paramref name="index"/> from the current <see cref="ArrayDeque{T}"/>;
        /// which is a shortcut for the function <see cref="GetAt(int)"/>.
        /// </summary>
        public T this[int index]
        {
            get
            {
                return this.GetAt(index);
            }
        }

        #region Collection Interface Implementation

        /// <summary>
        /// Gets an enumerator pseudo-struct to enumerate over this <see cref="ArrayDeque{T}"/> without allocating garbage.
        /// </summary>
        public Enumerator GetEnumerator()
        {
            // Returns a struct so that foreach on the concrete type allocates nothing. The
            // interface overloads below allocate an iterator.
            return new Enumerator(this);
        }

        /// <summary>
        /// <see cref="System.Collections.IEnumerable.GetEnumerator"/>
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            for (int index = 0; index < this.size; index++)
            {
                yield return this.GetAt(index);
            }
        }

        /// <summary>
        /// <see cref="IEnumerable{T}.GetEnumerator"/>
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            for (int index = 0; index < this.size; index++)
            {
                yield return this.GetAt(index);
            }
        }

        #endregion

        /// <summary>
        /// Computes the resolved index into the <see cref="ArrayDeque{T}"/> at the given <paramref name="index"/>
        /// by adding the current <see cref="start"/> offset and wrapping the result inside the <see cref="ArrayDeque{T}"/>.
        /// </summary>
        private int GetIndexAt(int index)
        {
            return MathUtilities.WrapInt(this.start + index, this.data.Length);
        }

        /// <summary>
        /// Ensures that the current <see cref="ArrayDeque{T}"/> has a minimum capacity,
        /// resizing if necessary.
        /// </summary>
        public void EnsureCapacity(int capacity)
        {
            if (this.data == null)
            {
                // The first allocation is lazy and takes at least 10 slots.
                int size = Math.Max(10, capacity);
                this.data = new T[size];
            }
            else if (this.data.Length < capacity)
            {
                // Capacity at least doubles. For example, growing a 10-slot array to fit 11 items
                // gives 20 slots.
                int size = Math.Max(this.data.Length * 2, capacity);
                T[] results = new T[size];

                // Unrolls the ring into linear order: first the run from start to the array end,
                // then the wrapped part. This is what lets start reset to 0.
                int numValuesToCopyBeforeLoop = Math.Min(this.size, this.data.Length - this.start);
                Array.Copy(this.data, this.start, results, 0, numValuesToCopyBeforeLoop);

                int numValuesToCopyAfterLoop = this.size - numValuesToCopyBeforeLoop;
                if (numValuesToCopyAfterLoop > 0)
                {
                    Array.Copy(this.data, 0, results, numValuesToCopyBeforeLoop, numValuesToCopyAfterLoop);
                }

                this.data = results;
                this.start = 0;
            }
        }

        /// <summary>
        /// A custom generic enumerator for <see cref="ArrayDeque{T}"/> to allow enumeration without
        /// generating garbage or boxing.
        /// </summary>
        public struct Enumerator
        {
            /// <summary>
            /// The backing deque
            /// </summary>
            private ArrayDeque<T> parent;

            /// <summary>
            /// The current index
            /// </summary>
            private int index;
            
            /// <summary>
            /// The cached collection count
            /// </summary>
            private int count;

            /// <summary>
            /// Initializes a new instance of the <see cref="Enumerator"/> struct.
            /// </summary>
            public Enumerator(ArrayDeque<T> parent)
            {
                this.parent = parent;
                this.index = -1;
                // The count is captured once. Items added during enumeration are not visited.
                this.count = parent.Count;
            }

            /// <summary>
            /// Gets the current element of the enumeration.
            /// </summary>
            /// <returns>
            /// The current element in the collection.
            /// </returns>
            public T Current
            {
                get
                {
                    // Reads through the deque indexer, so it sees any SetAt made during
                    // enumeration.
                    return this.parent[this.index];
                }
            }

            /// <summary>
            /// Advances the enumerator to the next element of the collection.
            /// </summary>
            /// <returns>
            /// true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
            /// </returns>
            public bool MoveNext()
            {
                ++index;
                return index < this.count;
            }
        }
    }
}
