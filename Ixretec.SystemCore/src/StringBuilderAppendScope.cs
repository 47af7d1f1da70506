/*
 * Appends up to two closing texts to a StringBuilder when a using scope ends, and uses a pooled
 * ScopeDisposeTester to check that every opened scope is disposed. Nest merges an inner scope into
 * its outer one, so a single Dispose writes both closings.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Ixretec.SystemCore
{
    public struct StringBuilderAppendScope : IDisposable
    {
        /// <summary>
        /// Its builder is null, so disposing it appends nothing and releases no tester.
        /// </summary>
        public static readonly StringBuilderAppendScope Empty = default;
        
        private readonly StringBuilder output;
        private readonly string        postText1;
        private readonly string        postText2;

        private ScopeDisposeTester tester;

        public StringBuilderAppendScope(StringBuilder output, string postText1, string postText2 = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            this.output    = output;
            this.postText1 = postText1;
            this.postText2 = postText2;
            tester         = ScopeDisposeTester.Acquire(memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// Both scopes must write to the same builder and carry only postText1. The result appends
        /// the nested closing first and then this one: an outer "}" with a nested ")" gives ")}".
        /// Both testers are released and a new one takes this scope's caller info. Only the
        /// returned scope should be disposed, because disposing a source scope as well would append
        /// its text a second time.
        /// </summary>
        public StringBuilderAppendScope Nest(StringBuilderAppendScope nestedAppendScope)
        {
            IxretecAssert.IsTrue(output == nestedAppendScope.output);
            IxretecAssert.IsNull(nestedAppendScope.postText2);
            IxretecAssert.IsNull(postText2);
            var ret = new StringBuilderAppendScope(output, nestedAppendScope.postText1, postText1, tester.MemberName, tester.SourceFilePath, tester.SourceLineNumber);
            ScopeDisposeTester.Release(ref nestedAppendScope.tester);
            ScopeDisposeTester.Release(ref tester);
            return ret;
        }

        /// <summary>
        /// postText1 is appended before postText2.
        /// </summary>
        public void Dispose()
        {
            if (output != null)
            {
                if (postText1 != null) output.Append(postText1);
                if (postText2 != null) output.Append(postText2);
                ScopeDisposeTester.Release(ref tester);
            }
        }
    }
}
