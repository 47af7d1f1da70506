/*
 * Turns values, format strings and text-type keys into TextVariable arguments, and renders quick
 * format strings into finished text. Every TextExtensions factory gets a variable from
 * TextVariable.Create and fills it with one Set overload; the text-type factories first fetch the
 * parsed entry from a TextManager. QUICKTEXTVAR parses raw format text once into a process-wide
 * cache, and QUICKTEXT renders that variable through the manager into a pooled StringBuilder.
 * TextHelper binds one TextManager and forwards each of its instance methods to that manager or to
 * TextExtensions. It also re-exposes the value factories as static members.
 */
using System.Collections.Generic;

using Ixretec.SystemCore;

using WelmeZa.GameCore.Text;

namespace WelmeZa.GameCore.Text
{
	/// <summary>
	/// Static helpers that wrap values in TextVariable instances for use as text arguments.
	/// </summary>
	public static class TextExtensions
	{
		/// <summary>
		/// Unlike QUICKTEXTVAR, this needs a non-null textManager, since the result is rendered
		/// through it.
		/// </summary>
		public static string QUICKTEXT(string formatText, TextManager textManager, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null)
		{
			// The builder comes from a shared pool instead of being created here. The format is
			// parsed, or taken from the cache, by QUICKTEXTVAR before the manager writes the
			// result into that builder.
			using (ReleasePool<StringBuilder>.AcquireScope scope = CollectionCache.GetStringBuilderScoped())
			{
				// The string is taken before the scope ends and the builder goes back to the pool.
				return textManager.TEXT(scope.Value, QUICKTEXTVAR(formatText, textManager, argument0, argument1, argument2, argument3)).ProfiledToString();
			}
		}

		/// <summary>
		/// Parsed format strings, keyed by the format text itself and kept for the lifetime of the
		/// process.
		/// </summary>
		static Dictionary<string, ParsedInfoText> quickTextCache = new Dictionary<string, ParsedInfoText>();

		/// <summary>
		/// Works from raw format text instead of a managed entry, so the string is both the cache
		/// key and the text that is parsed. textManager may be null here, and then the parse gets
		/// null globals. Entries are never removed, so formats built at run time, such as one that
		/// embeds a changing number, add one cache entry per distinct string.
		/// </summary>
		public static TextVariable QUICKTEXTVAR(string formatText, TextManager textManager, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null)
		{
			// A format is parsed only once. Later calls reuse that parse even with a different
			// text manager, so its globals come from the first caller.
			if (!quickTextCache.TryGetValue(formatText, out ParsedInfoText parsedInfoText))
				quickTextCache[formatText] = parsedInfoText = new ParsedInfoText(formatText, formatText, textManager?.TextEntryGlobals);
			// Only the parse is shared between calls. Each call gets its own variable from
			// TextVariable.Create, with that call's arguments attached.
			return TextVariable.Create().Set(parsedInfoText, argument0, argument1, argument2, argument3);
		}

		public static TextVariable TEXTVAR(int value)
		{
			return TextVariable.Create().Set(value);
		}

		public static TextVariable TEXTVAR(int value, NumberFormatOptions options)
		{
			return TextVariable.Create().Set(value, options);
		}

		public static TextVariable TEXTVAR(long value, NumberFormatOptions options)
		{
			return TextVariable.Create().Set(value, options);
		}

		/// <summary>
		/// minDecimals and maxDecimals are passed through with no check here, and Set alone decides
		/// how they bound the printed digits.
		/// </summary>
		public static TextVariable TEXTVAR(float value, int minDecimals, int maxDecimals, NumberFormatOptions options)
		{
			return TextVariable.Create().Set(value, minDecimals, maxDecimals, options);
		}

		public static TextVariable TEXTVAR(string value)
		{
			return TextVariable.Create().Set(value);
		}

		public static TextVariable TEXTVAR(string value, PluralType plural)
		{
			return TextVariable.Create().Set(value, plural);
		}

		public static TextVariable TEXTVAR(string value, TextGenderType gender)
		{
			return TextVariable.Create().Set(value, gender);
		}

		public static TextVariable TEXTVAR(string value, string metaData)
		{
			return TextVariable.Create().Set(value, metaData);
		}

		/// <summary>
		/// Carries only a gender, with empty text.
		/// </summary>
		public static TextVariable TEXTVAR(TextGenderType gender)
		{
			return TextVariable.Create().Set("", gender);
		}

		public static TextVariable TEXTVAR(bool value)
		{
			return TextVariable.Create().Set(value);
		}

		/// <summary>
		/// Here the string is a key into the manager's entries, not the format itself as in
		/// QUICKTEXTVAR. The manager is dereferenced at once, so a null textManager throws
		/// NullReferenceException.
		/// </summary>
		public static TextVariable TEXTVAR(string textType, TextManager textManager, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null)
		{
			ParsedInfoText parsedInfoText = textManager.GetParsedTextInfo(textType);
			return TextVariable.Create().Set(parsedInfoText, argument0, argument1, argument2, argument3);
		}

		/// <summary>
		/// Takes the arguments as a list for callers whose argument count is not fixed, and hands
		/// the list to Set unchanged.
		/// </summary>
		public static TextVariable TEXTVAR(string textType, TextManager textManager, List<TextVariable> arguments)
		{
			ParsedInfoText parsedInfoText = textManager.GetParsedTextInfo(textType);
			return TextVariable.Create().Set(parsedInfoText, arguments);
		}

		public static TextVariable TEXTVAR(TextType value, TextManager textManager, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null)
		{
			ParsedInfoText parsedInfoText = textManager.GetParsedTextInfo(value);
			return TextVariable.Create().Set(parsedInfoText, argument0, argument1, argument2, argument3);
		}

