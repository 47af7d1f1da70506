namespace Ixretec.SystemCore
{
    /// <summary>
    /// Failed checks log an error with the call stack and do not throw, so callers go on to their
    /// own fallback.
    /// </summary>
    public static class IxretecAssert
    {
        public enum Options
        {
            NONE = 0,
        }

        public static void Assert(bool condition, string message = "")
        {
            if (!condition)
                Fail(message);
        }

        public static void IsTrue(bool condition, string message = "")
        {
            if (!condition)
                Fail(message);
        }

        public static void IsNotNull(object value, string message = "", Options options = Options.NONE)
        {
            if (value == null)
                Fail("Value is null. " + message);
        }

        public static void IsNull(object value, string message = "")
        {
            if (value != null)
                Fail("Value is not null. " + message);
        }

        private static void Fail(string message)
        {
            UnityEngine.Debug.LogError("[IxretecAssert] Assertion failed: " + message + "\n" + AssertUtilities.GetCallStack(2));
        }
    }
}
