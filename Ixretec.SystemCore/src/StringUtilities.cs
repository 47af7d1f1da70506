using System.Collections.Generic;

namespace Ixretec.SystemCore
{
    public static class StringUtilities
    {
        /// <summary>
        /// StringBuilder.ToString inside a profile sample, so the allocation shows in the profiler.
        /// </summary>
        public static string ProfiledToString(this StringBuilder sb)
        {
            using (new UnityProfileScope("StringUtilities.ProfiledToString"))
            {
                return sb.ToString();
            }
        }

        /// <summary>
        /// The items joined with ", ": { 1, 2 } gives "1, 2".
        /// </summary>
        public static string ToStringIxretec<T>(this IEnumerable<T> values)
        {
            return string.Join(", ", values);
        }
    }
}
