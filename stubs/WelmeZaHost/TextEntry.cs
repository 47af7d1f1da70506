// Stand-in for the game host's text entry (one language's text of a key in the localized text XML) and its language list.
namespace WelmeZa.GameCore.Text
{
	public class TextEntry
	{
		public string mzText;

		public TextEntry(string zText)
		{
			mzText = zText;
		}
	}
}

namespace WelmeZa.GameCore
{
	public enum LanguageType
	{
		NONE = -1,
		ENGLISH,
	}
}
