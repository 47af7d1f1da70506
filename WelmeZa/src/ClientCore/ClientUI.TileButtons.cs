/*
 * Builds the list of unit action buttons for a selected unit and a chosen tile, as one method of
 * the partial ClientUI class. The caller supplies the list to fill and a UI tag. The method
 * appends buttons in a fixed order and, for caravan missions, can write a separate group of
 * indexed sub-tags onto the tag instead. Most buttons follow one pattern: a game-rule check
 * decides whether the button appears, and the same check called again with an extra true argument
 * gives the boolean that is later read back as IsInteractable. So an action can be shown but not
 * clickable. Each button's widget data holds an item type and the unit's ID, plus a target city,
 * player, nation, family, theology, religion or tribe where the action needs one.
 */
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;
using UnityEngine;

namespace WelmeZa.ClientCore
{
    public partial class ClientUI : TextHelper, IUIEventListener
    {
        /// <summary>
        /// Appends to actionButtons and never clears it, so anything already in the list stays
        /// ahead of these buttons. The tag receives only the caravan sub-tags, the caravan count
        /// and the caravan active flag written further down.
        /// </summary>
        protected virtual void PopulateButtonsForTile(UIAttributeTag tag, List<UIActionButtonData> actionButtons, Player pActivePlayer, Unit pSelectedUnit, Tile pTile)
        {
            // Both modifier states are read once here and reused by the checks below, so every
            // check in one call sees the same key state.
            bool bControlDown = Interfaces.Input.isControlDown();
            bool bAltDown = Interfaces.Input.isAltDown();

            // With no selected unit or no tile, nothing is added and the tag is left untouched.
            if (pSelectedUnit == null || pTile == null)
            {

            }
            else
            {
                // A unit that has a queued list of orders gets none of the actions in this block.
                // Only march, cancel improvement and cancel queue, further down, are checked for
                // it.
                if (!pSelectedUnit.hasQueueList())
                {
                    // The first call decides whether the button exists at all. The second call,
                    // with true appended, becomes the enabled argument, so the button can still
                    // show but stay disabled. Most buttons below repeat this two-call pattern.
                    if (pSelectedUnit.canRemoveVegetation(pTile, pActivePlayer))
                    {
                        // The label and the icon both come from the info of the tile's current
                        // vegetation. The third argument is yield text built from the tile and the
                        // active player.
                        UIActionButtonData removeVegetation = new UIActionButtonData(
                            TEXT(Infos.vegetation(pTile.getVegetation()).meNameRemove),
                            null,
                            HelpText.buildYieldRemoveText(pTile, pActivePlayer).ToString(TextManager),
                            CreateWidgetData(ItemType.REMOVE_VEGETATION, pSelectedUnit.getID()),
                            pSelectedUnit.canRemoveVegetation(pTile, pActivePlayer, true),
                            spriteRepo.GetSpriteNameByName(Infos.vegetation(pTile.getVegetation()).mzRemoveIcon),
                            false);

                        actionButtons.Add(removeVegetation);
                    }

                    if (pSelectedUnit.canHarvestResource(pTile, pActivePlayer))
                    {
                        // The label is filled with the resource name and the unit's auto-harvest
                        // flag. The button is enabled if the flagged check passes or if Control is
                        // held at this moment.
                        UIActionButtonData harvestResource = new UIActionButtonData(
                            TEXT("TEXT_HELPTEXT_TILE_HARVEST_RESOURCE_BUTTON", TEXTVAR_TYPE(Infos.resource(pTile.getResource()).mName), pSelectedUnit.isAutoHarvest().TEXTVAR()),
                            null,
                            null,
                            CreateWidgetData(ItemType.HARVEST_RESOURCE, pSelectedUnit.getID()),
                            pSelectedUnit.canHarvestResource(pTile, pActivePlayer, true) || Interfaces.Input.isControlDown(),
                            spriteRepo.GetSpriteNameByName("UNIT_ACTION_HARVEST"),
                            false);

                        actionButtons.Add(harvestResource);
                    }

                    if (pSelectedUnit.canHeal(pTile, pActivePlayer))
                    {
                        // Heal and fortify use the plain two-call pattern with a fixed label and a
                        // named sprite. Fortify's check does not take the tile.
                        UIActionButtonData heal = new UIActionButtonData(
                            TEXT("TEXT_HELPTEXT_TILE_HEAL_BUTTON"),
                            null,
                            null,
                            CreateWidgetData(ItemType.HEAL, pSelectedUnit.getID()),
                            pSelectedUnit.canHeal(pTile, pActivePlayer, true),
                            spriteRepo.GetSpriteNameByName("UNIT_ACTION_HEAL"),
                            false);

                        actionButtons.Add(heal);
                    }

                    if (pSelectedUnit.canFortify(pActivePlayer))
                    {
                        UIActionButtonData fortify = new UIActionButtonData(
                            TEXT("TEXT_HELPTEXT_TILE_FORTIFY_BUTTON"),
                            null,
                            null,
                            CreateWidgetData(ItemType.FORTIFY, pSelectedUnit.getID()),
                            pSelectedUnit.canFortify(pActivePlayer, true),
                            spriteRepo.GetSpriteNameByName("UNIT_ACTION_FORTIFY"),
                            false);

                        actionButtons.Add(fortify);
                    }

                    if (pSelectedUnit.canTestudo(pActivePlayer))
                    {
                        // Testudo, unlimber, anchor and several later buttons pass an empty icon
                        // name and omit the trailing boolean that the buttons above pass as false.
                        UIActionButtonData testudo = new UIActionButtonData(
                            TEXT("TEXT_HELPTEXT_TILE_TESTUDO_BUTTON"),
                            null,
                            null,
                            CreateWidgetData(ItemType.TESTUDO, pSelectedUnit.getID()),
                            pSelectedUnit.canTestudo(pActivePlayer, true),
                            "");

                        actionButtons.Add(testudo);
                    }

                    if (pSelectedUnit.canAutomate(pActivePlayer))
                    {
                        // The label switches between cancel and start wording depending on whether
                        // the unit is already automated. Both states send the same UNIT_AUTOMATE
                        // item type, and the icon is chosen from the unit by GetAutomateIcon.
                        UIActionButtonData automate = new UIActionButtonData(
                            TEXT(pSelectedUnit.isAutomated() ? "TEXT_HELPTEXT_TILE_CANCEL_AUTOMATE_BUTTON" : "TEXT_HELPTEXT_TILE_AUTOMATE_BUTTON"),
                            null,
                            null,
                            CreateWidgetData(ItemType.UNIT_AUTOMATE, pSelectedUnit.getID()),
                            pSelectedUnit.canAutomate(pActivePlayer, true),
                            GetAutomateIcon(pSelectedUnit),
                            false);

                        actionButtons.Add(automate);
                    }

                    if (pSelectedUnit.canUnlimber(pActivePlayer))
                    {
                        UIActionButtonData unlimber = new UIActionButtonData(
                            TEXT("TEXT_HELPTEXT_TILE_UNLIMBER_BUTTON"),
                            null,
                            null,
                            CreateWidgetData(ItemType.UNLIMBER, pSelectedUnit.getID()),
                            pSelectedUnit.canUnlimber(pActivePlayer, true),
                            "");
                        // Replaces the click sound for this one button only.
                        unlimber.AudioClickOverride = "AUDIO_UI_UNLIMBER";

                        actionButtons.Add(unlimber);
                    }

                    if (pSelectedUnit.canAnchor(pActivePlayer, pTile))
                    {
                        UIActionButtonData anchor = new UIActionButtonData(
                            TEXT("TEXT_HELPTEXT_TILE_ANCHOR_BUTTON"),
                            null,
                            null,
                            CreateWidgetData(ItemType.ANCHOR, pSelectedUnit.getID()),
                            pSelectedUnit.canAnchor(pActivePlayer, pTile, true),
                            "");

                        actionButtons.Add(anchor);
                    }

                    if (pSelectedUnit.canPillage(pTile, pActivePlayer))
                    {
                        // Pillage and burn both put the tile's current improvement name in their
                        // labels. They read pTile.improvement() only after their own check has
                        // passed.
                        UIActionButtonData pillage = new UIActionButtonData(
                            TEXT("TEXT_HELPTEXT_TILE_PILLAGE_BUTTON", TEXTVAR_TYPE(pTile.improvement().mName)),
                            null,
                            null,
                            CreateWidgetData(ItemType.PILLAGE, pSelectedUnit.getID()),
                            pSelectedUnit.canPillage(pTile, pActivePlayer, true),
                            spriteRepo.GetSpriteNameByName("UNIT_ACTION_PILLAGE"),
                            false);

                        actionButtons.Add(pillage);
                    }

                    if (pSelectedUnit.canBurn(pTile, pActivePlayer))
                    {
                        UIActionButtonData burn = new UIActionButtonData(
                            TEXT("TEXT_HELPTEXT_TILE_BURN_BUTTON", TEXTVAR_TYPE(pTile.improvement().mName)),
                            null,
                            null,
                            CreateWidgetData(ItemType.BURN, pSelectedUnit.getID()),
                            pSelectedUnit.canBurn(pTile, pActivePlayer, true),
                            spriteRepo.GetSpriteNameByName("UNIT_ACTION_BURN"),
                            false);

                        actionButtons.Add(burn);
                    }

                    // Buy-tile buttons are offered per city of the unit's owner, and the owner is
                    // checked to exist before player() is used. For example, an owner with three
                    // cities, two of which can buy this tile, gets two buttons, each with its own
                    // city ID and cost.
                    if (pSelectedUnit.hasPlayer())
                    {
                        // Cities are walked by index from 0 to getNumCities() minus one through
                        // cityAt.
                        for (int i = 0; i < pSelectedUnit.player().getNumCities(); i++)
                        {
                            City loopCity = pSelectedUnit.player().cityAt(i);

                            if (pSelectedUnit.canBuyTile(pTile, loopCity, pActivePlayer))
                            {
                                // The pooled builder is released when this loop iteration ends.
                                // The cost text is therefore turned into a string inside the
                                // constructor call, before the release.
                                using var moneyScope = CollectionCache.GetStringBuilderScoped();
                                var moneyText = HelpText.buildMoneyText(moneyScope.Value, loopCity.getBuyTileCost(pTile), false, 0);
                                UIActionButtonData buyTile = new UIActionButtonData(
                                    TEXT("TEXT_HELPTEXT_TILE_BUY_BUTTON", loopCity.getName().TEXTVAR()),
                                    moneyText.ProfiledToString(),
                                    null,
                                    CreateWidgetData(ItemType.BUY_TILE, pSelectedUnit.getID(), loopCity.getID()),
                                    pSelectedUnit.canBuyTile(pTile, loopCity, pActivePlayer, true),
                                    "");

                                actionButtons.Add(buyTile);
                            }
                        }
                    }

                    // Unlike buy tile, this loop scans every city in the game, not only the
                    // owner's, and adds one button per city that passes.
                    foreach (City loopCity in Game.getCities())
                    {
                        if (pSelectedUnit.canCreateAgentNetwork(pTile, loopCity))
                        {
                            UIActionButtonData createAgentNetwork = new UIActionButtonData(
                                TEXT("TEXT_HELPTEXT_TILE_CREATE_AGENT_NETWORK_BUTTON", loopCity.getName().TEXTVAR()),
                                null,
                                null,
                                CreateWidgetData(ItemType.CREATE_AGENT_NETWORK, pSelectedUnit.getID(), loopCity.getID()),
                                pSelectedUnit.canCreateAgentNetwork(pTile, loopCity, true),
                                "");

                            actionButtons.Add(createAgentNetwork);
                        }
                    }

                    // Caravan start buttons are collected in a pooled temporary list first,
                    // because how they are presented depends on how many there are. The list
                    // returns to the cache when this block ends.
                    using (var _ = CollectionCache.GetListScoped<UIActionButtonData>())
                    {
                        List<UIActionButtonData> caravanButtons = _.Value;

                        // Players that are not alive are skipped before the caravan check.
                        // PlayerType is stepped as an integer from 0 up to the game's player
                        // count.
                        for (PlayerType eLoopPlayer = 0; eLoopPlayer < Game.getNumPlayers(); eLoopPlayer++)
                        {
                            if (!Game.player(eLoopPlayer).isAlive())
                            {
                                continue;
                            }

                            if (pSelectedUnit.canStartCaravanMission(eLoopPlayer))
                            {
                                // The widget data stores the unit ID at index 0 and the target
                                // player at index 1. The sub-tag loop below reads the player back
                                // from index 1.
                                UIActionButtonData caravanMissionStart = new UIActionButtonData(
                                    TEXT("TEXT_HELPTEXT_TILE_CARAVAN_MISSION_START_BUTTON", HelpText.buildPlayerLinkVariable(Game.player(eLoopPlayer), pActivePlayer, false, true)),
                                    null,
                                    null,
                                    CreateWidgetData(ItemType.CARAVAN_MISSION_START, pSelectedUnit.getID(), eLoopPlayer),
                                    pSelectedUnit.canStartCaravanMission(eLoopPlayer, true),
                                    "");

                                caravanButtons.Add(caravanMissionStart);
                            }
                        }

                        // Two or more targets go into a separate caravan group on the tag instead
                        // of the main list. For example, three eligible players give sub-tags at
                        // indices 0, 1 and 2, a count of 3 and an active flag of true.
                        if (caravanButtons.Count > 1)
                        {
                            for (int i = 0; i < caravanButtons.Count; i++)
                            {
                                var buttonTag = tag.GetSubTag("-CaravanButton", i);
                                // The target player is recovered from the button's own widget data
                                // at index 1, so no separate list of players has to be kept in
                                // step with caravanButtons.
                                Player buttonPlayer = Game.player(caravanButtons[i].Data.GetDataEnum<PlayerType>(1));
                                // Each sub-tag gets the player link as its label and the player's
                                // crest as its icon. The icon is tinted with that player's name
                                // colour as seen by the active player.
                                buttonTag.SetTEXT("Label", TextManager, HelpText.buildPlayerLinkVariable(buttonPlayer, pActivePlayer, false, true));
                                buttonTag.SetKey("Icon", spriteRepo.GetSpritePath(buttonPlayer.getCrest()));
                                buttonTag.SetKey("Icon-Color", ColorManager.GetColorHex(buttonPlayer.getPlayerNameColor(pActivePlayer)));
                                // Copies the enabled state, item type and formatted data string
                                // from the button, so the sub-tag carries the same action as the
                                // plain button would.
                                buttonTag.IsInteractable = caravanButtons[i].IsInteractable;
                                buttonTag.ItemType = caravanButtons[i].Data.GetWidgetType().ToStringCached();
                                buttonTag.Data = caravanButtons[i].Data.FormatDataString();
                            }

                            // The count equals the number of indexed sub-tags written in the loop
                            // above.
                            tag.SetInt("CaravanButtons-Count", caravanButtons.Count);
                            tag.SetBool("CaravanButtons-IsActive", true);
                        }
                        else
                        {
                            // The caravan group is marked inactive whenever there are fewer than
                            // two targets.
                            tag.SetBool("CaravanButtons-IsActive", false);

                            // A single target goes into the main list like any other button. With
                            // no targets, a unit whose info has the caravan flag still gets a
                            // button with a no-players label; it is created with false and its
                            // widget data has no player entry.
                            if (caravanButtons.Count == 1)
                            {
                                actionButtons.Add(caravanButtons[0]);
                            }
                            else if (pSelectedUnit.info().mbCaravan)
                            {
                                UIActionButtonData caravanMissionStart = new UIActionButtonData(
                                    TEXT("TEXT_HELPTEXT_TILE_CARAVAN_MISSION_NO_PLAYERS"),
                                    null,
                                    null,
                                    CreateWidgetData(ItemType.CARAVAN_MISSION_START, pSelectedUnit.getID()),
                                    false,
                                    "");

                                actionButtons.Add(caravanMissionStart);
                            }
                        }
                    }

                    // The cancel label names the current mission target, which is looked up
                    // through Game.player from getCaravanMissionTarget.
                    if (pSelectedUnit.canCancelCaravanMission())
                    {
                        UIActionButtonData caravanMissionCancel = new UIActionButtonData(
                            TEXT("TEXT_HELPTEXT_TILE_CARAVAN_MISSION_CANCEL_BUTTON",
                                HelpText.buildPlayerLinkVariable(Game.player(pSelectedUnit.getCaravanMissionTarget()), pActivePlayer, false, true)),
                            null,
                            null,
                            CreateWidgetData(ItemType.CARAVAN_MISSION_CANCEL, pSelectedUnit.getID()),
                            pSelectedUnit.canCancelCaravanMission(true),
                            "MISSION_PLAYER_CANCEL_TRADE");

                        actionButtons.Add(caravanMissionCancel);
                    }

                    // Alt is passed into the add-urban check. The button is enabled only when the
                    // flagged check passes and either Control is held or the tile has no rural
                    // improvement. So on a tile with a rural improvement it stays disabled unless
                    // Control is down.
                    if (pSelectedUnit.canAddUrban(pTile, pActivePlayer, bAltDown))
                    {
                        // The tooltip is written into a pooled builder and copied to a string
                        // before the scope closes at the end of this if block.
                        using var tooltipScope = CollectionCache.GetStringBuilderScoped();
                        HelpText.buildAddUrbanText(tooltipScope.Value, pTile, pActivePlayer);
                        UIActionButtonData addUrban = new UIActionButtonData(
                            TEXT("TEXT_HELPTEXT_TILE_ADD_URBAN_BUTTON"),
                            tooltipScope.Value.ProfiledToString(),
                            null,
                            CreateWidgetData(ItemType.ADD_URBAN, pSelectedUnit.getID()),
                            pSelectedUnit.canAddUrban(pTile, pActivePlayer, bAltDown, true) && (bControlDown || !pTile.hasImprovementRural()),
                            "");

                        actionButtons.Add(addUrban);
                    }

                    if (pSelectedUnit.canUpgradeImprovement(pTile, pActivePlayer, bAltDown))
                    {
                        // The target improvement is read from the upgrade entry of the tile's
                        // current improvement. It is then used for the label, the cost text and
                        // the icon.
                        ImprovementType eUpgradeValue = pTile.improvement().meUpgradeImprovement;

                        using var moneyScope = CollectionCache.GetStringBuilderScoped();
                        // The cost text is built into the pooled builder with true and a
                        // single-space argument, then copied out as the button's second text.
                        HelpText.buildImprovementCostText(moneyScope.Value, pTile, eUpgradeValue, pActivePlayer, true, " ");
                        UIActionButtonData upgradeImprovement = new UIActionButtonData(
                            TEXT("TEXT_HELPTEXT_TILE_UPGRADE_IMPROVEMENT_BUTTON", TEXTVAR_TYPE(Infos.improvement(eUpgradeValue).mName)),
                            moneyScope.Value.ProfiledToString(),
                            null,
                            CreateWidgetData(ItemType.UPGRADE_IMPROVEMENT, pSelectedUnit.getID()),
                            pSelectedUnit.canUpgradeImprovement(pTile, pActivePlayer, bAltDown, true),
                            spriteRepo.GetSpriteName(eUpgradeValue),
                            false);
                        actionButtons.Add(upgradeImprovement);
                    }

                    // Founding buttons need a unit whose info allows founding and an existing
                    // owner. There are three cases. An owner without a nation gets one button per
                    // nation it can found. In a game with characters, the owner gets one button
                    // per eligible family. Otherwise it gets a single capital or city button.
                    if (pSelectedUnit.info().mbFound && pSelectedUnit.hasPlayer())
                    {
                        Player player = pSelectedUnit.player();

                        if (!player.hasNation())
                        {
                            // Every nation index is tried, and only nations the owner can found
                            // get a button.
                            for (NationType eLoopNation = 0; eLoopNation < Infos.nationsNum(); eLoopNation++)
                            {
                                if (player.canFoundNation(eLoopNation))
                                {
                                    // The colours follow a chain from nation to team colour to
                                    // player colour. That player colour's text colour tints the
                                    // nation name, and its crest colour tints the icon.
                                    PlayerColorType eLoopPlayerColor = Infos.teamColor(Infos.nation(eLoopNation).meTeamColor).meTeamPlayerColor;
                                    Color nameColor = ColorManager.GetColor(Infos.playerColor(eLoopPlayerColor).meTextColor);

                                    using var cityNameScope = CollectionCache.GetStringBuilderScoped();
                                    // The nation name is written inside a colour scope opened with
                                    // nameColor's RGB hex. That scope closes before the builder is
                                    // turned into the label string.
                                    using (HelpText.buildColorTextScope(cityNameScope.Value, nameColor.ToHtmlStringRGB(true)))
                                    {
                                        TEXT(cityNameScope.Value, Infos.nation(eLoopNation).meName);
                                    }

                                    UIActionButtonData foundCityNation = new UIActionButtonData(
                                        cityNameScope.Value.ProfiledToString(),
                                        null,
                                        null,
                                        CreateWidgetData(ItemType.FOUND_CITY, pSelectedUnit.getID(), "", Infos.nation(eLoopNation)),
                                        pSelectedUnit.canFoundCity(pTile, pActivePlayer, FamilyType.NONE, eLoopNation),
                                        spriteRepo.GetSpriteName(Infos.nation(eLoopNation).meCrest),
                                        false,
                                        ColorManager.GetColorHex(Infos.playerColor(eLoopPlayerColor).meCrestColor));

                                    actionButtons.Add(foundCityNation);
                                }
                            }
                        }
                        else if (Game.isCharacters())
                        {
                            for (FamilyType eLoopFamily = 0; eLoopFamily < Infos.familiesNum(); eLoopFamily++)
                            {
                                InfoFamily infoFamily = Infos.family(eLoopFamily);
                                // Only families whose nation flags include the owner's nation are
                                // considered. The nation value is cast and used directly as the
                                // array index.
                                if (infoFamily.mabNation[(int)player.getNation()])
                                {
                                    if (player.canFoundCityFamily(eLoopFamily))
                                    {
                                        // The crest starts as the family class crest and is
                                        // replaced with the seat crest in the first two branches
                                        // below.
                                        ColorType familyColor = Infos.Helpers.getFamilyColorType(eLoopFamily);
                                        FamilyClassType familyClass = Game.getFamilyClass(eLoopFamily);
                                        CrestType crest = Infos.familyClass(familyClass).meCrest;
                                        string text;

                                        // Before the owner has founded any city, the button founds
                                        // the capital. Once founded, a family without a seat city
                                        // gets a seat button. In both of those cases the seat
                                        // crest is used. Otherwise it is a plain city button that
                                        // also shows the family's opinion of the owner.
                                        if (!player.isFounded())
                                        {
                                            crest = Infos.familyClass(familyClass).meSeatCrest;
                                            text = TEXT("TEXT_HELPTEXT_TILE_FOUND_FAMILY_CAPITAL_BUTTON", HelpText.buildCapitalLinkVariable(), HelpText.buildFamilyLinkVariable(eLoopFamily, Game, false), HelpText.buildFamilyClassLinkVariable(familyClass));
                                        }
                                        else if (!player.hasFamilySeatCity(eLoopFamily))
                                        {
                                            crest = Infos.familyClass(familyClass).meSeatCrest;
                                            text = TEXT("TEXT_HELPTEXT_TILE_FOUND_FAMILY_SEAT_BUTTON", HelpText.buildFamilyLinkVariable(eLoopFamily, Game, false), HelpText.buildFamilyClassLinkVariable(familyClass));
                                        }
                                        else
                                        {
                                            text = TEXT("TEXT_HELPTEXT_TILE_FOUND_FAMILY_CITY_BUTTON", HelpText.buildFamilyLinkVariable(eLoopFamily, Game, false), HelpText.buildFamilyClassLinkVariable(familyClass), HelpText.buildOpinionFamilyLinkVariable(player.getFamilyOpinion(eLoopFamily), eLoopFamily, player.getPlayer()));
                                        }

                                        UIActionButtonData foundCityFamily;
                                        // When the family class has founding advice, the button
                                        // also receives help-link data built from a scope holding
                                        // HELP_FAMILYCLASS and the class. Otherwise the same
                                        // button is built without that link.
                                        if (Infos.familyClass(familyClass).meAdviceFound != TextType.NONE)
                                        {
                                            // The scope is disposed at the end of this branch,
                                            // after its data list has been copied to a string for
                                            // the button.
                                            using var scope = new WidgetDataScope("HELP_LINK", "HELP_FAMILYCLASS", familyClass.ToStringCached(), true.ToStringCached());
                                            foundCityFamily = new UIActionButtonData(
                                                text,
                                                null,
                                                null,
                                                CreateWidgetData(ItemType.FOUND_CITY, pSelectedUnit.getID(), infoFamily),
                                                pSelectedUnit.canFoundCity(pTile, pActivePlayer, eLoopFamily, NationType.NONE),
                                                spriteRepo.GetSpritePath(crest),
                                                false,
                                                ColorManager.GetColorHex(familyColor),
                                                "Normal",
                                                scope.DataList.ProfiledToString());
                                        }
                                        else
                                        {
                                            foundCityFamily = new UIActionButtonData(
                                            text,
                                            null,
                                            null,
                                            CreateWidgetData(ItemType.FOUND_CITY, pSelectedUnit.getID(), infoFamily),
                                            pSelectedUnit.canFoundCity(pTile, pActivePlayer, eLoopFamily, NationType.NONE),
                                            spriteRepo.GetSpritePath(crest),
                                            false,
                                            ColorManager.GetColorHex(familyColor));
                                        }

                                        actionButtons.Add(foundCityFamily);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without nations to choose or characters, the label depends only on
                            // whether the owner has founded yet. The widget data and the check are
                            // the same in both branches.
                            if (!player.isFounded())
                            {
                                UIActionButtonData foundCity = new UIActionButtonData(
                                    TEXT("TEXT_HELPTEXT_TILE_FOUND_CAPITAL_BUTTON"),
                                    null,
                                    null,
                                    CreateWidgetData(ItemType.FOUND_CITY, pSelectedUnit.getID()),
                                    pSelectedUnit.canFoundCity(pTile, pActivePlayer, FamilyType.NONE, NationType.NONE),
                                    "");

                                actionButtons.Add(foundCity);
                            }
                            else
                            {
                                UIActionButtonData foundCity = new UIActionButtonData(
                                    TEXT("TEXT_HELPTEXT_TILE_FOUND_CITY_BUTTON"),
                                    null,
                                    null,
                                    CreateWidgetData(ItemType.FOUND_CITY, pSelectedUnit.getID()),
                                    pSelectedUnit.canFoundCity(pTile, pActivePlayer, FamilyType.NONE, NationType.NONE),
                                    "");

                                actionButtons.Add(foundCity);
                            }
                        }
                    }

                    // Join city names the city whose territory holds the tile. It is enabled only
                    // while Control is held, and both sides of the & are always evaluated.
                    if (pSelectedUnit.canJoinCity(pTile))
                    {
                        UIActionButtonData joinCity = new UIActionButtonData(
                            TEXT("TEXT_HELPTEXT_TILE_JOIN_CITY_BUTTON", pTile.cityTerritory().getName().TEXTVAR()),
                            null,
                            null,
                            CreateWidgetData(ItemType.JOIN_CITY, pSelectedUnit.getID()),
                            pSelectedUnit.canJoinCity(pTile, true) & bControlDown,
                            "");

                        actionButtons.Add(joinCity);
                    }

                    if (pSelectedUnit.canLaunchOffensive())
                    {
                        UIActionButtonData launchOffensive = new UIActionButtonData(
                            TEXT("TEXT_HELPTEXT_TILE_LAUNCH_OFFENSIVE_BUTTON"),
                            null,
                            null,
                            CreateWidgetData(ItemType.LAUNCH_OFFENSIVE, pSelectedUnit.getID()),
                            pSelectedUnit.canLaunchOffensive(true),
                            "");

                        actionButtons.Add(launchOffensive);
                    }

                    // Only units whose info has the theology flag scan theologies. The check runs
                    // with false and then true as its third argument, and the second result
                    // enables the button.
                    if (pSelectedUnit.info().mbTheology)
                    {
                        for (TheologyType eLoopTheology = 0; eLoopTheology < Infos.theologiesNum(); eLoopTheology++)
                        {
                            if (pSelectedUnit.canEstablishTheology(pTile, eLoopTheology, false, true))
                            {
                                UIActionButtonData establishTheology = new UIActionButtonData(
                                    TEXT("TEXT_HELPTEXT_TILE_ESTABLISH_RELIGIOUS_THEOLOGY_BUTTON", HelpText.buildReligionVariable(pSelectedUnit.info().meSpreadReligion, Game), TEXTVAR_TYPE(Infos.theology(eLoopTheology).meName)),
                                    null,
                                    null,
                                    CreateWidgetData(ItemType.ESTABLISH_THEOLOGY, pSelectedUnit.getID(), Infos.theology(eLoopTheology)),
                                    pSelectedUnit.canEstablishTheology(pTile, eLoopTheology, true, true),
                                    Infos.theology(eLoopTheology).mzIconName);

                                actionButtons.Add(establishTheology);
                            }
                        }
                    }

                    // Every city in the game is tried as a target. The religion shown comes from
                    // the unit info's spread religion, not from the city.
                    foreach (City loopCity in Game.getCities())
                    {
                        if (pSelectedUnit.canSpreadReligion(pTile, loopCity))
                        {
                            UIActionButtonData spreadReligion = new UIActionButtonData(
                                TEXT("TEXT_HELPTEXT_TILE_SPREAD_RELIGION_BUTTON", HelpText.buildReligionVariable(pSelectedUnit.info().meSpreadReligion, Game), loopCity.getName().TEXTVAR()),
                                null,
                                null,
                                CreateWidgetData(ItemType.SPREAD_RELIGION, pSelectedUnit.getID(), loopCity.getID()),
                                pSelectedUnit.canSpreadReligion(pTile, loopCity, true),
                                "");

                            actionButtons.Add(spreadReligion);
                        }
                    }

                    // One purge button is added per religion that the check allows on this tile,
                    // and the widget data carries that religion.
                    for (ReligionType eLoopReligion = 0; eLoopReligion < Infos.religionsNum(); eLoopReligion++)
                    {
                        if (pSelectedUnit.canPurgeReligion(pTile, eLoopReligion))
                        {
                            UIActionButtonData purgeReligion = new UIActionButtonData(
                                TEXT("TEXT_HELPTEXT_TILE_PURGE_RELIGION_BUTTON", HelpText.buildReligionVariable(eLoopReligion, Game)),
                                null,
                                null,
                                CreateWidgetData(ItemType.PURGE_RELIGION, pSelectedUnit.getID(), eLoopReligion),
                                pSelectedUnit.canPurgeReligion(pTile, eLoopReligion, true),
                                "");

                            actionButtons.Add(purgeReligion);
                        }
                    }

                    // The check with TribeType.NONE gates the whole tribe section. Each tribe that
                    // passes gets its own button. If none passes, one disabled generic button is
                    // added instead. For example, if the general check passes but no single tribe
                    // qualifies, bFound stays false and only the generic button appears.
                    if (pSelectedUnit.canSpreadReligionTribe(pTile, TribeType.NONE))
                    {
                        bool bFound = false;

                        for (TribeType eLoopTribe = 0; eLoopTribe < Infos.tribesNum(); eLoopTribe++)
                        {
                            if (pSelectedUnit.canSpreadReligionTribe(pTile, eLoopTribe))
                            {
                                UIActionButtonData spreadReligionTribe = new UIActionButtonData(
                                    TEXT("TEXT_HELPTEXT_TILE_SPREAD_RELIGION_TO_TRIBE_BUTTON", HelpText.buildReligionLinkVariable(pSelectedUnit.info().meSpreadReligion, Game, pActivePlayer, true), TEXTVAR_TYPE(Infos.tribe(eLoopTribe).meName)),
                                    null,
                                    null,
                                    CreateWidgetData(ItemType.SPREAD_RELIGION_TRIBE, pSelectedUnit.getID(), eLoopTribe),
                                    pSelectedUnit.canSpreadReligionTribe(pTile, eLoopTribe, true),
                                    "");

                                actionButtons.Add(spreadReligionTribe);
                                bFound = true;
                            }
                        }

                        if (!bFound)
                        {
                            UIActionButtonData spreadReligionTribeGeneric = new UIActionButtonData(
                                TEXT("TEXT_HELPTEXT_TILE_SPREAD_RELIGION_TO_TRIBE_GENERIC_BUTTON", HelpText.buildReligionLinkVariable(pSelectedUnit.info().meSpreadReligion, Game, pActivePlayer, true)),
                                null,
                                null,
                                CreateWidgetData(ItemType.SPREAD_RELIGION_TRIBE, pSelectedUnit.getID(), TribeType.NONE),
                                false,
                                "");

                            actionButtons.Add(spreadReligionTribeGeneric);
                        }
                    }

                    // General buttons come only in games with characters and only for the active
                    // player's own unit. They are appended after all the buttons above.
                    if (Game.isCharacters() && pSelectedUnit.player() == pActivePlayer)
                    {
                        populateGeneralButtons(pSelectedUnit, actionButtons);
                    }
                }

                // March is checked whether or not the unit has a queue. Its tooltip joins
                // UNIT_MARCH_COST with the training yield icon. It is enabled only when the
                // flagged check passes and the unit is fatigued or Control is held.
                if (pSelectedUnit.canMarch(pActivePlayer))
                {
                    using var tooltipScope = CollectionCache.GetStringBuilderScoped();
                    TEXT(tooltipScope.Value, "TEXT_HELPTEXT_CONCAT_SPACE_TWO", Infos.Globals.UNIT_MARCH_COST.TEXTVAR(), HelpText.buildYieldIconLinkVariable(Infos.Globals.TRAINING_YIELD, false));
                    UIActionButtonData march = new UIActionButtonData(
                        TEXT("TEXT_HELPTEXT_TILE_MARCH_BUTTON"),
                        tooltipScope.Value.ProfiledToString(),
                        null,
                        CreateWidgetData(ItemType.MARCH, pSelectedUnit.getID()),
                        pSelectedUnit.canMarch(pActivePlayer, true) && (pSelectedUnit.isFatigued() || bControlDown),
                        spriteRepo.GetSpriteNameByName("UNIT_ACTION_MARCH"),
                        false);

                    actionButtons.Add(march);
                }

                // Cancel improvement is offered only when the chosen tile is the one the unit
                // stands on. Once shown it is always enabled, and its widget data carries an extra
                // false.
                if (pTile == pSelectedUnit.tile())
                {
                    if (pSelectedUnit.canCancelImprovement(pActivePlayer))
                    {
                        UIActionButtonData cancelImprovement = new UIActionButtonData(
                            TEXT("TEXT_HELPTEXT_TILE_CANCEL_IMPROVEMENT_BUTTON", TEXTVAR_TYPE(pTile.improvement().mName)),
                            null,
                            null,
                            CreateWidgetData(ItemType.CANCEL_IMPROVEMENT, pSelectedUnit.getID(), false),
                            true,
                            spriteRepo.GetSpriteName(pTile.getImprovement()),
                            false);

                        actionButtons.Add(cancelImprovement);
                    }
                }

                // Cancel queue is the only button tied to having a queue, and it is always
                // enabled. It is added last, after march and cancel improvement.
                if (pSelectedUnit.hasQueueList())
                {
                    UIActionButtonData cancelUnitQueue = new UIActionButtonData(
                        TEXT("TEXT_HELPTEXT_TILE_CANCEL_UNIT_QUEUE_BUTTON"),
                        null,
                        null,
                        CreateWidgetData(ItemType.CANCEL_UNIT_QUEUE, pSelectedUnit.getID()),
                        true,
                        "");

                    actionButtons.Add(cancelUnitQueue);
                }
            }
        }
    }
}
