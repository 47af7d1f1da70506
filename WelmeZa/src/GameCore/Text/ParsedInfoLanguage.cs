using System;
using Ixretec.SystemCore;

namespace WelmeZa.GameCore.Text
{
	/// <summary>
	/// Plural categories; PLURAL2 is a second plural form beyond the basic singular/plural pair.
	/// </summary>
	public enum PluralType
	{
		SINGULAR,
		PLURAL,
		PLURAL2,
	};

	public enum TextGenderType
	{
		NONE,
		FEMALE,
		MALE,
	};

	/// <summary>
	/// The rules of one display language that text evaluation needs: the number separators, the
	/// currency sign and which plural form a count takes.
	/// </summary>
	public class ParsedInfoLanguage
	{
		public string mzDecimalSeparator = ".";
		public string mzGroupSeparator = ",";
		public string mzCurrency = "";
		/// <summary>
		/// Languages with a second plural form use PLURAL2 for counts ending in 2 to 4 (but not 12
		/// to 14).
		/// </summary>
		public bool mbPlural2 = false;

		public ParsedInfoLanguage()
		{
		}

		public ParsedInfoLanguage(string zDecimalSeparator, string zGroupSeparator, string zCurrency = "", bool bPlural2 = false)
		{
			mzDecimalSeparator = zDecimalSeparator;
			mzGroupSeparator = zGroupSeparator;
			mzCurrency = zCurrency;
			mbPlural2 = bPlural2;
		}

		public virtual PluralType getPluralType(long iCount)
		{
			long iAbs = Math.Abs(iCount);

			if (iAbs == 1)
			{
				return PluralType.SINGULAR;
			}
			if (mbPlural2 && (iAbs % 10) >= 2 && (iAbs % 10) <= 4 && ((iAbs % 100) < 12 || (iAbs % 100) > 14))
			{
				return PluralType.PLURAL2;
			}
			return PluralType.PLURAL;
		}
	}
}
