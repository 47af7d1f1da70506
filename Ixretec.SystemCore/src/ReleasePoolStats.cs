/*
 * Keeps a running count of acquires minus releases, changed with Interlocked so concurrent calls
 * to the two methods don't lose updates; the count goes negative if releases outnumber acquires.
 */
using System.Threading;

using UnityEngine.Events;
using UnityEngine;


namespace Ixretec.SystemCore
{
    // stats only up to one domain load
    public static class ReleasePoolStats
    {
        public static int globalAcquireCount = 0;

        public static void OnAcquire()
        {
            Interlocked.Increment(ref globalAcquireCount);
        }
        public static void OnRelease()
        {
            Interlocked.Decrement(ref globalAcquireCount);
        }
        public static int GlobalAcquireCount { get { return globalAcquireCount;  } }
    }
}
