/*
 * Chooses a branch of text by the metadata string of an argument. While the node is being built,
 * NextCondition opens a branch for a lowercased metadata value and DefaultCondition switches to
 * the fallback branch. Add routes nodes to whichever branch is current and drops them before
 * either has been called. At evaluation, the argument's metadata is lowercased before it selects a
 * branch, so matching ignores case. Without an argument the node writes itself back as if_meta
 * markup, naming the key or position only on the first branch.
 */
using UnityEngine;
using Ixretec.SystemCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeZa.GameCore.Text
{
	class TextNodeMetaConditional : TextNodeContainer, TextNode
	{
		string key;
		int argument;

		public bool IsParsingMetaConditional
		{
			get { return !string.IsNullOrEmpty(currentMetaData); }
		}

		public bool IsParsingDefault
		{
			get { return parseDefault; }
		}

		Dictionary<string, TextNodeList> metaNodes = new Dictionary<string, TextNodeList>();
		string currentMetaData = "";
		TextNodeList defaultNode = new TextNodeList();

		private bool parseDefault = false;

		public TextNodeMetaConditional(string key, int argument)
		{
			this.key = key;
			this.argument = argument;
		}

		public bool NextCondition(string metaData)
		{
			metaData = metaData.ToLower();

			// A repeated metadata value is rejected with a warning and returns false, and the
			// current branch stays as it was.
			if (!metaNodes.ContainsKey(metaData))
			{
				metaNodes.Add(metaData, new TextNodeList());
				currentMetaData = metaData;
				return true;
			}
			else
				Debug.LogWarning("already used meta: " + metaData);

			return false;
		}

		public void DefaultCondition()
		{
			// Once set, parseDefault stays true, so every later Add goes to the default branch
			// even if NextCondition is called again.
			parseDefault = true;
			currentMetaData = "";
		}

		public void Add(TextNode node)
		{
			if (parseDefault)
			{
				defaultNode.Add(node);
			}
			else if (IsParsingMetaConditional)
			{
				metaNodes[currentMetaData].Add(node);
			}
		}

		public string Evaluate()
		{
			StringBuilder s = new StringBuilder();

			bool first = true;
			foreach (KeyValuePair<string, TextNodeList> pair in metaNodes)
			{
				s.Append("<if_meta");
				if (first)
				{
					// A null key writes the position number instead, so argument 2 gives
					// "<if_meta_2=...>".
					s.Append("_").Append(key ?? argument.ToStringCached());
					first = false;
				}
				s.Append("=").Append(pair.Key).Append(">");
				s.Append(pair.Value.Evaluate());
			}

			if (parseDefault)
			{
				s.Append("<default_meta>").Append(defaultNode.Evaluate());
			}

			s.Append("<end>");

			return s.ToString();
		}

		public void Evaluate(StringBuilder output, int index, List<TextVariable> arguments, ParsedInfoLanguage languageInfo)
		{
			TextVariable argumentValue = TextNodeArgument.FindArgument(arguments, key, argument);
			if (argumentValue == null)
			{
				bool first = true;
				foreach (KeyValuePair<string, TextNodeList> pair in metaNodes)
				{
					output.Append("<if_meta");
					if (first)
					{
						output.Append("_").Append(key ?? argument.ToStringCached());
						first = false;
					}
					output.Append("=").Append(pair.Key).Append(">");
					// Unlike the parameterless Evaluate, this markup form evaluates each branch
					// with the current arguments, so nested nodes that do find their arguments are
					// resolved inside it.
					pair.Value.Evaluate(output, index, arguments, languageInfo);
				}

				if (parseDefault)
				{
					output.Append("<default_meta>");
					defaultNode.Evaluate(output, index, arguments, languageInfo);
				}

				output.Append("<end>");
				return;
			}

			// A metadata value with no branch makes the dictionary indexer throw. The catch then
			// writes the default branch if one was declared, or nothing otherwise. Any other
			// exception from GetMetaData or the branch takes the same path.
			try
			{
				string metaData = argumentValue.GetMetaData(languageInfo);
				metaData = metaData.ToLower();
				metaNodes[metaData].Evaluate(output, index, arguments, languageInfo);
			}
			catch (Exception)
			{
				if (parseDefault)
				{
					defaultNode.Evaluate(output, index, arguments, languageInfo);
				}
			}
		}
	}
}
