/*
 * One-method interface; OnLanguageChanged takes no arguments and returns nothing.
 */
namespace WelmeZa.GameCore.Text
{
	public interface ITextListener
	{
		void OnLanguageChanged();
	}
}
