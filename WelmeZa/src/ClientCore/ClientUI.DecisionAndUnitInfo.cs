/*
 * Fills the selected-decision panel and the per-unit info widgets from game state. It writes
 * labels, flags and click data into UI attribute tags, which the UI reads by key.
 * updateDecisionSelection picks a layout by decision type and gives each option slot a
 * "MAKE_DECISION" payload that carries the decision ID and the option index. updateUnitInfo fills
 * one unit's widget, keyed by unit ID, with its stats, level, cooldown, fatigue, fortify banner,
 * health and general. updateUnitBannerSelection only recolours a unit banner by whether that unit
 * is the current selection.
 */
using System;
using System.Collections.Generic;
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.ClientCore
{
	public partial class ClientUI : TextHelper, IUIEventListener
	{
		//
		// Decision Panel
		//
		protected virtual void updateDecisionSelection(DecisionData pDecision)
		{
			using (new UnityProfileScope("ClientUI.updateDecisionSelection"))
			{
				// Every validity check, link and affordability test below is judged from the
				// active player's view.
				Player player = mManager.activePlayer();

				SelectedDecisionPanel.SetTEXT("Title", TextManager, HelpText.buildDecisionLinkVariable(pDecision, Game, player));

				switch (pDecision.meType)
				{
				case DecisionType.EVENT_STORY:
					{
						EventStoryDecision storyDecision = (EventStoryDecision)pDecision;

						// The pooled subject list goes back to the cache when this scope ends, so
						// it must not be kept past the loop.
						using (var subjectsDisposable = CollectionCache.GetListScoped<object>())
						{
							EventStoryType eEventStory = storyDecision.getEventStory();
							int iNumOptions = storyDecision.getNumEventOptions();
							// The player fills the list first, then the decision's own subjects
							// are appended in index order until getSubject returns null, so option
							// checks and option text see one combined list.
							player.getEventStoryDecisionSubjects(storyDecision, subjectsDisposable.Value);

							SelectedDecisionPanel.SetInt("NumOptions", iNumOptions);

							int iIndex = 0;
							while (storyDecision.getSubject(iIndex) != null)
							{
								subjectsDisposable.Value.Add(storyDecision.getSubject(iIndex));
								++iIndex;
							}

							// With 3 options where option 1 is invalid and its info sets
							// mbHideInvalid, slot 1 is deactivated and slots 0 and 2 are shown,
							// while NumOptions stays 3. An invalid option without that flag is
							// still shown but cannot be clicked.
							for (int iOption = 0; iOption < iNumOptions; ++iOption)
							{
								EventOptionType eOption = storyDecision.getEventOption(iOption);
								bool bValid = player.isValidEventOptionSubjects(eEventStory, eOption, subjectsDisposable.Value, true);
								// An option gets a slot when it is valid, or when its info does
								// not ask to hide invalid options.
								if ((bValid) || (!Infos.eventOption(eOption).mbHideInvalid))
								{
									using (TextBuilder builder = TextBuilder.GetTextBuilder(TextManager))
									{

										UIAttributeTag optionTag = SelectedDecisionPanel.GetSubTag("-Option", iOption);

										HelpText.buildEventOptionText(builder, storyDecision, mManager, iOption, subjectsDisposable.Value);
										optionTag.LabelSB = builder.StringBuilder;

										// The payload pairs the decision ID with the option index,
										// so each click names the option it belongs to.
										using (var widgetData = new WidgetDataScope("MAKE_DECISION", pDecision.miID.ToStringCached(), iOption.ToStringCached()))
										{
											optionTag.SetKey("ItemType", widgetData.Type);
											optionTag.SetKey("Data", widgetData.DataList);
										}
										optionTag.SetBool("IsInteractable", bValid);
									}
								}
								else
								{
									SelectedDecisionPanel.GetSubTag("-Option", iOption).IsActive = false;
								}
							}
						}

						break;
					}

				case DecisionType.CHOOSE_AMBITION:
					{
						AmbitionDecision ambitionDecision = (AmbitionDecision)pDecision;

						// Adds one extra slot, placed after all ambitions, when the player may
						// skip.
						SelectedDecisionPanel.SetInt("NumOptions", ambitionDecision.getNumAmbitions() + (player.canSkipAmbition() ? 1 : 0));

						using (var familiesDisposable = CollectionCache.GetListScoped<FamilyType>())
						{
							List<FamilyType> aeAmbitionFamilies = familiesDisposable.Value;

							for (int i = 0; i < ambitionDecision.getNumAmbitions(); ++i)
							{
								ambitionDecision.getAmbition(i, out FamilyType eAmbitionFamily, out GoalType eGoal);

								aeAmbitionFamilies.Add(eAmbitionFamily);
							}
							// Ambitions are shown in family order, not in the order the decision
							// holds them.
							aeAmbitionFamilies.Sort();

							for (int i = 0; i < ambitionDecision.getNumAmbitions(); ++i)
							{
								ambitionDecision.getAmbition(i, out FamilyType eAmbitionFamily, out GoalType eGoal);

								// The slot is the ambition family's position in the sorted list.
								// For families [F3, F1], sorting gives [F1, F3], so ambition 0
								// (F3) is drawn in slot 1.
								int iOpt = aeAmbitionFamilies.FindIndex(x => x == eAmbitionFamily);

								UIAttributeTag subTag = SelectedDecisionPanel.GetSubTag("-Option", iOpt);

								subTag.Label = TEXT("TEXT_HELPTEXT_CONCAT_SPACE_TWO",
									HelpText.buildFamilyCrestLinkVariable(eAmbitionFamily, Game),
									HelpText.buildGoalLinkVariable(eGoal, null, Game, player, false, player.getPlayer()));

								// The payload uses the original ambition index i, not the slot, so
								// the choice still names the decision's own ambition after
								// sorting.
								using (var widgetData = new WidgetDataScope("MAKE_DECISION", pDecision.miID.ToStringCached(), i.ToStringCached()))
								{
									subTag.ItemType = widgetData.Type;
									subTag.DataSB = widgetData.DataList;
									subTag.IsInteractable = true;
								}
							}

							if (player.canSkipAmbition())
							{
								// The skip option takes the slot just past the ambitions and sends
								// -1 as its index.
								UIAttributeTag subTag = SelectedDecisionPanel.GetSubTag("-Option", ambitionDecision.getNumAmbitions());
								subTag.Label = TEXT("TEXT_AMBITION_SKIP_DECISION");

								using (var widgetData = new WidgetDataScope("MAKE_DECISION", pDecision.miID.ToStringCached(), (-1).ToStringCached()))
								{
									subTag.ItemType = widgetData.Type;
									subTag.DataSB = widgetData.DataList;
									subTag.IsInteractable = true;
								}
							}
						}

						break;
					}

				case DecisionType.CITY_FAMILY:
					{
						CityFamilyDecision familyDecision = (CityFamilyDecision)pDecision;

						int iNumOptions = familyDecision.getNumOptions();
						int iNumFamilies = familyDecision.getNumFamilies();

						SelectedDecisionPanel.SetInt("NumOptions", iNumOptions);

						// Options with a family come first. The option at index iNumFamilies
						// offers razing, and any other familyless option offers not razing. With 2
						// families and 4 options, slots 0 and 1 are families, slot 2 is raze and
						// slot 3 is no raze, provided getFamily returns NONE for slots 2 and 3.
						for (int i = 0; i < iNumOptions; ++i)
						{
							UIAttributeTag subTag = SelectedDecisionPanel.GetSubTag("-Option", i);
							FamilyType eFamily = familyDecision.getFamily(i);

							if (eFamily != FamilyType.NONE)
							{
								int iOpinionRate = player.getFamilyOpinionRate(eFamily);
								// The opinion level shown in the label comes from the player's
								// opinion rate for that family.
								OpinionFamilyType eOpinion = Infos.Helpers.getOpinionFamilyFromRate(iOpinionRate);

								// A family the player has already started is shown with its class,
								// opinion and city count. A family not yet started gets the
								// capital wording with the family and class only.
								if (player.isFamilyStarted(eFamily))
								{
									subTag.Label = TEXT("TEXT_CITY_FAMILY_DECISION",
										HelpText.buildFamilyLinkVariable(eFamily, Game, true),
										HelpText.buildFamilyClassLinkVariable(Game.getFamilyClass(eFamily)),
										HelpText.buildOpinionFamilyLinkVariable(eOpinion, FamilyType.NONE, PlayerType.NONE, null),
										player.countFamilyCities(eFamily));
								}
								else
								{
									subTag.Label = TEXT("TEXT_CITY_CAPITAL_FAMILY_DECISION",
										HelpText.buildFamilyLinkVariable(eFamily, Game, true),
										HelpText.buildFamilyClassLinkVariable(Game.getFamilyClass(eFamily)));
								}

								subTag.SetBool("IsInteractable", player.canFoundCityFamily(eFamily));
							}
							else if (i == iNumFamilies)
							{
								subTag.Label = TEXT("TEXT_CITY_RAZE_DECISION");
							}
							else
							{
								subTag.Label = TEXT("TEXT_CITY_NO_RAZE_DECISION");
							}

							using (var widgetData = new WidgetDataScope("MAKE_DECISION", pDecision.miID.ToStringCached(), i.ToStringCached()))
							{
								subTag.ItemType = widgetData.Type;
								subTag.DataSB = widgetData.DataList;
								// Raze and no-raze options are always clickable; a family option
								// is clickable only if the player can found that family.
								subTag.IsInteractable = (eFamily == FamilyType.NONE) || player.canFoundCityFamily(eFamily);
							}
						}

						break;
					}

				case DecisionType.CHOOSE_ITEM:
					{
						ChooseItemDecision chooseDecision = (ChooseItemDecision)pDecision;

						SelectedDecisionPanel.SetInt("NumOptions", 2);

						// Slot 0 links to the item the decision is about, using the item type and
						// data the decision supplies.
						UIAttributeTag subTag = SelectedDecisionPanel.GetSubTag("-Option", 0);
						subTag.Label = chooseDecision.getPrompt();
						subTag.ItemType = chooseDecision.getItemType().ToStringCached();
						subTag.Data = chooseDecision.getItemData().ToStringCached();
						subTag.SetBool("IsInteractable", true);

						subTag = SelectedDecisionPanel.GetSubTag("-Option", 1);
						subTag.Label = TEXT("TEXT_HELPTEXT_OK");
						subTag.ItemType = ItemType.MAKE_DECISION.ToStringCached();
						// The OK slot's payload is built directly as "<decision ID>,1", not
						// through WidgetDataScope.
						subTag.Data = pDecision.miID.ToString() + ",1";

						break;
					}

				case DecisionType.OFFER_DIPLOMACY:
					{
						DiplomacyDecision decision = (DiplomacyDecision)pDecision;

						DiplomacyType eDiplomacy = decision.getDiplomacy();

						// With no diplomacy type, nothing is written to the panel for this
						// decision.
						if (eDiplomacy != DiplomacyType.NONE)
						{
							TeamType eTeam2 = decision.getTeam(Game);
							TribeType eTribe2 = decision.getTribe();
							int iMoney = decision.getMoney();

							SelectedDecisionPanel.SetInt("NumOptions", 2);

							// This layout writes flat "Option0-" and "Option1-" keys on the panel
							// itself instead of going through option sub-tags.
							SelectedDecisionPanel.SetKey("Option0-Label", TEXT("TEXT_HELPTEXT_YES"));
							using (var widgetData = new WidgetDataScope("MAKE_DECISION", pDecision.miID.ToStringCached(), 0.ToStringCached()))
							{
								SelectedDecisionPanel.SetKey("Option0-ItemType", widgetData.Type);
								SelectedDecisionPanel.SetKey("Option0-ItemData", widgetData.DataList);
								// Yes can be clicked only when the player's whole money covers the
								// offered amount: with 40 money and an offer of 50 it is disabled.
								// No can always be clicked.
								SelectedDecisionPanel.SetBool("Option0-IsInteractable", player.getMoneyWhole() >= iMoney);
							}

							SelectedDecisionPanel.SetKey("Option1-Label", TEXT("TEXT_HELPTEXT_NO"));
							using (var widgetData = new WidgetDataScope("MAKE_DECISION", pDecision.miID.ToStringCached(), 1.ToStringCached()))
							{
								SelectedDecisionPanel.SetKey("Option1-ItemType", widgetData.Type);
								SelectedDecisionPanel.SetKey("Option1-ItemData", widgetData.DataList);
								SelectedDecisionPanel.SetBool("Option1-IsInteractable", true);
							}
						}
						break;
					}

				case DecisionType.UPGRADE_CHARACTER:
					{
						UpgradeCharacterDecision decision = (UpgradeCharacterDecision)pDecision;
						Character character = Game.character(decision.getCharacterID());

						int iNumUpgrades = decision.getNumUpgrades();
						SelectedDecisionPanel.SetInt("NumOptions", iNumUpgrades);

						// First pass: every slot whose upgrade is a trait gets the trait label.
						for (int i = 0; i < iNumUpgrades; ++i)
						{
							UIAttributeTag optionSubTag = SelectedDecisionPanel.GetSubTag("-Option", i);
							TraitType eTrait = decision.getTrait(i);
							if (eTrait != TraitType.NONE)
							{
								using (var buildDisposable = CollectionCache.GetStringBuilderScoped())
								{
									StringBuilder linkBuilder = buildDisposable.Value;

									TEXT(linkBuilder, "TEXT_CHARACTER_UPGRADE_DECISION_TRAIT", HelpText.buildTraitLinkVariable(eTrait, character, true));

									optionSubTag.LabelSB = linkBuilder;
									optionSubTag.IsInteractable = true;

									// Upgrade payloads add the character ID as a fourth element
									// after the decision ID and option index.
									using (var widgetData = new WidgetDataScope("MAKE_DECISION", pDecision.miID.ToStringCached(), i.ToStringCached(), character.getID().ToStringCached()))
									{
										optionSubTag.ItemType = widgetData.Type;
										optionSubTag.DataSB = widgetData.DataList;
									}
								}
							}
						}

						// Second pass: for each rating type from 0 up to ratingsNum, every slot
						// whose upgrade rating equals that type is labelled with the current value
						// and the value plus one. A rating at 2 reads as going from 2 to 3.
						for (RatingType eRating = 0; eRating < Infos.ratingsNum(); ++eRating)
						{
							for (int i = 0; i < iNumUpgrades; ++i)
							{
								UIAttributeTag optionSubTag = SelectedDecisionPanel.GetSubTag("-Option", i);
								if (decision.getRating(i) == eRating)
								{
									using (var buildDisposable = CollectionCache.GetStringBuilderScoped())
									{
										StringBuilder linkBuilder = buildDisposable.Value;

										TEXT(linkBuilder, "TEXT_CHARACTER_UPGRADE_DECISION_RATING", HelpText.buildRatingLinkVariable(eRating), character.getRating(eRating).TEXTVAR(), (character.getRating(eRating) + 1).TEXTVAR());

										optionSubTag.LabelSB = linkBuilder;
										optionSubTag.IsInteractable = true;

										using (var widgetData = new WidgetDataScope("MAKE_DECISION", pDecision.miID.ToStringCached(), i.ToStringCached(), character.getID().ToStringCached()))
										{
											optionSubTag.ItemType = widgetData.Type;
											optionSubTag.DataSB = widgetData.DataList;
										}
									}
								}
							}
						}
						break;
					}

				case DecisionType.CHOOSE_ARCHETYPE:
					{
						ArchetypeDecision decision = (ArchetypeDecision)pDecision;

						int iNumArchetypes = decision.getNumArchetypes();
						SelectedDecisionPanel.SetInt("NumOptions", iNumArchetypes);

						for (int i = 0; i < iNumArchetypes; ++i)
						{
							UIAttributeTag optionSubTag = SelectedDecisionPanel.GetSubTag("-Option", i);
							TraitType eArchetype = decision.getArchetype(i);

							// The label is filled only for a real archetype, but every slot still
							// gets click data and is made clickable.
							if (eArchetype != TraitType.NONE)
							{
								using (var buildDisposable = CollectionCache.GetStringBuilderScoped())
								{
									StringBuilder linkBuilder = buildDisposable.Value;

									HelpText.buildTraitLink(linkBuilder, eArchetype, null, true);
									optionSubTag.LabelSB = linkBuilder;
								}

								optionSubTag.SetBool("IsInteractable", true);
							}

							using (var widgetData = new WidgetDataScope("MAKE_DECISION", pDecision.miID.ToStringCached(), i.ToStringCached()))
							{
								optionSubTag.ItemType = widgetData.Type;
								optionSubTag.DataSB = widgetData.DataList;
								optionSubTag.IsInteractable = true;
							}
						}


						break;
					}

				default:
					// Any decision type without a layout here sets miLastDecision to -1.
					miLastDecision = -1;
					break;
				}
			}
		}

		//
		// Internal Widgets
		//
		protected virtual void updateUnitInfo(Unit pUnit)
		{
			using (new UnityProfileScope("ClientUI.updateUnitInfo"))
			{
				int iID = pUnit.getID();
				Player player = mManager.activePlayer();

				// The widget's tag is keyed by unit ID, so each unit's info lives in its own tag.
				UIAttributeTag subTag = ui.GetUIAttributeTag("Unit", iID);
				subTag.SetInt("Data", iID);
				subTag.SetTEXT("Name", TextManager, HelpText.buildLinkTextVariable(HelpText.buildUnitNameVariable(pUnit, Game), ItemType.HELP_LINK, "HELP_SELECT_UNIT", pUnit.getID().ToStringCached()));

				// Current action is shown only for the active player's own unit while it is
				// improving a tile. The text is filled only when the tile already has an
				// improvement.
				bool bThisUnit = (pUnit.player() == player) && pUnit.isImprovingTile();
				if (bThisUnit)
				{
					Tile tile = pUnit.tile();
					if (tile.hasImprovement())
					{
						using (var buildDisposable = CollectionCache.GetStringBuilderScoped())
						{
							StringBuilder actionBuilder = buildDisposable.Value;

							HelpText.buildImprovementLink(actionBuilder, tile.getImprovement(), tile).Append(" ");
							HelpText.buildTurnsText(actionBuilder, tile.calculateUnitImprovementBuildTurns(), Game);

							subTag.SetKey("CurrentAction", actionBuilder);
						}
					}
				}
				subTag.SetBool("CurrentAction-IsActive", bThisUnit);

				getUnitWidgetStatus(subTag, pUnit);

				// Attack and defense are shown separately only when they differ; equal values show
				// as one strength. A unit that cannot deal damage shows defense only.
				if (pUnit.canDamage())
				{
					int iAttack = pUnit.modifiedAttack();
					int iDefense = pUnit.modifiedDefense();

					if (iAttack != iDefense)
					{
						subTag.SetTEXT("Strength", TextManager, HelpText.buildAttackUnitLinkVariable(pUnit));
						subTag.SetTEXT("Defense", TextManager, HelpText.buildDefenseUnitLinkVariable(pUnit));
						subTag.SetBool("Strength-IsActive", true);
						subTag.SetBool("Defense-IsActive", true);
					}
					else
					{
						subTag.SetTEXT("Strength", TextManager, HelpText.buildStrengthUnitLinkVariable(pUnit));
						subTag.SetBool("Strength-IsActive", true);
						subTag.SetBool("Defense-IsActive", false);
					}
				}
				else
				{
					subTag.SetTEXT("Defense", TextManager, HelpText.buildDefenseUnitLinkVariable(pUnit));

					subTag.SetBool("Strength-IsActive", false);
					subTag.SetBool("Defense-IsActive", true);
				}

				subTag.SetTEXT("Movement", TextManager, HelpText.buildMovementValueLinkVariable(pUnit));

				int iRange = pUnit.range();
				// Range and critical lines are written and activated only when the value is above
				// zero.
				if (iRange > 0)
				{
					subTag.SetTEXT("Range", TextManager, HelpText.buildRangeValueLinkVariable(pUnit));
				}
				subTag.SetBool("Range-IsActive", iRange > 0);

				int iCrit = pUnit.criticalChance();
				if (iCrit > 0)
				{
					subTag.SetTEXT("Critical", TextManager, HelpText.buildCriticalValueLinkVariable(pUnit));
				}
				subTag.SetBool("Critical-IsActive", iCrit > 0);

				bool bHasFamily = pUnit.hasFamily();
				if (bHasFamily)
				{
					subTag.SetTEXT("Family", TextManager, HelpText.buildFamilyCrestLinkVariable(pUnit.getFamily(), Game));
				}
				subTag.SetBool("Family-IsActive", bHasFamily);

				bool bCanPromote = pUnit.info().mbPromote;
				using (var buildDisposable = CollectionCache.GetStringBuilderScoped())
				{
					StringBuilder sb = buildDisposable.Value;

					if (bCanPromote)
					{
						// At most 3 promotions constrain the layout: with 5 promotions the
						// constraint is 3.
						int iNumPromotions = updateUnitPromotionData(subTag, pUnit, false, true);
						subTag.SetInt("Promotions-Constraint", Math.Min(iNumPromotions, 3));

						using (var widgetData = new WidgetDataScope(ItemType.HELP_LINK.ToStringCached(), "HELP_UNIT_LEVEL", iID.ToStringCached()))
						{
							bool bActuallyCanPromote = pUnit.canPromoteFree(player);
							// The level numeral is coloured only when the unit can currently be
							// promoted for free, and it becomes a help link to the unit level.
							using (HelpText.buildColorTextOptionalScope(sb, true, bActuallyCanPromote))
							{
								HelpText.buildLinkText(sb, pUnit.getLevel().ToRomanNumeral(), widgetData);
							}

							subTag.SetKey("Level", sb);
							subTag.SetKey("LevelData", widgetData.DataList);
							subTag.SetBool("CanPromoteFree", bActuallyCanPromote);
						}
					}
					else
					{
						// A unit type that cannot promote shows only its level numeral, with no
						// link, and its promotion fields are zeroed.
						pUnit.getLevel().ToRomanNumeral(sb);
						subTag.SetKey("Level", sb);
						subTag.SetBool("CanPromoteFree", false);
						subTag.SetInt("NumPromotions", 0);
						subTag.SetBool("HasPromotions", false);
					}
				}

				subTag.SetKey("Icon", spriteRepo.GetSpritePath(pUnit.getType()));

				subTag.SetTEXT("Cooldown", TextManager, HelpText.buildUnitCooldownLinkVariable(pUnit, mManager));

				string szIcon = getUnitCooldownIcon(pUnit);
				if (!string.IsNullOrEmpty(szIcon)) subTag.SetKey("Widget-Cooldown", szIcon);

				// The cooldown line is shown for a cooldown, pass, skip, sentry or sleep state, or
				// for an automated unit. The cooldown icon widget appears only when an icon path
				// is returned.
				bool bShowCooldown = pUnit.hasCooldown() || pUnit.isPass() || pUnit.isSkip() || pUnit.isSentry( ) || pUnit.isSleep();
				subTag.SetBool("Cooldown-IsActive", bShowCooldown || pUnit.isAutomated());
				subTag.SetBool("Widget-Cooldown-IsActive", !string.IsNullOrEmpty(szIcon));

				// Fatigue pips are drawn only for units on the active player's team.
				if (pUnit.getTeam() == player.getTeam())
				{
					int iFatigueLimit = pUnit.getFatigueLimit();
					subTag.SetInt("Movement-Count", iFatigueLimit);

					// One pip is drawn per step up to the fatigue limit. With a limit of 4 and 2
					// steps to fatigue, pips 0 and 1 use the move colour and pips 2 and 3 use the
					// fatigue colour.
					for (int i = 0; i < iFatigueLimit; ++i)
					{
						UIAttributeTag movementSubTag = subTag.GetSubTag("-Movement", i);
						movementSubTag.SetKey("Color", (i < pUnit.getStepsToFatigue()) ? Infos.color(Infos.Globals.COLOR_UNIT_MOVE).mzHexValue : Infos.color(Infos.Globals.COLOR_UNIT_FATIGUE_MOVE).mzHexValue);
					}

					// The movement preview is refreshed only for units on the active player's
					// team.
					updateUnitMovementPreview(pUnit);
				}

				using (var buildDisposable = CollectionCache.GetListScoped<ColorType>())
				{
					List<ColorType> banner = buildDisposable.Value;
					// Fortify Percent
					bool bCanFortify = pUnit.getBannerFortifyColors(banner);

					if (bCanFortify)
					{
						for (int i = 0; i < banner.Count; ++i)
						{
							UIAttributeTag subTagColor = subTag.GetSubTag("-Fortify", i);
							subTagColor.SetKey("Color", ColorManager.GetColorHex(banner[i]));
						}

						subTag.SetInt("Fortify-Max", banner.Count);
					}
					subTag.SetBool("Fortify-IsActive", bCanFortify);
				}

				subTag.SetInt("CurrentHP", pUnit.getHP());
				subTag.SetInt("MaxHP", pUnit.getHPMax());
				// The health bar shows only when the unit is damaged.
				subTag.SetBool("ShowHealthbar", pUnit.isDamaged());

				// A level-1 unit reports 0 here.
				subTag.SetInt("NumLevels", pUnit.getLevel() - 1);

				bool bHasGeneral = pUnit.hasGeneral();
				if (bHasGeneral)
				{
					Character character = pUnit.general();

					CharacterPortraitType ePortrait = character.getCharacterPortrait();
					// The portrait and general ID are set only when the character has a portrait.
					// The click data is set for every general.
					if (ePortrait != CharacterPortraitType.NONE)
					{
						subTag.SetKey("General", spriteRepo.GetSpritePath(ePortrait, character.getAgeGroup()));
						subTag.SetInt("GeneralID", pUnit.getGeneralID());
					}

					using (var widgetData = new WidgetDataScope("UNIT_GENERAL", pUnit.getID().ToStringCached(), pUnit.getGeneralID().ToStringCached()))
					{
						subTag.SetKey("General-Data", widgetData.DataList);
					}

					TraitType eArchetype = character.getArchetype();
					if (eArchetype != TraitType.NONE)
					{
						// Leaders use the archetype icon as is, and other generals use its
						// "_SILVER" variant. Without an archetype, the icon falls back to the
						// leader or non-leader banner icon.
						if (character.isLeader())
						{
							subTag.SetKey("GeneralIcon", Infos.trait(eArchetype).mzIconName);
						}
						else
						{
							subTag.SetKey("GeneralIcon", Infos.trait(eArchetype).mzIconName + "_SILVER");
						}
					}
					else if (character.isLeader())
					{
						subTag.SetKey("GeneralIcon", "Banner_General_Icon");
					}
					else
					{
						subTag.SetKey("GeneralIcon", "Banner_General_Icon2");
					}
				}
				subTag.SetBool("HasGeneral", bHasGeneral);
			}
		}

		//
		// Internal Widgets
		//
		public virtual void updateUnitBannerSelection(Unit pUnit)
		{
			UIAttributeTag subTag = ui.GetUIAttributeTag("UnitWidget", pUnit.getID());
			// The banner is in the selected state only when this exact unit is the selected unit.
			// It uses the selection colour when selected and the tile-highlight colour otherwise.
			bool bSelected = mManager.Selection.getSelectedUnit() == pUnit;

			ColorType colorType = bSelected ? Infos.Globals.COLOR_SELECTION : Infos.Globals.COLOR_TILE_HIGHLIGHT;
			subTag.SetKey("MouseoverColor", ColorManager.GetColorHex(colorType));

			subTag.SetBool("IsSelected", bSelected);
		}
	}
}
