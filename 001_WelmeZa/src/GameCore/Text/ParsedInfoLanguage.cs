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
}
