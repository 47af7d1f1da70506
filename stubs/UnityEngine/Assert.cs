// Stand-in for the Unity engine's UnityEngine.Assertions.Assert: a failed check logs an error.
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void AreEqual<T>(T expected, T actual)
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual))
                Debug.LogError("Assertion failed. Values are not equal. Expected: " + expected + " == " + actual);
        }
    }
}
