// Stand-in for the Unity engine's profiler (UnityEngine.Profiling): plain, records nothing.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static bool enableBinaryLog { get; set; }
        public static string logFile { get; set; }
        public static int maxUsedMemory { get; set; }

        public static void BeginSample(string name)
        {
        }

        public static void EndSample()
        {
        }

        public static void BeginThreadProfiling(string threadGroupName, string threadName)
        {
        }

        public static void EndThreadProfiling()
        {
        }
    }
}

namespace UnityEngine.Profiling.Memory.Experimental
{
    public static class MemoryProfiler
    {
        /// <summary>
        /// No snapshot is taken; the callback reports failure.
        /// </summary>
        public static void TakeSnapshot(string path, System.Action<string, bool> finishCallback)
        {
            finishCallback?.Invoke(path, false);
        }
    }
}
