// Stand-in for the game host's text registry (the localized text XML): texts by key, parsed once and evaluated with arguments in the current language.
using System.Collections.Generic;
using Ixretec.SystemCore;

namespace WelmeZa.GameCore.Text
{
	public class TextManager
	{
		protected Infos mInfos;
		protected LanguageType meLanguage;
		protected Game mpGame;
		protected Dictionary<string, ParsedInfoText> mapParsedTexts = new Dictionary<string, ParsedInfoText>();

		public TextEntryGlobals TextEntryGlobals { get; private set; } = new TextEntryGlobals();
		public ParsedInfoLanguage CurrentLanguageInfo { get; set; } = new ParsedInfoLanguage();

		public TextManager(Infos pInfos, LanguageType eLanguage)
		{
			mInfos = pInfos;
			meLanguage = eLanguage;
			TextEntryGlobals.ParsedTextInfos = mapParsedTexts;
		}

		/// <summary>
		/// The host adds each text of the current language under its key.
		/// </summary>
		public virtual void AddText(string zKey, string zText)
		{
			ParsedInfoText pText = new ParsedInfoText(zKey, zText, TextEntryGlobals);
			pText.SetEntry(meLanguage, new TextEntry(zText));
			mapParsedTexts[zKey] = pText;
		}

		public virtual void InitGame(Game pGame)
		{
			mpGame = pGame;
		}

		public virtual void RemovePredicate(string zKey)
		{
			TextEntryGlobals.RemovePredicate(zKey);
		}

		/// <summary>
		/// A key with no text shows as the key itself.
		/// </summary>
		public virtual ParsedInfoText GetParsedTextInfo(string zKey)
		{
			zKey = zKey ?? "";
			if (!mapParsedTexts.TryGetValue(zKey, out ParsedInfoText pText))
			{
				pText = new ParsedInfoText(zKey, zKey, TextEntryGlobals);
				mapParsedTexts[zKey] = pText;
			}
			return pText;
		}

		public virtual ParsedInfoText GetParsedTextInfo(TextType eType)
		{
			return GetParsedTextInfo((eType == TextType.NONE) ? "" : mInfos.maTexts[(int)eType].mzType);
		}

		public virtual StringBuilder TEXT(StringBuilder output, TextVariable variable)
		{
			return variable.Evaluate(output, 0, CurrentLanguageInfo);
		}

		public virtual StringBuilder TEXT(StringBuilder output, string key, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null)
		{
			return TEXT(output, TextExtensions.TEXTVAR(key, this, argument0, argument1, argument2, argument3));
		}

		public virtual StringBuilder TEXT(StringBuilder output, TextType type, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null)
		{
			return TEXT(output, TextExtensions.TEXTVAR(type, this, argument0, argument1, argument2, argument3));
		}

		public virtual string TEXT(string key, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null)
		{
			using (ReleasePool<StringBuilder>.AcquireScope scope = CollectionCache.GetStringBuilderScoped())
			{
				return TEXT(scope.Value, key, argument0, argument1, argument2, argument3).ProfiledToString();
			}
		}

		public virtual string TEXT(TextType type, TextVariable argument0 = null, TextVariable argument1 = null, TextVariable argument2 = null, TextVariable argument3 = null)
		{
			using (ReleasePool<StringBuilder>.AcquireScope scope = CollectionCache.GetStringBuilderScoped())
			{
				return TEXT(scope.Value, type, argument0, argument1, argument2, argument3).ProfiledToString();
			}
		}
	}
}
