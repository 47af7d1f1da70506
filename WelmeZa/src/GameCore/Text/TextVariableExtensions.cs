/*
 * Exposes each TextExtensions.TEXTVAR overload as an extension method with the same parameters.
 * Each one forwards the call and returns the resulting TextVariable as it is. Nothing is computed
 * here, so any change in how values are wrapped belongs in TextExtensions.
 */
using System.Collections.Generic;
using Ixretec.SystemCore;

namespace WelmeZa.GameCore.Text
{
	/// <summary>
	/// The TEXTVAR forms of TextExtensions as extension methods, so a value can be wrapped as
	/// value.TEXTVAR(). They stay apart from TextExtensions, whose methods callers also import
	/// with "using static" and call by name, which extension methods do not allow.
	/// </summary>
	public static class TextVariableExtensions
	{
		/// <summary>
		/// The receiver becomes the first argument of the matching TextExtensions overload, so
		/// 5.TEXTVAR() makes the same call as TextExtensions.TEXTVAR(5).
		/// </summary>
		public static TextVariable TEXTVAR(this int value) => TextExtensions.TEXTVAR(value);
		public static TextVariable TEXTVAR(this int value, NumberFormatOptions options) => TextExtensions.TEXTVAR(value, options);
		/// <summary>
		/// A long has only this overload, which takes options, so a long value needs
		/// NumberFormatOptions.NONE passed explicitly where an int does not.
		/// </summary>
		public static TextVariable TEXTVAR(this long value, NumberFormatOptions options) => TextExtensions.TEXTVAR(value, options);
		public static TextVariable TEXTVAR(this float value, int minDecimals, int maxDecimals, NumberFormatOptions options) => TextExtensions.TEXTVAR(value, minDecimals, maxDecimals, options);
		public static TextVariable TEXTVAR(this string value) => TextExtensions.TEXTVAR(value);
		public static TextVariable TEXTVAR(this string value, PluralType plural) => TextExtensions.TEXTVAR(value, plural);
		public static TextVariable TEXTVAR(this string value, TextGenderType gender) => TextExtensions.TEXTVAR(value, gender);
		public static TextVariable TEXTVAR(this string value, string metaData) => TextExtensions.TEXTVAR(value, metaData);
		public static TextVariable TEXTVAR(this TextGenderType gender) => TextExtensions.TEXTVAR(gender);
		/// <summary>
		/// TextVariable also converts implicitly from bool and from int, so those values can be
		/// passed where a TextVariable is expected without this call.
		/// </summary>
		public static TextVariable TEXTVAR(this bool value) => TextExtensions.TEXTVAR(value);
		/// <summary>
		/// Because a TextManager follows the receiver, overload resolution picks this form over the
		/// plain string overloads above. The string is then read as a text type rather than as the
		/// value itself, and null arguments are passed through unchanged.
		/// </summary>
		public static TextVariable TEXTVAR(this string textType, TextManager textManager, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null) => TextExtensions.TEXTVAR(textType, textManager, argument0, argument1, argument2, argument3);
		public static TextVariable TEXTVAR(this string textType, TextManager textManager, List<TextVariable> arguments) => TextExtensions.TEXTVAR(textType, textManager, arguments);
		/// <summary>
		/// These two mirror the string text-type forms for a TextType value, with the same argument
		/// defaults.
		/// </summary>
		public static TextVariable TEXTVAR(this TextType value, TextManager textManager, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null) => TextExtensions.TEXTVAR(value, textManager, argument0, argument1, argument2, argument3);
		public static TextVariable TEXTVAR(this TextType value, TextManager textManager, List<TextVariable> arguments) => TextExtensions.TEXTVAR(value, textManager, arguments);
	}
}
