using System;
using System.Collections.Generic;
using Ixretec.SystemCore;

namespace WelmeZa.GameCore.Text
{
	/// <summary>
	/// A text entry parsed once into nodes and evaluated with arguments many times. Forms of the
	/// entry (such as singular and plural) are separated by '~'; the evaluation index picks one,
	/// and an index past the last form uses the last.
	///
	/// Markup: {0} or {KEY} is an argument, {0,1} an argument in form 1;
	/// &lt;true_0&gt;...&lt;false&gt;...&lt;end&gt;, &lt;choice_KEY&gt;...&lt;or&gt;...&lt;end&gt;,
	/// &lt;random_0&gt;...&lt;or&gt;...&lt;end&gt;,
	/// &lt;if_meta_0=a&gt;...&lt;if_meta=b&gt;...&lt;default_meta&gt;...&lt;end&gt;,
	/// &lt;p.predicate.0=test&gt;...&lt;p=test&gt;...&lt;else&gt;...&lt;end&gt; and
	/// &lt;uppercase&gt;, &lt;lowercase&gt; or &lt;sentencecase&gt;...&lt;end&gt;. Any other tag
	/// or brace is kept as literal text, with the arguments inside it filled.
	/// </summary>
	public class ParsedInfoText
	{
		private string mzType;
		private string mzText;
		private List<TextNodeList> maForms = new List<TextNodeList>();
		private Dictionary<LanguageType, TextEntry> mapEntries = new Dictionary<LanguageType, TextEntry>();

		public ParsedInfoText(string zType, string zText, TextEntryGlobals textEntryGlobals)
		{
			mzType = zType;
			mzText = zText ?? "";

			foreach (string zForm in mzText.Split('~'))
			{
				maForms.Add(Parse(zForm, textEntryGlobals));
			}
		}

		/// <summary>
		/// The host's entry of this text for one language, or null when it has none.
		/// </summary>
		public virtual TextEntry GetEntry(LanguageType eLanguage)
		{
			return mapEntries.TryGetValue(eLanguage, out TextEntry entry) ? entry : null;
		}

		public virtual void SetEntry(LanguageType eLanguage, TextEntry entry)
		{
			mapEntries[eLanguage] = entry;
		}

		public void Evaluate(StringBuilder output, int index, List<TextVariable> arguments, ParsedInfoLanguage languageInfo)
		{
			int iForm = Math.Max(0, Math.Min(index, maForms.Count - 1));
			maForms[iForm].Evaluate(output, index, arguments, languageInfo);
		}

		public override string ToString()
		{
			return mzText;
		}

		/// <summary>
		/// Splits "0" into argument 0 with no key, and any other name into that key with argument -1.
		/// </summary>
		private static void ParseKey(string zKey, out string key, out int argument)
		{
			if (int.TryParse(zKey, out argument) && argument >= 0)
			{
				key = null;
			}
			else
			{
				key = zKey;
				argument = -1;
			}
		}

		private static bool IsKeyChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_' || c == '-';
		}

		private static TextNodeList Parse(string zText, TextEntryGlobals textEntryGlobals)
		{
			TextNodeList root = new TextNodeList();
			// Open tags, innermost last. Nodes go into the innermost one, or into root.
			List<TextNodeContainer> stack = new List<TextNodeContainer>();

			int iPos = 0;
			while (iPos < zText.Length)
			{
				TextNodeContainer top = (stack.Count > 0) ? stack[stack.Count - 1] : root;
				char c = zText[iPos];
				int iClose = (c == '{') ? zText.IndexOf('}', iPos) : (c == '<') ? zText.IndexOf('>', iPos) : -1;

				if (iClose < 0)
				{
					// Literal text runs up to the next brace or tag.
					int iNext = zText.IndexOfAny(new[] { '{', '<' }, iPos + 1);
					if (iNext < 0)
						iNext = zText.Length;
					top.Add(new TextNodeString(zText.Substring(iPos, iNext - iPos)));
					iPos = iNext;
					continue;
				}

				string zSource = zText.Substring(iPos, iClose - iPos + 1);
				string zInner = zSource.Substring(1, zSource.Length - 2);

				bool bParsed;
				if (c == '{')
				{
					TextNode argumentNode = ParseArgument(zInner, zSource);
					bParsed = (argumentNode != null);
					if (bParsed)
						top.Add(argumentNode);
				}
				else
				{
					bParsed = ParseTag(zInner, top, stack, textEntryGlobals);
				}

				if (bParsed)
				{
					iPos = iClose + 1;
				}
				else
				{
					// Any other tag, such as <link="{0}">, stays literal text, but the arguments
					// inside it are still filled.
					top.Add(new TextNodeString(c.ToString()));
					iPos++;
				}
			}

			return root;
		}

