/*
 * Chooses among text branches by asking a named predicate whether the argument's value passes each
 * branch's test. The constructor sets the first test and BeginElif adds further ones. Add appends
 * to the newest test's branch while IsParsingTrueNode is true, and to the else branch once it is
 * set to false. At evaluation, tests are tried in the order they were added and the first that
 * yields true is written; if none does, the else branch is written.
 */
using Ixretec.SystemCore;
using System.Collections.Generic;
using System.Linq;

namespace WelmeZa.GameCore.Text
{
	class TextNodePredicate : TextNodeContainer, TextNode
	{
		string predicateKey;
		string key;
		int argument;
		TextEntryGlobals textEntryGlobals;

		public bool IsParsingTrueNode
		{
			get { return isParsingTrueNode; }
			set { isParsingTrueNode = value; }
		}

		List<(string condition, TextNodeList results)> conditionTestsAndResults = new List<(string condition, TextNodeList results)>();
		TextNodeList defaultResultNode = new TextNodeList();

		private bool isParsingTrueNode = true;

		public TextNodePredicate(string predicateKey, string key, int argument, string test, TextEntryGlobals textEntryGlobals)
		{
			this.predicateKey = predicateKey;
			this.key = key;
			this.argument = argument;
			this.textEntryGlobals = textEntryGlobals;

			this.isParsingTrueNode = true;

			// The first test always exists, which is why the markup forms read index 0 without a
			// check.
			conditionTestsAndResults.Add((test, new TextNodeList()));
		}

		public void BeginElif(string test)
		{
			conditionTestsAndResults.Add((test, new TextNodeList()));
		}

		public void Add(TextNode node)
		{
			if (isParsingTrueNode)
				conditionTestsAndResults[conditionTestsAndResults.Count - 1].Item2.Add(node);
			else
				defaultResultNode.Add(node);
		}

		public string Evaluate()
		{
			using (ReleasePool<StringBuilder>.AcquireScope scope = CollectionCache.GetStringBuilderScoped())
			{
				StringBuilder result = scope.Value;

				// The markup names the predicate, the key or position and the first test in the
				// opening tag. It puts a <p=test> tag before each later branch and always ends
				// with an <else> section and <end>, even when the else branch is empty.
				result.Append("<p.").Append(predicateKey).Append(".").Append(key ?? argument.ToStringCached()).Append("=").Append(conditionTestsAndResults[0].Item1).Append(">");
				for (int i = 0; i < conditionTestsAndResults.Count; i++)
				{
					if (i > 0)
						result.Append("<p=").Append(conditionTestsAndResults[i].Item1).Append(">");

					result.Append(conditionTestsAndResults[i].Item2.Evaluate());
				}
				result.Append("<else>").Append(defaultResultNode.Evaluate()).Append("<end>");

				return result.ProfiledToString();
			}
		}

		public void Evaluate(StringBuilder output, int index, List<TextVariable> arguments, ParsedInfoLanguage languageInfo)
		{
			TextVariable argumentValue = TextNodeArgument.FindArgument(arguments, key, argument);
			if (argumentValue == null)
			{
				output.Append("<p.").Append(predicateKey).Append(".").Append(key ?? argument.ToStringCached()).Append("=").Append(conditionTestsAndResults[0].Item1).Append(">");
				for (int i = 0; i < conditionTestsAndResults.Count; i++)
				{
					if (i > 0)
						output.Append("<p=").Append(conditionTestsAndResults[i].Item1).Append(">");

					output.Append(conditionTestsAndResults[i].Item2.Evaluate());
				}
				output.Append("<else>").Append(defaultResultNode.Evaluate()).Append("<end>");
				return;
			}

			using (ReleasePool<StringBuilder>.AcquireScope scope = CollectionCache.GetStringBuilderScoped())
			{ 
				string rawResult = argumentValue.Evaluate(scope.Value, 0, languageInfo).ProfiledToString();
				bool found = false;
				for (int i = 0; i < conditionTestsAndResults.Count; i++)
				{
					// A test counts only when TryGetPredicateResult succeeds and reports true. A
					// failed lookup is treated like false, and the next test is tried.
					if (textEntryGlobals.TryGetPredicateResult(predicateKey, scope.Value.ProfiledToString(), conditionTestsAndResults[i].Item1, out bool value) && value)
					{
						conditionTestsAndResults[i].Item2.Evaluate(output, index, arguments, languageInfo);
						found = true;
						break;
					}
				}

				if (!found)
				{
					defaultResultNode.Evaluate(output, index, arguments, languageInfo);
				}
			}
		}
	}
}
