using Ixretec.SystemCore;
using System.Collections.Generic;

namespace WelmeZa.GameCore.Text
{
	/// <summary>
	/// Leaf node for literal text. Evaluate writes the text as it is.
	/// </summary>
	class TextNodeString : TextNode
	{
		string text;

		public TextNodeString(string text)
		{
			this.text = text;
		}

		/// <summary>
		/// Appends the other node's text to this one, so adjacent literals form a single node.
		/// </summary>
		public void Merge(TextNodeString other)
		{
			if (other != null)
				text += other.text;
		}

		public string Evaluate()
		{
			return text;
		}

		public void Evaluate(StringBuilder output, int index, List<TextVariable> arguments, ParsedInfoLanguage languageInfo)
		{
			output.Append(text);
		}
	}
}
