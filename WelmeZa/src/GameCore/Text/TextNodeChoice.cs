/*
 * Picks one of several text options by a numbered argument. Options are built in order:
 * BeginNextOption opens a new list and Add appends to the newest one, so BeginNextOption must come
 * before the first Add. Without a matching argument, the node writes itself back as choice markup,
 * with options separated by <or> and closed by <end>.
 */
using Ixretec.SystemCore;
using System.Collections.Generic;
using System.Linq;

namespace WelmeZa.GameCore.Text
{
	class TextNodeChoice : TextNodeContainer, TextNode
	{
		string key;
		List<TextNodeList> choiceNodes = new List<TextNodeList>();
		
		public TextNodeChoice(string key)
		{
			this.key = key;
		}

		public void BeginNextOption()
		{
			choiceNodes.Add(new TextNodeList());
		}

		public void Add(TextNode node)
		{
			choiceNodes[choiceNodes.Count - 1].Add(node);
		}

		public string Evaluate()
		{
			using (ReleasePool<StringBuilder>.AcquireScope scope = CollectionCache.GetStringBuilderScoped())
			{
				StringBuilder result = scope.Value;

				result.Append("<choice_").Append(key).Append(">");
				for (int i = 0; i < choiceNodes.Count; i++)
				{
					if (i > 0)
					{
						result.Append("<or>");
					}
					result.Append(choiceNodes[i].Evaluate());
				}
				result.Append("<end>");

				return result.ProfiledToString();
			}
		}

		public void Evaluate(StringBuilder output, int index, List<TextVariable> arguments, ParsedInfoLanguage languageInfo)
		{
			// The position passed is -1, so the key is what identifies the argument for this node.
			TextVariable argumentValue = TextNodeArgument.FindArgument(arguments, key, -1);
			if (argumentValue == null)
			{
				output.Append("<choice_").Append(key).Append(">");
				for (int i = 0; i < choiceNodes.Count; i++)
				{
					if (i > 0)
						output.Append("<or>");
					output.Append(choiceNodes[i].Evaluate());
				}
				output.Append("<end>");
				return;
			}

			using (ReleasePool<StringBuilder>.AcquireScope scope = CollectionCache.GetStringBuilderScoped())
			{
				string rawResult = argumentValue.Evaluate(scope.Value, 0, languageInfo).ProfiledToString();
				// The argument's text must parse as an integer inside the option range. With three
				// options, "1" writes the second option, while "5" or non-numeric text writes
				// nothing.
				if (int.TryParse(rawResult, out int choiceIndex) && choiceIndex >= 0 && choiceIndex < choiceNodes.Count)
				{
					choiceNodes[choiceIndex].Evaluate(output, index, arguments, languageInfo);
				}
			}
		}
	}
}
