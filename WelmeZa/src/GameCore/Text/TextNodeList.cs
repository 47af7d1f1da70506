/*
 * Holds an ordered sequence of child nodes and evaluates them one after another into the same
 * output, passing the same index, arguments and language info to each.
 */
using Ixretec.SystemCore;
using System.Collections.Generic;
using System.Linq;

namespace WelmeZa.GameCore.Text
{
	class TextNodeList : TextNodeContainer, TextNode
	{
		public int Count
		{
			get { return nodes.Count; }
		}

		List<TextNode> nodes = new List<TextNode>();

		public TextNodeList()
		{
		}

		/// <summary>
		/// Returns the only child when there is exactly one, so a caller can drop the wrapping
		/// list.
		/// </summary>
		public TextNode GetSimplestForm()
		{
			if (nodes.Count == 1)
				return nodes[0];
			return this;
		}

		public void Add(TextNode node)
		{
			// Adjacent string nodes are merged into the last one instead of being stored
			// separately. Adding two string nodes in a row to an empty list leaves Count at one.
			if (node is TextNodeString && nodes.Count > 0 && nodes[nodes.Count - 1] is TextNodeString)
			{
				TextNodeString nodeString = node as TextNodeString;
				TextNodeString thisString = nodes[nodes.Count - 1] as TextNodeString;
				thisString?.Merge(nodeString);
			}
			else
			{
				nodes.Add(node);
			}
		}

		public string Evaluate()
		{
			StringBuilder s = new StringBuilder();
			for (int i = 0; i < nodes.Count; i++)
				s.Append(nodes[i].Evaluate());
			return s.ToString();
		}

		public void Evaluate(StringBuilder output, int index, List<TextVariable> arguments, ParsedInfoLanguage languageInfo)
		{
			for (int i = 0; i < nodes.Count; i++)
				nodes[i].Evaluate(output, index, arguments, languageInfo);
		}
	}
}
