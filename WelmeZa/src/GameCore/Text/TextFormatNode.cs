/*
 * Internal interfaces: a TextNode evaluates with an output builder, index, arguments and language
 * info, and containers also Add child nodes.
 */
using System.Collections.Generic;
using Ixretec.SystemCore;

namespace WelmeZa.GameCore.Text
{
    interface TextNode
	{
		void Evaluate(StringBuilder output, int index, List<TextVariable> arguments, ParsedInfoLanguage languageInfo);

		string Evaluate();
	}

	interface TextNodeContainer : TextNode
    {
		void Add(TextNode node);
    }
}
