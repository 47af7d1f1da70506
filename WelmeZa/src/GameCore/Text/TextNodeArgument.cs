/*
 * Writes one placeholder's value into the output. The argument is found by key when a key is set,
 * otherwise by position, and is written in the requested form. When no argument is found, the
 * placeholder's source text is written unchanged.
 */
using Ixretec.SystemCore;
using System.Collections.Generic;
using System.Linq;

namespace WelmeZa.GameCore.Text
{
	class TextNodeArgument : TextNode
	{
		string key;
		int argument;
		int formIndex;
		string source;

		public TextNodeArgument(string key, int argument, int formIndex, string source)
		{
			this.key = key;
			this.argument = argument;
			this.formIndex = formIndex;
			this.source = source;
		}

		public string Evaluate()
		{
			return source;
		}

		public void Evaluate(StringBuilder output, int index, List<TextVariable> arguments, ParsedInfoLanguage languageInfo)
		{
			TextVariable argumentValue = FindArgument(arguments, key, argument);
			if (argumentValue == null)
			{
				output.Append(source);
				return;
			}

			// A formIndex of zero or more fixes the form; a negative one falls back to the
			// caller's index, so formIndex -1 with index 2 uses form 2.
			argumentValue.Evaluate(output, formIndex >= 0 ? formIndex : index, languageInfo);
		}

		public static TextVariable FindArgument(List<TextVariable> arguments, string key, int argument)
		{
			if (arguments == null)
			{
				return null;
			}
			// A key takes precedence over the position: the first non-null variable with an equal
			// Key wins, and if none matches the result is null.
			if (key != null)
			{
				foreach (TextVariable variable in arguments)
				{
					if (variable != null && variable.Key == key)
					{
						return variable;
					}
				}

				return null;
			}
			return arguments.GetOrDefault(argument);
		}
	}
}
