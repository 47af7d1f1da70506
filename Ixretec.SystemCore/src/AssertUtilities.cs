namespace Ixretec.SystemCore
{
	/// <summary>
	/// Utility helper methods that assert.
	/// </summary>
	public static class AssertUtilities
    {
		public static void Unimplemented()
        {
			// Always fails. Call it on code paths that must not be reached.
			IxretecAssert.IsTrue(false, "Codepath unimplemented!");
		}

		public static void IsMainThread()
        {
			// Fails when called off the thread that TaskManager reports as the main thread.
			IxretecAssert.IsTrue(TaskManager.IsMainThread, "MainThread-only!");
		}

		/// <summary>
		/// Used to suppress warnings about unused variables. You can also use one or more underscores in a function's
		/// argument list to do the same thing (when the argument list cannot be changed for whatever reason).
		/// </summary>
		public static void Unused<T>(T input)
        {
			// do nothing
		}

		/// <summary>
		/// Returns the current callstack
		/// </summary>
		/// <param name="skipFrames">the number of frames to skip from the top of the call stack</param>
		public static string GetCallStack(int skipFrames = 0)
		{
			// The extra 1 skips this method's own frame. File and line info is included when
			// symbols are available.
			return new System.Diagnostics.StackTrace(1 + skipFrames, true).ToString();
		}
	}
}
