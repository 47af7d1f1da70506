/*
 * Applies upper, lower or sentence case to the text its child nodes produce, leaving angle-bracket
 * tags untouched. Both Evaluate overloads first append the children's output and then rewrite only
 * the characters from the starting length onward, so text already in the builder is preserved. The
 * parameterless form stores its result in evaluateCached on the first call and returns that string
 * on every later call.
 */
using Ixretec.SystemCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeZa.GameCore.Text
{
	class TextNodeCapitalization : TextNodeContainer, TextNode
	{
		public CapitalizationType CapitalizationType
		{
			get { return capitalizationType; }
		}

		private CapitalizationType capitalizationType = CapitalizationType.UPPERCASE;
		private TextNodeList nodeList = new TextNodeList();
		string evaluateCached = null;

		public TextNodeCapitalization(CapitalizationType capitalizationType)
		{
			this.capitalizationType = capitalizationType;
		}

		public void Add(TextNode node)
		{
			nodeList.Add(node);
		}

		public string Evaluate()
		{
			if (evaluateCached == null)
			{
				using (ReleasePool<StringBuilder>.AcquireScope scope = CollectionCache.GetStringBuilderScoped())
				{
					StringBuilder output = scope.Value;

					int startIndex = output.Length;
					output.Append(nodeList.Evaluate());
					DoCapitalization(output, startIndex);

					evaluateCached = output.ProfiledToString();
				}
			}
			return evaluateCached;
		}

		public void Evaluate(StringBuilder output, int index, List<TextVariable> arguments, ParsedInfoLanguage languageInfo)
		{
			int startIndex = output.Length;
			nodeList.Evaluate(output, index, arguments, languageInfo);
			DoCapitalization(output, startIndex);
		}

		/// <summary>
		/// Any CapitalizationType other than the three tested here leaves the text as it is.
		/// </summary>
		private void DoCapitalization(StringBuilder output, int startIndex)
		{
			// Inside each loop a '<' starts a tag and the next '>' ends it. Characters in between
			// and whitespace are skipped, so "<b>hi</b>" becomes "<b>HI</b>" under UPPERCASE.
			if (capitalizationType == CapitalizationType.UPPERCASE)
			{
				bool isParsingTag = false;
				for (int i = startIndex; i < output.Length; i++)
				{
					if (output[i] == '<')
						isParsingTag = true;
					else if (isParsingTag && output[i] == '>')
						isParsingTag = false;
					else if (!isParsingTag && !char.IsWhiteSpace(output[i]))
						output[i] = char.ToUpperInvariant(output[i]);
				}
			}
			else if (capitalizationType == CapitalizationType.LOWERCASE)
			{
				bool isParsingTag = false;
				for (int i = startIndex; i < output.Length; i++)
				{
					if (output[i] == '<')
						isParsingTag = true;
					else if (isParsingTag && output[i] == '>')
						isParsingTag = false;
					else if (!isParsingTag && !char.IsWhiteSpace(output[i]))
						output[i] = char.ToLowerInvariant(output[i]);
				}
			}
			else if (capitalizationType == CapitalizationType.SENTENCECASE)
			{
				// Only the first non-whitespace character outside a tag is uppercased before the
				// loop stops, so " <i>hello World" becomes " <i>Hello World" and the rest keeps
				// its case.
				bool isParsingTag = false;
				for (int i = startIndex; i < output.Length; i++)
				{
					if (output[i] == '<')
						isParsingTag = true;
					else if (isParsingTag && output[i] == '>')
						isParsingTag = false;
					else if (!isParsingTag && !char.IsWhiteSpace(output[i]))
					{
						output[i] = char.ToUpperInvariant(output[i]);
						break;
					}
				}
			}
		}
	}
}
