/*
 * Tests for the seeded random generators, calendar events and their XML round trip, the event
 * schedule, the task manager's main-thread, background and per-frame work, the function wrappers
 * and the build info summary. The task manager test calls static Init, Update and Shutdown in
 * order, so its state carries across that method's steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using Ixretec.SystemCore;
using Xunit;

namespace SystemCoreTests
{
    public class ScheduleProfilingTests
    {
        [Fact]
        public void RandomSequencesRepeatFromTheirSeed()
        {
            var random = new Ixretec.SystemCore.Random(5);
            Assert.Equal(new[] { 91, 25, 72 }, new[] { random.Next(100), random.Next(100), random.Next(100) });
            // A RandomStruct seeded with 5 must give the same first value, 91, as the Random
            // class, so both follow one sequence per seed.
            var copy = new RandomStruct(5);
            Assert.Equal(91, copy.Next(100));
            Assert.Equal(0.33282470703125f, new RandomStruct(7).NextFloat());
            Assert.Equal(0, random.Next(0));
            Assert.True(random.RandomPercent(100));
            Assert.False(random.RandomPercent(0));
            float range = random.Range(2, 4);
            Assert.InRange(range, 2, 4);
        }

        [Fact]
        public void CalendarEventsCrossMidnightOnTheirStartDay()
        {
            // Starts a week ahead and steps forward to the next Monday, so every checked time lies
            // in the future.
            DateTime monday = DateTime.Today.AddDays(7);
            while (monday.DayOfWeek != DayOfWeek.Monday) monday = monday.AddDays(1);
            // Runs from 22:00 to 02:00 on Mondays. Hour 25 is Tuesday 01:00 and still passes,
            // because the window belongs to the day it starts. Hour 27 is Tuesday 03:00 and fails.
            var night = new CalendarEvent(22, 0, 2, 0, new List<DayOfWeek> { DayOfWeek.Monday });
            Assert.True(night.Test(monday.AddHours(23)));
            Assert.True(night.Test(monday.AddHours(25)));
            Assert.False(night.Test(monday.AddHours(27)));
            Assert.False(night.Test(monday.AddHours(21)));
            Assert.Equal(monday.AddHours(22), night.NextStartEvent(monday.AddHours(1)));
            // From Monday 23:00, the next end is hour 26, which is Tuesday 02:00.
            Assert.Equal(monday.AddHours(26), night.NextEndEvent(monday.AddHours(23)));

            var xml = new StringWriter();
            using (var writer = XmlWriter.Create(xml))
                night.writeXML(writer);
            var doc = new XmlDocument();
            doc.LoadXml(xml.ToString());
            var loaded = CalendarEvent.readXML(doc.DocumentElement);
            Assert.True(loaded.Test(monday.AddHours(25)));
            // Tuesday 23:00 fails, which shows the loaded event kept only Monday in its day list.
            Assert.False(loaded.Test(monday.AddDays(1).AddHours(23)));
        }

        [Fact]
        public void EventScheduleReportsOnlyChanges()
        {
            var schedule = new EventSchedule();
            var reports = new List<bool>();
            schedule.OnEventTriggered += reports.Add;
            schedule.Update();
            // The expected reports require this event, with zero times and no days, to count as
            // active when the test runs.
            schedule.AddEvent(new CalendarEvent(0, 0, 0, 0, new List<DayOfWeek>()));
            schedule.Update();
            schedule.Update();
            schedule.Clear();
            schedule.Update();
            // Only the first change is reported. A repeated Update with no change raises nothing,
            // and Update after Clear raises nothing either.
            Assert.Equal(new[] { true }, reports);
        }

        [Fact]
        public void TaskManagerRunsTasksUntilTheyReportDone()
        {
            int mainRuns = 0;
            int background = 0;
            int callbacks = 0;
            Action callback = () => callbacks++;
            Action later = () => { };
            Action adder = () => TaskManager.RegisterPerFrameCallback(later);
            // Before Init, the task runs at once on the calling thread, so mainRuns is already 1
            // on the next line.
            TaskManager.AddMainThreadTask(() => ++mainRuns > 0);
            Assert.Equal(1, mainRuns);
            TaskManager.Init(1);
            try
            {
                // After Init, the task waits for Update. The first Update makes mainRuns 2 and the
                // task stays queued. The second makes it 3, so the task returns true and is
                // removed.
                TaskManager.AddMainThreadTask(() => ++mainRuns >= 3);
                // A callback may register another while the callbacks run.
                TaskManager.RegisterPerFrameCallback(adder);
                TaskManager.RegisterPerFrameCallback(callback);
                TaskManager.Update();
                // The third callback is later, which adder registered during the first Update.
                Assert.Equal(3, TaskManager.PerFrameCallbackCount);
                Assert.Equal(1, TaskManager.MainThreadTaskCount);
                TaskManager.Update();
                Assert.Equal(3, mainRuns);
                Assert.Equal(0, TaskManager.MainThreadTaskCount);
                Assert.Equal(2, callbacks);
                TaskManager.AddBackgroundTask(() => Interlocked.Increment(ref background) >= 2);
                // The throwing task must not stop the other background task from reaching its
                // second run.
                TaskManager.AddBackgroundTask(() => throw new InvalidOperationException("bad task"));
                // Polls for up to 200 × 10 ms until both background runs finish and the queue is
                // empty.
                for (int i = 0; i < 200 && (background < 2 || TaskManager.BackgroundTaskCount > 0); i++) Thread.Sleep(10);
                Assert.Equal(2, background);
                Assert.True(TaskManager.IsMainThread);
            }
            finally
            {
                TaskManager.UnregisterPerFrameCallback(callback);
                TaskManager.UnregisterPerFrameCallback(adder);
                TaskManager.UnregisterPerFrameCallback(later);
                TaskManager.Shutdown();
            }
            TaskManager.Update();
            // After the callbacks are unregistered and Shutdown is called, Update no longer calls
            // callback, so the count stays 2.
            Assert.Equal(2, callbacks);

            // A running task may add a task, or halt the tasks itself, while another thread waits to halt them.
            TaskManager.Init(1);
            var started = new ManualResetEventSlim();
            int halts = 0;
            TaskManager.AddBackgroundTask(() =>
            {
                started.Set();
                // The sleep gives the other thread time to start waiting in HaltTasksAndExecute
                // before this task halts the tasks itself.
                Thread.Sleep(50);
                TaskManager.AddBackgroundTask(() => true);
                TaskManager.HaltTasksAndExecute(() => Interlocked.Increment(ref halts));
                return true;
            });
            started.Wait();
            var halt = new Thread(() => TaskManager.HaltTasksAndExecute(() => Interlocked.Increment(ref halts))) { IsBackground = true };
            halt.Start();
            // Both halts must finish within two seconds, with no deadlock between the task and the
            // waiting thread.
            Assert.True(halt.Join(2000));
            Assert.Equal(2, halts);
            TaskManager.Shutdown();
        }

        [Fact]
        public void FunctionWrappersCallTheirClosureAndClearOnRelease()
        {
            // Set stores 10 as the state, and Result binds it as limit, so below(3) is 3 < 10.
            var wrapper = CollectionCache.GetPredicateWrapper<int, int>().Set(10, (limit, x) => x < limit);
            Predicate<int> below = wrapper.Result;
            Assert.True(below(3));
            Assert.False(below(12));
            CollectionCache.ReleasePredicateWrapper(ref wrapper);
            var func = new FuncWrapper<string, int>().Set("abc", s => s.Length);
            // Result applies the closure to the stored "abc", giving its length of 3.
            Assert.Equal(3, func.Result());
        }

        [Fact]
        public void BuildInfoDescribesThisMachine()
        {
            string summary = BuildInfo.GetSystemSummary();
            Assert.Contains("ProcessorCount: " + Environment.ProcessorCount, summary);
            Assert.Equal(OperatingSystem.IsLinux(), BuildInfo.IsLinux);
        }
    }
}
