/*
 * Picks one of several text options pseudo-randomly, reseeding from the argument's text on every
 * evaluation rather than carrying state over from earlier calls. Options are built in order:
 * BeginNextOption opens a list and Add fills the newest one. Without an argument, the node writes
 * itself back as random markup with options separated by <or>.
 */
using Ixretec.SystemCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeZa.GameCore.Text
{
	class TextNodeRandom : TextNodeContainer, TextNode
	{
		string key;
		int argument;
		List<TextNodeList> choiceNodes = new List<TextNodeList>();
		Ixretec.SystemCore.Random random;

		public TextNodeRandom(string key, int argument)
		{
			this.key = key;
			this.argument = argument;
			// SetSeed replaces this seed before every draw, so this value never affects which
			// option is chosen.
			this.random = new Ixretec.SystemCore.Random(0);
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

				result.Append("<random_").Append(key).Append(">");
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
			TextVariable argumentValue = TextNodeArgument.FindArgument(arguments, key, argument);
			if (argumentValue == null)
			{
				// Unlike most other conditional nodes, this markup writes the key alone, with no
				// position fallback, and writes the options' markup form rather than text
				// evaluated with the current arguments.
				output.Append("<random_").Append(key).Append(">");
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
				// Numeric text is used as the seed itself, so "42" seeds 42. Any other text seeds
				// with a hash of its characters that is the same on every run.
				if (!ulong.TryParse(rawResult, out ulong value))
				{
					HashCombiner hash = HashCombiner.Default;
					foreach (char c in rawResult)
						hash = hash.Add(c);
					value = (ulong)hash.GetHashCode();
				}
				random.SetSeed(value);
				int randomValue = random.Next(choiceNodes.Count);
				choiceNodes[randomValue].Evaluate(output, index, arguments, languageInfo);
			}
		}
	}
}
