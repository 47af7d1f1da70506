/*
 * Writes one of two branches depending on whether an argument is true. Add fills the true branch
 * while IsParsingTrueNode is true, which is its starting value, and fills the false branch once it
 * is set to false. Without a matching argument, the node writes itself back as
 * <true_key>...<false>...<end>, naming the position when there is no key.
 */
using Ixretec.SystemCore;
using System.Collections.Generic;
using System.Linq;

namespace WelmeZa.GameCore.Text
{
	class TextNodeTrueFalse : TextNodeContainer, TextNode
	{
		string key;
		int argument;
		public bool IsParsingTrueNode
		{
			get { return isParsingTrueNode; }
			set { isParsingTrueNode = value; } 
		}

		TextNodeList trueNode = new TextNodeList();
		TextNodeList falseNode = new TextNodeList();

		private bool isParsingTrueNode = true;

		public TextNodeTrueFalse(string key, int argument)
		{
			this.key = key;
			this.argument = argument;

			this.isParsingTrueNode = true;
		}

		public void Add(TextNode node)
		{
			if (isParsingTrueNode)
				trueNode.Add(node);
			else
				falseNode.Add(node);
		}

		public string Evaluate()
		{
			return string.Format("<true_{0}>{1}<false>{2}<end>", key ?? argument.ToStringCached(), trueNode.Evaluate(), falseNode.Evaluate());
		}

		public void Evaluate(StringBuilder output, int index, List<TextVariable> arguments, ParsedInfoLanguage languageInfo)
		{
			TextVariable argumentValue = TextNodeArgument.FindArgument(arguments, key, argument);
			if (argumentValue == null)
			{
				// This markup form evaluates both branches with the current arguments, so nested
				// nodes whose arguments are present are resolved even though this node is not.
				output.Append("<true_").Append(key ?? argument.ToStringCached()).Append(">");
				trueNode.Evaluate(output, index, arguments, languageInfo);
				output.Append("<false>");
				falseNode.Evaluate(output, index, arguments, languageInfo);
				output.Append("<end>");
				return;
			}

			if (argumentValue.IsTrue())
				trueNode.Evaluate(output, index, arguments, languageInfo);
			else
				falseNode.Evaluate(output, index, arguments, languageInfo);
		}
	}
}
