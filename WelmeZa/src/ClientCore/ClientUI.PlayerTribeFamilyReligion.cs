/*
 * Fills the UI attribute tags of the selection panels for a selected player, tribe, family and
 * religion, all seen from the active player. Each update method writes names, crest images,
 * opinion text and member lists to tags. The player, tribe and religion panels also build a pooled
 * list of UIActionButtonData and write one "-Button" subtag per entry. Button subtags are reused
 * between updates: each panel keeps a high-water count in a field, raises "ActionButtons-Count"
 * only when the list grows, and switches off slots past the current list instead of removing them.
 * The selection methods store each returned count back into its field, so the next call knows
 * which leftover slots to hide.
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
        /// <summary>
        /// Builds the buttons the active player can use toward pPlayer and writes them under tag.
        /// The result is the larger of maxButtons and the number of buttons made this time. For
        /// example, maxButtons 4 with 6 buttons returns 6 and writes "ActionButtons-Count" as 6,
        /// while 3 buttons returns 4 and writes nothing for the count.
        /// </summary>
        protected virtual int updatePlayerActions(UIAttributeTag tag, Player pPlayer, int maxButtons)
        {
            // Every availability check below is made on the active player, because the buttons are
            // its actions toward the selected player.
            Player pActivePlayer = mManager.activePlayer();

            PlayerType eSelectedPlayer = pPlayer.getPlayer();

            // The list comes from a pool and goes back to CollectionCache when the method returns,
            // so no reference to it may be kept after that.
            using var actionButtonDataScope = CollectionCache.GetListScoped<UIActionButtonData>();
            var actionButtonDatas = actionButtonDataScope.Value;

            //Gifts
            for (YieldType eYield = 0; eYield < Infos.yieldsNum(); eYield++)
            {
                // The check with false decides whether a gift button appears at all. The same
                // check with true decides whether the button is interactable, so a gift can be
                // shown but not clickable.
                if (pActivePlayer.canGiftOrTakeYield(eYield, eSelectedPlayer, false))
                {
                    // The widget data carries GIFT_YIELD, the yield info and the target player, so
                    // a click on the button identifies what to give and to whom.
                    UIActionButtonData yieldButton = new UIActionButtonData(
                        TEXT("TEXT_HELPTEXT_PLAYER_SELECTION_GIFT_YIELD", TEXTVAR_TYPE(Infos.yield(eYield).meName)),
                        null, null, CreateWidgetData(ItemType.GIFT_YIELD, Infos.yield(eYield), eSelectedPlayer),
                        pActivePlayer.canGiftOrTakeYield(eYield, eSelectedPlayer, true));
                    actionButtonDatas.Add(yieldButton);
                }
            }

            //Leader Actions
            Character pLeader = pPlayer.leader();
            // A player without a leader adds no character actions. fillCharacterActions appends to
            // the same list, so its buttons follow the gift buttons in order.
            if (pLeader != null)
            {
                fillCharacterActions(pLeader, actionButtonDatas);
            }

            //Missions
            for (MissionType eMission = 0; eMission < Infos.missionsNum(); eMission++)
            {
                //ignore missions associated with a character
                if (Infos.mission(eMission).meSubjectCharacter == SubjectType.NONE && Infos.mission(eMission).mbVisibleTarget)
                {
                    // Only missions whose target subject belongs to the player subject class are
                    // offered here. A mission with a visible target but NONE as its target subject
                    // is skipped.
                    SubjectType eMissionTarget = Infos.mission(eMission).meSubjectTarget;
                    if (eMissionTarget != SubjectType.NONE &&
                        Infos.subject(eMissionTarget).meClass == Infos.Globals.PLAYER_SUBJECTCLASS)
                    {
                        // The player is passed as its number in string form, for example player 3
                        // becomes "3". The same string is used for the checks and for the button's
                        // widget data.
                        string zTarget = StringCache.ToStringCached((int)eSelectedPlayer);
                        // A mission that can be started gets a button. A second check with the
                        // extra true argument sets whether that button is interactable.
                        if (pActivePlayer.canStartMission(eMission, null, zTarget))
                        {
                            actionButtonDatas.Add(new UIActionButtonData(TEXT(Infos.mission(eMission).meName), "", "",
                                CreateWidgetData(ItemType.START_MISSION, eMission, -1, zTarget),
                                pActivePlayer.canStartMission(eMission, null, zTarget, true), Infos.mission(eMission).mzIcon));
                        }
                        else if (Infos.mission(eMission).mbVisibleAlways && !Infos.mission(eMission).mbDisabled)
                        {
                            // A mission that cannot be started is still shown, as a
                            // non-interactable button, when it is marked always visible and not
                            // disabled. This happens only if its subjects are valid for this
                            // target.
                            if (pActivePlayer.isMissionSubjectsValid(eMission, null, zTarget))
                            {
                                actionButtonDatas.Add(new UIActionButtonData(TEXT(Infos.mission(eMission).meName), "", "",
                                    CreateWidgetData(ItemType.START_MISSION, eMission, -1, zTarget), false,
                                    Infos.mission(eMission).mzIcon));
                            }
                        }
                    }
                }
            }

            //Contexts
            int numContexts = CreateContextButtons(tag, actionButtonDatas, null, StringCache.ToStringCached(eSelectedPlayer), Infos.Globals.PLAYER_SUBJECTCLASS);

            //Number of buttons
            if (maxButtons < actionButtonDatas.Count)
            {
                // The high-water mark only rises, and "ActionButtons-Count" is written only when
                // more slots are needed than any earlier call used.
                maxButtons = actionButtonDatas.Count;
                tag.SetInt("ActionButtons-Count", maxButtons);
            }

            //Set data for tags
            tag.SetInt("ActionButtons-VisibleCount", actionButtonDatas.Count);

            // Each entry fills subtag "-Button" i with its icon, an icon flag, the label, the
            // interactable flag, the item type and the serialized widget data, and marks the
            // subtag active.
            for (int i = 0; i < actionButtonDatas.Count; i++)
            {
                UIActionButtonData data = actionButtonDatas[i];
                UIAttributeTag actionButton = tag.GetSubTag("-Button", i);

                // An empty or null sprite name makes "IconIsActive" the cached string of false.
                var spriteName = GetActionIconForButton(data);
                actionButton.SetKey("Icon", ui.GetGameSpriteRepository().GetSpriteNameByName(spriteName));
                actionButton.SetKey("IconIsActive", StringCache.ToStringCached(! String.IsNullOrEmpty(spriteName)));
                actionButton.Label = data.Label;
                actionButton.IsInteractable = data.IsInteractable;
                actionButton.ItemType = data.Data.Type;
                actionButton.IsActive = true;

                // The widget data is serialized into a pooled builder that is assigned to DataSB.
                // The builder is released at the end of each loop iteration.
                using var usb = CollectionCache.GetStringBuilderScoped();
                data.Data.AppendDataString(usb.Value);
                actionButton.DataSB = usb.Value;
            }

            // Slots left over from an earlier, longer list are deactivated. For example, with 6
            // slots and 2 buttons now, slots 2 to 5 are hidden. The bound here is the field
            // maxSelectedPlayerActionButtonsCount.
            for (int i = actionButtonDatas.Count; i < maxSelectedPlayerActionButtonsCount; i++)
            {
                UIAttributeTag actionButton = tag.GetSubTag("-Button", i);
                actionButton.IsActive = false;
            }

            //Actions
            tag.SetBool("HasAnyActions", actionButtonDatas.Count > 0 || numContexts > 0);
            // The actions section stays active for a player with a leader, even when no button or
            // context button was made.
            tag.SetBool("Actions-IsActive", actionButtonDatas.Count > 0 || numContexts > 0 || pPlayer.hasLeader());

            // Callers assign this value back to their high-water field before the next update.
            return maxButtons;
        }

        /// <summary>
        /// Fills the "SelectedTribe" tag with the name link, an alliance or diplomacy icon, the
        /// known opinion, the crest image and colour, and a HELP_TRIBE link, then refreshes the
        /// tribe's action buttons.
        /// </summary>
        protected virtual void updateTribeSelection(TribeType eTribe)
        {
            // Profiling covers the whole update. builder collects the "Info" text, which gets an
            // icon part and an opinion part, either of which can be absent.
            using var _ = new UnityProfileScope("ClientUI.updateTribeSelection");
            using var __ = CollectionCache.GetStringBuilderScoped(out StringBuilder builder);

            Player activePlayer = mManager.activePlayer();

            SelectedTribe.SetTEXT("Name", HelpText.buildTribeLinkVariable(eTribe, Game, true));

            using(CollectionCache.GetStringBuilderScoped(out StringBuilder tempInfoBuilder))
            {
                // A tribe allied to the active player gets the alliance icon. Any other tribe gets
                // a diplomacy icon only when its diplomacy with the active player's team is not
                // NONE. Either icon is followed by three spaces.
                if (Game.tribeAlly(eTribe) == activePlayer)
                {
                    HelpText.buildAllianceLinkIcon(builder, true).Append("   ");
                }
                else
                {
                    InfoDiplomacy pTribeDiplomacy = Game.tribeDiplomacy(eTribe, activePlayer.getTeam());
                    if (pTribeDiplomacy.meType != DiplomacyType.NONE)
                    {
                        HelpText.buildDiplomacyLinkIcon(builder, pTribeDiplomacy.meType, true).Append("   ");
                    }
                }
            }

            // calculateTribeOpinionRate writes the rate through ref and returns whether it is
            // known. The opinion band is derived from the rate either way, but it is used only
            // when the rate is known.
            int opinionRate = 0;
            bool opinionKnown = activePlayer.calculateTribeOpinionRate(eTribe, ref opinionRate);
            OpinionTribeType opinionTribe = Infos.Helpers.getOpinionTribeFromRate(opinionRate);

            if (opinionKnown)
            {
                // Appends the opinion link and the signed rate, coloured by the band's colour and
                // joined with the two-part concat text.
                TEXT(builder, "TEXT_HELPTEXT_CONCAT_SPACE_TWO", 
                    HelpText.buildOpinionTribeLinkVariable(opinionTribe, eTribe, activePlayer.getPlayer()),
                    HelpText.buildColorTextVariable(HelpText.buildSignedTextVariable(opinionRate), Infos.opinionTribe(opinionTribe).meColor));
            }


            // If the tribe has no icon and no known opinion, "Info" gets an empty builder.
            SelectedTribe.SetKey("Info", builder);
            SelectedTribe.SetKey("Image", spriteRepo.GetSpriteName(Infos.tribe(eTribe).meCrest));

            // The crest tint uses the first player colour of the tribe's team colour, mapped to
            // that colour's crest colour hex.
            PlayerColorType eColor = Infos.teamColor(Infos.tribe(eTribe).meTeamColor).maePlayerColors[0];
            SelectedTribe.SetKey("Image-Color", Infos.color(Infos.playerColor(eColor).meCrestColor).mzHexValue);

            // The tag's item type and data list are copied from the scope while it is still open.
            using (var dataScope = new WidgetDataScope("HELP_LINK", "HELP_TRIBE", StringCache.ToStringCached(eTribe)))
            {
                SelectedTribe.ItemType = dataScope.Type;
                SelectedTribe.DataSB = dataScope.DataList;
            }
            // The returned count is stored back into maxSelectedTribeActionButtonsCount, which
            // also bounds the hiding loop in updateTribeActions.
            maxSelectedTribeActionButtonsCount = updateTribeActions(ui.GetUIAttributeTag("SelectedTribe"), eTribe, maxSelectedTribeActionButtonsCount);
        }

        /// <summary>
        /// Follows the same flow as updatePlayerActions, for a tribe. It adds the leader card and
        /// leader actions, then missions aimed at the tribe subject class, then context buttons,
        /// then the button subtags. Gifts and the leader-based "Actions-IsActive" are not part of
        /// this method.
        /// </summary>
        protected virtual int updateTribeActions(UIAttributeTag tag, TribeType eTribe, int maxButtons)
        {
            using var actionButtonDataScope = CollectionCache.GetListScoped<UIActionButtonData>();
            var actionButtonDatas = actionButtonDataScope.Value;

            Player activePlayer = mManager.activePlayer();

            // The leader ID and card background are written only when a leader exists.
            // "Leader-IsActive" is written in both cases.
            Character pLeader = Game.tribe(eTribe).leader();
            if (pLeader != null)
            {
                tag.SetInt("Leader-ID", pLeader.getID());
                tag.SetKey("Leader-State", GetCharacterCardBG(pLeader.getID()));

                fillCharacterActions(pLeader, actionButtonDatas);
            }
            tag.SetBool("Leader-IsActive", pLeader != null);


            for (MissionType eMission = 0; eMission < Infos.missionsNum(); eMission++)
            {
                //ignore missions associated with a character
                if (Infos.mission(eMission).meSubjectCharacter == SubjectType.NONE && Infos.mission(eMission).mbVisibleTarget)
                {
                    SubjectType eMissionTarget = Infos.mission(eMission).meSubjectTarget;
                    if (eMissionTarget != SubjectType.NONE &&
                        Infos.subject(eMissionTarget).meClass == Infos.Globals.TRIBE_SUBJECTCLASS)
                    {
                        // The tribe is targeted by its type string, not by a number.
                        string zTarget = Infos.tribe(eTribe).SafeTypeString();
                        // For a startable mission, interactability comes from testMissionEnabled
                        // rather than a second canStartMission call.
                        if (activePlayer.canStartMission(eMission, null, zTarget))
                        {
                            using var __ = CollectionCache.GetStringBuilderScoped(out StringBuilder builder);
                            actionButtonDatas.Add(new UIActionButtonData(TEXT(Infos.mission(eMission).meName), "", "",
                            CreateWidgetData(ItemType.START_MISSION, eMission, -1, zTarget),
                            activePlayer.testMissionEnabled(eMission, null, zTarget), Infos.mission(eMission).mzIcon));
                        }
                        else if (Infos.mission(eMission).mbVisibleAlways && !Infos.mission(eMission).mbDisabled)
                        {
                            // Same rule as for players: an always visible, not disabled mission
                            // with valid subjects appears as a non-interactable button.
                            if (activePlayer.isMissionSubjectsValid(eMission, null, zTarget))
                            {
                                using var __ = CollectionCache.GetStringBuilderScoped(out StringBuilder builder);
                                actionButtonDatas.Add(new UIActionButtonData(TEXT(Infos.mission(eMission).meName), "", "",
                                CreateWidgetData(ItemType.START_MISSION, eMission, -1, zTarget), false, Infos.mission(eMission).mzIcon));
                            }
                        }
                    }
                }
            }


            //Contexts
            int numContexts = CreateContextButtons(tag, actionButtonDatas, null, Infos.tribe(eTribe).SafeTypeString(), Infos.Globals.TRIBE_SUBJECTCLASS);
            //Number of buttons
            if (maxButtons < actionButtonDatas.Count)
            {
                maxButtons = actionButtonDatas.Count;
                tag.SetInt("ActionButtons-Count", maxButtons);
            }

            //Set data for tags
            tag.SetInt("ActionButtons-VisibleCount", actionButtonDatas.Count);

            for (int i = 0; i < actionButtonDatas.Count; i++)
            {
                UIActionButtonData data = actionButtonDatas[i];
                UIAttributeTag actionButton = tag.GetSubTag("-Button", i);

                var spriteName = GetActionIconForButton(data);
                actionButton.SetKey("Icon", ui.GetGameSpriteRepository().GetSpriteNameByName(spriteName));
                actionButton.SetKey("IconIsActive", StringCache.ToStringCached(! String.IsNullOrEmpty(spriteName)));
                actionButton.Label = data.Label;
                actionButton.IsInteractable = data.IsInteractable;
                actionButton.ItemType = data.Data.Type;
                actionButton.IsActive = true;

                using var usb = CollectionCache.GetStringBuilderScoped();
                data.Data.AppendDataString(usb.Value);
                actionButton.DataSB = usb.Value;
            }

            // Hides leftover slots up to maxSelectedTribeActionButtonsCount.
            for (int i = actionButtonDatas.Count; i < maxSelectedTribeActionButtonsCount; i++)
            {
                UIAttributeTag actionButton = tag.GetSubTag("-Button", i);
                actionButton.IsActive = false;
            }

            //Actions
            tag.SetBool("HasAnyActions", actionButtonDatas.Count > 0 || numContexts > 0);

            return maxButtons;
        }

        /// <summary>
        /// Refreshes the family panel when a family is selected. The item type and data on
        /// SelectedFamily are written even when the family is NONE.
        /// </summary>
        protected virtual void updateFamilySelection(FamilyType eSelectedFamily)
        {
            using var _ = new UnityProfileScope("ClientUI.updateFamilySelection");

            if (eSelectedFamily != FamilyType.NONE)
            {
                Player activePlayer = mManager.activePlayer();
                SelectedFamily.SetTEXT("Name", TEXTVAR_TYPE(Infos.family(eSelectedFamily).meName));

                // The opinion line is written only when the active player has opinion values for
                // this family. Otherwise "Info" is not written here.
                if (activePlayer.hasFamilyOpinionValues(eSelectedFamily))
                {
                    int opinionRate = activePlayer.getFamilyOpinionRate(eSelectedFamily);
                    OpinionFamilyType opinionFamily = Infos.Helpers.getOpinionFamilyFromRate(opinionRate);

                    // Joins the opinion link and the signed rate, then colours the whole text with
                    // the opinion band's colour.
                    TextVariable result = TEXTVAR_TYPE("TEXT_HELPTEXT_CONCAT_SPACE_TWO",
                        HelpText.buildOpinionFamilyLinkVariable(opinionFamily),
                        HelpText.buildSignedTextVariable(opinionRate));

                    SelectedFamily.SetTEXT("Info",
                        HelpText.buildColorTextVariable(result, ColorManager.GetColorHex(Infos.opinionFamily(opinionFamily).meColor)));
                }

                // The crest image comes from the family's current class. The secondary colour uses
                // the family's colour index within its team colour.
                FamilyClassType eFamilyClass = Game.getFamilyClass(eSelectedFamily);
                SelectedFamily.SetKey("Image", Infos.crest(Infos.familyClass(eFamilyClass).meCrest).mzSpriteName);
                PlayerColorType eColor =
                    Infos.teamColor(Infos.family(eSelectedFamily).meTeamColor).maePlayerColors[Infos.family(eSelectedFamily).miColorIndex];
                SelectedFamily.SetKey("Image-SecondaryColor", ColorManager.GetColorHex(Infos.playerColor(eColor).meTextColor));

                // A head ID of -1 means no head and turns "Head-IsActive" off.
                int iHeadID = activePlayer.getFamilyHeadID(eSelectedFamily);
                SelectedFamilyPanel.SetInt("Head-ID", iHeadID);
                SelectedFamilyPanel.SetBool("Head-IsActive", iHeadID != -1);

                // The family's action count is stored back into its field before the member and
                // city lists are refreshed.
                maxSelectedFamilyActionButtonsCount = updateFamilyActions(SelectedFamilyPanel, eSelectedFamily, maxSelectedFamilyActionButtonsCount);
                UpdateFamilyMembers(eSelectedFamily);
                UpdateFamilyCities(eSelectedFamily);
            }

            // With FamilyType.NONE, Data becomes the cached string of NONE.
            SelectedFamily.ItemType = StringCache.ToStringCached(ItemType.FAMILY);
            SelectedFamily.Data = StringCache.ToStringCached(eSelectedFamily);

        }

        /// <summary>
        /// Fills the "-Religion" subtag of the selected panel. It writes the name, the head,
        /// renaming, the image, the opinion, the theology tiers, the member lists (families,
        /// nations, tribes, characters and cities) and the mission buttons. Nothing is written when
        /// the religion is NONE.
        /// </summary>
        protected virtual void updateReligionSelection(ReligionType eReligion)
        {
            using var _ = new UnityProfileScope("ClientUI.updateReligionSelection");

            if (eReligion != ReligionType.NONE)
            {
                Player activePlayer = mManager.activePlayer();
                UIAttributeTag SelectedReligionTag = mSelectedPanel.GetSubTag("-Religion");

                InfoReligion pInfo = Infos.religion(eReligion);

                // A custom name is preferred. When it is null or empty, the religion's text name
                // is used.
                var religionName = Game.getCustomName(pInfo.mzType);
                if (String.IsNullOrEmpty(religionName)) religionName = TEXT(pInfo.mName);
                // For the active player's state religion, the name is shown with the state
                // religion link in parentheses. For any other religion, the plain name is used.
                if (activePlayer.getStateReligion() == eReligion)
                {
                    SelectedReligionTag.SetTEXT("Name", HelpText
                        .buildEnclosedParenthesis(religionName.TEXTVAR(), HelpText.buildStateReligionLinkVariable(eReligion, activePlayer)));
                }
                else
                {
                    SelectedReligionTag.SetKey("Name", religionName);
                }

                // "Head-ID" is written only when a religion head exists.
                bool isReligionHeadActive = Game.hasReligionHead(eReligion);
                if (isReligionHeadActive)
                {
                    SelectedReligionTag.SetInt("Head-ID", Game.getReligionHeadID(eReligion));
                }
                SelectedReligionTag.SetBool("Head-IsActive", isReligionHeadActive);
                SelectedReligionTag.SetKey("Rename-Data", pInfo.SafeTypeString());
                // Renaming is offered only to the player recorded as the religion's founder, and
                // the rename data is the religion's type string.
                SelectedReligionTag.SetBool("Rename-IsActive", Game.getReligionFounder(eReligion) == activePlayer.getPlayer());


                SelectedReligionTag.SetKey("Image", pInfo.mzIconName);
                SelectedReligionTag.SetKey("ImageColor", getHolyCityHexString(eReligion));

                using (var dataScope = new WidgetDataScope("HELP_LINK", "HELP_RELIGION", StringCache.ToStringCached(eReligion)))
                {
                    SelectedReligionTag.ItemType = dataScope.Type;
                    SelectedReligionTag.DataSB = dataScope.DataList;
                }

                // The rate and the opinion band both come from the active player. The band's
                // colour tints the whole opinion text.
                int opinionRate = activePlayer.getReligionOpinionRate(eReligion);
                OpinionReligionType eOpinion = activePlayer.getReligionOpinion(eReligion);
                string zOpinionColor = ColorManager.GetColorHex(Infos.opinionReligion(eOpinion).meColor);

                var finalText = TEXTVAR_TYPE("TEXT_HELPTEXT_CONCAT_SPACE_TWO",
                    HelpText.buildOpinionReligionLinkVariable(eOpinion, eReligion, activePlayer.getPlayer()),
                    HelpText.buildSignedTextVariable(opinionRate));
                SelectedReligionTag.SetTEXT("Opinion", HelpText.buildColorTextVariable(finalText, zOpinionColor));

                // A religion tied to a pagan nation shows no theology tiers.
                bool bPaganNation = pInfo.mePaganNation != NationType.NONE;
                if (!bPaganNation)
                {
                    // maxTier is the highest miTier over all theologies. Tiers 0 to maxTier each
                    // get a row, so tiers 0, 1 and 2 give three rows labelled 1 to 3. With no
                    // theologies, maxTier stays -1 and the count is 0.
                    int maxTier = -1;
                    for (TheologyType eTheology = 0; eTheology < Infos.theologiesNum(); eTheology++)
                    {
                        int iTier = Infos.theology(eTheology).miTier;
                        if (iTier > maxTier) maxTier = iTier;
                    }
                    for (int iTier = 0; iTier <= maxTier; iTier++)
                    {
                        UIAttributeTag theologyTag = SelectedReligionTag.GetSubTag("-Theology", iTier);
                        theologyTag.SetKey("TierLabel", TEXT("TEXT_UI_SELECTED_RELIGION_THEOLOGY", (iTier + 1).TEXTVAR()));
                        theologyTag.SetTEXT("Label", HelpText.buildAdoptTheologyTierLinkVariable(Game, eReligion, iTier));
                    }
                    SelectedReligionTag.SetInt("Theologies-Count", maxTier + 1);
                }
                SelectedReligionTag.SetBool("Theologies-IsVisible", !bPaganNation);

                // Each member list collects crest links separated by two spaces and sets a flag
                // when it is not empty. This one lists the active player's started families that
                // follow the religion.
                bool bHasFamilies = false;
                using (CollectionCache.GetStringBuilderScoped(out StringBuilder builder))
                {
                    for (FamilyType eFamily = 0; eFamily < Infos.familiesNum(); eFamily++)
                    {
                        if (activePlayer.isFamilyStarted(eFamily))
                        {
                            ReligionType eFamilyReligion = activePlayer.getFamilyReligion(eFamily);
                            if (eFamilyReligion == eReligion)
                            {
                                HelpText.buildFamilyCrestLink(builder, eFamily, Game).Append("  ");
                                bHasFamilies = true;
                            }
                        }
                    }
                    SelectedReligionTag.SetKey("Families-Label", builder.ProfiledToString());
                    SelectedReligionTag.SetBool("HasFamilies", bHasFamilies);
                }

                bool bHasPlayers = false;
                using (CollectionCache.GetStringBuilderScoped(out StringBuilder builder))
                {
                    // Only living players whose state religion matches are listed.
                    foreach (Player otherPlayer in Game.getPlayers())
                    {
                        if (otherPlayer.isAlive())
                        {
                            if (otherPlayer.getStateReligion() == eReligion)
                            {
                                HelpText.buildPlayerCrestLink(builder, otherPlayer.getPlayer(), Game, activePlayer).Append("  ");
                                bHasPlayers = true;
                            }
                        }
                    }
                    SelectedReligionTag.SetKey("Nations-Label", builder.ProfiledToString());
                    SelectedReligionTag.SetBool("HasNations", bHasPlayers);
                }

                bool bHasTribes = false;
                using (CollectionCache.GetStringBuilderScoped(out StringBuilder builder))
                {
                    // Only living tribes whose religion matches are listed.
                    for (TribeType eTribe = 0; eTribe < Infos.tribesNum(); eTribe++)
                    {
                        if (Game.isTribeAlive(eTribe))
                        {
                            if (Game.getTribeReligion(eTribe) == eReligion)
                            {
                                HelpText.buildTribeCrestLink(builder, eTribe, Game).Append("  ");
                                bHasTribes = true;
                            }
                        }
                    }
                    SelectedReligionTag.SetKey("Tribes-Label", builder.ProfiledToString());
                    SelectedReligionTag.SetBool("HasTribes", bHasTribes);
                }

                // The active player's active characters of this religion fill "-Character" subtags
                // numbered from 0.
                int iCount = 0;
                using (CollectionCache.GetListScoped(out List<int> characters))
                {
                    activePlayer.getActiveCharacters(characters);
                    foreach (int iCharacter in characters)
                    {
                        Character pCharacter = Game.character(iCharacter);
                        if (pCharacter.getReligion() == eReligion)
                        {
                            UIAttributeTag pCharacterTag = SelectedReligionTag.GetSubTag("-Character", iCount);
                            pCharacterTag.SetInt("ID", iCharacter);
                            pCharacterTag.IsActive = true;
                            iCount++;
                        }
                    }
                    // When the list grows past the mark, the new count is stored and no slot is
                    // left over, because every slot up to iCount was just filled. Otherwise the
                    // slots from iCount up to the old mark are hidden.
                    if (iCount > maxSelectedReligionCharacterButtonsCount)
                    {
                        maxSelectedReligionCharacterButtonsCount = iCount;
                        SelectedReligionTag.SetInt("Characters-Count", iCount);
                    }
                    else
                    {
                        for (int i = iCount; i < maxSelectedReligionCharacterButtonsCount; i++)
                        {
                            UIAttributeTag buttonTag = SelectedReligionTag.GetSubTag("-Character", i);
                            buttonTag.IsActive = false;
                        }
                    }

                }
                SelectedReligionTag.SetBool("Characters-IsVisible", iCount > 0);


                // The active player's cities with this religion fill "-City" subtags, using the
                // same high-water rule as the characters.
                int iNumCities = 0;
                for (int i = 0, iCount1 = activePlayer.getNumCities(); i < iCount1; i++)
                {
                    City pCity = activePlayer.cityAt(i);
                    if (pCity.isReligion(eReligion))
                    {
                        UIAttributeTag pCityTag = SelectedReligionTag.GetSubTag("-City", iNumCities);
                        pCityTag.SetTEXT("Name", HelpText.buildCityLinkVariable(pCity, activePlayer));
                        pCityTag.SetInt("ID", pCity.getID());
                        pCityTag.IsActive = true;
                        iNumCities++;
                    }
                }
                if (iNumCities > maxSelectedReligionCityButtonsCount)
                {
                    maxSelectedReligionCityButtonsCount = iNumCities;
                    SelectedReligionTag.SetInt("Cities-Count", iNumCities);
                }
                else
                {
                    for (int i = iNumCities; i < maxSelectedReligionCityButtonsCount; i++)
                    {
                        UIAttributeTag buttonTag = SelectedReligionTag.GetSubTag("-City", i);
                        buttonTag.IsActive = false;
                    }
                }
                SelectedReligionTag.SetBool("Cities-IsVisible", iNumCities > 0);

                // The members section shows if any of the five lists has an entry.
                bool bHasMembers = bHasFamilies || bHasPlayers || bHasTribes || (iCount > 0) || (iNumCities > 0);
                SelectedReligionTag.SetBool("Members-IsVisible", bHasMembers);

                maxSelectedReligionActionButtonsCount = updateReligionActions(mSelectedPanel.GetSubTag("-Religion"), eReligion,
                    maxSelectedReligionActionButtonsCount);

                // The scroll area stays active when there are members or theology tiers to show.
                SelectedReligionTag.SetBool("ScrollRect-IsActive", bHasMembers || ! bPaganNation);
            }
        }
        /// <summary>
        /// Builds the religion's buttons from missions only. "ContextButtons-Count" is set to 0,
        /// and unlike the other panels no "IconIsActive" is written.
        /// </summary>
        protected virtual int updateReligionActions(UIAttributeTag tag, ReligionType eReligion, int maxButtons)
        {
            Player activePlayer = mManager.activePlayer();

            using var actionButtonDataScope = CollectionCache.GetListScoped<UIActionButtonData>();
            var actionButtonDatas = actionButtonDataScope.Value;

            // The religion's type string is the mission target for every check and button.
            string religionClass = Infos.religion(eReligion).mzType;

            //Missions
            for (MissionType eMission = 0; eMission < Infos.missionsNum(); eMission++)
            {
                var missionInfo = Infos.mission(eMission);
                // Asserts that each mission info exists and that any mission with a visible target
                // names a target subject. The message shows the mission type, or "NONE" if the
                // info is null.
                IxretecAssert.Assert(missionInfo != null && (! missionInfo.mbVisibleTarget || missionInfo.meSubjectTarget != SubjectType.NONE),
                    $"Null type or missing subject target for mission: {eMission} ({missionInfo?.mzType ?? "NONE"})");


                if (missionInfo.mbVisibleTarget && missionInfo.meSubjectTarget != SubjectType.NONE &&
                    Infos.subject(missionInfo.meSubjectTarget).meClass == Infos.Globals.RELIGION_SUBJECTCLASS)
                {
                    // The religion must be a valid subject for the mission's target subject before
                    // any button is made.
                    bool isReligionAValidSubjectForMission = activePlayer.isValidSubjectReligion(missionInfo.meSubjectTarget, 
                        eReligion);
                    if (isReligionAValidSubjectForMission)
                    {
                        // A mission without a character subject gets one button with no character.
                        // A mission with a character subject gets one button per active character
                        // for which the active player can start it.
                        if (missionInfo.meSubjectCharacter == SubjectType.NONE)
                        {
                            addMissionSubjectButton(null, actionButtonDatas, eMission, religionClass, false);
                        }
                        else
                        {
                            using var characterScope = CollectionCache.GetListScoped<Character>();
                            Game.getActiveCharacters(characterScope.Value);
                            foreach (Character pCharacter in characterScope.Value)
                            {
                                if (activePlayer.canStartMission(eMission, pCharacter, religionClass))
                                {
                                    addMissionSubjectButton(pCharacter, actionButtonDatas, eMission, Infos.religion(eReligion).mzType, false);
                                }
                            }
                        }
                    }
                }
            }


            // The buttons are written before the count is updated. The hiding loop below is
            // bounded by the incoming maxButtons, which is the old high-water mark.
            for (int i = 0; i < actionButtonDatas.Count; i++)
            {
                UIActionButtonData data = actionButtonDatas[i];
                UIAttributeTag actionButton = tag.GetSubTag("-Button", i);
                var spriteName = GetActionIconForButton(data);
                actionButton.SetKey("Icon", spriteRepo.GetSpriteNameByName(spriteName));
                actionButton.Label = data.Label;
                actionButton.IsInteractable = data.IsInteractable;
                actionButton.IsActive = true;
                actionButton.ItemType = data.Data.Type;

                using var usb = CollectionCache.GetStringBuilderScoped();
                data.Data.AppendDataString(usb.Value);
                actionButton.DataSB = usb.Value;
            }
            for (int i = actionButtonDatas.Count; i < maxButtons; i++)
            {
                UIAttributeTag actionButton = tag.GetSubTag("-Button", i);
                actionButton.IsActive = false;
            }
            //Number of buttons
            if (maxButtons < actionButtonDatas.Count)
            {
                maxButtons = actionButtonDatas.Count;
                tag.SetInt("ActionButtons-Count", maxButtons);
            }

            //Set data for tags
            tag.SetInt("ActionButtons-VisibleCount", actionButtonDatas.Count);

            // This panel never has context buttons, so their count is reset to 0.
            tag.SetInt("ContextButtons-Count", 0);

            //Actions
            bool bHasAnyActions = (actionButtonDatas.Count > 0);
            // Only mission buttons count toward "HasAnyActions" here.
            tag.SetBool("HasAnyActions", bHasAnyActions);

            return maxButtons;
        }

    }
}
