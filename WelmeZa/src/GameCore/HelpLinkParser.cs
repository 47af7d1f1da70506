/*
 * Turns help-text markup into display strings. ParseXmlHelpLinkTags scans the text for link(...)
 * tags and maps each tag name through the mod's info tables to an enum type. It then looks up a
 * handler for that type in a Type-keyed table built in the constructor, and the handler's output
 * replaces the tag. After the link pass, separate passes substitute hotkey, modifier, int and
 * float tags. Each handler resolves the name to its enum value, asks the help-text builder for a
 * TextVariable and evaluates it into a pooled StringBuilder in the current language, and all of
 * them share the mod settings and client manager given to the constructor.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Ixretec.SystemCore;
using WelmeZa.ClientCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.GameCore
{
	/// <summary>
	/// Holds one handler per linkable enum type. Construction wires the handlers and registers the
	/// object as Instance, so Instance stays null until a parser has been built.
	/// </summary>
	public class HelpLinkParser
	{
		/// <summary>
		/// Shared handler signature: the tag name as given to GetHelpLink, the index taken from the
		/// tag (0 when absent) and the gender parsed from the tag, or NONE. It returns the rendered
		/// link text.
		/// </summary>
		private delegate string ProcessFunc(string linkName, int index, GenderType eGender);
        /// <summary>
        /// Supplies Infos (name-to-type lookup, enum tables and globals), HelpText (the
        /// TextVariable builders and the allow-links flag) and TextManager. Every parsing path
        /// dereferences it.
        /// </summary>
        private ModSettings modSettings;
        /// <summary>
        /// Used by the hotkey pass and by goal links, the only places that need the client's game
        /// state or active player.
        /// </summary>
        private ClientManager clientManager;

        /// <summary>
        /// Reassigned by every constructor call, so it refers to the most recently built parser.
        /// </summary>
        public static HelpLinkParser? Instance { get; private set; } = null;

        /// <summary>
        /// Keys are the enum types that Infos.getTypeFromZType can return for a tag. For a type
        /// missing here, GetHelpLink returns null and its tag is left in the text unchanged.
        /// </summary>
        private readonly Dictionary<Type, ProcessFunc> linkCreator;

        public HelpLinkParser(ModSettings modSet, ClientManager client)
        {
            if (Instance != this)
                Instance = null;
            // Whatever was registered before, the newest instance ends up as Instance.
            Instance = this;
            modSettings = modSet;
            clientManager = client;

            // Each entry binds a type to the method that renders it. A new linkable type needs
            // both a Process method with the ProcessFunc signature and an entry here, or its tags
            // are never replaced.
            linkCreator = new Dictionary<Type, ProcessFunc>
            {
                { typeof(TribeType), ProcessTribeType },
                { typeof(TribeLevelType), ProcessTribeLevelType },
                { typeof(BonusType), ProcessBonusType },
                { typeof(CharacterType), ProcessCharacterType },
                { typeof(CognomenType), ProcessCognomenType },
                { typeof(ConceptType), ProcessConceptType },
                { typeof(CouncilType), ProcessCouncilType },
                { typeof(CourtierType), ProcessCourtierType },
                { typeof(CultureType), ProcessCultureType },
                { typeof(DevelopmentType), ProcessDevelopmentType },
                { typeof(DifficultyType), ProcessDifficultyType },
                { typeof(DiplomacyType), ProcessDiplomacyType },
                { typeof(EffectCityType), ProcessEffectCityType },
                { typeof(EffectPlayerType), ProcessEffectPlayerType },
                { typeof(EffectUnitType), ProcessEffectUnitType },
                { typeof(AttackType), ProcessAttackType },
                { typeof(FamilyType), ProcessFamilyType },
                { typeof(FamilyClassType), ProcessFamilyClassType },
                { typeof(GoalType), ProcessGoalType },
                { typeof(HeightType), ProcessHeightType },
                { typeof(HotkeyType), ProcessHotkeyType },
                { typeof(ImprovementType), ProcessImprovementType },
                { typeof(ImprovementClassType), ProcessImprovementClassType },
                { typeof(LawType), ProcessLawType },
                { typeof(MapClassType), ProcessMapClassType },
                { typeof(MapSizeType), ProcessMapSizeType },
                { typeof(MissionType), ProcessMissionType },
                { typeof(NationType), ProcessNationType },
                { typeof(OpinionTribeType), ProcessOpinionTribeType },
                { typeof(OpinionCharacterType), ProcessOpinionCharacterType },
                { typeof(OpinionFamilyType), ProcessOpinionFamilyType },
                { typeof(OpinionPlayerType), ProcessOpinionPlayerType },
                { typeof(OpinionReligionType), ProcessOpinionReligionType },
                { typeof(ProjectType), ProcessProjectType },
                { typeof(PromotionType), ProcessPromotionType },
                { typeof(RatingType), ProcessRatingType },
                { typeof(RelationshipType), ProcessRelationshipType },
                { typeof(ReligionType), ProcessReligionType },
                { typeof(ResourceType), ProcessResourceType },
                { typeof(SpecialistType), ProcessSpecialistType },
                { typeof(SpecialistClassType), ProcessSpecialistClassType },
                { typeof(SuccessionGenderType), ProcessSuccessionGenderType },
                { typeof(SuccessionOrderType), ProcessSuccessionOrderType },
                { typeof(TechType), ProcessTechType },
                { typeof(TerrainType), ProcessTerrainType },
                { typeof(TheologyType), ProcessTheologyType },
                { typeof(TraitType), ProcessTraitType },
                { typeof(TurnStyleType), ProcessTurnStyleType },
                { typeof(UnitType), ProcessUnitType },
                { typeof(UnitCycleType), ProcessUnitCycleType },
                { typeof(UnitTraitType), ProcessUnitTraitType },
                { typeof(VegetationType), ProcessVegetationType },
                { typeof(VictoryType), ProcessVictoryType },
                { typeof(YieldType), ProcessYieldType }
            };
        }

		/// <summary>
		/// Reports whether a link can be rendered for values of type t, using the same table
		/// GetHelpLink consults.
		/// </summary>
		public bool ValidLinkType(Type t)
		{
			return linkCreator.ContainsKey(t);
		}

		#region link parsing

		/// <summary>
		/// Matches link(TAG), link(TAG,INDEX) and link(TAG,INDEX,GENDER). Both commas are optional,
		/// so link(A,F) gives tag A, an empty index and gender F. link(A2) gives tag A2, because \w
		/// also matches digits and the tag group is greedy.
		/// </summary>
		Regex helpLinkRegex = new Regex(@"link\((?<tag>\w+),?(?<index>\d*),?(?<gender>\w*)\)");
		/// <summary>
		/// int(TAG) is replaced by the integer global named TAG, inserted as a plain number.
		/// </summary>
		Regex globalIntRegex = new Regex(@"int\((?<tag>\w+)\)");
		/// <summary>
		/// modifier(TAG) reads the same kind of integer global but shows it as a signed percentage.
		/// </summary>
		Regex modifierIntRegex = new Regex(@"modifier\((?<tag>\w+)\)");
		/// <summary>
		/// float(TAG) is replaced by the float global named TAG.
		/// </summary>
		Regex globalFloatRegex = new Regex(@"float\((?<tag>\w+)\)");
		/// <summary>
		/// Matches both hotkey(TAG) and hotkey_press(TAG); the optional press group records which
		/// form was written.
		/// </summary>
		Regex hotkeyRegex = new Regex(@"hotkey(?<press>_press)?\((?<tag>\w+)\)");

		/// <summary>
		/// Captures an already-built &lt;link=...&gt;text&lt;/link&gt; span. The lazy quantifiers
		/// stop at the first closing tag, so two links on one line match separately rather than as
		/// one long span.
		/// </summary>
		Regex insideLinkRegex = new Regex(@"<link=.+?>(.+?)</link>");

		/// <summary>
		/// Returns the rendered link for a tag name. It returns null when the settings lack Infos
		/// or HelpText, when the name maps to no type, or when that type has no registered handler.
		/// </summary>
		public string? GetHelpLink(string linkName, int index = 0, string displayName = "", GenderType eGender = GenderType.NONE)
		{
			// The if below still guards against null, so a missing Infos or HelpText yields null
			// rather than a dereference.
			IxretecAssert.IsNotNull(modSettings?.Infos);
			IxretecAssert.IsNotNull(modSettings?.HelpText);

			if (modSettings?.Infos != null && modSettings?.HelpText != null)
			{
                // Asks the info tables which enum type owns this name; a null result means no
                // table claims it.
                Type linkType = modSettings.Infos.getTypeFromZType(linkName);

                if (linkType != null)
                {
                    if (linkCreator.ContainsKey(linkType))
                    {
						// Dispatches to the registered handler, which looks the name up again,
						// this time in its own specific enum.
						return linkCreator[linkType](linkName, index, eGender);
                    }
                }
			}

			return null;
		}

		/// <summary>
		/// Rewrites zText in five passes in a fixed order: link tags, hotkey tags, modifier tags,
		/// int tags and float tags. Later passes scan the text left by earlier ones, so text
		/// produced by a link is also searched for the other tag forms. Null input comes back as
		/// null, and a tag whose name cannot be resolved stays in the text as written.
		/// </summary>
		public string? ParseXmlHelpLinkTags(string? zText)
		{
			// Profiling scope around the whole parse; the using disposes it on every exit path.
			using (new UnityProfileScope("UIText.ParseXmlHelpLinkTags", true))
			{
				if (zText != null)
				{
					// Search start for the next link tag. It only moves forward, past each tag or
					// its replacement.
					int idx = 0;
					Match match;

					MatchCollection insideLinkMatches;
					// This pass uses a manual loop instead of one Matches call, because each
					// replacement changes zText and shifts every later position.
					do
					{
						// Recomputed on every iteration because the previous replacement may have
						// added a <link> span or moved existing ones.
						insideLinkMatches = insideLinkRegex.Matches(zText);
						// When no tag remains from idx onward, the match fails and all its groups
						// are empty.
						match = helpLinkRegex.Match(zText, idx);
						string tag = match.Groups["tag"].Value;

						// The tag group needs at least one character, so an empty tag only happens
						// on a failed match. Here idx does not move, and the loop condition sees
						// match.Success false and ends the loop.
						if (string.IsNullOrEmpty(tag))
						{
							idx += match.Length;
							continue;
						}
						
						int index = 0;
						string indexStr = match.Groups["index"].Value;
						if (!string.IsNullOrEmpty(indexStr))
						{
							// int.Parse throws OverflowException for a digit run beyond the int
							// range. An absent index leaves 0.
							index = int.Parse(indexStr);
						}

						string? displayName = null;

                        GenderType genderType = GenderType.NONE;
						string genderStr = match.Groups["gender"].Value;
						if (!string.IsNullOrEmpty(genderStr))
						{
                            // Compares the gender text against every gender's short name. There is
                            // no break, so if two genders share a short name the later one wins,
                            // and no match leaves NONE.
                            for (GenderType eLoopGender = 0; eLoopGender < modSettings.Infos.gendersNum(); eLoopGender++)
                            {
								if (genderStr == modSettings.Infos.gender(eLoopGender).mNameShort)
                                {
                                    genderType = eLoopGender;
                                }
                            }
						}

						// if we're located within a link we should not add more links!
						bool insideExistingLink = false;
						// A tag counts as inside a link when a link span starts at or before the
						// tag and ends at or after the tag's end. Example: a link at 10 with
						// length 30 ends at 40, and a tag at 15 with length 12 ends at 27. Since
						// 10 <= 15 and 40 is not below 27, the tag is inside.
						foreach (Match m in insideLinkMatches)
						{
							if (m.Index <= match.Index && !(m.Index + m.Length < match.Index + match.Length))
							{
								insideExistingLink = true;
								break;
							}
						}

						// Links are allowed only outside existing links and only when help text
						// allows links at all. The tag itself is still handed to GetHelpLink in
						// either case.
						bool allowLinks = !insideExistingLink && modSettings.HelpText.allowLinks;
						// Default for when nothing is replaced: resume right after the tag, which
						// then stays literal.
						int nextIdx = match.Index + match.Length;

						// The scope is built from allowLinks and disposed as soon as the handler
						// returns, so the setting covers only this one tag.
						using (modSettings.HelpText.AllowLinksScope(allowLinks))
						{
							// The tag is upper-cased before lookup, so link(tech_x) and
							// link(TECH_X) send the same name.
							string? link = GetHelpLink(tag.ToUpper(), index, displayName, genderType);
							if (link != null)
							{
								string matchString = match.Groups[0].Value;

								// Replace swaps every occurrence of the exact tag text, so
								// repeated identical tags are all handled in this one step and the
								// loop does not find them again.
								zText = zText.Replace(matchString, link);
								// Skips over the inserted link so it is not rescanned. Example: a
								// 20-character tag at position 5 replaced by a 60-character link
								// gives nextIdx 65, not 25.
								nextIdx = match.Index + link.Length;
							}
						}

						// Advances past the tag or its replacement. The loop ends at the end of
						// the text or when no match is found.
						idx = nextIdx;

					} while (match.Success && idx < zText.Length);

					// Hotkey pass. The MatchCollection belongs to the text as it was at this
					// point, while each Replace works on the newest zText. A duplicate match
					// therefore finds nothing left to replace, and zText stays as it is.
					MatchCollection hotkeyMatches = hotkeyRegex.Matches(zText);
					foreach (Match m in hotkeyMatches)
					{
						string tag = m.Groups["tag"].Value;

						if (string.IsNullOrEmpty(tag))
						{
							continue;
						}

						// A NONE result is skipped, leaving the tag as written.
						HotkeyType eHotkey = modSettings.Infos.getType<HotkeyType>(tag, false);
						if (eHotkey == HotkeyType.NONE)
							continue;

						string matchString = m.Groups[0].Value;

						TextVariable hotkeyVariable;
						// The optional _press suffix selects the press-form builder instead of the
						// plain one.
						if (m.Groups["press"].Success)
						{
							hotkeyVariable = modSettings.HelpText.buildPressHotkeyVariableOrFalse(clientManager, eHotkey);
						}
						else
						{
							hotkeyVariable = modSettings.HelpText.buildHotkeyVariableOrFalse(clientManager, eHotkey);
						}
						// The variable is rendered through the mod's TextManager before it is
						// substituted.
						zText = zText.Replace(matchString, hotkeyVariable.ToString(modSettings.TextManager));
					}

					// Modifier pass: looks up an integer global by name and formats it as a signed
					// percentage.
					MatchCollection modifierIntMatches = modifierIntRegex.Matches(zText);
					foreach (Match m in modifierIntMatches)
					{
						string tag = m.Groups["tag"].Value;

						if (string.IsNullOrEmpty(tag))
						{
							continue;
						}

						GlobalsIntType eInt = modSettings.Infos.getType<GlobalsIntType>(tag, false);
						if (eInt == GlobalsIntType.NONE)
							continue;

						string matchString = m.Groups[0].Value;

						int iValue = modSettings.Infos.globalsInt(eInt).miValue;
						// Only positive values get an explicit plus; negatives already carry a
						// minus. Example: 25 becomes +25%, -10 becomes -10% and 0 becomes 0%.
						string sign = iValue > 0 ? "+" : "";
						string val = sign + iValue.ToStringCached() + "%";

						zText = zText.Replace(matchString, val);
					}

					// Int pass: the same integer globals, inserted as bare numbers. The text
					// modifier( does not contain int(, so the two tag forms never match the same
					// characters.
					MatchCollection globalIntMatches = globalIntRegex.Matches(zText);
					foreach (Match m in globalIntMatches)
					{
						string tag = m.Groups["tag"].Value;

						if (string.IsNullOrEmpty(tag))
						{
							continue;
						}

						GlobalsIntType eInt = modSettings.Infos.getType<GlobalsIntType>(tag, false);
						if (eInt == GlobalsIntType.NONE)
							continue;

						string matchString = m.Groups[0].Value;

						zText = zText.Replace(matchString, modSettings.Infos.globalsInt(eInt).miValue.ToStringCached());
					}

					// Float pass: looks up float globals by name and inserts their value as text.
					// Names that resolve to NONE are skipped.
					MatchCollection globalFloatMatches = globalFloatRegex.Matches(zText);
					foreach (Match m in globalFloatMatches)
					{
						string tag = m.Groups["tag"].Value;

						if (string.IsNullOrEmpty(tag))
						{
							continue;
						}

						GlobalsFloatType eFloat = modSettings.Infos.getType<GlobalsFloatType>(tag, false);
						if (eFloat == GlobalsFloatType.NONE)
							continue;

						string matchString = m.Groups[0].Value;

						zText = zText.Replace(matchString, modSettings.Infos.globalsFloat(eFloat).mfValue.ToStringCached());
					}
				}
			}

			// Returns null for null input; otherwise returns the rewritten text.
			return zText;
		}

		/// <summary>
		/// Renders a tribe link. Like the other handlers, it borrows a pooled StringBuilder for the
		/// scope of the call, resolves the name to its enum value, builds a TextVariable and
		/// evaluates it with the tag's index in the current language. pGame is null, so no game
		/// object reaches the builder; links are allowed and the tag's gender is passed as an
		/// override.
		/// </summary>
		private string ProcessTribeType(string linkName, int index, GenderType eGender)
		{
			Game? pGame = null;
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                TribeType eTribe = modSettings.Infos.getType<TribeType>(linkName);

                TextVariable variable = modSettings.HelpText.buildTribeLinkVariable(eTribe, pGame, allowLink: true, eOverrideGender: eGender);
				// The string is produced inside the using block, before the builder goes back to
				// the pool.
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Tribe levels ignore the gender argument; only the enum, the index and the language reach
		/// the builder and Evaluate.
		/// </summary>
		private string ProcessTribeLevelType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                TribeLevelType eLevel = modSettings.Infos.getType<TribeLevelType>(linkName);

                TextVariable variable = modSettings.HelpText.buildTribeLevelVariable(eLevel);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Bonus links are built from the enum value alone, with no gender.
		/// </summary>
		private string ProcessBonusType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                BonusType eBonus = modSettings.Infos.getType<BonusType>(linkName);

                TextVariable variable = modSettings.HelpText.buildBonusLinkVariable(eBonus);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Character presets go to buildCharacterPresetLinkVariable with the enum value only.
		/// </summary>
		private string ProcessCharacterType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                CharacterType eCharacter= modSettings.Infos.getType<CharacterType>(linkName);

                TextVariable variable = modSettings.HelpText.buildCharacterPresetLinkVariable(eCharacter);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Cognomen links allow links and forward the tag's gender, so a gender written in the tag
		/// reaches the builder.
		/// </summary>
		private string ProcessCognomenType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                CognomenType eCognomen = modSettings.Infos.getType<CognomenType>(linkName);

                TextVariable variable = modSettings.HelpText.buildCognomenLinkVariable(eCognomen, allowLink: true, eOverrideGender: eGender);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Concepts skip the enum lookup: this is the only handler that hands the raw name string
		/// to its builder.
		/// </summary>
		private string ProcessConceptType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				TextVariable variable = modSettings.HelpText.buildConceptLinkVariable(linkName, allowLink: true, eOverrideGender: eGender);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Council links pass allowLink true and the gender override, in the same way as cognomens.
		/// </summary>
		private string ProcessCouncilType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                CouncilType eCouncil = modSettings.Infos.getType<CouncilType>(linkName);

                TextVariable variable = modSettings.HelpText.buildCouncilLinkVariable(eCouncil, allowLink: true, eOverrideGender: eGender);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Courtier links pass the gender override alongside the enum, without an allowLink
		/// argument.
		/// </summary>
		private string ProcessCourtierType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                CourtierType eCourtier = modSettings.Infos.getType<CourtierType>(linkName);

                TextVariable variable = modSettings.HelpText.buildCourtierLinkVariable(eCourtier, eOverrideGender: eGender);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Culture links pass null and -1 for the two context arguments, allow links and set
		/// bForceNeutral to false; the tag's gender is not used.
		/// </summary>
		private string ProcessCultureType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                CultureType eCulture = modSettings.Infos.getType<CultureType>(linkName);

                TextVariable variable = modSettings.HelpText.buildCultureLinkVariable(eCulture, null, -1, allowLink: true, bForceNeutral: false);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Development links are built from the enum value alone.
		/// </summary>
		private string ProcessDevelopmentType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                DevelopmentType eDevelopment = modSettings.Infos.getType<DevelopmentType>(linkName);

                TextVariable variable = modSettings.HelpText.buildDevelopmentLinkVariable(eDevelopment);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Difficulty links are built with allowLink true and no gender.
		/// </summary>
		private string ProcessDifficultyType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                DifficultyType eDifficulty = modSettings.Infos.getType<DifficultyType>(linkName);

                TextVariable variable = modSettings.HelpText.buildDifficultyLinkVariable(eDifficulty, allowLink: true);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// bHostilesOnly is fixed at false for every help-text diplomacy link.
		/// </summary>
		private string ProcessDiplomacyType(string linkName, int index, GenderType eGender)
		{
			bool bHostilesOnly = false;
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                DiplomacyType eDiplomacy = modSettings.Infos.getType<DiplomacyType>(linkName);

                TextVariable variable = modSettings.HelpText.buildDiplomacyLinkVariable(eDiplomacy, bHostilesOnly);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// pCity is null, so the effect is rendered without a particular city.
		/// </summary>
		private string ProcessEffectCityType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                EffectCityType eEffect = modSettings.Infos.getType<EffectCityType>(linkName);
                City? pCity = null;

                TextVariable variable = modSettings.HelpText.buildEffectCityLinkVariable(eEffect, pCity);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Player effects are built from the enum value alone.
		/// </summary>
		private string ProcessEffectPlayerType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                EffectPlayerType eEffect = modSettings.Infos.getType<EffectPlayerType>(linkName);

                TextVariable variable = modSettings.HelpText.buildEffectPlayerLinkVariable(eEffect);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Resolves the effect before borrowing the builder. The link variable is built with
		/// allowLink false and null for both context arguments.
		/// </summary>
		private string ProcessEffectUnitType(string linkName, int index, GenderType eGender)
		{
			EffectUnitType effect = modSettings.Infos.getType<EffectUnitType>(linkName);
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				_ = modSettings.HelpText.buildEffectUnitIconLink(tempStringBuilder.Value, effect).ProfiledToString();
				TextVariable variable = modSettings.HelpText.buildEffectUnitLinkVariable(effect, null, allowLink: false, null);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Resolves the attack type first, then evaluates its link variable in the pooled builder.
		/// </summary>
		private string ProcessAttackType(string linkName, int index, GenderType eGender)
		{
			AttackType eAttack = modSettings.Infos.getType<AttackType>(linkName);
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				TextVariable variable = modSettings.HelpText.buildAttackLinkVariable(eAttack);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Family links get no game object and allowLink true.
		/// </summary>
		private string ProcessFamilyType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				FamilyType eFamily = modSettings.Infos.getType<FamilyType>(linkName);
				Game? pGame = null;

				TextVariable variable = modSettings.HelpText.buildFamilyLinkVariable(eFamily, pGame, allowLink: true);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Family classes are built from the enum value alone.
		/// </summary>
		private string ProcessFamilyClassType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                FamilyClassType eClass = modSettings.Infos.getType<FamilyClassType>(linkName);

                TextVariable variable = modSettings.HelpText.buildFamilyClassLinkVariable(eClass);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// The only handler that reads game state from the client manager. The game client, the
		/// active player and that player's getPlayer() result all go to the builder, with bGoalsTab
		/// false.
		/// </summary>
		private string ProcessGoalType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                GoalType eGoal = modSettings.Infos.getType<GoalType>(linkName);

                TextVariable variable = modSettings.HelpText.buildGoalLinkVariable(eGoal, null, clientManager.GameClient,
					clientManager.activePlayer(), bGoalsTab: false, clientManager.activePlayer().getPlayer());
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Height links are built from the enum value alone.
		/// </summary>
		private string ProcessHeightType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                HeightType eHeight = modSettings.Infos.getType<HeightType>(linkName);

                TextVariable variable = modSettings.HelpText.buildHeightLinkVariable(eHeight);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// This link(...) path for hotkeys differs from the hotkey(...) pass in
		/// ParseXmlHelpLinkTags: it uses buildHotkeyLinkVariable and does not touch the client
		/// manager.
		/// </summary>
		private string ProcessHotkeyType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                HotkeyType eHotkey = modSettings.Infos.getType<HotkeyType>(linkName);

                TextVariable variable = modSettings.HelpText.buildHotkeyLinkVariable(eHotkey);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// No tile is passed, and the final positional flag is false.
		/// </summary>
		private string ProcessImprovementType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				ImprovementType eImprovement = modSettings.Infos.getType<ImprovementType>(linkName);
				Tile? plot = null;

				TextVariable variable = modSettings.HelpText.buildImprovementLinkVariable(eImprovement, plot, false);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Improvement classes are built from the enum value alone.
		/// </summary>
		private string ProcessImprovementClassType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                ImprovementClassType eClass = modSettings.Infos.getType<ImprovementClassType>(linkName);

                TextVariable variable = modSettings.HelpText.buildImprovementClassLinkVariable(eClass);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Law links are built from the enum value alone.
		/// </summary>
		private string ProcessLawType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                LawType eLaw = modSettings.Infos.getType<LawType>(linkName);

                TextVariable variable = modSettings.HelpText.buildLawLinkVariable(eLaw);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Map sizes are built from the enum value alone.
		/// </summary>
		private string ProcessMapSizeType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                MapSizeType eMapSize = modSettings.Infos.getType<MapSizeType>(linkName);

                TextVariable variable = modSettings.HelpText.buildMapSizeLinkVariable(eMapSize);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Map classes are built from the enum value alone.
		/// </summary>
		private string ProcessMapClassType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                MapClassType eMapClass = modSettings.Infos.getType<MapClassType>(linkName);

                TextVariable variable = modSettings.HelpText.buildMapClassLinkVariable(eMapClass);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Mission links are built from the enum value alone.
		/// </summary>
		private string ProcessMissionType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                MissionType eMission = modSettings.Infos.getType<MissionType>(linkName);

                TextVariable variable = modSettings.HelpText.buildMissionLinkVariable(eMission);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// The tag's gender is passed to the builder as a positional argument rather than a named
		/// override.
		/// </summary>
		private string ProcessNationType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                NationType eNation = modSettings.Infos.getType<NationType>(linkName);

                TextVariable variable = modSettings.HelpText.buildNationLinkVariable(eNation, eGender);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Tribe and player are both NONE, so the opinion is described without a particular tribe
		/// or player.
		/// </summary>
		private string ProcessOpinionTribeType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                OpinionTribeType eOpinion = modSettings.Infos.getType<OpinionTribeType>(linkName);

                TextVariable variable = modSettings.HelpText.buildOpinionTribeLinkVariable(eOpinion, TribeType.NONE, PlayerType.NONE);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// No character and PlayerType.NONE, but the tag's gender is forwarded.
		/// </summary>
		private string ProcessOpinionCharacterType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                OpinionCharacterType eOpinion = modSettings.Infos.getType<OpinionCharacterType>(linkName);

                TextVariable variable = modSettings.HelpText.buildOpinionCharacterLinkVariable(eOpinion, null, PlayerType.NONE, eGender);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Family and player are NONE, so no particular family or player is attached.
		/// </summary>
		private string ProcessOpinionFamilyType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                OpinionFamilyType eOpinion = modSettings.Infos.getType<OpinionFamilyType>(linkName);

                TextVariable variable = modSettings.HelpText.buildOpinionFamilyLinkVariable(eOpinion, FamilyType.NONE, PlayerType.NONE);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Uses a using declaration rather than a block; the pooled builder is released when the
		/// method returns, after the string is produced.
		/// </summary>
		private string ProcessOpinionPlayerType(string linkName, int index, GenderType eGender)
		{
			using ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped();
			OpinionPlayerType eOpinion = modSettings.Infos.getType<OpinionPlayerType>(linkName);

			TextVariable variable = modSettings.HelpText.buildOpinionPlayerLinkVariable(eOpinion, PlayerType.NONE, PlayerType.NONE);
			return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
		}

		/// <summary>
		/// Religion and player are NONE; as in the method above, a using declaration keeps the
		/// builder until return.
		/// </summary>
		private string ProcessOpinionReligionType(string linkName, int index, GenderType eGender)
		{
			using ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped();
			OpinionReligionType eOpinion = modSettings.Infos.getType<OpinionReligionType>(linkName);

			TextVariable variable = modSettings.HelpText.buildOpinionReligionLinkVariable(eOpinion, ReligionType.NONE, PlayerType.NONE);
			return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
		}

		/// <summary>
		/// pPlayer is null and links are allowed.
		/// </summary>
		private string ProcessProjectType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                ProjectType eProject = modSettings.Infos.getType<ProjectType>(linkName);

				TextVariable variable = modSettings.HelpText.buildProjectLinkVariable(eProject, pPlayer: null, allowLink: true);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// bGetHelpText is passed as false.
		/// </summary>
		private string ProcessPromotionType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                PromotionType ePromotion = modSettings.Infos.getType<PromotionType>(linkName);

                TextVariable variable = modSettings.HelpText.buildPromotionLinkVariable(ePromotion, bGetHelpText: false);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// The rating builder receives false as its second argument.
		/// </summary>
		private string ProcessRatingType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                RatingType eRating = modSettings.Infos.getType<RatingType>(linkName);

                TextVariable variable = modSettings.HelpText.buildRatingLinkVariable(eRating, false);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Relationship links pass allowLink false while still forwarding the gender override; no
		/// other handler here combines the two.
		/// </summary>
		private string ProcessRelationshipType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                RelationshipType eRelationship = modSettings.Infos.getType<RelationshipType>(linkName);

                TextVariable variable = modSettings.HelpText.buildRelationshipLinkVariable(eRelationship, allowLink: false, eOverrideGender: eGender);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// No game and a null third argument; links are allowed and the gender is forwarded.
		/// </summary>
		private string ProcessReligionType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				ReligionType eReligion = modSettings.Infos.getType<ReligionType>(linkName);
				Game? pGame = null;

				TextVariable variable = modSettings.HelpText.buildReligionLinkVariable(eReligion, pGame, null, allowLink: true, eOverrideGender: eGender);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// The resource builder gets null context and allowLink true.
		/// </summary>
		private string ProcessResourceType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				ResourceType eResource = modSettings.Infos.getType<ResourceType>(linkName);

				TextVariable variable = modSettings.HelpText.buildResourceLinkVariable(eResource, null, allowLink: true);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

        private string ProcessSettlementType(string linkName, int index, GenderType eGender)
        {
            using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
            {
				TribeType eTribeSites = modSettings.Infos.getType<TribeType>(linkName);

				TextVariable variable = modSettings.HelpText.buildTribeSitesLinkVariable(eTribeSites);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
            }
        }

		/// <summary>
		/// No tile is passed and links are allowed.
		/// </summary>
		private string ProcessSpecialistType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
                SpecialistType eSpecialist = modSettings.Infos.getType<SpecialistType>(linkName);
                Tile? plot = null;

                TextVariable variable = modSettings.HelpText.buildSpecialistLinkVariable(eSpecialist, plot, allowLink: true);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Succession genders are built from the enum value alone.
		/// </summary>
		private string ProcessSuccessionGenderType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				SuccessionGenderType eSuccessionGender = modSettings.Infos.getType<SuccessionGenderType>(linkName);

				TextVariable variable = modSettings.HelpText.buildSuccessionGenderLinkVariable(eSuccessionGender);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

        /// <summary>
        /// Succession orders are built from the enum value alone.
        /// </summary>
        private string ProcessSuccessionOrderType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				SuccessionOrderType eSuccessionOrder = modSettings.Infos.getType<SuccessionOrderType>(linkName);

				TextVariable variable = modSettings.HelpText.buildSuccessionOrderLinkVariable(eSuccessionOrder);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

        /// <summary>
        /// Specialist classes are built from the enum value alone.
        /// </summary>
        private string ProcessSpecialistClassType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				SpecialistClassType eClass = modSettings.Infos.getType<SpecialistClassType>(linkName);

				TextVariable variable = modSettings.HelpText.buildSpecialistClassLinkVariable(eClass);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Tech links are built from the enum value alone.
		/// </summary>
		private string ProcessTechType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				TechType eTech = modSettings.Infos.getType<TechType>(linkName);

				TextVariable variable = modSettings.HelpText.buildTechLinkVariable(eTech);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// No tile is passed, so the terrain is described without a location.
		/// </summary>
		private string ProcessTerrainType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				TerrainType eTerrain = modSettings.Infos.getType<TerrainType>(linkName);
				Tile? plot = null;

				TextVariable variable = modSettings.HelpText.buildTerrainLinkVariable(eTerrain, plot);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// ReligionType.NONE attaches no religion; the trailing true is passed positionally.
		/// </summary>
		private string ProcessTheologyType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				TheologyType eTheology = modSettings.Infos.getType<TheologyType>(linkName);
				ReligionType eReligion = ReligionType.NONE;

				TextVariable variable = modSettings.HelpText.buildTheologyLinkVariable(eTheology, eReligion, true);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// No character and ColorType.NONE; links are allowed and the tag's gender is forwarded.
		/// </summary>
		private string ProcessTraitType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				TraitType eTrait = modSettings.Infos.getType<TraitType>(linkName);
				Character? pCharacter = null;

				TextVariable variable = modSettings.HelpText.buildTraitLinkVariable(eTrait, pCharacter, allowLink: true, eColorType: ColorType.NONE, eOverrideGender: eGender);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Turn styles are built from the enum value alone.
		/// </summary>
		private string ProcessTurnStyleType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				TurnStyleType eStyle = modSettings.Infos.getType<TurnStyleType>(linkName);

				TextVariable variable = modSettings.HelpText.buildTurnStyleLinkVariable(eStyle);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Both game and unit are null, and the final positional flag is true.
		/// </summary>
		private string ProcessUnitType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				UnitType eUnit = modSettings.Infos.getType<UnitType>(linkName);
				Game? pGame = null;
				Unit? unit = null;

				TextVariable variable = modSettings.HelpText.buildUnitTypeLinkVariable(eUnit, pGame, unit, true);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Unit cycles are built from the enum value alone.
		/// </summary>
		private string ProcessUnitCycleType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				UnitCycleType eCycle = modSettings.Infos.getType<UnitCycleType>(linkName);

				TextVariable variable = modSettings.HelpText.buildUnitCycleLinkVariable(eCycle);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Unit traits are built from the enum value alone.
		/// </summary>
		private string ProcessUnitTraitType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				UnitTraitType eTrait = modSettings.Infos.getType<UnitTraitType>(linkName);

				TextVariable variable = modSettings.HelpText.buildUnitTraitLinkVariable(eTrait);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// The vegetation builder receives false as its second argument.
		/// </summary>
		private string ProcessVegetationType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				VegetationType eVegetation = modSettings.Infos.getType<VegetationType>(linkName);

				TextVariable variable = modSettings.HelpText.buildVegetationLinkVariable(eVegetation, false);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Victory links are built with allowLink true.
		/// </summary>
		private string ProcessVictoryType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				VictoryType eVictory = modSettings.Infos.getType<VictoryType>(linkName);

				TextVariable variable = modSettings.HelpText.buildVictoryTypeLinkVariable(eVictory, allowLink: true);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		/// <summary>
		/// Yield links are built with allowLink true; as in every handler, the tag's index goes
		/// only to Evaluate.
		/// </summary>
		private string ProcessYieldType(string linkName, int index, GenderType eGender)
		{
			using (ReleasePool<StringBuilder>.AcquireScope tempStringBuilder = CollectionCache.GetStringBuilderScoped())
			{
				YieldType eType = modSettings.Infos.getType<YieldType>(linkName);

				TextVariable variable = modSettings.HelpText.buildYieldLinkVariable(eType, allowLink: true);
				return variable.Evaluate(tempStringBuilder.Value, index, modSettings.HelpText.TextManager.CurrentLanguageInfo).ProfiledToString();
			}
		}

		#endregion

	}


}
