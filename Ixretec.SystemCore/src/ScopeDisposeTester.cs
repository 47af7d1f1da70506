/*
 * Pooled marker that records where a scope was opened. If it is finalized while still marked
 * active, it logs that the scope was never disposed, giving the caller's member, file and line.
 */
namespace Ixretec.SystemCore
{
    public class ScopeDisposeTester
    {
        private static bool cUseVerboseCallstacks = false;

        public string MemberName { get; private set; }

        public string SourceFilePath { get; private set; }

        public int SourceLineNumber { get; private set; }

        private bool     active    = false;
        private string   callstack = "";

        /// <summary>
        /// The pool is given a factory and two lambdas that set and clear active, the flag the
        /// finalizer reads to decide whether to report.
        /// </summary>
        private static ReleasePool<ScopeDisposeTester> pool = new ReleasePool<ScopeDisposeTester>(() => new ScopeDisposeTester(), x => x.active = true, x => x.active = false);

        public static ScopeDisposeTester Acquire(string memberName, string sourceFilePath, int sourceLineNumber)
        {
            var ret = pool.Acquire();    
            ret.MemberName          = memberName;
            ret.SourceFilePath      = sourceFilePath;
            ret.SourceLineNumber    = sourceLineNumber;
            // Otherwise callstack keeps whatever value it already held, and the finalizer's
            // message leaves it out.
            if (cUseVerboseCallstacks) ret.callstack = AssertUtilities.GetCallStack(2);
            return ret;
        }

        public static void Release(ref ScopeDisposeTester value)
        {
            IxretecAssert.IsNotNull(value);
            pool.Release(ref value);
        }

        /// <summary>
        /// Runs only when the garbage collector reclaims the object, so the error shows up at some
        /// later collection, not at the point where the scope was left undisposed.
        /// </summary>
        ~ScopeDisposeTester()
        {
            if (active)
            {
                if (cUseVerboseCallstacks)
                    UnityEngine.Debug.LogError($"Scope not disposed! {MemberName}, {SourceFilePath}:{SourceLineNumber}\n{callstack}");
                else
                    UnityEngine.Debug.LogError($"Scope not disposed! Enable cUseVerboseCallstacks for more details. {MemberName}, {SourceFilePath}:{SourceLineNumber}");
            }
        }
    }
}