		public static TextVariable TEXTVAR(TextType value, TextManager textManager, List<TextVariable> arguments)
		{
			ParsedInfoText parsedInfoText = textManager.GetParsedTextInfo(value);
			return TextVariable.Create().Set(parsedInfoText, arguments);
		}

		/// <summary>
		/// Takes at most three arguments, one fewer than the other overloads.
		/// </summary>
		public static TextVariable TEXTVAR(ParsedInfoText value, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null)
		{
			return TextVariable.Create().Set(value, argument0, argument1, argument2);
		}

		public static TextVariable TEXTVAR(ParsedInfoText value, List<TextVariable> arguments)
		{
			return TextVariable.Create().Set(value, arguments);
		}
	}

	/// <summary>
	/// [NOT_SERIALIZED] Provides localized formatted text using user-supplied parameters
	/// </summary>
	public class TextHelper : ITextHelper
	{
		/// <summary>
		/// Only the constructor sets this, so a helper keeps the same manager for its whole life.
		/// </summary>
		public TextManager TextManager { get; private set; }

		public TextHelper(TextManager textManager)
		{
			// The manager is required because every member forwards to it.
			IxretecAssert.IsNotNull(textManager);
			TextManager = textManager;
		}

		#region Shortcuts

		/// <summary>
		/// These go through the process-wide cache in TextExtensions. A format first parsed through
		/// another helper, with another manager, keeps the globals from that first parse.
		/// </summary>
		public string QUICKTEXT(string formatText, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null)
		=> TextExtensions.QUICKTEXT(formatText, TextManager, argument0, argument1, argument2, argument3);

		public TextVariable QUICKTEXTVAR(string formatText, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null)
		=> TextExtensions.QUICKTEXTVAR(formatText, TextManager, argument0, argument1, argument2, argument3);

		public string TEXT(string key)
		=> TextManager.TEXT(key);

		public string TEXT(TextType type)
		=> TextManager.TEXT(type);
	
		public string TEXT(string key
			, TextVariable argument0 = null
			, TextVariable argument1 = null
			, TextVariable argument2 = null
			, TextVariable argument3 = null)
		=> TextManager.TEXT(key, argument0, argument1, argument2, argument3);

		public string TEXT(TextType type
			, TextVariable argument0 = null
			, TextVariable argument1 = null
			, TextVariable argument2 = null
			, TextVariable argument3 = null)
		=> TextManager.TEXT(type, argument0, argument1, argument2, argument3);

		/// <summary>
		/// Unlike the string overloads, these append into a builder the caller supplies and return
		/// whatever TextManager.TEXT returns.
		/// </summary>
		public StringBuilder TEXT(StringBuilder output, string key, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null)
		=> TextManager.TEXT(output, key, argument0, argument1, argument2, argument3);

		public StringBuilder TEXT(StringBuilder output, TextType type, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null)
		=> TextManager.TEXT(output, type, argument0, argument1, argument2, argument3);
	
		/// <summary>
		/// Mirrors the text-type TEXTVAR overloads but drops the manager parameter and uses the
		/// bound one instead. The separate name keeps these apart from the static value TEXTVAR
		/// members below.
		/// </summary>
		public TextVariable TEXTVAR_TYPE(string textType
			, TextVariable argument0 = null
			, TextVariable argument1 = null
			, TextVariable argument2 = null
			, TextVariable argument3 = null)
		=> TextExtensions.TEXTVAR(textType, TextManager, argument0, argument1, argument2, argument3);

		public TextVariable TEXTVAR_TYPE(TextType type
			, TextVariable argument0 = null
			, TextVariable argument1 = null
			, TextVariable argument2 = null
			, TextVariable argument3 = null)
		=> TextExtensions.TEXTVAR(type, TextManager, argument0, argument1, argument2, argument3);

		public TextVariable TEXTVAR_TYPE(string textType, List<TextVariable> arguments)
		=> TextExtensions.TEXTVAR(textType, TextManager, arguments);

		public TextVariable TEXTVAR_TYPE(TextType type, List<TextVariable> arguments)
		=> TextExtensions.TEXTVAR(type, TextManager, arguments);

		/// <summary>
		/// These static forwards need no TextManager and no helper instance, and build plain value
		/// arguments only.
		/// </summary>
		public static TextVariable TEXTVAR(int value) => TextExtensions.TEXTVAR(value);
		public static TextVariable TEXTVAR(int value, NumberFormatOptions options) => TextExtensions.TEXTVAR(value, options);
		public static TextVariable TEXTVAR(long value, NumberFormatOptions options) => TextExtensions.TEXTVAR(value, options);
		public static TextVariable TEXTVAR(float value, int minDecimals, int maxDecimals, NumberFormatOptions options) => TextExtensions.TEXTVAR(value, minDecimals, maxDecimals, options);
		public static TextVariable TEXTVAR(string value) => TextExtensions.TEXTVAR(value);
		public static TextVariable TEXTVAR(string value, PluralType plural) => TextExtensions.TEXTVAR(value, plural);
		public static TextVariable TEXTVAR(string value, TextGenderType gender) => TextExtensions.TEXTVAR(value, gender);
		public static TextVariable TEXTVAR(string value, string metaData) => TextExtensions.TEXTVAR(value, metaData);
		public static TextVariable TEXTVAR(TextGenderType gender) => TextExtensions.TEXTVAR(gender);
		public static TextVariable TEXTVAR(bool value) => TextExtensions.TEXTVAR(value);
		#endregion
	}
}
