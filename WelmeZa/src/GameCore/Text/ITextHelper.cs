/*
 * Contract for producing display text from a string key, a TextType value or a format string, each
 * taking up to four optional TextVariable arguments.
 */
using Ixretec.SystemCore;

namespace WelmeZa.GameCore.Text
{
	public interface ITextHelper
	{
		/// <summary>
		/// QUICKTEXTVAR returns a TextVariable instead of a string, so its result can be passed as
		/// an argument to another call.
		/// </summary>
		string QUICKTEXT(string formatText, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null);
		TextVariable QUICKTEXTVAR(string formatText, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null);

		/// <summary>
		/// A call with only a key binds to this one-parameter form rather than the defaulted
		/// overload below, because C# prefers the candidate that needs no default arguments.
		/// </summary>
		string TEXT(string key);
		string TEXT(TextType type);
		string TEXT(string key, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null);
		string TEXT(TextType type, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null);
		StringBuilder TEXT(StringBuilder output, string key, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null);
		StringBuilder TEXT(StringBuilder output, TextType type, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null);

		/// <summary>
		/// TEXTVAR_TYPE also yields a TextVariable, so a looked-up text can nest inside another
		/// TEXT call.
		/// </summary>
		TextVariable TEXTVAR_TYPE(string textType, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null);
		TextVariable TEXTVAR_TYPE(TextType type, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null);
	}
}
