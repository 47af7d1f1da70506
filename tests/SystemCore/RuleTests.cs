/*
 * Tests for the SystemCore failure paths that log and return instead of throwing. Log redirects
 * Console output and error into one StringWriter while an action runs, then restores them, so each
 * test asserts on the text that was written. The tests cover out-of-range bit indexes, null pool
 * arguments, pool leak and allocation reports, finalizer reports for scopes never disposed, timing
 * scopes and parser errors. Because Log replaces process-wide writers, these tests run in one
 * collection with parallel runs turned off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Ixretec.SystemCore;
using UnityEngine;
using Xunit;
using StringBuilder = Ixretec.SystemCore.StringBuilder;

namespace SystemCoreTests
{
    /// <summary>
    /// Console.SetOut and SetError change process-wide state, so parallel tests in this collection
    /// would interleave their captured output.
    /// </summary>
    [CollectionDefinition("console", DisableParallelization = true)]
    public class ConsoleCollection { }

    /// <summary>
    /// Failed checks in SystemCore log through Debug and go on; these tests read the log.
    /// </summary>
    [Collection("console")]
    public class RuleTests
    {
        /// <summary>
        /// Output and error go to the same writer, so either kind of message is caught. The finally
        /// block puts the old writers back even if the action throws.
        /// </summary>
        static string Log(Action action)
        {
            var output = new StringWriter();
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            Console.SetOut(output);
            Console.SetError(output);
            try { action(); }
            finally { Console.SetOut(oldOut); Console.SetError(oldError); }
            return output.ToString();
        }

        [Fact]
        public void FailedAssertsLogAndLetTheCallerGoOn()
        {
            var mask = new BitMask();
            // Bit 32 logs an assertion failure and returns without throwing, while bit 31 logs
            // nothing and is set. The valid bits in these calls are 0 to 31.
            Assert.Contains("Assertion failed", Log(() => mask.SetBit(32, true)));
            Assert.Equal("", Log(() => mask.SetBit(31, true)));
            Assert.True(mask.GetBit(31));
            Assert.Contains("Assertion failed", Log(() => new UniformCurve().GetInverse(2, new UniformCurve())));
            // Null constructor arguments are logged as "Value is null" and the constructor still
            // returns.
            Assert.Contains("Value is null", Log(() => new SimplePool<string>(null, null, null)));
        }

        [Fact]
        public void PoolsReportItemsNotGivenBackAndRunawayAllocation()
        {
            // The final argument, 2, matches the allocation count the log later reports as
            // reached. Released lists are cleared by the reset action.
            var pool = new ReleasePool<List<int>>(() => new List<int>(), null, x => x.Clear(), 2);
            List<int> kept = null;
            string log = Log(() =>
            {
                // The scope counts acquisitions against releases. The list kept here is never
                // released, while the inner scoped one is given back, so exactly one item is
                // reported.
                using (pool.CheckCountScoped())
                {
                    kept = pool.Acquire();
                    using (var scope = pool.AcquireScoped()) scope.Value.Add(1);
                }
            });
            Assert.Contains("1 items acquired in scope and not released", log);
            Assert.Contains("pool reached 2 allocations", log);
            // After the kept list is returned, a balanced acquire and dispose inside a count scope
            // logs nothing.
            pool.Release(ref kept);
            Assert.Equal("", Log(() => { using (pool.CheckCountScoped()) pool.AcquireScoped().Dispose(); }));
        }

        /// <summary>
        /// Without inlining, the scope is made in its own frame and is unreachable once this
        /// returns. The report also names LeakScope, as the assertion expects.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void LeakScope()
        {
            new StringBuilderAppendScope(new StringBuilder(), "]");
        }

        [Fact]
        public void UndisposedScopesAndTimedScopesReport()
        {
            string log = Log(() =>
            {
                LeakScope();
                // The collection and the wait for finalizers make the undisposed scope's finalizer
                // run while Log is still capturing.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            });
            Assert.Contains("Scope not disposed! Enable cUseVerboseCallstacks for more details. LeakScope", log);
            // The timing scope prints its label followed by the elapsed milliseconds. The Unity
            // profiler scope prints nothing.
            Assert.Matches(@"^Loading [0-9.]+ms", Log(() => { using (new ProfilePrintScope("Loading")) { } }));
            Assert.Equal("", Log(() => { using (new UnityProfileScope("Turn")) { } }));
        }

        [Fact]
        public void ParsersRejectBadTextWithAnError()
        {
            // Three numbers for a two-component vector fail with a logged error. "#12" is too
            // short for a colour.
            Assert.Contains("failed to read Vector2i", Log(() => Assert.False(ReflectionUtils.TryParseValue("1 2 3", out Vector2i _))));
            Assert.Contains("Invalid input", Log(() => Assert.False(ReflectionUtils.TryParseValue("#12", out Color _))));
            // Bad hex text logs an error and returns magenta as a fallback colour.
            Assert.Contains("Invalid input", Log(() => Assert.Equal(Color.magenta, HTMLColorConverter.HexToRGBA("XYZXYZ"))));
            Assert.Contains("TryParseEnum failed", Log(() => Assert.False(ReflectionUtils.TryParseValue("Missing.VALUE", out int _, new List<Pair<string, string>>()))));
            // Negative numbers throw, unlike zero, which gives an empty string. Adding a duplicate
            // key to a DictionaryList throws.
            Assert.Throws<ArgumentException>(() => (-1).ToRomanNumeral());
            Assert.Throws<InvalidOperationException>(() => new DictionaryList<int, int> { { 1, 1 }, { 1, 2 } });
        }
    }
}
