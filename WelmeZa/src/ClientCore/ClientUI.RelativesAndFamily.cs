/*
 * Fills the selected-character and selected-family panels from game state: a character's living
 * relatives, the family's luxury-trade and mission actions, its living members and its cities,
 * plus promotion and upgrade buttons for a unit. Each panel method builds its entries in a pooled
 * collection and writes one indexed UI tag per entry. It then deactivates tags left over from an
 * earlier, longer fill, using a high-water mark that is either a field or the maxButtons value
 * passed in and returned. Pooled collections come from scoped acquires and are released when their
 * using block ends, so they must not be kept. The promotion and upgrade methods only append to a
 * list the caller supplies.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;

namespace WelmeZa.ClientCore
{
	public partial class ClientUI : TextHelper, IUIEventListener
   	{
		/// <summary>
		/// Builds the list in a fixed order and returns its size. First come living spouses, each
		/// followed by the living children shared with them. Then come the remaining living
		/// children, then the living father and his other living children, then the mother and
		/// hers. Example: spouse S with shared child A, child B by another partner, father F with
		/// children self and C; the list is S, A, B, F, C.
		/// </summary>
		protected virtual int updateCharacterRelatives(Character pSelectedCharacter)
		{
			using (ReleasePool<List<UIActionButtonData>>.AcquireScope pool0
				= CollectionCache.GetListScoped<UIActionButtonData>())
			{
				List<UIActionButtonData> actionButtons = pool0.Value;

				using (ReleasePool<HashSet<int>>.AcquireScope pool1 = CollectionCache.GetHashSetScoped<int>())
				using (ReleasePool<List<int>>.AcquireScope pool2 = CollectionCache.GetListScoped<int>())
				{
					// Records children already placed after a spouse, so the pass over all
					// children skips them instead of listing them twice.
					var spouseChildren = pool1.Value;
					var selectedRelative = pool2.Value;

					int characterID = pSelectedCharacter.getID();

					foreach (int id in pSelectedCharacter.getSpouses())
					{
						Character loopSpouse = Game.character(id);
						// Children shared with a dead spouse are not lost, because they never
						// enter spouseChildren and are picked up by the pass over all children.
						if (loopSpouse.isAlive() && !selectedRelative.Contains(id)) {
							selectedRelative.Add(id);
							
							//Append children shared with this spouse
							foreach (int loopChildID in loopSpouse.getChildren()) {
								Character loopChild = Game.character(loopChildID);
								// The isChildOf check drops the spouse's children by other
								// partners; those belong to the spouse, not the selected
								// character.
								if (loopChild.isAlive() && loopChild.isChildOf(pSelectedCharacter)) {									
									selectedRelative.Add(loopChildID);
									spouseChildren.Add(loopChildID);
								}
							}
						}							
					}

					//Append the rest of the children to the list
					foreach (int id in pSelectedCharacter.getChildren()) {
						Character loopChild = Game.character(id);
						if (!spouseChildren.Contains(id) && loopChild.isAlive()) {
							selectedRelative.Add(id);
						}
					}

					//Append parents and siblings
					if (pSelectedCharacter.hasFather()) {
						// The father is listed only if alive, but his children are scanned either
						// way, so siblings through a dead parent still appear.
						Character character = pSelectedCharacter.father();						
						if (character.isAlive())
							selectedRelative.Add(character.getID());
						foreach (int siblingID in character.getChildren()) {
							// Only living siblings are added, and one seen under both
							// parents is added once because of the Contains check.
							if (characterID != siblingID && !selectedRelative.Contains(siblingID) && Game.character(siblingID).isAlive()) 
								selectedRelative.Add(siblingID);							
						}
					}
					
					if (pSelectedCharacter.hasMother()) {
						Character character = pSelectedCharacter.mother();
						if (character.isAlive())
							selectedRelative.Add(character.getID());
						foreach (int siblingID in character.getChildren()) {
							if (characterID != siblingID && !selectedRelative.Contains(siblingID) && Game.character(siblingID).isAlive()) 
								selectedRelative.Add(siblingID);							
						}
					}

					// The selected character's gender is passed as the second text variable, so a
					// label can agree with both the relative and the selected character.
					TextGenderType selectedGenderText = 
						pSelectedCharacter.gender().mbMasculine ? TextGenderType.MALE : TextGenderType.FEMALE;

					for (int i = 0; i < selectedRelative.Count; i++) {
						var relativeChar = Game.character(selectedRelative[i]);
						// Tags are fetched by index, so tag i always shows selectedRelative[i] and
						// the IDs written here line up with the list order.
						UIAttributeTag buttonTag = ui.GetUIAttributeTag("SelectedCharacterPanel-Relative", i);
						TextGenderType loopGenderText = relativeChar.gender().mbMasculine ? TextGenderType.MALE : TextGenderType.FEMALE;

						// Set Character button data
						RelativeType eRelative = relativeChar.getCharacterRelation(pSelectedCharacter);
						bool shouldShow = eRelative != RelativeType.NONE;
						IxretecAssert.Assert(shouldShow,
							"Unrelated character included in relative list. Perhaps characters got assigned as children incorrectly?");
						if (shouldShow)
						{
							TextType relationType = Infos.relative(eRelative).mShortText;
							// When the relative info has no short text, the Label key is not
							// written for this tag at all.
							if (relationType != TextType.NONE)
								buttonTag.SetKey("Label", TEXT(relationType, loopGenderText.TEXTVAR(), selectedGenderText.TEXTVAR()) , "-", false);
							buttonTag.SetInt("ID", selectedRelative[i], "-", false);
						}

						buttonTag.IsActive = shouldShow;
					}

					//Clear out old UI elements
					if (selectedRelative.Count > maxSelectedCharacterRelativeButtonsCount) {
						SelectedCharacterPanel.SetKey("Relatives-Count", (selectedRelative.Count).ToStringCached(), "-", false);					
						maxSelectedCharacterRelativeButtonsCount = selectedRelative.Count;
					}
					else {
						for (int i = selectedRelative.Count; i < maxSelectedCharacterRelativeButtonsCount; i++) {
							UIAttributeTag buttonTag = ui.GetUIAttributeTag("SelectedCharacterPanel-Relative", i);
							buttonTag.IsActive = false;
						}
					}

					// The section is hidden entirely when no living relative was found.
					SelectedCharacterPanel.SetBool("Relatives-IsVisible", selectedRelative.Count > 0, "-", false);

					return selectedRelative.Count;
				}
			}
		}
		
		/// <summary>
		/// Collects luxury send or return buttons per resource, then mission buttons for missions
		/// whose target is a family subject, then hands the list to CreateContextButtons. It writes
		/// the list into the "-Button" sub-tags of tag. maxButtons is the caller's high-water mark;
		/// the returned value, possibly larger, should be passed back on the next call.
		/// </summary>
		protected virtual int updateFamilyActions(UIAttributeTag tag, FamilyType eSelectedFamily, int maxButtons)
		{
			using (new UnityProfileScope("ClientUI.updateFamilyActions"))
			{
				bool bControl = Interfaces.Input.isControlDown();
				Player activePlayer = mManager.activePlayer();

				using (ReleasePool<List<UIActionButtonData>>.AcquireScope pool0
					= CollectionCache.GetListScoped<UIActionButtonData>())
				{
					List<UIActionButtonData> actionButtons = pool0.Value;

					// FAMILY
					for (ResourceType eLoopResource = 0; (sbyte)eLoopResource < (sbyte)Infos.resourcesNum(); eLoopResource = (ResourceType)((sbyte)eLoopResource + 1))
					{
						// Sending is tested first, and returning is offered only when sending is
						// not possible, so each resource yields at most one button. The trailing 1
						// or 0 in the widget data tells send from return.
						if (activePlayer.canTradeFamilyLuxury(eSelectedFamily, eLoopResource, true)) {
							UIActionButtonData newActionButton = new UIActionButtonData(
								TEXT("TEXT_UI_FAMILY_ACTIONS_SEND_LUXURY", HelpText.buildResourceLinkVariable(eLoopResource)),
								"",
								"",
								CreateWidgetData(ItemType.TRADE_FAMILY_LUXURY, Infos.family(eSelectedFamily).SafeTypeString(), Infos.resource(eLoopResource).SafeTypeString(), 1),
								activePlayer.canTradeFamilyLuxury(eSelectedFamily, eLoopResource, true, true),
								spriteRepo.GetSpriteName(eLoopResource),
								false,
								"#ffffff");
							actionButtons.Add(newActionButton);
						}
						else if (activePlayer.canTradeFamilyLuxury(eSelectedFamily, eLoopResource, false))
						{
							UIActionButtonData newActionButton = new UIActionButtonData(
								TEXT("TEXT_UI_FAMILY_ACTIONS_RETURN_LUXURY", HelpText.buildResourceLinkVariable(eLoopResource)),
								"",
								"",
								CreateWidgetData(ItemType.TRADE_FAMILY_LUXURY, Infos.family(eSelectedFamily).SafeTypeString(), Infos.resource(eLoopResource).SafeTypeString(), 0),
								activePlayer.canTradeFamilyLuxury(eSelectedFamily, eLoopResource, false, true),
								spriteRepo.GetSpriteName(eLoopResource),
								false,
								"#ffffff",
								"Return");
							actionButtons.Add(newActionButton);
						}
					}

					// The family's type string serves as the mission agent type for every mission
					// check below.
					string missionAgentType = Infos.family(eSelectedFamily).mzType;

					// MISSIONS
					for (MissionType eLoopMission = 0; (int)eLoopMission < (int)Infos.missionsNum(); eLoopMission = (MissionType)((int)eLoopMission + 1))
					{
						InfoMission infoMission = Infos.mission(eLoopMission);

						// Make sure mission target is a family subject
						if (!infoMission.mbVisibleTarget)
							continue;

						SubjectType missionTarget = Infos.mission(eLoopMission).meSubjectTarget;

						if (missionTarget == SubjectType.NONE)
							continue;

						// Only missions whose target subject is in the family subject class go on;
						// all others are skipped.
						if (Infos.subject(missionTarget).meClass != Infos.Globals.FAMILY_SUBJECTCLASS)
							continue;

						bool missionStarted = false;

						using (new UnityProfileScope("ClientUI.updateFamilyActions.FamilyTargetMissions"))
						{
							// For a valid target, one button is added per character who can start
							// the mission, labelled by buildMissionButtonLabel.
							if (activePlayer.isValidSubjectFamily(missionTarget, eSelectedFamily))
							{
								// Does this mission require a target character in the family?
								using (ReleasePool<List<Character>>.AcquireScope pool1 = CollectionCache.GetListScoped<Character>())
								{
									// The list holds every active character in the game, not only
									// family members; canStartMission does the filtering.
									Game.getActiveCharacters(pool1.Value);

									foreach (Character pCharacter in pool1.Value)
									{
										if (!activePlayer.canStartMission(eLoopMission, pCharacter, missionAgentType))
											continue;

										using (ReleasePool<StringBuilder>.AcquireScope pool2 = CollectionCache.GetStringBuilderScoped())
										{
											buildMissionButtonLabel(pool2.Value, eLoopMission, pCharacter, missionAgentType, activePlayer, false);

											actionButtons.Add(new UIActionButtonData(
												pool2.Value.ProfiledToString(),
												"",
												"",
												CreateWidgetData(ItemType.START_MISSION, Infos.mission(eLoopMission), pCharacter.getID(), missionAgentType),
												activePlayer.testMissionEnabled(eLoopMission, pCharacter, missionAgentType),
												Infos.mission(eLoopMission).mzIcon,
												false,
												"#ffffff"));
										}

										// Set once any character button exists for this mission,
										// which suppresses the free-start button below.
										missionStarted = true;
									}
								}

								// Does this mission allow for free mission start
								if (!missionStarted
								    && Infos.mission(eLoopMission).mbVisibleAlways
								    && !Infos.mission(eLoopMission).mbDisabled)
								{
									// If mission is valid, add one version not associated with a city
									if (activePlayer.isMissionSubjectsValid(eLoopMission, null, missionAgentType, true))
									{
										// The free-start button carries character ID -1 and passes
										// false where character buttons pass testMissionEnabled.
										actionButtons.Add(new UIActionButtonData(
											TextManager.TEXT(Infos.mission(eLoopMission).meName),
											"",
											"",
											CreateWidgetData(ItemType.START_MISSION, Infos.mission(eLoopMission), -1, missionAgentType),
											false,
											Infos.mission(eLoopMission).mzIcon,
											false,
											"#ffffff"));
									}
								}
							}
						}
					}

					// FAMILY ACTIONS
					int numContextButtons = CreateContextButtons(
						tag,
						actionButtons,
						null,
						Infos.family(eSelectedFamily).SafeTypeString(),
						Infos.Globals.FAMILY_SUBJECTCLASS);

					// Visibility here depends only on actionButtons.Count; numContextButtons,
					// returned by the call above, feeds only HasAnyActions at the end.
					tag.SetKey("Actions-IsVisible", (actionButtons.Count > 0).ToStringCached(), "-", false);

					// Example: maxButtons 5 with 7 buttons sets ActionButtons-Count to 7 and
					// returns 7. A later call with 3 buttons then deactivates sub-tags 3 to 6.
					if (maxButtons < actionButtons.Count) {
						maxButtons = actionButtons.Count;
						tag.SetInt("ActionButtons-Count", maxButtons, "-", false);
					}
					
					//Set all the active action buttons here
					tag.SetInt("ActionButtons-VisibleCount", actionButtons.Count, "-", false);
					for (int i = 0; i < actionButtons.Count; i++) {
						var actionBtn = actionButtons[i];
						var buttonTag = tag.GetSubTag("-Button", i);

						var iconImage = GetActionIconForButton(actionBtn);
						// The icon name goes through the game sprite repository, and IconIsActive
						// is false when the button has no icon name.
						buttonTag.SetKey("Icon", ui.GetGameSpriteRepository().GetSpriteNameByName(iconImage), "-", false);
						buttonTag.SetKey("IconIsActive", (!string.IsNullOrEmpty(iconImage)).ToStringCached(), "-", false);
						buttonTag.Label = actionBtn.Label;
						buttonTag.IsInteractable = actionBtn.IsInteractable;
						buttonTag.SetKey("State", actionBtn.State, "-", false);
						buttonTag.ItemType = actionBtn.Data.Type;
						buttonTag.IsActive = true;
						using (ReleasePool<StringBuilder>.AcquireScope sbScope = CollectionCache.GetStringBuilderScoped())
						{
							actionBtn.Data.AppendDataString(sbScope.Value);
							buttonTag.DataSB = sbScope.Value;
						}
					}

					// Disable the buttons beyond the amount in this list
					for (int i = actionButtons.Count; i < maxButtons; i++) {
						var buttonTag = tag.GetSubTag("-Button", i);
						buttonTag.IsActive = false;
					}

					tag.SetBool("HasAnyActions", (numContextButtons > 0 || actionButtons.Count > 0), "-", false);

					return maxButtons;
				}
			}
		}

		/// <summary>
		/// Comparison for List.Sort that puts older characters first and breaks ties by higher ID
		/// first. Example: ages 30 (charID) and 20 give 20 - 30 = -10, so the 30-year-old sorts
		/// first. Equal ages with IDs 4 and 9 give 9 - 4 = 5, so ID 9 comes first.
		/// </summary>
		protected virtual int CompareCharacterAges(int charID, int otherID)
		{
			Character character = Game.character(charID);
			Character other = Game.character(otherID);

			if (character.getAge() == other.getAge())
				return otherID - charID;
			else
				return other.getAge() - character.getAge();
		}

		/// <summary>
		/// Shows the active player's characters who belong to the selected family, oldest first,
		/// leaving out the family head. Buttons are packed from index 0 in sorted order, so skipped
		/// characters leave no gaps.
		/// </summary>
		protected virtual void UpdateFamilyMembers(FamilyType eSelectedFamily)
		{
			Player activePlayer = mManager.activePlayer();

			// Populate Living Members
			using (var pool = CollectionCache.GetListScoped<int>())
			{
				var aCharacter = pool.Value;
				activePlayer.getActiveCharacters(aCharacter);
				aCharacter.Sort(CompareCharacterAges);
				
				int numVisibleCharacterButtons = 0;

				foreach (int characterID in aCharacter)
				{
					Character character = Game.character(characterID);
					if (character.getFamily() != eSelectedFamily)
						continue;

					// Family Leader
					if (!character.isFamilyHead())
					{
						UIAttributeTag charButtonTag = SelectedFamilyPanel.GetSubTag("-CharacterButton", numVisibleCharacterButtons);

						charButtonTag.SetKey("State", GetCharacterCardBG(characterID), "-", false);
						charButtonTag.SetInt("ID", characterID, "-", false);
						charButtonTag.IsActive = true;

						numVisibleCharacterButtons++;
					}
				}

				//Clear out old UI elements
				if (numVisibleCharacterButtons > maxSelectedFamilyCharacterButtonsCount)
				{
					SelectedFamilyPanel.SetInt("CharacterButtons-Count", (numVisibleCharacterButtons), "-", false);
					maxSelectedFamilyCharacterButtonsCount = numVisibleCharacterButtons;
				}
				else
				{
					// Unlike the other panels, this branch sets the active state of every tag up
					// to the mark, not only the tail.
					for (int i = 0; i < maxSelectedFamilyCharacterButtonsCount; i++)
					{
						UIAttributeTag charButtonTag = SelectedFamilyPanel.GetSubTag("-CharacterButton", i);
						charButtonTag.IsActive = i < numVisibleCharacterButtons;
					}
				}

				SelectedFamilyPanel.SetKey("Members-Title", TEXT("TEXT_UI_FAMILY_ACTIONS_LIVING_MEMBERS_TITLE"), "-", false);
				SelectedFamilyPanel.SetBool("Members-IsVisible", numVisibleCharacterButtons > 0, "-", false);
			}
		}

		/// <summary>
		/// Lists the family's cities in the order Game.getCities returns them. Each button holds
		/// the city name as label and its ID as a string in Data.
		/// </summary>
		protected virtual void UpdateFamilyCities(FamilyType eSelectedFamily)
		{
			// Populate Cities
			int numVisibleCityButtons = 0;

			foreach (City city in Game.getCities())
			{
				if (city.getFamily() != eSelectedFamily)
					continue;

				UIAttributeTag cityButtonTag = SelectedFamilyPanel.GetSubTag("-CityButton", numVisibleCityButtons);
				cityButtonTag.IsActive = true;
				cityButtonTag.Label = city.getName();
				cityButtonTag.Data = (city.getID()).ToStringCached();
				numVisibleCityButtons++;
			}

			//Clear out old UI elements
			if (numVisibleCityButtons > maxSelectedFamilyCityButtonsCount)
			{
				// Same only-growing high-water mark as the other panels, with Cities-Count raised
				// only when more cities are shown than ever before.
				maxSelectedFamilyCityButtonsCount = numVisibleCityButtons;
				SelectedFamilyPanel.SetInt("Cities-Count", maxSelectedFamilyCityButtonsCount, "-", false);
			}
			else
			{
				for (int i = numVisibleCityButtons; i < maxSelectedFamilyCityButtonsCount; i++)
				{
					UIAttributeTag cityButtonTag = SelectedFamilyPanel.GetSubTag("-CityButton", i);
					cityButtonTag.IsActive = false;
				}
			}

			SelectedFamilyPanel.SetKey("Cities-Title", TEXT("TEXT_UI_FAMILY_ACTIONS_CITIES_TITLE"), "-", false);

			SelectedFamilyPanel.SetBool("Cities-IsVisible", (numVisibleCityButtons > 0), "-", false);
		}

		/// <summary>
		/// Appends one button per promotion the unit can take. Nothing is added when the unit or
		/// tile is null or the unit has a queue list; the tile is only null-checked.
		/// </summary>
		protected virtual void PopulatePromotionButtonsForTile(List<UIActionButtonData> actionButtons, Player pActivePlayer, Unit pSelectedUnit, Tile pTile)
		{
			if (pSelectedUnit == null || pTile == null)
			{
				return;
			}

			if (pSelectedUnit.hasQueueList())
			{
				return;
			}

			for (PromotionType eLoopPromotion = 0; (int)eLoopPromotion < (int)Infos.promotionsNum(); eLoopPromotion = (PromotionType)((int)eLoopPromotion + 1))
			{
				if (pSelectedUnit.canPromote(eLoopPromotion, pActivePlayer))
				{
					using (ReleasePool<StringBuilder>.AcquireScope pool0 = CollectionCache.GetStringBuilderScoped())
					{
						StringBuilder tempBuilder = pool0.Value;

						// The cost text is filled only when the unit can train a level; otherwise
						// the button's cost string is empty.
						if (pSelectedUnit.canTrainLevel())
						{
							// Train XP is negated so it reads as a cost. Example: train XP 10
							// shows -10 next to the training yield icon.
							TEXT(tempBuilder, "TEXT_HELPTEXT_CONCAT_SPACE_TWO",
								(-pSelectedUnit.getTrainXP()).TEXTVAR(),
								HelpText.buildYieldIconLinkVariable(Infos.Globals.TRAINING_YIELD), null, null);
						}

						using (ReleasePool<StringBuilder>.AcquireScope pool1 = CollectionCache.GetStringBuilderScoped())
						{
							StringBuilder tempBuilder2 = pool1.Value;

							UIActionButtonData newActionButton = new UIActionButtonData(
								TEXT(Infos.promotion(eLoopPromotion).mName),
								HelpText.buildPromotionLink(tempBuilder2, eLoopPromotion, true).ProfiledToString(),
								tempBuilder.ProfiledToString(),
								CreateWidgetData(ItemType.PROMOTE, pSelectedUnit.getID(), Infos.promotion(eLoopPromotion)),
								pSelectedUnit.canPromote(eLoopPromotion, pActivePlayer, true),
								spriteRepo.GetSpriteName(Infos.promotion(eLoopPromotion).meEffectUnit),
								false,
								"Promotion");
							actionButtons.Add(newActionButton);
						}
					}
				}
			}
		}

		/// <summary>
		/// Appends one "upgrade to" button per unit type the unit can upgrade into on this tile.
		/// The Alt state is read once and passed to both canUpgrade calls, so the listing check and
		/// the enabled flag use the same input.
		/// </summary>
		protected virtual void PopulateUpgradeButtonsForTile(List<UIActionButtonData> actionButtons, Player pActivePlayer, Unit pSelectedUnit, Tile pTile)
		{
			bool bAlt = Interfaces.Input.isAltDown();
			if (pSelectedUnit == null || pTile == null)
			{
				return;
			}

			if (pSelectedUnit.hasQueueList())
			{
				return;
			}

			for (UnitType eLoopUnit = 0; (int)eLoopUnit < (int)Infos.unitsNum(); eLoopUnit = (UnitType)((int)eLoopUnit + 1))
			{
				if (pSelectedUnit.canUpgrade(pTile, eLoopUnit, pActivePlayer, bAlt))
				{
					using (ReleasePool<Dictionary<YieldType, int>>.AcquireScope pool0 = CollectionCache.GetDictionaryScoped<YieldType, int>())
					using (ReleasePool<StringBuilder>.AcquireScope pool1 = CollectionCache.GetStringBuilderScoped())
					{
						// The pooled dictionary is filled with the player's yield costs for the
						// target unit type, with null as the second argument. That dictionary is
						// then formatted into the button's cost text.
						pActivePlayer.getUnitYieldCost(eLoopUnit, null, pool0.Value);
						HelpText.buildBuyYieldCostText(pool1.Value, pool0.Value, pActivePlayer);

						UIActionButtonData newActionButton = new UIActionButtonData(
							TEXT("TEXT_UI_UPGRADE_TO", HelpText.buildUnitNameVariable(eLoopUnit, Game)),
							"^",
							pool1.Value.ProfiledToString(),
							CreateWidgetData(ItemType.UPGRADE, pSelectedUnit.getID(), Infos.unit(eLoopUnit)),
							pSelectedUnit.canUpgrade(pTile, eLoopUnit, pActivePlayer, bAlt, true),
							spriteRepo.GetSpritePath(eLoopUnit),
							false,
							"#ffffff");
						actionButtons.Add(newActionButton);
					}
				}
			}
		}
   	}
}
