/*
 * Hands out reusable items: Acquire pops the most recently released item, or calls allocateFunc
 * when the stack is empty, and Release pushes items back. allocCount and activeCount are only read
 * or changed while freeObjects is locked, so all threads share one view of them. AcquireScope
 * pairs one Acquire with one Release in a using block. CountScope reads activeCount at its start
 * and again at Dispose to find items still out. ReleasePoolStats is told of each Acquire and
 * Release after the lock is let go.
 */
using System;
using System.Collections.Generic;

namespace Ixretec.SystemCore
{
    /// <summary>
    /// Thread-safe pool that counts the items it hands out, so a scope can check that all were
    /// given back. acquireFunc runs on every Acquire, releaseFunc on every Release.
    /// </summary>
    public class ReleasePool<T>
    {
        private Func<T> allocateFunc;
        private Action<T> acquireFunc;
        private Action<T> releaseFunc;
        private int warningAllocCount;

        /// <summary>
        /// freeObjects also serves as the lock object for allocCount and activeCount.
        /// </summary>
        private Stack<T> freeObjects = new Stack<T>();
        /// <summary>
        /// allocCount counts items ever created and never goes down; activeCount is acquires minus
        /// releases.
        /// </summary>
        private int allocCount = 0;
        private int activeCount = 0;

        /// <summary>
        /// A warningAllocCount above 0 logs a warning when that many items have been allocated.
        /// </summary>
        public ReleasePool(Func<T> allocateFunc, Action<T> acquireFunc = null, Action<T> releaseFunc = null, int warningAllocCount = 0)
        {
            IxretecAssert.IsNotNull(allocateFunc);
            this.allocateFunc = allocateFunc;
            this.acquireFunc = acquireFunc;
            this.releaseFunc = releaseFunc;
            this.warningAllocCount = warningAllocCount;
        }

        /// <summary>
        /// Reads under the lock so a count changed on another thread is seen.
        /// </summary>
        private int GetActiveCount() { lock (freeObjects) { return activeCount; } }

        public T Acquire()
        {
            T item;
            lock (freeObjects)
            {
                if (freeObjects.Count > 0)
                {
                    item = freeObjects.Pop();
                }
                else
                {
                    item = allocateFunc();
                    allocCount++;
                    // Equality makes the warning fire once, when the count reaches that exact
                    // number. With the default 0 it never fires, because allocCount is at least 1
                    // here.
                    if (allocCount == warningAllocCount)
                        UnityEngine.Debug.LogWarning($"[ReleasePool] {typeof(T).Name} pool reached {allocCount} allocations; items may not be released.");
                }
                activeCount++;
                // Runs inside the lock, for reused and new items alike.
                acquireFunc?.Invoke(item);
            }
            ReleasePoolStats.OnAcquire();
            return item;
        }

        public AcquireScope AcquireScoped() { return new AcquireScope(this); }

        public CountScope CheckCountScoped() { return new CountScope(this); }

        public void Release(ref T value)
        {
            // A null reference item is ignored, not pooled.
            if ((!TypeCache<T>.IsValueType) && (value == null)) return;
            lock (freeObjects)
            {
                releaseFunc?.Invoke(value);
                freeObjects.Push(value);
                activeCount--;
                // Clears the caller's variable so it no longer holds the pooled item.
                value = default(T);
            }
            ReleasePoolStats.OnRelease();
        }

        public struct AcquireScope : IDisposable
        {
            private readonly ReleasePool<T> parent;
            public T Value { get; private set; }

            public AcquireScope(ReleasePool<T> parent)
            {
                this.parent = parent;
                Value = parent.Acquire();
            }

            public void Dispose()
            {
                // Copied because a property cannot be passed by ref; afterwards Value holds
                // default.
                var val = Value;
                parent.Release(ref val);
                Value = val;
            }
        }

        /// <summary>
        /// Asserts on Dispose that as many items are out as when the scope began.
        /// </summary>
        public struct CountScope : IDisposable
        {
            private readonly ReleasePool<T> parent;
            private readonly int startCount;

            public CountScope(ReleasePool<T> parent)
            {
                this.parent = parent;
                startCount = parent.GetActiveCount();
            }

            public void Dispose()
            {
                int count = parent.GetActiveCount();
                // Starting at 2 and ending at 3 reports 1 item not released. A failure only logs
                // an error and does not throw.
                IxretecAssert.IsTrue(count == startCount, $"[ReleasePool] {typeof(T).Name}: {count - startCount} items acquired in scope and not released");
            }
        }
    }
}
