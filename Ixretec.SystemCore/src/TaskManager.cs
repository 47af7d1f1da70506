/*
 * Runs tasks of type Func<bool> on numbered background threads, on one long-running thread and on
 * the main thread; a result of true means finished and false means queue it again. Init starts the
 * threads and marks the calling thread as main. Update must then be called each frame on that
 * thread to run main-thread tasks within a time slice and then the per-frame callbacks. Before
 * Init and after Shutdown, the Add methods run a task at once on the caller's thread.
 * HaltTasksAndExecute waits on the shared in-flight count to run an action while no other thread's
 * task is running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Debug = UnityEngine.Debug;

namespace Ixretec.SystemCore
{
    
    public class TaskManager
    {
        /// <summary>
        /// Budgets in milliseconds for one pass of a worker's or of Update's task loop. A new task
        /// starts only while elapsed time is under the budget, so one slow task can overrun it.
        /// </summary>
        public const float cDEFAULT_BACKGROUND_THREAD_TIME_SLICE_MS = 10f;
        public const float cDEFAULT_MAIN_THREAD_TIME_SLICE_MS       = 3f;

        /// <summary>
        /// Upper bound in milliseconds for a worker's idle sleep, and also the fixed sleep between
        /// passes of the long-running thread.
        /// </summary>
        public const int   cBACKGROUND_THREAD_MAXIMUM_SLEEP         = 20;

        private static TaskManager          instance                = null;
        /// <summary>
        /// Guards the three task deques, instance, inFlightTaskCount, the threads list and writes
        /// to shutdown. perFrameCallbacks is guarded by locking on itself instead.
        /// </summary>
        private static object               threadLockObject        = new object();

        private static ArrayDeque<Func<bool>> backgroundTasks               = new ArrayDeque<Func<bool>>();
        private static ArrayDeque<Func<bool>> longRunningBackgroundTasks    = new ArrayDeque<Func<bool>>();
        private static ArrayDeque<Func<bool>> mainThreadTasks               = new ArrayDeque<Func<bool>>();
        /// <summary>
        /// A set, so registering the same delegate twice keeps one entry and a single Unregister
        /// removes it.
        /// </summary>
        private static HashSet<Action>      perFrameCallbacks       = new HashSet<Action>();

        /// <summary>
        /// Per-thread, so it is true only on the thread that called Init.
        /// </summary>
        [ThreadStatic]
        private static bool                 isMainThread            = false;
        private static bool                 hasEverInited           = false;

        /// <summary>
        /// Volatile so that a value set from any thread is seen by the loops, which read it once at
        /// the start of each pass.
        /// </summary>
        private static volatile float       backgroundThreadTimeSliceMS = cDEFAULT_BACKGROUND_THREAD_TIME_SLICE_MS;
        private static volatile float       mainThreadTimeSliceMS       = cDEFAULT_MAIN_THREAD_TIME_SLICE_MS;

        /// <summary>
        /// Counts tasks inside RunTask on all threads, while threadInFlightTaskCount counts only
        /// the current thread's. The difference lets HaltTasksAndExecute, when called from inside a
        /// task, skip waiting on that task itself.
        /// </summary>
        private static int inFlightTaskCount = 0;
        [ThreadStatic]
        private static int threadInFlightTaskCount;

        /// <summary>
        /// Each count is a snapshot taken under the lock and may change as soon as the lock is
        /// released.
        /// </summary>
        public static int  BackgroundTaskCount              { get { lock (threadLockObject) { return backgroundTasks.Count; } } }
        public static int  LongRunningBackgroundTaskCount   { get { lock (threadLockObject) { return longRunningBackgroundTasks.Count; } } }
        public static int  MainThreadTaskCount              { get { lock (threadLockObject) { return mainThreadTasks.Count; } } }
        public static int  InFlightTaskCount                { get { lock (threadLockObject) { return inFlightTaskCount; } } }
        public static int  PerFrameCallbackCount            { get { lock (perFrameCallbacks) { return perFrameCallbacks.Count; } } }
        public static bool IsMainThread                     { get { return !hasEverInited || isMainThread; } }
        public static float BackgroundThreadTimeSliceMS     { get { return backgroundThreadTimeSliceMS; } set { backgroundThreadTimeSliceMS = value; } }
        public static float MainThreadTimeSliceMS           { get { return mainThreadTimeSliceMS; } set { mainThreadTimeSliceMS = value; } }
        
        /// <summary>
        /// Holds only the numbered background threads. The long-running thread is not added, so
        /// Shutdown_Internal does not join it; that thread ends on its own once it sees shutdown.
        /// </summary>
        private List<Thread>                threads                 = new List<Thread>();
        private bool                        shutdown                = false;

        private Stopwatch                   mainThreadStopwatch     = new Stopwatch();

        /// <summary>
        /// Runs inside Init's lock, and the monitor is re-entrant. Each new thread takes the same
        /// lock to read the queue counts, so it cannot reach the queues until Init returns.
        /// </summary>
        private TaskManager(int numThreads)
        {
            lock (threadLockObject)
            {
                for (var idx = 0; idx < numThreads; ++idx)
                {
                    // A for loop's variable is shared by all iterations, so each lambda captures
                    // its own copy to get its own id.
                    var temp = idx;
                    var thread   = new Thread(() => BackgroundThreadLoop(temp));
                    thread.Name  = $"IxretecBackgroundThread{temp}";
                    threads.Add(thread);
                    thread.Start();
                }
                
                var longRunningThread = new Thread(LongRunningBackgroundThreadLoop);
                longRunningThread.Name = "IxretecLongRunningBackgroundThread";
                longRunningThread.Start();
            }
        }

        /// <summary>
        /// Threads are joined outside the lock because a worker waiting on the lock could not
        /// finish before its join timed out; each join waits at most 1000 ms. Tasks still queued
        /// are left unrun.
        /// </summary>
        private void Shutdown_Internal()
        {
            using (var profileScope = new UnityProfileScope("TaskManager.Shutdown_Internal"))
            {
                List<Thread> copy;
                
                lock (threadLockObject)
                {
                    shutdown = true;
                    copy     = new List<Thread>(threads);
                    threads.Clear();
                }

                foreach (var thread in copy)
                    thread.Join(1000);
            }
        }
        
        private void PerFrameLoop()
        {
            using (var profileScope = new UnityProfileScope("TaskManager.PerFrameLoop"))
            {
                // The lock is held while the callbacks run, so a Register or Unregister from
                // another thread waits until the loop ends. Copying into a pooled list lets a
                // callback on this thread change the set without breaking the enumeration.
                lock (perFrameCallbacks)
                using (var callbacksScope = CollectionCache.GetListScoped<Action>(out List<Action> callbacks))
                {
                    callbacks.AddRange(perFrameCallbacks);
                    foreach (var callback in callbacks)
                    {
                        using (var callbackProfileScope = new UnityProfileScope("TaskManager.PerFrameCallback"))
                            callback?.Invoke();
                    }
                }
            }
        }

        private void MainThreadLoop()
        {
            using (var profileScope = new UnityProfileScope("TaskManager.MainThreadLoop"))
            {
                mainThreadStopwatch.Reset();
                mainThreadStopwatch.Start();
                // The count taken at the start bounds the pass, so a task re-added at the back for
                // returning false is not reached again in the same Update. With a 3 ms slice and
                // tasks of 2 ms each, two tasks run: the check after the first sees 2 ms and the
                // check after the second sees 4 ms.
                var count = MainThreadTaskCount;
                var timeSlice = MainThreadTimeSliceMS;
                for (var idx = 0; idx < count && mainThreadStopwatch.Elapsed.TotalMilliseconds < timeSlice; ++idx)
                {
                    Func<bool> task;
                    lock (threadLockObject)
                        task = mainThreadTasks.IsEmpty() ? null : mainThreadTasks.RemoveFront();
                    
                    if (task == null) break;    // no main thread taks
                    var success = RunTask(task);
                    if (!success) AddMainThreadTask(task);
                }
            }
        }

        private void BackgroundThreadLoop(int threadId)
        {
            ThreadProfiler.BeginThreadProfiling("IxretecTaskManager", $"BackgroundThread{threadId}");

            try
            {
                Stopwatch stopwatch = new Stopwatch();
                // The idle sleep grows by 1 ms for each pass that runs no task, up to
                // cBACKGROUND_THREAD_MAXIMUM_SLEEP, and drops back to 1 ms as soon as a task runs;
                // an idle worker sleeps 1, 2, 3 and so on up to 20, then stays at 20 ms.
                int sleepTime       = 1;
                while (!shutdown)
                {
                    using (var profileScope = new UnityProfileScope("BackgroundThreadLoop.Awake"))
                    {
                        stopwatch.Reset();
                        stopwatch.Start();

                        var timeSlice = BackgroundThreadTimeSliceMS;
                        // count is lowered only when a task is re-added, so the pass stops after
                        // count re-adds and cannot keep cycling unfinished tasks. Finished tasks
                        // do not lower it, so the pass keeps draining while time is left. With
                        // count 2 and two tasks that both return false, each runs once and the
                        // pass ends.
                        var count     = BackgroundTaskCount;
                        while (stopwatch.Elapsed.TotalMilliseconds < timeSlice && count > 0)
                        {
                            Func<bool> task;
                            lock (threadLockObject)
                                task = backgroundTasks.IsEmpty() ? null : backgroundTasks.RemoveFront();

                            if (task == null) break;    // no more background tasks

                            using (var taskProfileScope = new UnityProfileScope("BackgroundThreadLoop.Task"))
                            {
                                sleepTime = 1;
                                if (!RunTask(task))
                                {
                                    AddBackgroundTask(task);
                                    --count;
                                }
                            }
                        }
                    }

                    // Sleeps after every pass, busy or not; the next pass resets the sleep to 1 ms
                    // only if it runs a task.
                    Thread.Sleep(sleepTime);
                    sleepTime = Math.Min(sleepTime + 1, cBACKGROUND_THREAD_MAXIMUM_SLEEP);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("BackgroundThread Exception: " + e);
            }   

            ThreadProfiler.EndThreadProfiling();
        }

        private void LongRunningBackgroundThreadLoop()
        {
            ThreadProfiler.BeginThreadProfiling("IxretecTaskManager", "LongRunningThread");

            try
            {
                while (!shutdown)
                {
                    using (var profileScope = new UnityProfileScope("LongRunningBackgroundThreadLoop.Awake"))
                    {
                        var count = LongRunningBackgroundTaskCount;
                        for (var idx = 0; idx < count; ++idx)
                        {
                            Func<bool> task;
                            lock (threadLockObject)
                                task = longRunningBackgroundTasks.IsEmpty() ? null : longRunningBackgroundTasks.PeekFront();

                            if (task == null) break;    // no more background tasks

                            using (var taskProfileScope = new UnityProfileScope("LongRunningBackgroundThreadLoop.Task"))
                            {
                                var complete = RunTask(task);
                                lock (threadLockObject)
                                {
                                    var result = longRunningBackgroundTasks.RemoveFront();
                                    IxretecAssert.IsTrue(result == task);
                                    // Re-adding goes through the public method, which runs the
                                    // task at once on this thread, under the lock, if shutdown has
                                    // begun.
                                    if (!complete) AddLongRunningBackgroundTask(task);
                                }
                            }
                        }
                    }

                    Thread.Sleep(cBACKGROUND_THREAD_MAXIMUM_SLEEP);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("LongRunningBackgroundThread Exception: " + e);
            }   

            ThreadProfiler.EndThreadProfiling();
        }

        /// <summary>
        /// Returns the task's own result, or true after logging an exception it threw.
        /// </summary>
        public bool RunTask(Func<bool> task)
        {
            lock (threadLockObject)
            {
                // Incremented under the lock so HaltTasksAndExecute, which holds the lock from its
                // last check of the count until its action returns, cannot start its action
                // between a dequeue and this count.
                Interlocked.Increment(ref inFlightTaskCount);
            }
            ++threadInFlightTaskCount;

            try
            {
                return task();
            }
            catch (Exception e)
            {
                Debug.LogError("TaskManager Exception in RunTask: " + e);
                return true; // Don't rerun this guy. chance of rerunning our newly bugged out task.
            }
            finally
            {
                // No Monitor.Pulse is issued in this class, so HaltTasksAndExecute sees this
                // decrement only when its 10 ms wait times out and it checks the count again.
                Interlocked.Decrement(ref inFlightTaskCount);
                --threadInFlightTaskCount;
            }
        }
        
        /// <summary>
        /// Meant to be called once, from the thread that will call Update; a second call trips the
        /// null assert on instance.
        /// </summary>
        public static void Init(int numThreads)
        {
            lock (threadLockObject)
            {
                isMainThread  = true;
                hasEverInited = true;
                IxretecAssert.IsNull(instance);
                instance = new TaskManager(numThreads);
            }
        }

        /// <summary>
        /// This method allows you to perform an operation in a thread safe manner so long as you can guarantee you are not
        /// starting any new tasks.
        /// </summary>
        public static void HaltTasksAndExecute(Action action)
        {
            // A null action returns at once without waiting. When called from inside a running
            // task, this thread's own count lets it go ahead: with one task in flight and that one
            // on this thread, it does not wait.
            if (action == null) return;

            lock (threadLockObject)
            {
                // Waiting releases the lock so running tasks can still enqueue; once only this
                // thread's own tasks are in flight the lock is held, so no task can start until
                // the action returns.
                while (inFlightTaskCount > threadInFlightTaskCount)
                    Monitor.Wait(threadLockObject, 10);
                
                action();
            } 
        }
        
        public static void Update()
        {
            // Main-thread tasks run before per-frame callbacks. Both steps do nothing before Init
            // and after Shutdown, because instance is null then.
            instance?.MainThreadLoop();
            instance?.PerFrameLoop();
        } 
        
        public static void Shutdown()
        {
            TaskManager instanceCopy;
            
            // instance is cleared under the lock first, so any later Add call runs its task at
            // once instead of queuing it; the joins then happen outside the lock.
            lock (threadLockObject)
            {
                instanceCopy = instance;
                instance     = null;
            }
            
            instanceCopy?.Shutdown_Internal();
        }

        public static void AddBackgroundTask(Func<bool> task, bool addToFront = false)
        {
            lock (threadLockObject)
            {
                // Without a live manager the task runs once on the caller's thread while the lock
                // is held and its result is ignored, so returning false does not retry it.
                // addToFront makes it the next task taken.
                if (instance == null || instance.shutdown)
                    task();
                else if (addToFront)
                    backgroundTasks.AddFront(task);
                else
                    backgroundTasks.AddBack(task); 
            }
        }

        public static void AddLongRunningBackgroundTask(Func<bool> task)
        {
            lock (threadLockObject)
            {
                if (instance == null || instance.shutdown)
                    task();
                else longRunningBackgroundTasks.AddBack(task);
            }
        }

        public static void AddMainThreadTask(Func<bool> task, bool addToFront = false)
        {
            lock (threadLockObject)
            {
                if (instance == null || instance.shutdown)
                    task();
                else if (addToFront)
                    mainThreadTasks.AddFront(task);
                else 
                    mainThreadTasks.AddBack(task);
            }
        }

        public static void RegisterPerFrameCallback(Action action)
        {
            lock (perFrameCallbacks)
            {
                perFrameCallbacks.Add(action);
            }
        }

        /// <summary>
        /// Removing a delegate that is not registered does nothing.
        /// </summary>
        public static void UnregisterPerFrameCallback(Action action)
        {
            lock (perFrameCallbacks)
            {
                perFrameCallbacks.Remove(action);
            }
        }
        
    }

    
}
