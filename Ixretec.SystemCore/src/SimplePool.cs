/*
 * Recycles objects of type T through a stack of free instances, guarded by a lock on that stack.
 * Acquire pops a free object or creates one with the allocate function, then runs the optional
 * acquire callback; Release runs the optional release callback, pushes the object back and clears
 * the caller's variable. AcquireScope pairs the two calls so a using block returns the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace Ixretec.SystemCore
{
    public class SimplePool<T>
    {
        private Func<T> allocateFunc;
        private Action<T> acquireFunc;
        private Action<T> releaseFunc;

        private Stack<T> freeObjects = new Stack<T>();

        public SimplePool(Func<T> allocateFunc, Action<T> acquireFunc, Action<T> releaseFunc)
        {
            // Only the allocator is required; a null acquire or release callback is skipped.
            IxretecAssert.IsNotNull(allocateFunc);
            this.allocateFunc = allocateFunc;

            this.acquireFunc = acquireFunc;
            this.releaseFunc = releaseFunc;
        }

        public SimplePool(Func<T> constructor, Action<T> onRelease) : this(constructor, null, onRelease)
        {
        }

        public T Acquire()
        {
            lock (freeObjects)
            {
                // The allocator and acquire callback run while the lock is held, so they must not
                // wait on another thread that uses this pool.
                var item = (freeObjects.Count > 0) ? freeObjects.Pop() : allocateFunc();

                acquireFunc?.Invoke(item);

                return item;
            }
        }

        public AcquireScope AcquireScoped() { return new AcquireScope(this); }

        public void Release(ref T value)
        {
            // For reference types a null value is ignored, so releasing again through a variable
            // already cleared to null does nothing.
            if ((!TypeCache<T>.IsValueType) && (value == null)) return;
            lock (freeObjects)
            {
                releaseFunc?.Invoke(value);

                freeObjects.Push(value);
                value = default(T);
            }
        }

        public struct AcquireScope : IDisposable
        {
            private readonly SimplePool<T> parent;
            public T Value { get; private set; }

            public AcquireScope(SimplePool<T> parent)
            {
                this.parent = parent;
                Value = parent.Acquire();
            }

            public void Dispose()
            {
                // A property can't be passed by ref, so Value is copied to a local, released, and
                // the cleared result stored back.
                var val = Value;
                parent.Release(ref val);
                Value = val;
            }
        }
    }
}
