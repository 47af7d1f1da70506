using System;
using System.Collections.Generic;
using System.Globalization;
using Ixretec.SystemCore;

namespace WelmeZa.GameCore.Text
{
	/// <summary>
	/// One value that text is built from: a number, a string, a flag, or a parsed text entry with
	/// its own arguments. Nothing is rendered until Evaluate, so a variable can be nested as an
	/// argument of another. A key lets markup such as {LIST} find the variable by name.
	/// </summary>
	public class TextVariable
	{
		private enum ValueType
		{
			NONE,
			INT,
			FLOAT,
			STRING,
			BOOL,
			TEXT,
		}

		private ValueType meType = ValueType.NONE;
		private long miValue = 0;
		private float mfValue = 0;
		private int miMinDecimals = 0;
		private int miMaxDecimals = 0;
		private NumberFormatOptions meOptions = NumberFormatOptions.NONE;
		private string mzValue = null;
		private bool mbValue = false;
		private PluralType? mePlural = null;
		private TextGenderType meGender = TextGenderType.NONE;
		private string mzMetaData = null;
		private ParsedInfoText mpText = null;
		private List<TextVariable> maArguments = null;

		public string Key { get; private set; }

		private TextVariable()
		{
		}

		public static TextVariable Create()
		{
			return new TextVariable();
		}

		public static implicit operator TextVariable(bool value)
		{
			return Create().Set(value);
		}

		public static implicit operator TextVariable(int value)
		{
			return Create().Set(value);
		}

		public TextVariable Set(int value)
		{
			return Set((long)value, NumberFormatOptions.NONE);
		}

		public TextVariable Set(int value, NumberFormatOptions options)
		{
			return Set((long)value, options);
		}

		public TextVariable Set(long value, NumberFormatOptions options)
		{
			meType = ValueType.INT;
			miValue = value;
			meOptions = options;
			return this;
		}

		public TextVariable Set(float value, int minDecimals, int maxDecimals, NumberFormatOptions options)
		{
			meType = ValueType.FLOAT;
			mfValue = value;
			miMinDecimals = minDecimals;
			miMaxDecimals = Math.Max(minDecimals, maxDecimals);
			meOptions = options;
			return this;
		}

		public TextVariable Set(string value)
		{
			meType = ValueType.STRING;
			mzValue = value ?? "";
			return this;
		}

		public TextVariable Set(string value, PluralType plural)
		{
			Set(value);
			mePlural = plural;
			return this;
		}

		public TextVariable Set(string value, TextGenderType gender)
		{
			Set(value);
			meGender = gender;
			return this;
		}

		public TextVariable Set(string value, string metaData)
		{
			Set(value);
			mzMetaData = metaData;
			return this;
		}

		public TextVariable Set(bool value)
		{
			meType = ValueType.BOOL;
			mbValue = value;
			return this;
		}

		public TextVariable Set(ParsedInfoText value, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null)
		{
			meType = ValueType.TEXT;
			mpText = value;
			maArguments = new List<TextVariable>();
			// Trailing null arguments are left out; a null between two arguments keeps its position.
			TextVariable[] aArguments = { argument0, argument1, argument2, argument3 };
			int iCount = aArguments.Length;
			while (iCount > 0 && aArguments[iCount - 1] == null)
			{
				iCount--;
			}
			for (int i = 0; i < iCount; i++)
			{
				maArguments.Add(aArguments[i]);
			}
			return this;
		}

		public TextVariable Set(ParsedInfoText value, List<TextVariable> arguments)
		{
			meType = ValueType.TEXT;
			mpText = value;
			maArguments = (arguments != null) ? new List<TextVariable>(arguments) : new List<TextVariable>();
			return this;
		}

		/// <summary>
		/// Adds a keyed argument to this variable and returns this variable, so calls can be
		/// chained. The value itself is not changed: a keyed copy of it is added.
		/// </summary>
		public TextVariable AddArgumentWithKey(TextVariable value, string key)
		{
			TextVariable pKeyed = (value != null) ? value.Copy() : Create().Set("");
			pKeyed.Key = key;

			if (maArguments == null)
			{
				maArguments = new List<TextVariable>();
			}
			maArguments.Add(pKeyed);
			return this;
		}

		public TextVariable AddArgumentWithKey(int value, string key)
		{
			return AddArgumentWithKey(Create().Set(value), key);
		}

		private TextVariable Copy()
		{
			TextVariable pCopy = (TextVariable)MemberwiseClone();
			if (maArguments != null)
			{
				pCopy.maArguments = new List<TextVariable>(maArguments);
			}
			return pCopy;
		}

		public bool IsNullOrEmpty()
		{
			switch (meType)
			{
				case ValueType.NONE:
					return true;

				case ValueType.STRING:
					return string.IsNullOrEmpty(mzValue);

				case ValueType.TEXT:
					return mpText == null;

				default:
					return false;
			}
		}