		/// <summary>
		/// "0", "KEY", "0,1" or "KEY,1". Returns null for anything else, which stays literal text.
		/// </summary>
		private static TextNode ParseArgument(string zInner, string zSource)
		{
			string zKey = zInner;
			int formIndex = -1;

			int iComma = zInner.IndexOf(',');
			if (iComma >= 0)
			{
				zKey = zInner.Substring(0, iComma);
				if (!int.TryParse(zInner.Substring(iComma + 1), out formIndex) || formIndex < 0)
					return null;
			}

			if (!IsKey(zKey))
				return null;

			ParseKey(zKey, out string key, out int argument);
			return new TextNodeArgument(key, argument, formIndex, zSource);
		}

		/// <summary>
		/// Opens, continues or closes a conditional tag. Returns false when the tag is not one of
		/// them, or does not fit the open tag, so it stays literal text.
		/// </summary>
		private static bool ParseTag(string zTag, TextNodeContainer top, List<TextNodeContainer> stack, TextEntryGlobals textEntryGlobals)
		{
			string key;
			int argument;

			switch (zTag)
			{
				case "end":
					if (stack.Count == 0)
						return false;
					stack.RemoveAt(stack.Count - 1);
					return true;

				case "or":
					if (top is TextNodeChoice choice)
						choice.BeginNextOption();
					else if (top is TextNodeRandom random)
						random.BeginNextOption();
					else
						return false;
					return true;

				case "false":
					if (!(top is TextNodeTrueFalse trueFalse))
						return false;
					trueFalse.IsParsingTrueNode = false;
					return true;

				case "else":
					if (!(top is TextNodePredicate predicate))
						return false;
					predicate.IsParsingTrueNode = false;
					return true;

				case "default_meta":
					if (!(top is TextNodeMetaConditional meta))
						return false;
					meta.DefaultCondition();
					return true;

				case "uppercase":
					return Open(new TextNodeCapitalization(CapitalizationType.UPPERCASE), top, stack);

				case "lowercase":
					return Open(new TextNodeCapitalization(CapitalizationType.LOWERCASE), top, stack);

				case "sentencecase":
					return Open(new TextNodeCapitalization(CapitalizationType.SENTENCECASE), top, stack);
			}

			if (zTag.StartsWith("if_meta=", StringComparison.Ordinal))
			{
				if (!(top is TextNodeMetaConditional meta))
					return false;
				meta.NextCondition(zTag.Substring("if_meta=".Length));
				return true;
			}

			if (zTag.StartsWith("p=", StringComparison.Ordinal))
			{
				if (!(top is TextNodePredicate predicate))
					return false;
				predicate.BeginElif(zTag.Substring("p=".Length));
				return true;
			}

			if (zTag.StartsWith("true_", StringComparison.Ordinal) && IsKey(zTag.Substring("true_".Length)))
			{
				ParseKey(zTag.Substring("true_".Length), out key, out argument);
				return Open(new TextNodeTrueFalse(key, argument), top, stack);
			}

			if (zTag.StartsWith("choice_", StringComparison.Ordinal) && IsKey(zTag.Substring("choice_".Length)))
			{
				TextNodeChoice choice = new TextNodeChoice(zTag.Substring("choice_".Length));
				choice.BeginNextOption();
				return Open(choice, top, stack);
			}

			if (zTag.StartsWith("random_", StringComparison.Ordinal) && IsKey(zTag.Substring("random_".Length)))
			{
				ParseKey(zTag.Substring("random_".Length), out key, out argument);
				TextNodeRandom random = new TextNodeRandom(key, argument);
				random.BeginNextOption();
				return Open(random, top, stack);
			}

			int iEquals = zTag.IndexOf('=');

			if (zTag.StartsWith("if_meta_", StringComparison.Ordinal) && iEquals > 0)
			{
				string zKey = zTag.Substring("if_meta_".Length, iEquals - "if_meta_".Length);
				if (!IsKey(zKey))
					return false;
				ParseKey(zKey, out key, out argument);
				TextNodeMetaConditional meta = new TextNodeMetaConditional(key, argument);
				meta.NextCondition(zTag.Substring(iEquals + 1));
				return Open(meta, top, stack);
			}

			if (zTag.StartsWith("p.", StringComparison.Ordinal) && iEquals > 0)
			{
				// The argument is the part after the last '.', so a predicate name may hold dots.
				string zName = zTag.Substring("p.".Length, iEquals - "p.".Length);
				int iDot = zName.LastIndexOf('.');
				if (iDot <= 0 || !IsKey(zName.Substring(iDot + 1)))
					return false;
				ParseKey(zName.Substring(iDot + 1), out key, out argument);
				return Open(new TextNodePredicate(zName.Substring(0, iDot), key, argument, zTag.Substring(iEquals + 1), textEntryGlobals), top, stack);
			}

			return false;
		}

		private static bool IsKey(string zKey)
		{
			if (zKey.Length == 0)
				return false;
			foreach (char k in zKey)
			{
				if (!IsKeyChar(k))
					return false;
			}
			return true;
		}

		private static bool Open(TextNodeContainer node, TextNodeContainer top, List<TextNodeContainer> stack)
		{
			top.Add(node);
			stack.Add(node);
			return true;
		}
	}
}
