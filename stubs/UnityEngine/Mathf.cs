// Stand-in for the Unity engine's Mathf: float math helpers.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }

        /// <summary>
        /// Halves round to the even integer: 0.5 gives 0, 1.5 gives 2.
        /// </summary>
        public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }

        public static float Min(float a, float b) { return (a < b) ? a : b; }
        public static int Min(int a, int b) { return (a < b) ? a : b; }
        public static float Max(float a, float b) { return (a > b) ? a : b; }
        public static int Max(int a, int b) { return (a > b) ? a : b; }

        public static float Clamp(float value, float min, float max) { return (value < min) ? min : (value > max) ? max : value; }
        public static int Clamp(int value, int min, int max) { return (value < min) ? min : (value > max) ? max : value; }
        public static float Clamp01(float value) { return Clamp(value, 0.0f, 1.0f); }

        /// <summary>
        /// Wraps t into [0, length): Repeat(1.25, 1) gives 0.25 and Repeat(-0.25, 1) gives 0.75.
        /// </summary>
        public static float Repeat(float t, float length)
        {
            return Clamp(t - (float)Math.Floor(t / length) * length, 0.0f, length);
        }
    }
}
