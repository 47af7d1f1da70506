/*
 * Converts non-negative ints to Roman numerals by splitting the value into decimal digits and
 * looking each digit up in a per-place table, with thousands written as repeated M. The string
 * overload borrows a pooled StringBuilder, fills it through the StringBuilder overload and turns
 * it into a string, all inside profiling scopes.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Ixretec.SystemCore
{
	public static class RomanNumerals
	{

        static char m = 'M';
        /// <summary>
        /// Each table is indexed by one decimal digit 0 to 9; index 0 is empty so a zero digit adds
        /// nothing.
        /// </summary>
        static string[] c = new string[] { "", "C", "CC", "CCC", "CD", "D", "DC", "DCC", "DCCC", "CM" };
        static string[] x = new string[] { "", "X", "XX", "XXX", "XL", "L", "LX", "LXX", "LXXX", "XC" };
        static string[] i = new string[] { "", "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX" };

        public static string ToRomanNumeral(this int value)
        {
            // The result string is built before the using scope ends and hands the pooled builder
            // back.
            using (new UnityProfileScope("RomanNumerals.ToRomanNumeral (slow)", true))
            using (var scope = CollectionCache.GetStringBuilderScoped())
                return StringUtilities.ProfiledToString(ToRomanNumeral(value, scope.Value));
        }

        public static StringBuilder ToRomanNumeral(this int value, StringBuilder output)
        {
            using (new UnityProfileScope("RomanNumerals.ToRomanNumeral", true))
            {
                if (value < 0)
                    throw new ArgumentException("Negative roman numerals not defined");

                // For 1994: thousands 1, hundreds 9, tens 9, ones 4, giving M + CM + XC + IV =
                // MCMXCIV. There is no upper cap, so 5000 yields MMMMM.
                int thousands = value / 1000;
                int hundreds = (value % 1000) / 100;
                int tens = (value % 100) / 10;
                int ones = (value % 10) / 1;

                output.Append(m, thousands);
                output.Append(c[hundreds]);
                output.Append(x[tens]);
                output.Append(i[ones]);
                return output;
            }
        }

        /// <summary>
        /// Same conversion with the arguments swapped, so it can be chained off a StringBuilder.
        /// </summary>
        public static StringBuilder ToRomanNumeral(this StringBuilder output, int value) { return ToRomanNumeral(value, output); }
    }
}
