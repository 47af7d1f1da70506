/*
 * Holds three optional lookup tables (string substitutions, parsed text entries per language, and
 * named predicates), set through write-only properties and read with Try-style methods that return
 * false on a missing table or key. Only the predicate table is created on demand.
 */
using System.Collections.Generic;

namespace WelmeZa.GameCore.Text
{
	//
	// TextEntryGlobals
	//
	// Define the global values used when a tag like [support.haveAlliedFarm#farm#f#l#advice] is encountered.
	//
	public class TextEntryGlobals
	{
		/// <summary>
		/// Gets the tag's input and a test value, and returns whether the test holds.
		/// </summary>
		public delegate bool TextPredicate (string input, string test);

		//
		// Properties
		//

		public Dictionary<string, string> Substitutions { set { substitutions = value; } }
		public Dictionary<string, ParsedInfoText> ParsedTextInfos { set { parsedTextInfos = value; } }
		public Dictionary<string, TextPredicate> Predicates { set { predicates = value; } }

		//
		// Methods
		//

		public bool TryGetSubstitution(string key, out string result)
		{
			if(substitutions != null && substitutions.TryGetValue(key, out result))
				return true;

			result = null;
			return false;
		}

		public bool TryGetTextEntry(string key, LanguageType language, out TextEntry result)
		{
			ParsedInfoText parsedInfoText;

			if(parsedTextInfos != null && parsedTextInfos.TryGetValue(key, out parsedInfoText))
			{
				// The language choice is left to GetEntry, and true is returned even if that gives
				// null.
				result = parsedInfoText.GetEntry(language);
				return true;
			}

			result = null;
			return false;
		}

		public void AddSubstitution(string key, string value)
		{
			// With no table set, the value is dropped; an existing key is overwritten.
			if (substitutions != null)
				substitutions[key] = value;
		}

		public void AddPredicate (string key, TextPredicate predicate)
		{
			if (predicates == null)
				predicates = new Dictionary<string, TextPredicate>();

			predicates[key] = predicate;
		}

		public void RemovePredicate (string key)
		{
			predicates?.Remove (key);
		}

		public bool TryGetPredicateResult (string key, string input, string test, out bool result)
		{
			TextPredicate predicate;

			if (predicates != null && predicates.TryGetValue (key, out predicate))
			{
				// A key stored with a null predicate still counts as found, giving true with
				// result false.
				if (predicate != null)
					result = predicate (input, test);
				else
					result = false;

				return true;
			}

			result = false;

			return false;
		}

		/// <summary>
		/// The setters keep the caller's dictionaries, so later additions change those same
		/// dictionaries.
		/// </summary>
		private Dictionary<string, string> substitutions;
		private Dictionary<string, ParsedInfoText> parsedTextInfos;
		private Dictionary<string, TextPredicate> predicates;
	}
}
