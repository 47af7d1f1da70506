/*
 * Turns game data into rich text for help and tooltips, mostly as TextVariable values that callers
 * hand to a TextBuilder or a StringBuilder. Most name builders look up the type's info through
 * infos() and pass through buildTypeLinkVariable or buildHelpLinkVariable into
 * buildLinkTextVariable, which puts HELP_LINK, the help kind and up to two data values into the
 * link id. A link is dropped when the allowLink argument of the call is false or when the
 * allowLinks field is off, which AllowLinksScope sets for a stretch of code. The scope helpers
 * return IDisposable objects that restore a flag or close a tag, so they belong in using blocks.
 */
using System;
using System.Collections.Generic;
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;
using UnityEngine;
using WelmeZa.ClientCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.GameCore
{
	/// <summary>
	/// Builds the help text of the game and its UI: the names of game types as help links, icons,
	/// crests, colored and signed values, turns and yields, and the help of widgets and panels. A
	/// link is the text wrapped in &lt;link="HELP_LINK,KIND,DATA"&gt;...&lt;/link&gt;, the id
	/// that the UI hands back when the link is clicked; while links are not allowed only the text
	/// is built.
	/// </summary>
	public partial class HelpText : TextHelper
	{
		/// <summary>
		/// Set once by the constructor and read through infos(), so a derived class can supply the
		/// infos another way.
		/// </summary>
		protected Infos mInfos;

		/// <summary>
		/// Whether build methods wrap their text in links. AllowLinksScope changes it for a while.
		/// </summary>
		public bool allowLinks = true;

		public HelpText(TextManager textManager, Infos pInfos) : base(textManager)
		{
			mInfos = pInfos;
		}

		protected virtual Infos infos()
		{
			return mInfos;
		}

		#region scopes

		/// <summary>
		/// Runs an action when disposed: restores a setting or closes a tag.
		/// </summary>
		protected class DisposeAction : IDisposable
		{
			private Action mAction;

			public DisposeAction(Action action)
			{
				mAction = action;
			}

			/// <summary>
			/// The action is cleared after it runs, so a second Dispose does nothing. A null action
			/// makes the scope do nothing at all, which buildColorTextOptionalScope relies on.
			/// </summary>
			public void Dispose()
			{
				mAction?.Invoke();
				mAction = null;
			}
		}

		/// <summary>
		/// The old value is captured when the scope is made. Nested scopes come out right when the
		/// inner one is disposed first, as using blocks do: an outer false and an inner true give
		/// true inside, false again after the inner scope, and the first value after the outer one.
		/// </summary>
		public virtual IDisposable AllowLinksScope(bool bAllow)
		{
			bool bOld = allowLinks;
			allowLinks = bAllow;
			return new DisposeAction(() => allowLinks = bOld);
		}

		/// <summary>
		/// A null color stays null and a color that already has "#" is unchanged, so "FF0000"
		/// becomes "#FF0000" and "#FF0000" stays as it is.
		/// </summary>
		protected static string toHex(string zColor)
		{
			return (zColor == null || zColor.StartsWith("#")) ? zColor : "#" + zColor;
		}

		/// <summary>
		/// Text appended to output inside the scope shows in the color.
		/// </summary>
		public virtual IDisposable buildColorTextScope(StringBuilder output, string zColor)
		{
			// The closing tag is added only on Dispose, so everything appended to the same builder
			// before then is colored. The builder therefore has to be written to only inside the
			// using block until the scope ends.
			output.Append("<color=").Append(toHex(zColor)).Append(">");
			return new DisposeAction(() => output.Append("</color>"));
		}

		/// <summary>
		/// Colors the text of the scope with the positive color only when bColor and bCondition
		/// both hold.
		/// </summary>
		public virtual IDisposable buildColorTextOptionalScope(StringBuilder output, bool bColor, bool bCondition)
		{
			// If either flag is false, a scope with no action is returned, so callers can always
			// write a using block and nothing is appended.
			if (bColor && bCondition)
			{
				return buildColorTextScope(output, IxretecColorUtility.ToHtmlStringRGB(infos().color(infos().Globals.COLOR_POSITIVE).mColor));
			}
			return new DisposeAction(null);
		}

		/// <summary>
		/// The items added to the builder inside the scope are shown as one warning.
		/// </summary>
		public virtual IDisposable buildWarningTextScope(TextBuilder builder)
		{
			return builder.SurroundWith(TEXTVAR_TYPE("TEXT_HELPTEXT_WARNING"));
		}

		#endregion

		#region links

		/// <summary>
		/// Wraps text in a link whose id is the item type and data joined by commas, as WidgetData
		/// writes it.
		/// </summary>
		public virtual TextVariable buildLinkTextVariable(TextVariable text, ItemType eType, string zData1 = null, string zData2 = null, string zData3 = null)
		{
			// With allowLinks off, the bare text comes back whatever the type and data are, so an
			// AllowLinksScope(false) removes every link built through this method.
			if (!allowLinks)
			{
				return text;
			}

			// Null data are skipped and not written as empty entries, so later values move
			// forward: the data (a, null, c) give the list a, c.
			List<string> lzData = new List<string>();
			foreach (string zData in new[] { zData1, zData2, zData3 })
			{
				if (zData != null)
				{
					lzData.Add(zData);
				}
			}

			return QUICKTEXTVAR("<link=\"{0}\">{1}</link>", new WidgetData(eType.ToStringCached(), lzData).ToString().TEXTVAR(), text);
		}

		/// <summary>
		/// Writes the same markup straight into the StringBuilder from the Type and DataList of the
		/// scope, without building a WidgetData. It still honours allowLinks.
		/// </summary>
		public virtual StringBuilder buildLinkText(StringBuilder output, string zText, WidgetDataScope data)
		{
			if (!allowLinks)
			{
				return output.Append(zText);
			}
			return output.Append("<link=\"").Append(data.Type).Append(",").Append(data.DataList).Append("\">").Append(zText).Append("</link>");
		}

		/// <summary>
		/// A help link of one kind, such as HELP_TECH, with its data.
		/// </summary>
		protected virtual TextVariable buildHelpLinkVariable(TextVariable text, string zLink, string zData, bool allowLink = true, string zData2 = null)
		{
			// The allowLink argument is a per-call switch, checked before allowLinks in
			// buildLinkTextVariable; if either is off, the text stays plain.
			if (!allowLink)
			{
				return text;
			}
			// The help kind becomes the first data value, so the id holds HELP_LINK, then the
			// kind, then zData, then zData2, and null values are left out.
			return buildLinkTextVariable(text, ItemType.HELP_LINK, zLink, zData, zData2);
		}

		protected virtual TextVariable buildTypeLinkVariable(TextType eName, string zLink, int iType, bool allowLink = true)
		{
			// The data value is the type's integer index as text, so tech 12 sends "12". Other
			// builders here send the info's SafeTypeString or the enum's ToStringCached, so the
			// form of the data depends on the help kind.
			return buildHelpLinkVariable(TEXTVAR_TYPE(eName), zLink, iType.ToStringCached(), allowLink);
		}

		/// <summary>
		/// Matches an opening link tag with any attributes up to its first '&gt;', or a closing
		/// tag, so only the tags are removed and the linked text is kept.
		/// </summary>
		private static readonly System.Text.RegularExpressions.Regex linkRegex = new System.Text.RegularExpressions.Regex(@"<link=[^>]*>|</link>");

		/// <summary>
		/// Fills the help-link markup of the text (link(TYPE), int(NAME) ...) in place.
		/// </summary>
		public virtual StringBuilder replaceTextLinks(StringBuilder text)
		{
			// With no parser instance the text comes back unchanged. Otherwise the builder's
			// content is replaced in place, so the same builder is returned either way.
			if (HelpLinkParser.Instance != null)
			{
				string zText = HelpLinkParser.Instance.ParseXmlHelpLinkTags(text.ProfiledToString());
				text.Clear().Append(zText);
			}
			return text;
		}

		/// <summary>
		/// Drops the link tags of the text in place and keeps the linked text.
		/// </summary>
		public virtual StringBuilder removeLink(StringBuilder text)
		{
			// For example, <link="HELP_LINK,HELP_TECH,5">Name</link> becomes Name, and text with
			// no link tags is put back unchanged.
			string zText = linkRegex.Replace(text.ProfiledToString(), "");
			return text.Clear().Append(zText);
		}

		#endregion

		#region plain text

		public virtual TextVariable concatenate(TextVariable first, TextVariable second)
		{
			// If one side is null, the other is returned alone; if both are null, the result is
			// null.
			return (first == null || second == null) ? (first ?? second) : TEXTVAR_TYPE("TEXT_HELPTEXT_CONCAT_TWO", first, second);
		}

		public virtual TextVariable buildColonSpaceOne(TextVariable label, TextVariable value)
		{
			return TEXTVAR_TYPE("TEXT_HELPTEXT_COLON_SPACE_ONE", label, value);
		}

		public virtual TextVariable buildEnclosedParenthesis(TextVariable text, TextVariable enclosed)
		{
			return TEXTVAR_TYPE("TEXT_HELPTEXT_CONCAT_ENCLOSED_PARENTHESIS", text, enclosed);
		}

		/// <summary>
		/// Values joined by commas with no space, as UI data strings need them.
		/// </summary>
		public virtual TextVariable buildCommaData(TextVariable first, TextVariable second)
		{
			// A fixed format is used and not a text type, so no translation can add a space
			// between the values.
			return QUICKTEXTVAR("{0},{1}", first, second);
		}

		public virtual TextVariable buildColorTextVariable(TextVariable text, string zColor)
		{
			return QUICKTEXTVAR("<color={0}>{1}</color>", toHex(zColor).TEXTVAR(), text);
		}

		public virtual TextVariable buildColorTextVariable(TextVariable text, ColorType eColor)
		{
			// NONE leaves the text uncolored, so callers can pass an optional color straight
			// through.
			if (eColor == ColorType.NONE)
			{
				return text;
			}
			return buildColorTextVariable(text, IxretecColorUtility.ToHtmlStringRGB(infos().color(eColor).mColor));
		}

		/// <summary>
		/// A value with its sign, such as "+3" or "-2"; bPercent adds "%", iMultiplier above 1
		/// divides the value and shows one decimal, and bColor shows gains and losses in their
		/// colors.
		/// </summary>
		public virtual TextVariable buildSignedTextVariable(int iValue, bool bPercent = false, int iMultiplier = 0, bool bColor = false)
		{
			// The sign is always shown, and a zero value is never colored. For example, -5 with
			// bColor gets the negative color, and 25 with bPercent and a multiplier of 10 shows
			// +2.5%.
			TextVariable value = buildYieldTextVariable(iValue, true, bPercent, iMultiplier);
			if (bColor && iValue != 0)
			{
				value = buildColorTextVariable(value, (iValue > 0) ? infos().Globals.COLOR_POSITIVE : infos().Globals.COLOR_NEGATIVE);
			}
			return value;
		}

		public virtual TextVariable buildPercentTextValue(int iValue, int iDecimals)
		{
			// The value is not scaled, so it must already be in percent; iDecimals above 0 formats
			// it as a float and not as an integer.
			return QUICKTEXTVAR("{0}%", (iDecimals > 0) ? ((float)iValue).TEXTVAR(0, iDecimals, NumberFormatOptions.NONE) : iValue.TEXTVAR());
		}

		/// <summary>
		/// A value stored times iMultiplier (yields are kept in tenths), shown with one decimal when
		/// it has one.
		/// </summary>
		public virtual TextVariable buildYieldTextVariable(int iValue, bool bSign, bool bPercent, int iMultiplier)
		{
			NumberFormatOptions eOptions = bSign ? NumberFormatOptions.SHOW_SIGN : NumberFormatOptions.NONE;
			// A multiplier of 0 or 1 prints the integer unchanged. With a multiplier of 10, 35
			// becomes 3.5 and 30 becomes 3, because the float format allows one decimal at most
			// and none at least.
			TextVariable value = (iMultiplier > 1) ? ((float)iValue / iMultiplier).TEXTVAR(0, 1, eOptions) : iValue.TEXTVAR(eOptions);
			return bPercent ? QUICKTEXTVAR("{0}%", value) : value;
		}

		public virtual void buildDividerText(TextBuilder builder)
		{
			builder.AddTEXT("TEXT_HELPTEXT_DIVIDER");
		}

		public virtual StringBuilder buildDividerText(StringBuilder output)
		{
			return TEXT(output, "TEXT_HELPTEXT_DIVIDER");
		}

		/// <summary>
		/// Starts a new line: zPrefix is written before the separator unless the text is empty.
		/// </summary>
		public virtual StringBuilder buildLineText(StringBuilder output, string zPrefix, string zSeparator)
		{
			// Empty output gets neither the prefix nor the separator, so the first line has no
			// leading break and each later line starts on a new one.
			if (output.Length > 0)
			{
				output.Append(zPrefix).Append(zSeparator);
			}
			return output;
		}

		public virtual StringBuilder buildSpacedText(StringBuilder output, float fSpace)
		{
			// The width is in em units, so 0.5 adds <space=0.5em>.
			return output.Append("<space=").Append(fSpace.ToStringCached()).Append("em>");
		}

		#endregion

		#region icons and crests

		protected virtual TextVariable buildIconVariable(string zIcon, float fScale = 1f)
		{
			// The scale becomes a whole percent, and the cast truncates: 1.5 gives size=150%,
			// 0.333 gives 33%. A scale of exactly 1 adds no size tag.
			if (fScale != 1f)
			{
				return QUICKTEXTVAR("<size={1}%><sprite name=\"{0}\"></size>", zIcon.TEXTVAR(), ((int)(fScale * 100)).TEXTVAR());
			}
			return QUICKTEXTVAR("<sprite name=\"{0}\">", zIcon.TEXTVAR());
		}

		public virtual TextVariable buildAllianceLinkIconVariable(bool allowLink)
		{
			// The null data value is dropped, so the link holds only the help kind.
			return buildHelpLinkVariable(buildIconVariable("ALLIANCE"), "HELP_ALLIANCE", null, allowLink);
		}

		public virtual StringBuilder buildAllianceLinkIcon(StringBuilder output, bool allowLink)
		{
			return TextManager.TEXT(output, buildAllianceLinkIconVariable(allowLink));
		}

		public virtual TextVariable buildDiplomacyLinkIconVariable(DiplomacyType eDiplomacy, OpinionTribeType eOpinion = OpinionTribeType.NONE, bool allowLink = true)
		{
			// The opinion color is added before the link, so the color tag sits inside the link.
			TextVariable icon = buildIconVariable(infos().diplomacy(eDiplomacy).SafeTypeString());
			if (eOpinion != OpinionTribeType.NONE)
			{
				icon = buildColorTextVariable(icon, infos().opinionTribe(eOpinion).meColor);
			}
			return buildHelpLinkVariable(icon, "HELP_DIPLOMACY", eDiplomacy.ToStringCached(), allowLink);
		}

		public virtual StringBuilder buildDiplomacyLinkIcon(StringBuilder output, DiplomacyType eDiplomacy, bool allowLink)
		{
			return TextManager.TEXT(output, buildDiplomacyLinkIconVariable(eDiplomacy, OpinionTribeType.NONE, allowLink));
		}

		public virtual TextVariable buildFamilyCrestVariable(FamilyType eFamily, Game pGame, float fScale = 1f)
		{
			return buildIconVariable(infos().family(eFamily).SafeTypeString(), fScale);
		}

		public virtual TextVariable buildFamilyCrestLinkVariable(FamilyType eFamily, Game pGame)
		{
			// NONE gives empty text, unlike buildFamilyLinkVariable, which writes the "none" text.
			if (eFamily == FamilyType.NONE)
			{
				return "".TEXTVAR();
			}
			return buildHelpLinkVariable(buildFamilyCrestVariable(eFamily, pGame), "HELP_FAMILY", eFamily.ToStringCached());
		}

		public virtual StringBuilder buildFamilyCrestLink(StringBuilder output, FamilyType eFamily, Game pGame)
		{
			return TextManager.TEXT(output, buildFamilyCrestLinkVariable(eFamily, pGame));
		}

		public virtual TextVariable buildTribeCrestLinkVariable(TribeType eTribe, Game pGame)
		{
			if (eTribe == TribeType.NONE)
			{
				return "".TEXTVAR();
			}
			return buildHelpLinkVariable(buildIconVariable(infos().tribe(eTribe).SafeTypeString()), "HELP_TRIBE", eTribe.ToStringCached());
		}

		public virtual StringBuilder buildTribeCrestLink(StringBuilder output, TribeType eTribe, Game pGame)
		{
			return TextManager.TEXT(output, buildTribeCrestLinkVariable(eTribe, pGame));
		}

		public virtual StringBuilder buildPlayerCrestLink(StringBuilder output, PlayerType ePlayer, Game pGame, Player pActivePlayer)
		{
			Player pPlayer = pGame.player(ePlayer);
			// The icon comes from the player's nation, while the link data is the player index, so
			// players of the same nation get different links.
			return TextManager.TEXT(output, buildHelpLinkVariable(buildIconVariable(infos().nation(pPlayer.getNation()).SafeTypeString()), "HELP_PLAYER", ePlayer.ToStringCached()));
		}

		public virtual TextVariable buildYieldIconLinkVariable(YieldType eYield, bool allowLink = true)
		{
			return buildHelpLinkVariable(buildIconVariable(infos().yield(eYield).SafeTypeString()), "HELP_YIELD", eYield.ToStringCached(), allowLink);
		}

		public virtual StringBuilder buildYieldIconText(StringBuilder output, YieldType eYield, int iValue, bool bSign, int iMultiplier = 0)
		{
			// The icon is built with links off, unlike buildYieldValueIconLink, which links it. A
			// value of 30 with a sign and a multiplier of 10 gives "+3" and then the icon.
			TextManager.TEXT(output, buildYieldTextVariable(iValue, bSign, false, iMultiplier));
			output.Append(" ");
			return TextManager.TEXT(output, buildYieldIconLinkVariable(eYield, false));
		}

		public virtual StringBuilder buildYieldValueIconLink(StringBuilder output, YieldType eYield, int iValue, bool bSign, bool bPercent, int iMultiplier)
		{
			TextManager.TEXT(output, buildYieldTextVariable(iValue, bSign, bPercent, iMultiplier));
			output.Append(" ");
			return TextManager.TEXT(output, buildYieldIconLinkVariable(eYield));
		}

		public virtual StringBuilder buildMoneyText(StringBuilder output, int iValue, bool bSign, int iMultiplier)
		{
			// Money is shown as the MONEY_YIELD icon, with the same number rules as any other
			// yield.
			return buildYieldIconText(output, infos().Globals.MONEY_YIELD, iValue, bSign, iMultiplier);
		}

		public virtual StringBuilder buildResourceIconLink(StringBuilder output, ResourceType eResource, Tile pTile, string zColor, float fScale)
		{
			TextVariable icon = buildIconVariable(infos().resource(eResource).SafeTypeString(), fScale);
			if (zColor != null)
			{
				icon = buildColorTextVariable(icon, zColor);
			}
			// The tile id goes in as the second data value when a tile is given, so the help can
			// refer to that tile. Without a tile, only the resource is sent.
			return TextManager.TEXT(output, buildHelpLinkVariable(icon, "HELP_RESOURCE", eResource.ToStringCached(), true, (pTile != null) ? pTile.getID().ToStringCached() : null));
		}

		/// <summary>
		/// The religion's icon, in zHolyCityColor when the religion has its holy city in pCity.
		/// </summary>
		public virtual StringBuilder buildReligionIconLink(StringBuilder output, ReligionType eReligion, Game pGame, Player pActivePlayer, string zHolyCityColor, City pCity = null)
		{
			TextVariable icon = buildIconVariable(infos().religion(eReligion).SafeTypeString());
			// The holy city color needs all three: a city, a color, and that city being the
			// religion's holy city.
			if (pCity != null && zHolyCityColor != null && pCity.isReligionHolyCity(eReligion))
			{
				icon = buildColorTextVariable(icon, zHolyCityColor);
			}
			return TextManager.TEXT(output, buildHelpLinkVariable(icon, "HELP_RELIGION", eReligion.ToStringCached()));
		}

		public virtual TextVariable buildUrbanLinkVariable()
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE("TEXT_HELPTEXT_URBAN"), "HELP_URBAN", null);
		}

		public virtual TextVariable buildRiverLinkVariable()
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE("TEXT_HELPTEXT_RIVER"), "HELP_RIVER", null);
		}

		public virtual TextVariable buildSettlementLinkVariable()
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE("TEXT_HELPTEXT_SETTLEMENT"), "HELP_SETTLEMENT", null);
		}

		public virtual TextVariable buildCapitalLinkVariable()
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE("TEXT_HELPTEXT_CAPITAL"), "HELP_CAPITAL", null);
		}

		#endregion

		#region gendered names

		protected virtual TextType genderedName(TextType eName, TextType eNameFemale, GenderType eGender)
		{
			// The female name is used only when the gender is the global FEMALE_GENDER and a
			// female text exists. NONE, any other gender or a missing female text falls back to
			// eName.
			if (eGender != GenderType.NONE && eGender == infos().Globals.FEMALE_GENDER && eNameFemale != TextType.NONE)
			{
				return eNameFemale;
			}
			return eName;
		}

		protected virtual GenderType genderOf(Character pCharacter, GenderType eOverrideGender)
		{
			// An override other than NONE wins over the character. With no character and no
			// override the result is NONE, which selects the default name.
			if (eOverrideGender != GenderType.NONE || pCharacter == null)
			{
				return eOverrideGender;
			}
			return pCharacter.getGender();
		}

		public virtual TextType getGenderedTribeName(InfoTribe pInfo, GenderType eGender)
		{
			return genderedName(pInfo.meName, pInfo.meNameFemale, eGender);
		}

		public virtual TextType getGenderedCourtierName(InfoCourtier pInfo, GenderType eGender)
		{
			return genderedName(pInfo.mName, pInfo.mNameFemale, eGender);
		}

		public virtual TextType getGenderedTraitName(InfoTrait pInfo, GenderType eGender)
		{
			return genderedName(pInfo.meName, pInfo.meNameFemale, eGender);
		}

		public virtual TextType getCognomenName(CognomenType eCognomen, Character pCharacter, GenderType eOverrideGender)
		{
			InfoCognomen pInfo = infos().cognomen(eCognomen);
			return genderedName(pInfo.mName, pInfo.mNameFemale, genderOf(pCharacter, eOverrideGender));
		}

		#endregion

		#region type links

		public virtual TextVariable buildTribeLinkVariable(TribeType eTribe, Game pGame, bool allowLink = true, GenderType eOverrideGender = GenderType.NONE)
		{
			if (eTribe == TribeType.NONE)
			{
				return TEXTVAR_TYPE("TEXT_HELPTEXT_NONE");
			}
			// Only the override gender chooses the name here, since no character is passed.
			return buildTypeLinkVariable(getGenderedTribeName(infos().tribe(eTribe), eOverrideGender), "HELP_TRIBE", (int)eTribe, allowLink);
		}

		public virtual TextVariable buildTribeLevelVariable(TribeLevelType eLevel)
		{
			return TEXTVAR_TYPE(infos().tribeLevel(eLevel).mName);
		}

		public virtual TextVariable buildTribeSitesLinkVariable(TribeType eTribe)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE("TEXT_HELPTEXT_TRIBE_SITES", TEXTVAR_TYPE(infos().tribe(eTribe).meName)), "HELP_TRIBE_SITES", eTribe.ToStringCached());
		}

		public virtual TextVariable buildBonusLinkVariable(BonusType eBonus)
		{
			return buildTypeLinkVariable(infos().bonus(eBonus).mName, "HELP_BONUS", (int)eBonus);
		}

		public virtual TextVariable buildCharacterPresetLinkVariable(CharacterType eCharacter)
		{
			return buildTypeLinkVariable(infos().character(eCharacter).mName, "HELP_CHARACTER_PRESET", (int)eCharacter);
		}

		public virtual TextVariable buildCognomenLinkVariable(CognomenType eCognomen, Character pCharacter = null, bool allowLink = true, GenderType eOverrideGender = GenderType.NONE)
		{
			return buildTypeLinkVariable(getCognomenName(eCognomen, pCharacter, eOverrideGender), "HELP_COGNOMEN", (int)eCognomen, allowLink);
		}

		/// <summary>
		/// Takes the concept's type name, such as "CONCEPT_X", since concepts are linked by name.
		/// </summary>
		public virtual TextVariable buildConceptLinkVariable(string zConcept, bool allowLink = true, GenderType eOverrideGender = GenderType.NONE)
		{
			// The concept is found from its name each time it is called, and its index becomes the
			// link data.
			ConceptType eConcept = infos().getType<ConceptType>(zConcept);
			return buildTypeLinkVariable(infos().concept(eConcept).mName, "HELP_CONCEPT", (int)eConcept, allowLink);
		}

		public virtual TextVariable buildCouncilLinkVariable(CouncilType eCouncil, Character pCharacter = null, bool allowLink = true, GenderType eOverrideGender = GenderType.NONE)
		{
			InfoCouncil pInfo = infos().council(eCouncil);
			return buildTypeLinkVariable(genderedName(pInfo.mName, pInfo.mNameFemale, genderOf(pCharacter, eOverrideGender)), "HELP_COUNCIL", (int)eCouncil, allowLink);
		}

		public virtual TextVariable buildCourtierLinkVariable(CourtierType eCourtier, GenderType eOverrideGender = GenderType.NONE)
		{
			return buildTypeLinkVariable(getGenderedCourtierName(infos().courtier(eCourtier), eOverrideGender), "HELP_COURTIER", (int)eCourtier);
		}

		/// <summary>
		/// bForceNeutral names the culture without a city's color.
		/// </summary>
		public virtual TextVariable buildCultureLinkVariable(CultureType eCulture, City pCity, int iStep, bool allowLink = true, bool bForceNeutral = false)
		{
			TextVariable name = TEXTVAR_TYPE(infos().culture(eCulture).mName);
			// A negative step leaves the step out, while a step of 0 is still shown.
			if (iStep >= 0)
			{
				name = TEXTVAR_TYPE("TEXT_HELPTEXT_CULTURE_STEP", name, iStep.TEXTVAR());
			}
			// The city id becomes the second data value when a city is given.
			return buildHelpLinkVariable(name, "HELP_CULTURE", eCulture.ToStringCached(), allowLink, (pCity != null) ? pCity.getID().ToStringCached() : null);
		}

		public virtual TextVariable buildDevelopmentLinkVariable(DevelopmentType eDevelopment)
		{
			return buildTypeLinkVariable(infos().development(eDevelopment).mName, "HELP_DEVELOPMENT", (int)eDevelopment);
		}

		public virtual TextVariable buildDifficultyLinkVariable(DifficultyType eDifficulty, bool allowLink = true)
		{
			return buildTypeLinkVariable(infos().difficulty(eDifficulty).mName, "HELP_DIFFICULTY", (int)eDifficulty, allowLink);
		}

		public virtual TextVariable buildDiplomacyLinkVariable(DiplomacyType eDiplomacy, bool bHostilesOnly = false)
		{
			TextVariable name = TEXTVAR_TYPE(infos().diplomacy(eDiplomacy).mName);
			if (bHostilesOnly)
			{
				name = TEXTVAR_TYPE("TEXT_HELPTEXT_HOSTILES_ONLY", name);
			}
			return buildHelpLinkVariable(name, "HELP_DIPLOMACY", eDiplomacy.ToStringCached());
		}

		public virtual TextVariable buildEffectCityLinkVariable(EffectCityType eEffect, City pCity = null)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE(infos().effectCity(eEffect).mName), "HELP_EFFECT_CITY", eEffect.ToStringCached(), true, (pCity != null) ? pCity.getID().ToStringCached() : null);
		}

		public virtual TextVariable buildEffectPlayerLinkVariable(EffectPlayerType eEffect)
		{
			return buildTypeLinkVariable(infos().effectPlayer(eEffect).mName, "HELP_EFFECT_PLAYER", (int)eEffect);
		}

		/// <summary>
		/// What grants the player effect (its source, such as a law or a tech), or the effect
		/// itself when it has none.
		/// </summary>
		public virtual TextVariable buildEffectPlayerSourceLinkVariable(EffectPlayerType eEffect, Game pGame)
		{
			InfoEffectPlayer pInfo = infos().effectPlayer(eEffect);
			// The law is checked before the tech, so an effect with both shows its law.
			if (pInfo.meSourceLaw != LawType.NONE)
			{
				return buildLawLinkVariable(pInfo.meSourceLaw);
			}
			if (pInfo.meSourceTech != TechType.NONE)
			{
				return buildTechLinkVariable(pInfo.meSourceTech);
			}
			return buildEffectPlayerLinkVariable(eEffect);
		}

		public virtual TextVariable buildEffectUnitLinkVariable(EffectUnitType eEffect, Unit pUnit = null, bool allowLink = true, Player pActivePlayer = null)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE(infos().effectUnit(eEffect).mName), "HELP_EFFECT_UNIT", eEffect.ToStringCached(), allowLink, (pUnit != null) ? pUnit.getID().ToStringCached() : null);
		}

		public virtual StringBuilder buildEffectUnitIconLink(StringBuilder output, EffectUnitType eEffect)
		{
			return TextManager.TEXT(output, buildHelpLinkVariable(buildIconVariable(infos().effectUnit(eEffect).SafeTypeString()), "HELP_EFFECT_UNIT", eEffect.ToStringCached()));
		}

		public virtual TextVariable buildEffectUnitClassLinkVariable(EffectUnitClassType eClass, Unit pUnit = null)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE(infos().effectUnitClass(eClass).mName), "HELP_EFFECT_UNIT_CLASS", eClass.ToStringCached(), true, (pUnit != null) ? pUnit.getID().ToStringCached() : null);
		}

		public virtual TextVariable buildAttackLinkVariable(AttackType eAttack)
		{
			return buildTypeLinkVariable(infos().attack(eAttack).mName, "HELP_ATTACK", (int)eAttack);
		}

		public virtual TextVariable buildFamilyLinkVariable(FamilyType eFamily, Game pGame, bool allowLink = true)
		{
			if (eFamily == FamilyType.NONE)
			{
				return TEXTVAR_TYPE("TEXT_HELPTEXT_NONE");
			}
			return buildTypeLinkVariable(infos().family(eFamily).meName, "HELP_FAMILY", (int)eFamily, allowLink);
		}

		public virtual TextVariable buildFamilyClassLinkVariable(FamilyClassType eClass)
		{
			return buildTypeLinkVariable(infos().familyClass(eClass).mName, "HELP_FAMILYCLASS", (int)eClass);
		}

		public virtual TextVariable buildGoalLinkVariable(GoalType eGoal, Character pCharacter, Game pGame, Player pPlayer, bool bGoalsTab, PlayerType ePlayer)
		{
			// Links are off on the goals tab, where the goal already has its own place. The player
			// index goes in as the second data value.
			return buildHelpLinkVariable(TEXTVAR_TYPE(infos().goal(eGoal).mName), "HELP_GOAL", eGoal.ToStringCached(), !bGoalsTab, ePlayer.ToStringCached());
		}

		public virtual TextVariable buildHeightLinkVariable(HeightType eHeight)
		{
			return buildTypeLinkVariable(infos().height(eHeight).mName, "HELP_HEIGHT", (int)eHeight);
		}

		public virtual TextVariable buildHotkeyLinkVariable(HotkeyType eHotkey)
		{
			return buildTypeLinkVariable(infos().hotkey(eHotkey).mName, "HELP_HOTKEY", (int)eHotkey);
		}

		/// <summary>
		/// The hotkey's name, or false when there is none, so a &lt;true_N&gt; tag can leave the
		/// hotkey text out.
		/// </summary>
		public virtual TextVariable buildHotkeyVariableOrFalse(ClientManager pManager, HotkeyType eHotkey)
		{
			if (eHotkey == HotkeyType.NONE)
			{
				return false.TEXTVAR();
			}
			return buildHotkeyLinkVariable(eHotkey);
		}

		public virtual TextVariable buildPressHotkeyVariableOrFalse(ClientManager pManager, HotkeyType eHotkey)
		{
			if (eHotkey == HotkeyType.NONE)
			{
				return false.TEXTVAR();
			}
			return TEXTVAR_TYPE("TEXT_HELPTEXT_PRESS_HOTKEY", buildHotkeyLinkVariable(eHotkey));
		}

		public virtual TextVariable buildImprovementLinkVariable(ImprovementType eImprovement, Tile pTile = null, bool bShort = false)
		{
			if (eImprovement == ImprovementType.NONE)
			{
				return TEXTVAR_TYPE("TEXT_HELPTEXT_NONE");
			}
			// The link data here is the improvement's type string and not its index, unlike the
			// builders that use buildTypeLinkVariable.
			return buildHelpLinkVariable(TEXTVAR_TYPE(infos().improvement(eImprovement).mName), "HELP_IMPROVEMENT", infos().improvement(eImprovement).SafeTypeString(), true, (pTile != null) ? pTile.getID().ToStringCached() : null);
		}

		public virtual StringBuilder buildImprovementLink(StringBuilder output, ImprovementType eImprovement, Tile pTile)
		{
			return TextManager.TEXT(output, buildImprovementLinkVariable(eImprovement, pTile));
		}

		public virtual TextVariable buildImprovementClassLinkVariable(ImprovementClassType eClass)
		{
			return buildTypeLinkVariable(infos().improvementClass(eClass).mName, "HELP_IMPROVEMENT_CLASS", (int)eClass);
		}

		public virtual TextVariable buildLawLinkVariable(LawType eLaw)
		{
			return buildTypeLinkVariable(infos().law(eLaw).mName, "HELP_LAW", (int)eLaw);
		}

		public virtual TextVariable buildMapSizeLinkVariable(MapSizeType eMapSize)
		{
			return buildTypeLinkVariable(infos().mapSize(eMapSize).mName, "HELP_MAP_SIZE", (int)eMapSize);
		}

		public virtual TextVariable buildMapClassLinkVariable(MapClassType eMapClass)
		{
			return buildTypeLinkVariable(infos().mapClass(eMapClass).mName, "HELP_MAP_CLASS", (int)eMapClass);
		}

		public virtual TextVariable buildMissionLinkVariable(MissionType eMission)
		{
			return buildTypeLinkVariable(infos().mission(eMission).meName, "HELP_MISSION", (int)eMission);
		}

		public virtual TextVariable buildNationLinkVariable(NationType eNation, GenderType eOverrideGender = GenderType.NONE)
		{
			return buildTypeLinkVariable(infos().nation(eNation).meName, "HELP_NATION", (int)eNation);
		}

		public virtual TextVariable buildOpinionTribeLinkVariable(OpinionTribeType eOpinion, TribeType eTribe, PlayerType ePlayer)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE(infos().opinionTribe(eOpinion).mName), "HELP_OPINION_TRIBE", eOpinion.ToStringCached(), true, eTribe.ToStringCached());
		}

		public virtual TextVariable buildOpinionCharacterLinkVariable(OpinionCharacterType eOpinion, Character pCharacter, PlayerType ePlayer, GenderType eOverrideGender = GenderType.NONE)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE(infos().opinionCharacter(eOpinion).mName), "HELP_OPINION_CHARACTER", eOpinion.ToStringCached(), true, (pCharacter != null) ? pCharacter.getID().ToStringCached() : null);
		}

		public virtual TextVariable buildOpinionFamilyLinkVariable(OpinionFamilyType eOpinion, FamilyType eFamily = FamilyType.NONE, PlayerType ePlayer = PlayerType.NONE, Player pActivePlayer = null)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE(infos().opinionFamily(eOpinion).mName), "HELP_OPINION_FAMILY", eOpinion.ToStringCached(), true, eFamily.ToStringCached());
		}

		public virtual TextVariable buildOpinionPlayerLinkVariable(OpinionPlayerType eOpinion, PlayerType ePlayer, PlayerType eOtherPlayer)
		{
			return buildTypeLinkVariable(infos().opinionPlayer(eOpinion).mName, "HELP_OPINION_PLAYER", (int)eOpinion);
		}

		public virtual TextVariable buildOpinionReligionLinkVariable(OpinionReligionType eOpinion, ReligionType eReligion, PlayerType ePlayer)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE(infos().opinionReligion(eOpinion).mName), "HELP_OPINION_RELIGION", eOpinion.ToStringCached(), true, eReligion.ToStringCached());
		}

		public virtual TextVariable buildProjectLinkVariable(ProjectType eProject, Player pPlayer = null, bool allowLink = true)
		{
			return buildTypeLinkVariable(infos().project(eProject).mName, "HELP_PROJECT", (int)eProject, allowLink);
		}

		/// <summary>
		/// bGetHelpText adds the promotion's help after its name.
		/// </summary>
		public virtual TextVariable buildPromotionLinkVariable(PromotionType ePromotion, bool bGetHelpText = false)
		{
			TextVariable name = buildTypeLinkVariable(infos().promotion(ePromotion).mName, "HELP_PROMOTION", (int)ePromotion);
			if (bGetHelpText)
			{
				// The name keeps its link and the help text follows it after a colon, with no link
				// of its own.
				return buildColonSpaceOne(name, TEXTVAR_TYPE(infos().promotion(ePromotion).mHelp));
			}
			return name;
		}

		public virtual StringBuilder buildPromotionLink(StringBuilder output, PromotionType ePromotion, bool bGetHelpText)
		{
			return TextManager.TEXT(output, buildPromotionLinkVariable(ePromotion, bGetHelpText));
		}

		public virtual TextVariable buildRatingLinkVariable(RatingType eRating, bool allowLink = true)
		{
			return buildTypeLinkVariable(infos().rating(eRating).mName, "HELP_RATING", (int)eRating, allowLink);
		}

		public virtual TextVariable buildRelationshipLinkVariable(RelationshipType eRelationship, bool allowLink = true, GenderType eOverrideGender = GenderType.NONE)
		{
			return buildTypeLinkVariable(infos().relationship(eRelationship).mName, "HELP_RELATIONSHIP", (int)eRelationship, allowLink);
		}

		public virtual TextVariable buildReligionVariable(ReligionType eReligion, Game pGame, GenderType eOverrideGender = GenderType.NONE)
		{
			if (eReligion == ReligionType.NONE)
			{
				return TEXTVAR_TYPE("TEXT_HELPTEXT_NONE");
			}
			return TEXTVAR_TYPE(infos().religion(eReligion).mName);
		}

		public virtual TextVariable buildReligionLinkVariable(ReligionType eReligion, Game pGame, Player pActivePlayer = null, bool allowLink = true, GenderType eOverrideGender = GenderType.NONE)
		{
			TextVariable name = buildReligionVariable(eReligion, pGame, eOverrideGender);
			if (eReligion == ReligionType.NONE)
			{
				return name;
			}
			return buildHelpLinkVariable(name, "HELP_RELIGION", eReligion.ToStringCached(), allowLink);
		}

		public virtual TextVariable buildStateReligionLinkVariable(ReligionType eReligion, Player pPlayer)
		{
			// A null player, or a player whose state religion is another religion, gets the "not
			// state religion" text, and the link still points to eReligion.
			return buildHelpLinkVariable(TEXTVAR_TYPE((pPlayer != null && pPlayer.getStateReligion() == eReligion) ? "TEXT_HELPTEXT_STATE_RELIGION" : "TEXT_HELPTEXT_NOT_STATE_RELIGION"), "HELP_STATE_RELIGION", eReligion.ToStringCached());
		}

		public virtual TextVariable buildAdoptTheologyTierLinkVariable(Game pGame, ReligionType eReligion, int iTier)
		{
			// The tier is shown counting from one but sent counting from zero: tier 0 shows 1 and
			// sends "0".
			return buildHelpLinkVariable(TEXTVAR_TYPE("TEXT_HELPTEXT_THEOLOGY_TIER", (iTier + 1).TEXTVAR()), "HELP_THEOLOGY_TIER", eReligion.ToStringCached(), true, iTier.ToStringCached());
		}

		public virtual TextVariable buildResourceLinkVariable(ResourceType eResource, Tile pTile = null, bool allowLink = true)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE(infos().resource(eResource).mName), "HELP_RESOURCE", infos().resource(eResource).SafeTypeString(), allowLink, (pTile != null) ? pTile.getID().ToStringCached() : null);
		}

		public virtual TextVariable buildSpecialistLinkVariable(SpecialistType eSpecialist, Tile pTile = null, bool allowLink = true)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE(infos().specialist(eSpecialist).meName), "HELP_SPECIALIST", eSpecialist.ToStringCached(), allowLink, (pTile != null) ? pTile.getID().ToStringCached() : null);
		}

		public virtual TextVariable buildSpecialistClassLinkVariable(SpecialistClassType eClass)
		{
			return buildTypeLinkVariable(infos().specialistClass(eClass).mName, "HELP_SPECIALIST_CLASS", (int)eClass);
		}

		public virtual TextVariable buildSuccessionGenderLinkVariable(SuccessionGenderType eSuccessionGender)
		{
			return buildTypeLinkVariable(infos().successionGender(eSuccessionGender).mName, "HELP_SUCCESSION_GENDER", (int)eSuccessionGender);
		}

		public virtual TextVariable buildSuccessionOrderLinkVariable(SuccessionOrderType eSuccessionOrder)
		{
			return buildTypeLinkVariable(infos().successionOrder(eSuccessionOrder).mName, "HELP_SUCCESSION_ORDER", (int)eSuccessionOrder);
		}

		public virtual TextVariable buildTechLinkVariable(TechType eTech)
		{
			return buildTypeLinkVariable(infos().tech(eTech).mName, "HELP_TECH", (int)eTech);
		}

		public virtual TextVariable buildTerrainLinkVariable(TerrainType eTerrain, Tile pTile = null)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE(infos().terrain(eTerrain).mName), "HELP_TERRAIN", eTerrain.ToStringCached(), true, (pTile != null) ? pTile.getID().ToStringCached() : null);
		}

		public virtual TextVariable buildTheologyLinkVariable(TheologyType eTheology, ReligionType eReligion, bool allowLink = true)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE(infos().theology(eTheology).meName), "HELP_THEOLOGY", eTheology.ToStringCached(), allowLink, eReligion.ToStringCached());
		}

		public virtual TextVariable buildTraitLinkVariable(TraitType eTrait, Character pCharacter = null, bool allowLink = true, ColorType eColorType = ColorType.NONE, GenderType eOverrideGender = GenderType.NONE)
		{
			// The name is first chosen by gender, then colored, then linked, so the color tag sits
			// inside the link.
			TextVariable name = TEXTVAR_TYPE(getGenderedTraitName(infos().trait(eTrait), genderOf(pCharacter, eOverrideGender)));
			return buildHelpLinkVariable(buildColorTextVariable(name, eColorType), "HELP_TRAIT", eTrait.ToStringCached(), allowLink);
		}

		public virtual StringBuilder buildTraitLink(StringBuilder output, TraitType eTrait, Character pCharacter, bool allowLink)
		{
			return TextManager.TEXT(output, buildTraitLinkVariable(eTrait, pCharacter, allowLink));
		}

		public virtual TextVariable buildTurnStyleLinkVariable(TurnStyleType eStyle)
		{
			return buildTypeLinkVariable(infos().turnStyle(eStyle).mName, "HELP_TURN_STYLE", (int)eStyle);
		}

		public virtual TextVariable buildTurnTimerLinkVariable(TurnTimerType eTimer)
		{
			// The text type is built from the timer's enum name, so every timer value needs a
			// matching text entry.
			return buildHelpLinkVariable(TEXTVAR_TYPE("TEXT_HELPTEXT_TURN_TIMER_" + eTimer.ToString()), "HELP_TURN_TIMER", eTimer.ToStringCached());
		}

		public virtual TextVariable buildUnitTypeLinkVariable(UnitType eUnit, Game pGame, Unit pUnit = null, bool allowLink = true)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE(infos().unit(eUnit).mName), "HELP_UNIT", eUnit.ToStringCached(), allowLink, (pUnit != null) ? pUnit.getID().ToStringCached() : null);
		}

		public virtual TextVariable buildUnitCycleLinkVariable(UnitCycleType eCycle)
		{
			return buildTypeLinkVariable(infos().unitCycle(eCycle).mName, "HELP_UNIT_CYCLE", (int)eCycle);
		}

		public virtual TextVariable buildUnitTraitLinkVariable(UnitTraitType eTrait)
		{
			return buildTypeLinkVariable(infos().unitTrait(eTrait).mName, "HELP_UNIT_TRAIT", (int)eTrait);
		}

		/// <summary>
		/// bRemove names the work of removing the vegetation instead of the vegetation.
		/// </summary>
		public virtual TextVariable buildVegetationLinkVariable(VegetationType eVegetation, bool bRemove)
		{
			InfoVegetation pInfo = infos().vegetation(eVegetation);
			return buildTypeLinkVariable(bRemove ? pInfo.meNameRemove : pInfo.mName, "HELP_VEGETATION", (int)eVegetation);
		}

		public virtual TextVariable buildVictoryTypeLinkVariable(VictoryType eVictory, bool allowLink = true)
		{
			return buildTypeLinkVariable(infos().victory(eVictory).mName, "HELP_VICTORY", (int)eVictory, allowLink);
		}

		public virtual TextVariable buildYieldLinkVariable(YieldType eYield, bool allowLink = true)
		{
			return buildTypeLinkVariable(infos().yield(eYield).meName, "HELP_YIELD", (int)eYield, allowLink);
		}

		#endregion

		#region game objects

		/// <summary>
		/// A player is named by its nation.
		/// </summary>
		public virtual TextVariable buildPlayerLinkVariable(Player pPlayer, Player pActivePlayer, bool bIcon = false, bool allowLink = true)
		{
			if (pPlayer == null)
			{
				return TEXTVAR_TYPE("TEXT_HELPTEXT_NONE");
			}
			// The name comes from the nation, so two players with the same nation read the same.
			// The player index in the link data tells them apart.
			TextVariable name = TEXTVAR_TYPE(infos().nation(pPlayer.getNation()).meName);
			if (bIcon)
			{
				name = TEXTVAR_TYPE("TEXT_HELPTEXT_CONCAT_SPACE_TWO", buildIconVariable(infos().nation(pPlayer.getNation()).SafeTypeString()), name);
			}
			return buildHelpLinkVariable(name, "HELP_PLAYER", pPlayer.getPlayer().ToStringCached(), allowLink);
		}

		public virtual TextVariable buildCharacterLinkVariable(Character pCharacter, Player pActivePlayer, bool bCrest = true, Player pPlayerRelation = null, bool bCognomen = true, bool bPosition = false, bool bAge = false, bool showRelation = true, bool showReligion = false, bool showStatus = false)
		{
			if (pCharacter == null)
			{
				return TEXTVAR_TYPE("TEXT_HELPTEXT_NONE");
			}
			// When showRelation is false, pPlayerRelation is not passed on. The position flag
			// passed on is true when either bPosition or showStatus is set.
			TextVariable name = pCharacter.getNameVariable(pActivePlayer, bCrest, bCognomen, showRelation ? pPlayerRelation : null, bPosition || showStatus, bAge, false);
			if (showReligion && pCharacter.getReligion() != ReligionType.NONE)
			{
				// The religion is added in parentheses only when the character has one.
				name = buildEnclosedParenthesis(name, buildReligionVariable(pCharacter.getReligion(), pCharacter.game()));
			}
			return buildHelpLinkVariable(name, "HELP_CHARACTER", pCharacter.getID().ToStringCached());
		}

		public virtual TextVariable buildCityLinkVariable(City pCity, Player pActivePlayer, bool bIcon = false, bool allowLink = true)
		{
			if (pCity == null)
			{
				return TEXTVAR_TYPE("TEXT_HELPTEXT_NONE");
			}
			TextVariable name = pCity.getName().TEXTVAR();
			// Only a capital gets the capital link in front of its name.
			if (bIcon && pCity.isCapital())
			{
				name = TEXTVAR_TYPE("TEXT_HELPTEXT_CONCAT_SPACE_TWO", buildCapitalLinkVariable(), name);
			}
			return buildHelpLinkVariable(name, "HELP_CITY", pCity.getID().ToStringCached(), allowLink);
		}

		public virtual TextVariable buildUnitNameVariable(UnitType eUnit, Game pGame)
		{
			return TEXTVAR_TYPE(infos().unit(eUnit).mName);
		}

		public virtual TextVariable buildUnitNameVariable(Unit pUnit, Game pGame)
		{
			return buildUnitNameVariable(pUnit.getType(), pGame);
		}

		public virtual StringBuilder buildUnitName(StringBuilder output, UnitType eUnit, Game pGame)
		{
			return TextManager.TEXT(output, buildUnitNameVariable(eUnit, pGame));
		}

		public virtual TextVariable buildUnitLinkVariable(Unit pUnit, Player pActivePlayer)
		{
			// This goes to HELP_SELECT_UNIT with the unit id, not to the HELP_UNIT help of the
			// unit's type.
			return buildHelpLinkVariable(buildUnitNameVariable(pUnit, pUnit.game()), "HELP_SELECT_UNIT", pUnit.getID().ToStringCached());
		}

		/// <summary>
		/// The unit's name with its hit points, one line of a unit list.
		/// </summary>
		public virtual TextVariable buildUnitLineHelpVariable(Unit pUnit, Game pGame)
		{
			// No active player is passed, so the unit link is built the same for every viewer.
			return TEXTVAR_TYPE("TEXT_HELPTEXT_UNIT_LINE", buildUnitLinkVariable(pUnit, null), pUnit.getHP().TEXTVAR(), pUnit.getHPMax().TEXTVAR());
		}

		public virtual TextVariable buildUnitCooldownLinkVariable(Unit pUnit, ClientManager pManager)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE(pUnit.hasCooldown() ? "TEXT_HELPTEXT_UNIT_COOLDOWN" : "TEXT_HELPTEXT_UNIT_READY"), "HELP_UNIT_COOLDOWN", pUnit.getID().ToStringCached());
		}

		protected virtual TextVariable buildStatLinkVariable(string zText, string zLink, TextVariable value, Unit pUnit)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE(zText, value), zLink, (pUnit != null) ? pUnit.getID().ToStringCached() : null);
		}

		/// <summary>
		/// bModifier shows the value as a signed change instead of a total.
		/// </summary>
		public virtual TextVariable buildAttackValueLinkVariable(int iValue, bool bModifier)
		{
			// The value is held in tenths and shown with one decimal: 55 shows as 5.5, or +5.5
			// when bModifier adds the sign.
			return buildStatLinkVariable("TEXT_HELPTEXT_ATTACK_VALUE", "HELP_ATTACK_VALUE", buildYieldTextVariable(iValue, bModifier, false, 10), null);
		}

		public virtual TextVariable buildDefenseValueLinkVariable(int iValue, bool bModifier)
		{
			return buildStatLinkVariable("TEXT_HELPTEXT_DEFENSE_VALUE", "HELP_DEFENSE_VALUE", buildYieldTextVariable(iValue, bModifier, false, 10), null);
		}

		public virtual TextVariable buildAttackUnitLinkVariable(Unit pUnit)
		{
			return buildStatLinkVariable("TEXT_HELPTEXT_ATTACK_VALUE", "HELP_ATTACK_VALUE", pUnit.info().miStrength.TEXTVAR(), pUnit);
		}

		public virtual TextVariable buildDefenseUnitLinkVariable(Unit pUnit)
		{
			return buildStatLinkVariable("TEXT_HELPTEXT_DEFENSE_VALUE", "HELP_DEFENSE_VALUE", pUnit.info().miStrength.TEXTVAR(), pUnit);
		}

		public virtual TextVariable buildStrengthUnitLinkVariable(Unit pUnit)
		{
			return buildStatLinkVariable("TEXT_HELPTEXT_STRENGTH_VALUE", "HELP_STRENGTH_VALUE", pUnit.info().miStrength.TEXTVAR(), pUnit);
		}

		public virtual TextVariable buildStrengthCityLinkVariable(City pCity)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE("TEXT_HELPTEXT_STRENGTH_VALUE", pCity.getHP().TEXTVAR()), "HELP_CITY_STRENGTH", pCity.getID().ToStringCached());
		}

		public virtual TextVariable buildMovementValueLinkVariable(Unit pUnit)
		{
			// Shows the moves the unit has left now, not the maximum of its type.
			return buildStatLinkVariable("TEXT_HELPTEXT_MOVEMENT_VALUE", "HELP_MOVEMENT_VALUE", pUnit.getMovesLeft().TEXTVAR(), pUnit);
		}

		public virtual TextVariable buildRangeValueLinkVariable(Unit pUnit)
		{
			return buildStatLinkVariable("TEXT_HELPTEXT_RANGE_VALUE", "HELP_RANGE_VALUE", pUnit.info().miRangeMax.TEXTVAR(), pUnit);
		}

		public virtual TextVariable buildCriticalValueLinkVariable(Unit pUnit, bool bAttack = false)
		{
			return buildStatLinkVariable("TEXT_HELPTEXT_CRITICAL_VALUE", "HELP_CRITICAL_VALUE", buildPercentTextValue(pUnit.info().miCriticalChance, 0), pUnit);
		}

		public virtual TextVariable buildDecisionLinkVariable(DecisionData pDecision, Game pGame, Player pPlayer)
		{
			return buildHelpLinkVariable(TEXTVAR_TYPE("TEXT_HELPTEXT_DECISION_" + pDecision.getType().ToString()), "HELP_DECISION", pDecision.getID().ToStringCached());
		}

		#endregion

		#region turns and yields

		public virtual TextVariable buildTurnsTextVariable(int iTurns, Game pGame, bool bShort = false, bool bIcon = false)
		{
			// The long form passes iTurns to turnScaleName so the unit name can follow the count,
			// while the short form always uses the short name.
			TextVariable turns = bShort ? TEXTVAR_TYPE("TEXT_HELPTEXT_TURNS_SHORT", iTurns.TEXTVAR(), pGame.turnScaleNameShort()) : TEXTVAR_TYPE("TEXT_HELPTEXT_TURNS", iTurns.TEXTVAR(), pGame.turnScaleName(iTurns));
			if (bIcon)
			{
				turns = TEXTVAR_TYPE("TEXT_HELPTEXT_CONCAT_SPACE_TWO", buildIconVariable("TURNS"), turns);
			}
			return turns;
		}

		public virtual StringBuilder buildTurnsText(StringBuilder output, int iTurns, Game pGame)
		{
			return TextManager.TEXT(output, buildTurnsTextVariable(iTurns, pGame));
		}

		/// <summary>
		/// The city's rate of one yield, linked to its help in the city.
		/// </summary>
		public virtual TextVariable buildCityYieldLinkVariable(City pCity, Game pGame, YieldType eYield, bool bIcon, bool bSign, bool bPercent, bool allowLink, bool bRate, int iValue)
		{
			// The value is in tenths, so 25 shows as 2.5. bRate adds the per-turn wording, and the
			// icon inside is built without a link. The link sends the city id and then the yield.
			TextVariable value = buildYieldTextVariable(iValue, bSign, bPercent, 10);
			if (bRate)
			{
				value = TEXTVAR_TYPE("TEXT_HELPTEXT_PER_TURN", value);
			}
			if (bIcon)
			{
				value = TEXTVAR_TYPE("TEXT_HELPTEXT_CONCAT_SPACE_TWO", value, buildYieldIconLinkVariable(eYield, false));
			}
			return buildHelpLinkVariable(value, "HELP_CITY_YIELD", pCity.getID().ToStringCached(), allowLink, eYield.ToStringCached());
		}

		public virtual StringBuilder buildCityListYieldLink(StringBuilder output, City pCity, YieldType eYield, bool bSign, bool bPercent, bool bRate, int iValue)
		{
			return TextManager.TEXT(output, buildCityYieldLinkVariable(pCity, pCity.game(), eYield, true, bSign, bPercent, true, bRate, iValue));
		}

		/// <summary>
		/// The cost of each yield, joined by commas.
		/// </summary>
		public virtual StringBuilder buildBuyYieldCostText(StringBuilder output, Dictionary<YieldType, int> dYieldCost, Player pPlayer)
		{
			bool bFirst = true;
			foreach (KeyValuePair<YieldType, int> pair in dYieldCost)
			{
				// Zero costs are skipped, and a separator goes only between written entries, so
				// the costs {A: 0, B: 20, C: 5} give 20 and 5 with their icons. The order follows
				// the dictionary's enumeration.
				if (pair.Value == 0)
				{
					continue;
				}
				if (!bFirst)
				{
					output.Append(", ");
				}
				bFirst = false;
				// No multiplier is passed, so costs are shown as raw integers.
				buildYieldIconText(output, pair.Key, pair.Value, false);
			}
			return output;
		}

		public virtual StringBuilder buildImprovementCostText(StringBuilder output, Tile pTile, ImprovementType eImprovement, Player pPlayer, bool bIcon, string zSeparator)
		{
			bool bFirst = true;
			// Walks every yield in index order and writes the nonzero costs, with the caller's
			// separator between them.
			for (YieldType eYield = 0; eYield < infos().yieldsNum(); eYield++)
			{
				int iCost = infos().improvement(eImprovement).maiYieldCost[(int)eYield];
				if (iCost == 0)
				{
					continue;
				}
				if (!bFirst)
				{
					output.Append(zSeparator);
				}
				bFirst = false;
				buildYieldIconText(output, eYield, iCost, false);
			}
			return output;
		}

		/// <summary>
		/// The help of removing the tile's vegetation.
		/// </summary>
		public virtual TextVariable buildYieldRemoveText(Tile pTile, Player pPlayer)
		{
			return TEXTVAR_TYPE("TEXT_HELPTEXT_YIELD_REMOVE", buildVegetationLinkVariable(pTile.getVegetation(), false));
		}

		public virtual StringBuilder buildAddUrbanText(StringBuilder output, Tile pTile, Player pPlayer)
		{
			return TEXT(output, "TEXT_HELPTEXT_ADD_URBAN", buildUrbanLinkVariable());
		}

		/// <summary>
		/// The build's progress against its threshold, such as "12/40".
		/// </summary>
		public virtual TextVariable buildCityQueueProgress(City pCity, CityQueueData pQueue)
		{
			// For example, a progress of 12 against a threshold of 40 shows as 12/40.
			return QUICKTEXTVAR("{0}/{1}", pCity.getBuildProgress(pQueue).TEXTVAR(), pCity.getBuildThreshold(pQueue).TEXTVAR());
		}

		/// <summary>
		/// The name of what a queue entry builds, linked to its help.
		/// </summary>
		public virtual StringBuilder getQueueLink(StringBuilder output, CityQueueData pQueue, City pCity, Game pGame, bool bQueued, bool allowLink)
		{
			TextVariable name;
			// For unit and project builds, miType is read as the unit or project index and linked.
			// Any other build shows its name without a link.
			if (pQueue.meBuild == infos().Globals.UNIT_BUILD)
			{
				name = buildUnitTypeLinkVariable((UnitType)pQueue.miType, pGame, null, allowLink);
			}
			else if (pQueue.meBuild == infos().Globals.PROJECT_BUILD)
			{
				name = buildProjectLinkVariable((ProjectType)pQueue.miType, pCity.player(), allowLink);
			}
			else
			{
				name = TEXTVAR_TYPE(infos().build(pQueue.meBuild).mName);
			}
			if (bQueued)
			{
				name = TEXTVAR_TYPE("TEXT_HELPTEXT_QUEUED", name);
			}
			return TextManager.TEXT(output, name);
		}

		#endregion

		#region help of panels

		/// <summary>
		/// A widget's help: the text named after its type, with its data as arguments.
		/// </summary>
		public virtual void buildWidgetHelp(TextBuilder builder, WidgetData data, ClientManager pManager)
		{
			List<TextVariable> arguments = new List<TextVariable>();
			// Each data value becomes one argument in order, and the text type is named after the
			// widget type, so every widget type needs a matching text entry.
			for (int i = 0; i < data.DataCount; i++)
			{
				arguments.Add(data[i].TEXTVAR());
			}
			builder.AddTEXT("TEXT_HELPTEXT_WIDGET_" + data.Type, arguments);
		}

		public virtual void buildTabPanelHelp(TextBuilder builder, ClientUI.TabPanelState eState, Game pGame, ClientManager pManager)
		{
			builder.AddTEXT("TEXT_HELPTEXT_TAB_PANEL_" + eState.ToString());
		}

		/// <summary>
		/// The map, mode, difficulty and opponents of a game.
		/// </summary>
		public virtual void buildGameParametersDesc(TextBuilder builder, GameParameters pParameters, int iNumAIPlayers, PlayerType ePlayer, GameModeType eGameMode, Game pGame)
		{
			// Map class and size come from the game and not from pParameters.
			builder.AddTEXT("TEXT_HELPTEXT_GAME_MODE_" + eGameMode.ToString());
			builder.AddTEXT("TEXT_HELPTEXT_GAME_MAP", buildMapClassLinkVariable(pGame.getMapClass()), buildMapSizeLinkVariable(pGame.getMapSize()));
			builder.AddTEXT("TEXT_HELPTEXT_GAME_AI_PLAYERS", iNumAIPlayers.TEXTVAR());
		}

		public virtual void buildGameParametersDesc(TextBuilder builder, ClientManager pManager)
		{
			Game pGame = pManager.GameClient;
			int iNumAIPlayers = 0;
			// Counts the non-human players of the running game, not the slots in its parameters.
			for (PlayerType eLoopPlayer = 0; eLoopPlayer < pGame.getNumPlayers(); eLoopPlayer++)
			{
				if (!pGame.player(eLoopPlayer).isHuman())
				{
					iNumAIPlayers++;
				}
			}
			buildGameParametersDesc(builder, pGame.getGameParameters(), iNumAIPlayers, pManager.activePlayer().getPlayer(), pGame.getGameMode(), pGame);
		}

		public virtual void buildCityProjectsHelp(TextBuilder builder, City pCity, ClientManager pManager)
		{
			// Every project with at least one build in the city is added as one bullet under the
			// heading.
			using (builder.BeginScope(TextBuilder.ScopeType.BULLET, TEXTVAR_TYPE("TEXT_HELPTEXT_CITY_PROJECTS")))
			{
				for (ProjectType eProject = 0; eProject < infos().projectsNum(); eProject++)
				{
					if (pCity.countProjectBuilds(eProject) > 0)
					{
						builder.Add(buildProjectLinkVariable(eProject, pCity.player()));
					}
				}
			}
		}

		/// <summary>
		/// Why the city can or cannot take a governor. bShowCost adds the cost of making one.
		/// </summary>
		public virtual void buildChooseGovernorHelp(TextBuilder builder, City pCity, ClientManager pManager, bool bShort, bool bShowCost)
		{
			// An existing governor comes first. Only without one is the city asked whether a
			// governor can be made, and bShowCost is passed on to that check.
			if (pCity.governor() != null)
			{
				builder.AddTEXT("TEXT_HELPTEXT_CITY_GOVERNOR", buildCharacterLinkVariable(pCity.governor(), pManager.activePlayer()));
			}
			else if (pCity.canMakeGovernor(null, false, true, bShowCost))
			{
				builder.AddTEXT("TEXT_HELPTEXT_CHOOSE_GOVERNOR", buildCityLinkVariable(pCity, pManager.activePlayer()));
			}
			else
			{
				builder.AddTEXT("TEXT_HELPTEXT_CANNOT_CHOOSE_GOVERNOR", buildCityLinkVariable(pCity, pManager.activePlayer()));
			}
		}

		public virtual void buildChooseAgentHelp(TextBuilder builder, City pCity, ClientManager pManager, bool bShort, bool bShowCost)
		{
			Player pPlayer = pManager.activePlayer();
			// The agent check is made for the active player, whose player index is passed to the
			// city.
			if (pCity.hasAgentCharacter(pPlayer.getPlayer()))
			{
				builder.AddTEXT("TEXT_HELPTEXT_CITY_AGENT", buildCityLinkVariable(pCity, pPlayer));
			}
			else if (pCity.canMakeAgentCharacter(null, pPlayer, true, bShowCost))
			{
				builder.AddTEXT("TEXT_HELPTEXT_CHOOSE_AGENT", buildCityLinkVariable(pCity, pPlayer));
			}
			else
			{
				builder.AddTEXT("TEXT_HELPTEXT_CANNOT_CHOOSE_AGENT", buildCityLinkVariable(pCity, pPlayer));
			}
		}

		/// <summary>
		/// The text of an event option, with its subjects as arguments.
		/// </summary>
		public virtual void buildEventOptionText(TextBuilder builder, EventStoryDecision pDecision, ClientManager pManager, int iOption, List<object> lSubjects)
		{
			List<TextVariable> arguments = new List<TextVariable>();
			foreach (object pSubject in lSubjects)
			{
				arguments.Add(buildSubjectVariable(pSubject, pManager.activePlayer()));
			}
			builder.AddTEXT(infos().eventOption(pDecision.getEventOption(iOption)).mName, arguments);
		}

		protected virtual TextVariable buildSubjectVariable(object pSubject, Player pActivePlayer)
		{
			// Class types are tested before the boxed enums. Any other value falls back to its
			// ToString, and null gives empty text.
			switch (pSubject)
			{
				case Character pCharacter:
					return buildCharacterLinkVariable(pCharacter, pActivePlayer);
				case City pCity:
					return buildCityLinkVariable(pCity, pActivePlayer);
				case Unit pUnit:
					return buildUnitLinkVariable(pUnit, pActivePlayer);
				case Player pPlayer:
					return buildPlayerLinkVariable(pPlayer, pActivePlayer);
				case FamilyType eFamily:
					return buildFamilyLinkVariable(eFamily, null);
				case ReligionType eReligion:
					return buildReligionLinkVariable(eReligion, null, pActivePlayer);
				case TribeType eTribe:
					return buildTribeLinkVariable(eTribe, null);
				default:
					return (pSubject?.ToString() ?? "").TEXTVAR();
			}
		}

		/// <summary>
		/// The help of an event option: its text with the story's subjects.
		/// </summary>
		public virtual void buildEventOptionHelp(TextBuilder builder, EventStoryDecision pDecision, int iOption, ClientManager pManager, Game pGame, Player pActivePlayer, bool bDetails)
		{
			List<object> lSubjects = new List<object>();
			// The loop stops at the first null subject, so the subjects must run from index 0 with
			// no gaps.
			for (int iIndex = 0; pDecision.getSubject(iIndex) != null; iIndex++)
			{
				lSubjects.Add(pDecision.getSubject(iIndex));
			}
			buildEventOptionText(builder, pDecision, pManager, iOption, lSubjects);
		}

		#endregion

		/// <summary>
		/// Collects items into one comma list: "A", "A and B", "A, B and C".
		/// </summary>
		public class CommaListVariableGenerator
		{
			public enum ListType
			{
				/// <summary>
				/// NONE joins every item with a comma only, with no "and" or "or" before the last
				/// item.
				/// </summary>
				NONE,
				AND,
				OR,
			}

			private ListType meType;
			private TextManager mTextManager;
			private List<TextVariable> maItems = new List<TextVariable>();

			public int Count
			{
				get { return maItems.Count; }
			}

			public CommaListVariableGenerator(ListType eType, TextManager textManager)
			{
				meType = eType;
				mTextManager = textManager;
			}

			public void AddItem(TextVariable item)
			{
				maItems.Add(item);
			}

			public TextVariable Finalize()
			{
				if (maItems.Count == 0)
				{
					// An empty list gives empty text, and one item is returned as it is.
					return "".TEXTVAR();
				}

				TextVariable result = maItems[0];
				for (int i = 1; i < maItems.Count; i++)
				{
					string zSeparator = "TEXT_HELPTEXT_COMMA_SPACE_TWO";
					if (i == maItems.Count - 1 && meType != ListType.NONE)
					{
						// The last item gets the "and" or "or" joiner, without a comma for two
						// items and with one for more. For A, B, C with AND, A and B are joined by
						// a comma first, and C is then added by COMMA_AND, so the list nests to
						// the left.
						zSeparator = (maItems.Count == 2) ? ((meType == ListType.AND) ? "TEXT_HELPTEXT_AND_TWO" : "TEXT_HELPTEXT_OR_TWO") : ((meType == ListType.AND) ? "TEXT_HELPTEXT_COMMA_AND_TWO" : "TEXT_HELPTEXT_COMMA_OR_TWO");
					}
					result = zSeparator.TEXTVAR(mTextManager, result, maItems[i]);
				}
				return result;
			}
		}
	}
}
