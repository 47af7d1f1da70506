using System.Diagnostics;
using System;
using System.Threading.Tasks;

using Debug = UnityEngine.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;

#if !CRAFTING_TOOL
using UnityEngine.Profiling;
using UnityEngine.Profiling.Memory.Experimental;
#endif

namespace Ixretec.SystemCore
{
    public struct ProfilePrintScope : IDisposable {
        private readonly string name;
        private readonly Stopwatch timer;

        public ProfilePrintScope(string name) {
            this.name = name;
            timer = new Stopwatch();
            timer.Start();
        }

        public void Dispose() {
            timer.Stop();
            Debug.Log(name + " " + timer.Elapsed.TotalMilliseconds + "ms");
        }
    }

    public struct UnityProfileScope : IDisposable {
        bool enabled;
        public UnityProfileScope(string name, bool enabled = true)
        {
            this.enabled = enabled;
            if(enabled)
                Profiler.BeginSample(name);
        }

        public void Dispose()
        {
            if(enabled)
                Profiler.EndSample();
        }
    }

    public class ProfilerDump {

        [Conditional("MEMORY_PROFILER")]
        public static void MemoryProfilerSnapshot(string filePath)
        {
            if (!filePath.EndsWith(".snap"))
            {
                filePath += ".snap";
            }

            MemoryProfiler.TakeSnapshot(filePath, (string s, bool b) => Debug.Log("[MemoryProfiler] TakeSnapshot finished, file=" + s + ", result=" + b));
        }

#if !CRAFTING_TOOL
        public static void StartSavingProfilerData(string filepath, int durationMs = 5000) {
            Debug.Log("Start saving profiler data to " + filepath);

            Profiler.logFile = filepath;
            Profiler.enableBinaryLog = true;
            Profiler.maxUsedMemory = 268435456; // 256 MB
            Profiler.enabled = true;

            // stop after 5 seconds by default
            if(durationMs != 0) {
                StopAfterDelay(durationMs);
            }
        }

        private static async void StopAfterDelay(int msDelay) {
            await Task.Delay(msDelay);
            StopSavingProfilerData();
        }

        public static void StopSavingProfilerData() {
            Debug.Log("Stop saving profiler data");

            Profiler.logFile = "";
            Profiler.enabled = false;
            Profiler.enableBinaryLog = false;
        }
#endif
    }

    public class ThreadProfiler
    {
#if !CRAFTING_TOOL
        public static void BeginThreadProfiling(string threadGroupName, string threadName)
        {
            Profiler.BeginThreadProfiling(threadGroupName, threadName);
        }

        public static void EndThreadProfiling()
        {
            Profiler.EndThreadProfiling();
        }
#else
        public static void BeginThreadProfiling(string threadGroupName, string threadName)
        {
        }

        public static void EndThreadProfiling()
        {
        }
#endif
    }
}