		/// <summary>
		/// The value of a true/false tag: a flag is itself, a number is true unless zero, a string
		/// unless empty, and a text entry is always true.
		/// </summary>
		public bool IsTrue()
		{
			switch (meType)
			{
				case ValueType.BOOL:
					return mbValue;

				case ValueType.INT:
					return miValue != 0;

				case ValueType.FLOAT:
					return mfValue != 0;

				case ValueType.STRING:
					return !string.IsNullOrEmpty(mzValue);

				case ValueType.TEXT:
					return mpText != null;

				default:
					return false;
			}
		}

		/// <summary>
		/// The value that &lt;if_meta&gt; tags test: the metadata given to a string, else its
		/// gender or plural, and for a number the plural form that the language gives its count,
		/// such as "singular" for 1. Lower case; empty when there is none.
		/// </summary>
		public string GetMetaData(ParsedInfoLanguage languageInfo)
		{
			if (mzMetaData != null)
			{
				return mzMetaData;
			}
			if (meGender != TextGenderType.NONE)
			{
				return meGender.ToString().ToLower();
			}
			if (mePlural != null)
			{
				return mePlural.Value.ToString().ToLower();
			}

			ParsedInfoLanguage pLanguage = languageInfo ?? new ParsedInfoLanguage();
			switch (meType)
			{
				case ValueType.INT:
					return pLanguage.getPluralType(miValue).ToString().ToLower();

				case ValueType.FLOAT:
					return ((mfValue == 1 || mfValue == -1) ? PluralType.SINGULAR : pLanguage.getPluralType(2)).ToString().ToLower();

				default:
					return "";
			}
		}

		/// <summary>
		/// Writes the value into output and returns output. The index selects the form of a text
		/// entry (for example 1 for a plural form) and is handed on to its arguments.
		/// </summary>
		public StringBuilder Evaluate(StringBuilder output, int index, ParsedInfoLanguage languageInfo)
		{
			switch (meType)
			{
				case ValueType.INT:
					AppendNumber(output, miValue, 0, 0, meOptions, languageInfo);
					break;

				case ValueType.FLOAT:
					AppendNumber(output, mfValue, miMinDecimals, miMaxDecimals, meOptions, languageInfo);
					break;

				case ValueType.STRING:
					output.Append(mzValue);
					break;

				case ValueType.TEXT:
					if (mpText != null)
					{
						mpText.Evaluate(output, index, maArguments, languageInfo);
					}
					break;

				default:
					// Flags only steer true/false tags and write nothing.
					break;
			}

			return output;
		}

		public string ToString(TextManager textManager)
		{
			using (ReleasePool<StringBuilder>.AcquireScope scope = CollectionCache.GetStringBuilderScoped())
			{
				return textManager.TEXT(scope.Value, this).ProfiledToString();
			}
		}

		/// <summary>
		/// SHOW_MILLION and SHOW_THOUSAND shorten large values with an "M" or "K" suffix, SHOW_SIGN
		/// adds "+" to positive values and SHOW_CURRENCY puts the language's currency sign before
		/// the digits. The language's separators are used unless the invariant options ask for
		/// none or for ".".
		/// </summary>
		private static void AppendNumber(StringBuilder output, double value, int minDecimals, int maxDecimals, NumberFormatOptions options, ParsedInfoLanguage languageInfo)
		{
			string zSuffix = "";
			if ((options & NumberFormatOptions.SHOW_MILLION) != 0 && Math.Abs(value) >= 1000000)
			{
				value /= 1000000;
				zSuffix = "M";
				maxDecimals = Math.Max(maxDecimals, 1);
			}
			else if ((options & NumberFormatOptions.SHOW_THOUSAND) != 0 && Math.Abs(value) >= 1000)
			{
				value /= 1000;
				zSuffix = "K";
				maxDecimals = Math.Max(maxDecimals, 1);
			}

			value = Math.Round(value, maxDecimals, MidpointRounding.AwayFromZero);

			if (value < 0)
			{
				output.Append('-');
			}
			else if ((options & NumberFormatOptions.SHOW_SIGN) != 0 && value > 0)
			{
				output.Append('+');
			}

			if ((options & NumberFormatOptions.SHOW_CURRENCY) != 0 && languageInfo != null)
			{
				output.Append(languageInfo.mzCurrency);
			}

			string zFormat = "#,0";
			if (maxDecimals > 0)
			{
				zFormat += "." + new string('0', minDecimals) + new string('#', maxDecimals - minDecimals);
			}
			string zDigits = Math.Abs(value).ToString(zFormat, CultureInfo.InvariantCulture);

			string zGroup = ((options & NumberFormatOptions.NO_DIGIT_GROUPING) != 0) ? "" : (languageInfo?.mzGroupSeparator ?? ",");
			string zDecimal = ((options & NumberFormatOptions.INVARIANT_DECIMAL) != 0) ? "." : (languageInfo?.mzDecimalSeparator ?? ".");
			for (int i = 0; i < zDigits.Length; i++)
			{
				char c = zDigits[i];
				if (c == ',')
					output.Append(zGroup);
				else if (c == '.')
					output.Append(zDecimal);
				else
					output.Append(c);
			}

			output.Append(zSuffix);
		}
	}
}
