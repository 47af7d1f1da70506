/*
 * Bit flags for number formatting, combined with the | operator; the last two members are unions
 * of others.
 */
using System;
using Ixretec.SystemCore;

namespace WelmeZa.GameCore.Text
{
    [Flags]
    public enum NumberFormatOptions
    {
        NONE = 0,
        SHOW_CURRENCY = 1 << 1,
        SHOW_SIGN = 1 << 2,
        SHOW_THOUSAND = 1 << 3,
        SHOW_MILLION = 1 << 4,
        NO_DIGIT_GROUPING = 1 << 5,
        INVARIANT_DECIMAL = 1 << 6,
        /// <summary>
        /// Value 32 | 64 = 96, so a mask test needs both bits set.
        /// </summary>
        CULTURE_INVARIANT = NO_DIGIT_GROUPING | INVARIANT_DECIMAL,
        SHOW_SIGN_AND_CURRENCY = SHOW_SIGN | SHOW_CURRENCY,
    };
}
