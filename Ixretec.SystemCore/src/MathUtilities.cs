/*
 * Small stateless helpers for integers, floats and Unity vectors, built on System.Random,
 * UnityEngine.Mathf and the Vector types. No method depends on another, so they can be called in
 * any order.
 */
using System;
using UnityEngine;

namespace Ixretec.SystemCore
{
    public static class MathUtilities
    {
        /// <summary>
        /// max is exclusive, as in System.Random.Next.
        /// </summary>
        public static int Range(System.Random random, int min, int max)
        {
            // When min equals max, Next returns min; when min is greater than max, it throws
            // ArgumentOutOfRangeException.
            return random.Next(min, max);
        }

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        public static bool InRange(int value, int min, int max)
        {
            return (min <= value) && (value <= max);
        }

        /// <summary>
        /// Wraps value into [0, length), negative values included: WrapInt(-1, 4) gives 3.
        /// </summary>
        public static int WrapInt(int value, int length)
        {
            // The % operator keeps the sign of value, so -1 % 4 is -1 and adding length gives 3; a
            // length of 0 throws DivideByZeroException.
            int result = value % length;
            return (result < 0) ? result + length : result;
        }

        public static int Pow(int value, int exponent)
        {
            // Works by repeated multiplication, so an exponent of zero or below returns 1 without
            // entering the loop; Pow(3, 4) multiplies four times to reach 81.
            int result = 1;
            for (int i = 0; i < exponent; i++)
                result *= value;
            return result;
        }

        /// <summary>
        /// Decimal digits of the magnitude; 0 has one digit.
        /// </summary>
        public static int CountDigits(int value)
        {
            int count = 1;
            // Dividing before counting lets the starting 1 stand for the last digit: 1234 steps
            // through 123, 12, 1 and 0 for a count of 4, and -15 steps through -1 and 0 for 2,
            // because division truncates toward zero.
            for (value /= 10; value != 0; value /= 10)
                count++;
            return count;
        }

        public static float Frac(float value)
        {
            // Floor, not truncation, keeps the result in [0, 1) for negatives: -1.25 gives -1.25 -
            // (-2) = 0.75.
            return value - Mathf.Floor(value);
        }

        public static bool EpsilonEquals(this float a, float b, float epsilon = 0.00001f)
        {
            return Math.Abs(a - b) <= epsilon;
        }

        public static float LerpUnclamped(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Equal ends give 0.
        /// </summary>
        public static float InverseLerpUnclamped(float a, float b, float value)
        {
            // With a 2, b 6 and value 4 this gives (4 - 2) / (6 - 2) = 0.5; values outside the
            // ends give results below 0 or above 1.
            return (a == b) ? 0.0f : (value - a) / (b - a);
        }

        public static Vector4 Clamp01(Vector4 value)
        {
            return new Vector4(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y), Mathf.Clamp01(value.z), Mathf.Clamp01(value.w));
        }

        /// <summary>
        /// Component-wise product.
        /// </summary>
        public static Vector3 Multiply(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        public static Vector3 SetY(Vector3 value, float y)
        {
            value.y = y;
            return value;
        }
    }
}
