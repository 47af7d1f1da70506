/*
 * Answers a mouse hover over a UI widget by choosing what to show from the widget's item type.
 * Each case reads its arguments from the widget's data slots by position. It then does one or more
 * of three things: it asks the ui for a typed tooltip through SetTooltip with a populate callback,
 * it builds text with a TextBuilder or pooled StringBuilder and passes it to SetSimpleTooltip, or
 * it highlights a map tile through the selection's mouseover tile. Cases with nothing of their own
 * fall back to the local UnhoverWidget, which re-runs OnWidgetMouseEnter for the same widget.
 * Several cases read or change shared fields: mbShowNetworkOverlay and meLastActiveOverlay for
 * roads, lastUnitCycleType for the idle-cycle buttons, and mbTooltipNeedsUpdate, which is handed
 * on to some tooltips. After the switch, each call updates wasScrolling, so the end of a scroll
 * triggers OnWidgetMouseEnter again.
 */
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WelmeZa.ClientCore.Live;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;
using WelmeZa.GameCore.Utility;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using static WelmeZa.AppCore.Log;
using static WelmeZa.GameCore.BbcUtil;
using static WelmeZa.GameCore.Text.TextExtensions;
using static WelmeZa.GameCore.TutorialManager;
using static UnityEngine.CheckInput;

namespace WelmeZa.ClientCore
{
	public partial class ClientUI : TextHelper, IUIEventListener
    {
        /// <summary>
        /// Runs for a hovered widget. positionFunc maps a Vector2 and a float to a Vector2 and is
        /// handed unchanged to each SetTooltip and SetSimpleTooltip call below, so this method
        /// never places a tooltip itself.
        /// </summary>
        public virtual void OnWidgetHover(WidgetData pWidget, Func<Vector2, float, Vector2> positionFunc)
        {
            // The profile scope is disposed when the method returns, so it measures the whole
            // switch and the scroll check at the end.
            using var profileScope = new UnityProfileScope("ClientUI.OnWidgetHover");

            // Calls OnWidgetMouseEnter with the same widget. Cases that have no tooltip of their
            // own here use it, and so does the default branch.
            void UnhoverWidget() => OnWidgetMouseEnter(pWidget);

            // Data slots are read by index throughout. Each case's indices must match the order in
            // which that widget type's data was written, or the wrong id, enum or flag is read.
            switch (pWidget.GetWidgetType())
            {
                case ItemType.LOG_ICON_MESSAGE:
                    {
                        // The populate predicate ignores its argument and returns true. The
                        // widget's string form and the tooltip type name "TOOLTIP_EVENTLOG" are
                        // passed along with the position function.
                        ui.SetTooltip(
                            tooltipID => true,
                            pWidget.ToString(),
                            positionFunc,
                            "TOOLTIP_EVENTLOG");

                        break;
                    }
                case ItemType.REMINDERS:
                    {
                        // A reminder with at least one data entry shows help. An empty reminder
                        // shows no tooltip and falls back to UnhoverWidget.
                        if (pWidget.DataCount > 0)
                        {
                            using TextBuilder builder = TextBuilder.GetTextBuilder(TextManager);
                            // Re-parses this widget's formatted data string as a widget of its
                            // own, so the help text describes the widget encoded in the reminder's
                            // data rather than the reminder button. A divider then separates that
                            // help from the dismiss line.
                            HelpText.buildWidgetHelp(builder, WidgetData.FromString(pWidget.FormatDataString()), mManager);
                            HelpText.buildDividerText(builder);
                            // The dismiss text gets a boolean variable that is true only when the
                            // data enum read here is CHOOSE_GOVERNOR, CHOOSE_AGENT or
                            // CHOOSE_COUNCIL. For example, a CHOOSE_AGENT reminder passes true,
                            // and any other item type passes false.
                            builder.AddTEXT("TEXT_DISMISS_REMINDER", TEXTVAR(pWidget.GetDataEnum<ItemType>() switch
                            {
                                ItemType.CHOOSE_GOVERNOR or 
                                ItemType.CHOOSE_AGENT or
                                ItemType.CHOOSE_COUNCIL => true,
                                _ => false
                            }));
                            ui.SetSimpleTooltip(builder.StringBuilder, pWidget.ToString(), positionFunc);
                        }
                        else
                        {
                            UnhoverWidget();
                        }

                        break;
                    }
                case ItemType.CHARACTER:
                    {
                        // Slot 0 holds the character id. The looked-up character is stored in the
                        // context below as it is.
                        Character character = Game.character(pWidget.GetDataInt(0));
                        // The populate callback is a method on a fresh context object. That object
                        // captures this ClientUI, the widget, the position function and the
                        // character, so the callback has everything it needs whenever the ui
                        // invokes it.
                        ui.SetTooltip(
                            new CharacterTooltipContext { context = new TooltipContext { owner = this, pWidget = pWidget, positionFunc = positionFunc }, character = character }.PopulateCharacterTooltip,
                            pWidget.ToString(),
                            positionFunc,
                            "TOOLTIP_CHARACTER");

                        break;
                    }
                case ItemType.TAB_PANEL_CHARACTER:
                    {
                        // Same lookup and tooltip as the CHARACTER case, for the character entry
                        // in the tab panel.
                        Character character = Game.character(pWidget.GetDataInt(0));
                        ui.SetTooltip(
                            new CharacterTooltipContext { context = new TooltipContext { owner = this, pWidget = pWidget, positionFunc = positionFunc }, character = character }.PopulateCharacterTooltip,
                            pWidget.ToString(),
                            positionFunc,
                            "TOOLTIP_CHARACTER");

                        break;
                    }
                // These widget types do nothing on hover here. Unlike the default branch, they
                // break without calling UnhoverWidget. Only the scroll check after the switch
                // still applies.
                case ItemType.MINIMAP:
                case ItemType.GAME_EDITOR:
                case ItemType.HELP_SCREEN_ITEM:
                case ItemType.HELP_SCREEN_ENTRY:
                case ItemType.HELP_SCREEN_ALPHA:
                case ItemType.HISTORY_TIMELINE_NODE:
                case ItemType.PLAYER_OPTION:
                case ItemType.MISC_OPTION:
                case ItemType.MENU_OPTION:
                case ItemType.START:
                case ItemType.STARTSTOP:
                case ItemType.GAME_OPTION:
                    break;
                case ItemType.TOGGLE_MUSIC_PLAYER:
                    {
                        using TextBuilder builder = TextBuilder.GetTextBuilder(TextManager);

                        // The base help line is always added. The locked note and the current
                        // track follow only under their own conditions.
                        builder.AddTEXT("TEXT_HELPTEXT_WIDGET_TOGGLE_MUSIC_PLAYER");

                        // The locked note, set off by a divider, appears only while the active
                        // player has not unlocked the start music.
                        if (!mManager.activePlayer().isStartMusicUnlock())
                        {
                            HelpText.buildDividerText(builder);
                            builder.AddTEXT("TEXT_HELPTEXT_WIDGET_MUSIC_PLAYER_LOCKED");
                        }

                        // Reads the current song name back from a ui attribute. A null or empty
                        // value leaves out the current-track line.
                        string sCurrentSong = ui.GetUIAttribute("MusicPlayer-CurrentSong-Name");

                        if (!string.IsNullOrEmpty(sCurrentSong))
                            builder.AddTEXT("TEXT_HELPTEXT_WIDGET_MUSIC_PLAYER_CURRENT_TRACK", TEXTVAR(sCurrentSong));

                        // This tooltip is keyed by FormatDataString rather than by ToString, which
                        // most other cases use.
                        ui.SetSimpleTooltip(builder.StringBuilder, pWidget.FormatDataString(), positionFunc);
                        break;
                    }
                case ItemType.UNIT_WIDGET:
                case ItemType.TAB_PANEL_UNIT:
                    {
                        // Slot 0 holds the unit id. If no unit is found, nothing is shown, and
                        // UnhoverWidget is not called either.
                        Unit pUnit = Game.unit(pWidget.GetDataInt(0));

                        if (pUnit != null)
                        {
                            // Highlights the unit's tile on the map before the tooltip is
                            // requested.
                            mManager.Selection.setMouseoverTile(pUnit.tile(), true);

                            // Passes mbTooltipNeedsUpdate as an extra argument, as the city and
                            // unit link tooltips below do.
                            ui.SetTooltip(
                                tooltipID => true,
                                pWidget.ToString(),
                                positionFunc,
                                "TOOLTIP_UNIT",
                                mbTooltipNeedsUpdate);
                        }
                        break;
                    }
                // Research, choose-research, deck and discard widgets all share the
                // "TOOLTIP_TECHS" tooltip type.
                case ItemType.RESEARCHING_TECH:
                case ItemType.CHOOSE_RESEARCH:
                case ItemType.TECH_DECK:
                case ItemType.DISCARDED_TECH:
                    {
                        ui.SetTooltip(
                            tooltipID => true,
                            pWidget.ToString(),
                            positionFunc,
                            "TOOLTIP_TECHS");

                        break;
                    }
                // Issues the same call as the case above. It is kept as a separate case for the
                // tech tree widget.
                case ItemType.TECH_TREE:
                    {
                        ui.SetTooltip(
                            tooltipID => true,
                            pWidget.ToString(),
                            positionFunc,
                            "TOOLTIP_TECHS");

                        break;
                    }
                case ItemType.BUILD_IMPROVEMENT:
                    {
                        ui.SetTooltip(
                            tooltipID => true,
                            pWidget.ToString(),
                            positionFunc,
                            "TOOLTIP_IMPROVEMENT");

                        break;
                    }
                case ItemType.RECOMMENDED_IMPROVEMENT:
                    {
                        // For this widget the tile id is in slot 2. Its tile is highlighted before
                        // the fixed improvement tooltip is requested.
                        mManager.Selection.setMouseoverTile(Game.tile(pWidget.GetDataInt(2)), true);

                        ui.SetTooltip(
                            tooltipID => true,
                            pWidget.ToString(),
                            positionFunc,
                            "TOOLTIP_IMPROVEMENT_FIXED");
                        break;
                    }
                case ItemType.BUILD_SPECIALIST:
                    {
                        // Slot 0 is a tile id, slot 1 a specialist type parsed with Infos, and
                        // slot 2 a flag that picks the tooltip type.
                        Tile pTile = Game.tile(pWidget.GetDataInt(0));
                        SpecialistType eSpecialist = pWidget.GetDataEnum<SpecialistType>(1, Infos);
                        bool bTileTooltip = pWidget.GetDataBool(2);

                        // When the slot 2 flag is true the tooltip type is "TOOLTIP_FIXED",
                        // otherwise "TOOLTIP_GENERAL". For example, data [tile, specialist, true]
                        // gives the fixed type.
                        ui.SetTooltip(tooltipID => true, pWidget.ToString(), positionFunc, bTileTooltip ? "TOOLTIP_FIXED" : "TOOLTIP_GENERAL");
                        break;
                    }
                // City-related widgets show no tooltip here. They highlight the city's tile only
                // while a unit is selected, then always fall back to UnhoverWidget.
                case ItemType.CHOOSE_GOVERNOR:
                case ItemType.CHOOSE_AGENT:
                case ItemType.CITIZENS:
                case ItemType.SPECIALISTS:
                case ItemType.DISCONTENT:
                case ItemType.CONNECTED:
                case ItemType.CITY_HEALTH:
                case ItemType.CITY_ACTIVE_BUILD:
                case ItemType.CITY_CREST_CAPITAL:
                case ItemType.CITY_CREST:
                    {
                        City pCity = Game.city(pWidget.GetDataInt(0));
                        // Both conditions must hold: the city in slot 0 must exist and a unit must
                        // be selected. Otherwise no tile is highlighted, but UnhoverWidget still
                        // runs.
                        if (pCity != null && mManager.Selection.isSelectedUnit())
                        {
                            Tile pTile = pCity.tile();
                            if (pTile != null)
                            {
                                mManager.Selection.setMouseoverTile(pTile, true);
                            }
                        }

                        UnhoverWidget();
                        break;
                    }
                case ItemType.REPAIR:
                    {
                        // The tile id sits in slot 1, so it is read only when there are at least
                        // two entries. With a single entry the highlight is skipped and only
                        // UnhoverWidget runs.
                        if (pWidget.DataCount >= 2)
                        {
                            Tile pTile = Game.tile(pWidget.GetDataInt(1));
                            mManager.Selection.setMouseoverTile(pTile, true);
                        }

                        UnhoverWidget();
                        break;
                    }
                case ItemType.ADD_ROAD:
                    {
                        // The flag stops a repeat hover from preparing the network overlay again
                        // while it is still set. This method sets it but never clears it.
                        if (!mbShowNetworkOverlay)
                        {
                            mbShowNetworkOverlay = true;
                            // Records the renderer's locked overlay at the moment the network
                            // overlay is first requested, before preparation starts.
                            meLastActiveOverlay = mManager.Renderer.getLockedOverlay();

                            // Fire-and-forget on the thread pool: the hover handler does not wait.
                            // Because the task is discarded, any exception it throws is stored in
                            // the task and not seen here. The network type is read from the widget
                            // when the task runs, not when it is scheduled.
                            _ = Task.Run(async () =>
                            {
                                await mManager.Renderer.prepareNetworkOverlay(mManager.getActivePlayer(), pWidget.GetDataEnum<NetworkType>());
                                return true;
                            });
                        }

                        // UnhoverWidget runs at once, whether the overlay is being prepared or was
                        // already flagged.
                        UnhoverWidget();
                        break;
                    }
                case ItemType.SELECT_CITY:
                case ItemType.SELECT_CITY_FROM_POPUP:
                    {
                        // The city lookup may yield null. The null-conditional then gives a null
                        // tile, which is passed on to setMouseoverTile as is.
                        City pCity = Game.city(pWidget.GetDataInt(0));
                        if (mManager.Selection.isSelectedUnit())
                        {
                            Tile pTile = pCity?.tile();
                            mManager.Selection.setMouseoverTile(pTile, true);
                        }

                        // The fixed city tooltip is requested whether or not a unit is selected.
                        // Only the tile highlight depends on selection.
                        ui.SetTooltip(
                            tooltipID => true,
                            pWidget.ToString(),
                            positionFunc,
                            "TOOLTIP_CITY_FIXED",
                            mbTooltipNeedsUpdate);

                        break;
                    }
                case ItemType.TAB_PANEL_CITY:
                    {
                        City pCity = Game.city(pWidget.GetDataInt(0));
                        // The same fixed city tooltip as city selection, but with no tile
                        // highlight.
                        ui.SetTooltip(
                            tooltipID => true,
                            pWidget.ToString(),
                            positionFunc,
                            "TOOLTIP_CITY_FIXED",
                            mbTooltipNeedsUpdate);

                        break;
                    }
                case ItemType.MENU:
                    {
                        using TextBuilder builder = TextBuilder.GetTextBuilder(TextManager);
                        // Fills the builder with the game parameters description for the menu
                        // tooltip.
                        HelpText.buildGameParametersDesc(builder, mManager);

                        ui.SetSimpleTooltip(builder.StringBuilder, pWidget.ToString(), positionFunc, true);
                        break;
                    }
                case ItemType.PAUSE:
                    {
                        using TextBuilder builder = TextBuilder.GetTextBuilder(TextManager);

                        // Turn style and turn timer are inserted as link variables built from the
                        // current game settings, followed by a fixed line about the timer
                        // settings.
                        builder.AddTEXT("TEXT_HELPTEXT_WIDGET_MENU_TURN_STYLE", HelpText.buildTurnStyleLinkVariable(Game.getTurnStyle()));
                        builder.AddTEXT("TEXT_HELPTEXT_WIDGET_MENU_TURN_TIMER", HelpText.buildTurnTimerLinkVariable(Game.getTurnTimer()));
                        builder.AddTEXT("TEXT_HELPTEXT_WIDGET_MENU_TIMER_SETTINGS");

                        ui.SetSimpleTooltip(builder.StringBuilder, pWidget.ToString(), positionFunc, true);
                        break;
                    }
                case ItemType.RESTART_GAME:
                    {
                        using TextBuilder builder = TextBuilder.GetTextBuilder(TextManager);

                        // The boolean in slot 0 picks the text. True shows the new-game help and
                        // false shows the restart help.
                        if (pWidget.GetDataBool(0))
                            builder.AddTEXT("TEXT_HELPTEXT_POPUP_MAIN_MENU_NEW_GAME_HELP");
                        else
                            builder.AddTEXT("TEXT_HELPTEXT_POPUP_MAIN_MENU_RESTART_GAME_HELP");

                        ui.SetSimpleTooltip(builder.StringBuilder, pWidget.ToString(), positionFunc, true);
                        break;
                    }
                case ItemType.CLOUD_CONTINUE:
                    {
                        using TextBuilder builder = TextBuilder.GetTextBuilder(TextManager);

                        // A single fixed help line for the cloud-continue option.
                        builder.AddTEXT("TEXT_HELPTEXT_POPUP_MAIN_MENU_CLOUD_CONTINUE_HELP");

                        ui.SetSimpleTooltip(builder.StringBuilder, pWidget.ToString(), positionFunc, true);
                        break;
                    }
                case ItemType.HELP_LINK:
                    {
                        // Slot 0 holds the link type. What the later slots mean depends on that
                        // type, as each inner case shows.
                        LinkType eType = pWidget.GetDataEnum<LinkType>(0);

                        switch (eType)
                        {
                            // For these tile links slot 1 holds the tile id. The tile is
                            // highlighted only while a unit is selected, then UnhoverWidget runs.
                            case LinkType.HELP_HARVEST:
                            case LinkType.HELP_NEXT_DEVELOP:
                            case LinkType.HELP_PILLAGED:
                                Tile pTile = Game.tile(pWidget.GetDataInt(1));

                                if (mManager.Selection.isSelectedUnit())
                                {
                                    mManager.Selection.setMouseoverTile(pTile, true);
                                }

                                UnhoverWidget();
                                break;
                            case LinkType.HELP_CITY:
                                {
                                    // For city links the city id is in slot 1, not slot 2 as in
                                    // the family, religion and culture links below.
                                    City pCity = Game.city(pWidget.GetDataInt(1));
                                    if (mManager.Selection.isSelectedUnit())
                                    {
                                        Tile pTile2 = pCity?.tile();
                                        mManager.Selection.setMouseoverTile(pTile2, true);
                                    }

                                    // The fixed city tooltip is used when one is already showing,
                                    // or when no fixed tooltip is active at all. So the plain
                                    // "TOOLTIP_CITY" appears only when some other fixed tooltip is
                                    // up. Example: a fixed unit tooltip is active and no fixed
                                    // city tooltip, so bFixed is false.
                                    bool bFixed = ui.IsTooltipTypeActive("TOOLTIP_CITY_FIXED") || !ui.IsFixedTooltipActive();
                                    ui.SetTooltip(
                                        tooltipID => true,
                                        pWidget.ToString(),
                                        positionFunc,
                                        bFixed ? "TOOLTIP_CITY_FIXED" : "TOOLTIP_CITY",
                                        mbTooltipNeedsUpdate);

                                    break;
                                }
                            case LinkType.HELP_FAMILY_SEAT:
                                {
                                    // The city id is in slot 2, so more than two entries are
                                    // required. Data [type, x] skips the highlight, while [type,
                                    // x, city] uses it when a unit is selected.
                                    if (pWidget.DataCount > 2)
                                    {
                                        if (mManager.Selection.isSelectedUnit())
                                        {
                                            Tile pTile2 = Game.city(pWidget.GetDataInt(2))?.tile();
                                            mManager.Selection.setMouseoverTile(pTile2, true);
                                        }
                                    }
                                    UnhoverWidget();
                                    break;
                                }
                            case LinkType.HELP_RELIGION:
                            case LinkType.HELP_CULTURE:
                                {
                                    // Same slot 2 city rule and selected-unit condition as the
                                    // family seat link.
                                    if (pWidget.DataCount > 2)
                                    {
                                        if (mManager.Selection.isSelectedUnit())
                                        {
                                            Tile pTile2 = Game.city(pWidget.GetDataInt(2))?.tile();
                                            mManager.Selection.setMouseoverTile(pTile2, true);
                                        }
                                    }
                                    UnhoverWidget();
                                    break;
                                }
                            case LinkType.HELP_UNIT:
                            case LinkType.HELP_SELECT_UNIT:
                                {
                                    // Slot 1 holds the unit id. The tooltip appears only when the
                                    // unit exists and is visible to the active player's team.
                                    // Otherwise nothing is shown and UnhoverWidget is not called.
                                    Unit pUnit = Game.unit(pWidget.GetDataInt(1));

                                    if (pUnit != null && pUnit.isVisibleTo(mManager.activePlayer().getTeam()))
                                    {
                                        ui.SetTooltip(
                                            tooltipID => true,
                                            pWidget.ToString(),
                                            positionFunc,
                                            "TOOLTIP_UNIT",
                                            mbTooltipNeedsUpdate);
                                    }

                                    break;
                                }
                            case LinkType.HELP_IMPROVEMENT:
                            case LinkType.HELP_RESOURCE:
                            case LinkType.HELP_SPECIALIST:
                                {
                                    // Slot 2 is read here without a count check, so these links
                                    // must carry at least three data entries.
                                    if (mManager.Selection.isSelectedUnit())
                                    {
                                        Tile pTile2 = Game.tile(pWidget.GetDataInt(2));
                                        mManager.Selection.setMouseoverTile(pTile2, true);
                                    }


                                    UnhoverWidget();
                                    break;
                                }
                            case LinkType.HELP_EFFECT_UNIT:
                            case LinkType.HELP_EFFECT_UNIT_CLASS:
                                {
                                    if (mManager.Selection.isSelectedUnit())
                                    {
                                        // Slot 2 holds a unit id here. Its tile is highlighted, or
                                        // null is passed if the unit is not found.
                                        Tile pTile2 = Game.unit(pWidget.GetDataInt(2))?.tile();
                                        mManager.Selection.setMouseoverTile(pTile2, true);
                                    }


                                    UnhoverWidget();
                                    break;
                                }
                            case LinkType.HELP_CHARACTER:
                                {
                                    Character character = Game.character(pWidget.GetDataInt(1));
                                    // bForceLeader is true only when a third entry exists and
                                    // equals 1. For example, [type, 7] gives false, [type, 7, 1]
                                    // gives true, and [type, 7, 0] gives false.
                                    bool bForceLeader = pWidget.DataCount > 2 ? pWidget.GetDataInt(2) == 1 : false;
                                    // Uses a leader-specific context and callback, which carry the
                                    // force-leader flag, under the same "TOOLTIP_CHARACTER" type
                                    // as character widgets.
                                    ui.SetTooltip(
                                        new LeaderTooltipContext { context = new TooltipContext { owner = this, pWidget = pWidget, positionFunc = positionFunc }, pCharacter = character, bForceLeader = bForceLeader }.PopulateCharacterTooltip,
                                        pWidget.ToString(),
                                        positionFunc,
                                        "TOOLTIP_CHARACTER");
                                    break;
                                }
                            default:
                                // Any other link type shows nothing here and defers to
                                // OnWidgetMouseEnter through UnhoverWidget.
                                UnhoverWidget();
                                break;
                        }
                        // Leaves the outer HELP_LINK case. The inner breaks only leave the
                        // link-type switch.
                        break;
                    }
                case ItemType.MAKE_DECISION:
                    {
                        // Slot 0 holds the decision id, which is looked up on the active player's
                        // decision data.
                        Player pActivePlayer = mManager.activePlayer();
                        DecisionData pDecisionData = pActivePlayer.getDecisionData(pWidget.GetDataInt(0));
                        if (pDecisionData == null)
                            pDecisionData = null;

                        // Stays false unless exactly one marriage-type bonus is found below. Every
                        // path that leaves it false ends in UnhoverWidget.
                        bool foundTooltip = false;
                        if (pDecisionData != null)
                        {
                            // Slot 1 is the chosen option's index into the event story's option
                            // list.
                            int iOption = pWidget.GetDataInt(1);

                            if (pDecisionData is EventStoryDecision eventStory)
                            {
                                EventStoryType eventStoryType = eventStory.getEventStory();

                                // Only event stories with a real story type can produce the
                                // marriage tooltip.
                                if (eventStoryType != EventStoryType.NONE)
                                {
                                    // Resolves the option by indexing the story's option list with
                                    // iOption, then looking up that option's info.
                                    InfoEventOption option = Infos.eventOption(Infos.eventStory(eventStoryType).maeOptions[iOption]);
                                    Character character = null;
                                    Character suitor = null;
                                    InfoBonus marryBonus = null;
                                    using var builder = TextBuilder.GetTextBuilder(TextManager);

                                    // Bonus i of the option belongs to story subject i. Subjects
                                    // beyond the end of the bonus list, and bonuses set to NONE,
                                    // are skipped.
                                    for (int i = 0; i < Infos.eventStory(eventStoryType).maeSubjects.Count; i++)
                                    {
                                        if (option.maeBonuses.Count <= i)
                                            continue;
                                        if (option.maeBonuses[i] == BonusType.NONE)
                                            continue;

                                        InfoBonus bonus = Infos.bonus(option.maeBonuses[i]);

                                        // The first marriage bonus records two characters: the one
                                        // named by the bonus's marry subject index and the suitor
                                        // at subject i. Subject values are parsed with int.Parse,
                                        // which throws FormatException on text that is not a
                                        // number.
                                        if (bonus.miMarrySubject != -1)
                                        {
                                            if (marryBonus == null)
                                            {
                                                marryBonus = bonus;
                                                character = Game.character(int.Parse(eventStory.getSubject(bonus.miMarrySubject)));
                                                suitor = Game.character(int.Parse(eventStory.getSubject(i)));
                                                foundTooltip = true;
                                            }
                                            else
                                            {
                                                // A second marriage-type bonus cancels the tooltip
                                                // and stops the scan. For example, bonuses [NONE,
                                                // marry, NONE] show the tooltip, while [marry,
                                                // poly-marry] show none.
                                                foundTooltip = false;
                                                break;
                                            }
                                        }
                                        else if (bonus.miPolyMarrySubject != -1)
                                        {
                                            // Checked only when the bonus has no plain marry
                                            // subject. It fills the same fields, using the
                                            // poly-marry subject index instead.
                                            if (marryBonus == null)
                                            {
                                                marryBonus = bonus;
                                                character = Game.character(int.Parse(eventStory.getSubject(bonus.miPolyMarrySubject)));
                                                suitor = Game.character(int.Parse(eventStory.getSubject(i)));
                                                foundTooltip = true;
                                            }
                                            else
                                            {
                                                foundTooltip = false;
                                                break;
                                            }
                                        }
                                    }

                                    if (foundTooltip)
                                    {
                                        // The event option help is written into the builder, which
                                        // the context then carries for the bonus tooltip's
                                        // callback.
                                        HelpText.buildEventOptionHelp(builder, eventStory, iOption, mManager, Game, pActivePlayer, true);
                                        ui.SetTooltip(new MarriageBonusTooltipContext { marryBonus = marryBonus, pCharacter = character, pSuitor = suitor, builder = builder, context = new TooltipContext { owner = this, pWidget = pWidget, positionFunc = positionFunc } }.PopulateCharacterBonusTooltip, pWidget.ToString(), positionFunc, "TOOLTIP_CHARACTER_BONUS");
                                    }
                                }
                            }
                        }
                        // This covers a missing decision, a non-story decision, a NONE story type,
                        // no marriage bonus, and more than one marriage bonus.
                        if (!foundTooltip)
                            UnhoverWidget();
                        break;
                    }
                case ItemType.CYCLE_IDLE_BUILD:
                    {
                        using TextBuilder builder = TextBuilder.GetTextBuilder(TextManager);

                        // The header line includes the hotkey variable for the civilian idle
                        // state, followed by one line per unit.
                        builder.AddTEXT("TEXT_HELPTEXT_WIDGET_CYCLE_IDLE_BUILD", HelpText.buildPressHotkeyVariableOrFalse(mManager, getIdleTurnStateHotkey(IdleTurnState.UNIT_CIVILIAN)));

                        // Units come in civilian cycle order. Each unit that is not skipped adds a
                        // line, and the boolean marks the currently selected unit, so that line
                        // gets the optional arrows.
                        List<Unit> unitList = mManager.Selection.getOrderedCycleUnits(UnitCycleGroupType.CIVILIAN);

                        for (int i = 0; i < unitList.Count; i++)
                        {
                            Unit pUnit = unitList[i];

                            if (!mManager.Selection.shouldSkipUnitSelection(pUnit, false, true))
                            {
                                builder.AddTEXT("TEXT_HELPTEXT_SELECTION_OPTIONAL_ARROWS", HelpText.buildUnitLineHelpVariable(pUnit, Game), (pUnit == mManager.Selection.getSelectedUnit()));
                            }
                        }

                        builder.AddTEXT("TEXT_HELPTEXT_WIDGET_CYCLE_IDLE_BUILD_KEYS");

                        // The last argument is true only right after a civilian cycle. Resetting
                        // lastUnitCycleType to NONE makes later hovers pass false until the field
                        // is set again.
                        ui.SetSimpleTooltip(builder.StringBuilder, pWidget.ToString(), positionFunc, lastUnitCycleType == UnitCycleGroupType.CIVILIAN);
                        lastUnitCycleType = UnitCycleGroupType.NONE;
                        break;
                    }

                case ItemType.CYCLE_IDLE_MILITARY:
                    {
                        using TextBuilder builder = TextBuilder.GetTextBuilder(TextManager);

                        // Same pattern as the civilian button, using the military hotkey and cycle
                        // group.
                        builder.AddTEXT("TEXT_HELPTEXT_WIDGET_CYCLE_IDLE_MILITARY", HelpText.buildPressHotkeyVariableOrFalse(mManager, getIdleTurnStateHotkey(IdleTurnState.UNIT_MILITARY)));

                        var unitList = mManager.Selection.getOrderedCycleUnits(UnitCycleGroupType.MILITARY);

                        for (int i = 0; i < unitList.Count; i++)
                        {
                            Unit pUnit = unitList[i];
                            if (!mManager.Selection.shouldSkipUnitSelection(pUnit, false, true))
                            {
                                builder.AddTEXT("TEXT_HELPTEXT_SELECTION_OPTIONAL_ARROWS", HelpText.buildUnitLineHelpVariable(pUnit, Game), (pUnit == mManager.Selection.getSelectedUnit()));
                            }
                        }

                        builder.AddTEXT("TEXT_HELPTEXT_WIDGET_CYCLE_IDLE_MILITARY_KEYS");

                        // True only right after a military cycle. The reset below makes later
                        // hovers pass false.
                        ui.SetSimpleTooltip(builder.StringBuilder, pWidget.ToString(), positionFunc, lastUnitCycleType == UnitCycleGroupType.MILITARY);
                        lastUnitCycleType = UnitCycleGroupType.NONE;
                        break;
                    }
                case ItemType.CYCLE_IDLE_EXPLORATION:
                    {
                        using TextBuilder builder = TextBuilder.GetTextBuilder(TextManager);

                        // Same pattern again, for exploration units.
                        builder.AddTEXT("TEXT_HELPTEXT_WIDGET_CYCLE_IDLE_EXPLORATION", HelpText.buildPressHotkeyVariableOrFalse(mManager, getIdleTurnStateHotkey(IdleTurnState.UNIT_EXPLORATION)));

                        var unitList = mManager.Selection.getOrderedCycleUnits(UnitCycleGroupType.EXPLORATION);

                        for (int i = 0; i < unitList.Count; i++)
                        {
                            Unit pUnit = unitList[i];
                            if (!mManager.Selection.shouldSkipUnitSelection(pUnit, false, true))
                            {
                                builder.AddTEXT("TEXT_HELPTEXT_SELECTION_OPTIONAL_ARROWS", HelpText.buildUnitLineHelpVariable(pUnit, Game), (pUnit == mManager.Selection.getSelectedUnit()));
                            }
                        }

                        builder.AddTEXT("TEXT_HELPTEXT_WIDGET_CYCLE_IDLE_EXPLORATION_KEYS");

                        // True only right after an exploration cycle. The reset below makes later
                        // hovers pass false.
                        ui.SetSimpleTooltip(builder.StringBuilder, pWidget.ToString(), positionFunc, lastUnitCycleType == UnitCycleGroupType.EXPLORATION);
                        lastUnitCycleType = UnitCycleGroupType.NONE;
                        break;
                    }
                case ItemType.PROJECTS:
                    {
                        // Slot 0 holds the city id. No tooltip is shown when the city is missing
                        // or the projects help adds no content, and UnhoverWidget is not called in
                        // either case.
                        City pCity = Game.city(pWidget.GetDataInt(0));

                        if (pCity != null)
                        {
                            using TextBuilder builder = TextBuilder.GetTextBuilder(TextManager);

                            HelpText.buildCityProjectsHelp(builder, pCity, mManager);

                            if (builder.HasContent)
                                ui.SetSimpleTooltip(builder.StringBuilder, pWidget.ToString(), positionFunc);
                        }

                        break;
                    }
                case ItemType.TECH_TREE_NODE:
                    TechType eTech = pWidget.GetDataEnum<TechType>(0);
                    // Tech tree nodes use the singular "TOOLTIP_TECH" type, unlike the
                    // "TOOLTIP_TECHS" used by the tech list widgets.
                    ui.SetTooltip(
                        tooltipID => true,
                        pWidget.ToString(),
                        positionFunc,
                        "TOOLTIP_TECH");
                    break;
                case ItemType.TECH_TREE_NODE_STATUS_ICON:
                    {
                        // Slot 1 is cast to the node help type. A value that matches none of the
                        // cases below leaves the builder empty, so no tooltip is shown.
                        TechTree.TechNodeHelpType eHelp = (TechTree.TechNodeHelpType)(pWidget.GetDataInt(1));
                        StringBuilder sb = new();

                        switch (eHelp)
                        {
                            case TechTree.TechNodeHelpType.UNAVAILABLE:
                                TEXT(sb, "TEXT_UI_TECH_TREE_TOOLTIP_UNAVAILABLE");
                                break;
                            case TechTree.TechNodeHelpType.AVAILABLE:
                                TEXT(sb, "TEXT_UI_TECH_TREE_TOOLTIP_CURRENTLY_AVAILABLE");
                                break;
                            case TechTree.TechNodeHelpType.RESEARCHED:
                                TEXT(sb, "TEXT_UI_TECH_TREE_TOOLTIP_TECH_ACQUIRED");
                                break;
                            case TechTree.TechNodeHelpType.RESEARCHING:
                                TEXT(sb, "TEXT_UI_TECH_TREE_TOOLTIP_RESEARCHING");
                                break;
                            case TechTree.TechNodeHelpType.DECK:
                                TEXT(sb, "TEXT_UI_TECH_TREE_TOOLTIP_IN_DRAW_PILE");
                                break;
                            case TechTree.TechNodeHelpType.DISCARD:
                                TEXT(sb, "TEXT_UI_TECH_TREE_TOOLTIP_IN_DISCARD_PILE");
                                break;
                            case TechTree.TechNodeHelpType.TARGET:
                                TEXT(sb, "TEXT_UI_TECH_TREE_TOOLTIP_TECH_TARGETED");
                                break;
                            case TechTree.TechNodeHelpType.TARGETPREREQ:
                                TEXT(sb, "TEXT_UI_TECH_TREE_TOOLTIP_TARGETED_PREREQ");
                                break;
                        }
                        // Only a matched status produces text. Here the fourth argument is passed
                        // as false.
                        if (sb.Length > 0)
                        {
                            ui.SetSimpleTooltip(sb, pWidget.ToString(), positionFunc, false);
                        }
                        break;
                    }
                case ItemType.TAB_PANEL_TAB:
                    // The tab tooltip needs at least one entry. Slot 0 is parsed by name with
                    // Enum.Parse, which throws ArgumentException if the text names no
                    // TabPanelState.
                    if (pWidget.DataCount > 0)
                    {
                        TabPanelState eState = (TabPanelState)Enum.Parse(typeof(TabPanelState), pWidget[0]);
                        using TextBuilder builder = TextBuilder.GetTextBuilder(TextManager);

                        HelpText.buildTabPanelHelp(builder, eState, Game, mManager);

                        ui.SetSimpleTooltip(builder.StringBuilder, pWidget.ToString(), positionFunc, false);
                    }
                    break;
                case ItemType.TAB_OVERLAY:
                    // Both tech tabs show the techs tooltip, and the cities tab shows the columns
                    // tooltip. Any other tab falls back to UnhoverWidget.
                    TabOverlayState eTab = pWidget.GetDataEnum<TabOverlayState>(0);
                    if (eTab == TabOverlayState.TECHS || eTab == TabOverlayState.TECHS_FULL)
                    {
                        ui.SetTooltip(
                            tooltipID => true,
                            pWidget.ToString(),
                            positionFunc,
                            "TOOLTIP_TECHS");
                    }
                    else if (eTab == TabOverlayState.CITIES)
                    {
                        ui.SetTooltip(
                            tooltipID => true,
                            pWidget.ToString(),
                            positionFunc,
                            "TOOLTIP_COLUMNS");
                    }
                    else
                    {
                        UnhoverWidget();
                    }
                    break;
                case ItemType.CITY_LIST_MODE:
                    // The text depends on isShowOwnCities: true shows the agents-mode text and
                    // false shows the cities-mode text.
                    using (TextBuilder builder = TextBuilder.GetTextBuilder(TextManager))
                    {
                        builder.AddTEXT(isShowOwnCities ? "TEXT_UI_CITYTAB_AGENTS_MODE" : "TEXT_UI_CITYTAB_CITIES_MODE");

                        // While agents are locked for the active player, a warning lists every
                        // effect player type flagged as an agent source, joined as a comma-or list
                        // after the requires text.
                        if (!mManager.activePlayer().isAgentUnlock())
                        {
                            using (HelpText.buildWarningTextScope(builder))
                            using (builder.BeginScope(TextBuilder.ScopeType.COMMA_OR, TEXTVAR_TYPE("TEXT_HELPTEXT_REQUIRES"), null, null, null, "LIST", "LIST-COUNT"))
                            {
                                // Walks the effect player enum from 0 up to the number of infos
                                // and adds a link for each agent source.
                                for (EffectPlayerType ePlayerType = 0; ePlayerType < Infos.effectPlayersNum(); ePlayerType++)
                                {
                                    if (Infos.effectPlayer(ePlayerType).mbAgent)
                                    {
                                        builder.Add(HelpText.buildEffectPlayerSourceLinkVariable(ePlayerType, Game));
                                    }
                                }
                            }
                        }

                        ui.SetSimpleTooltip(builder.StringBuilder, pWidget.ToString(), positionFunc);
                    }
                    break;
                case ItemType.LUXURIES:
                    // The pooled builder is returned when this using block ends, after the tooltip
                    // has been set.
                    using (var builder = CollectionCache.GetStringBuilderScoped())
                    {
                        Player activePlayer = mManager.activePlayer();
                        StringBuilder text = builder.Value;

                        TEXT(text, "TEXT_UI_TOOLTIP_LUXURIES_HELP");

                        // bNone records whether any section wrote an entry. bOutputLuxury and
                        // bOutput make sure each section adds its divider only before its first
                        // entry.
                        bool bNone = true;
                        bool bOutputLuxury = false;

                        //Local Resource/Luxuries
                        for (ResourceType eResource = 0; eResource < Infos.resourcesNum(); eResource++)
                        {
                            // Local luxuries list each owned resource. A count above one shows the
                            // number, while a count of exactly one passes false. For example, 3
                            // gives TEXTVAR(3) and 1 gives TEXTVAR(false).
                            int iResourceCount = activePlayer.getLuxuryCount(eResource);

                            //Using Count to determine if we want to append the luxuries list or not
                            if (iResourceCount > 0)
                            {
                                //Append Divider
                                if (!bOutputLuxury)
                                {
                                    HelpText.buildDividerText(text);
                                }

                                HelpText.buildLineText(text, "", "\n");
                                TEXT(text, "TEXT_UI_TOOLTIP_TRADABLE",
                                    HelpText.buildResourceLinkVariable(eResource),
                                    iResourceCount > 1 ? TEXTVAR(iResourceCount) : TEXTVAR(false));

                                bOutputLuxury = true;
                                bNone = false;
                            }
                        }

                        //Player
                        bool bOutput = false;

                        // For each player, collects every resource the active player gets from
                        // that player. Only players with at least one such resource get a line.
                        for (PlayerType ePlayer = 0; ePlayer < Game.getNumPlayers(); ePlayer++)
                        {
                            // A fresh list per player, so each line holds only that player's
                            // resources.
                            HelpText.CommaListVariableGenerator list = new HelpText.CommaListVariableGenerator(HelpText.CommaListVariableGenerator.ListType.NONE, TextManager);
                            for (ResourceType eResource = 0; eResource < Infos.resourcesNum(); eResource++)
                            {
                                if (activePlayer.isPlayerLuxury(ePlayer, eResource))
                                {
                                    list.AddItem(HelpText.buildResourceLinkVariable(eResource));
                                }
                            }

                            if (list.Count > 0)
                            {
                                if (!bOutput)
                                {
                                    HelpText.buildDividerText(text);
                                }
                                HelpText.buildLineText(text, "", "\n");
                                // Each line is the player link and the finalized resource list,
                                // joined by the colon-space format.
                                TextManager.TEXT(text, HelpText.buildColonSpaceOne(HelpText.buildPlayerLinkVariable(Game.player(ePlayer), activePlayer), list.Finalize()));
                                bOutput = true;
                                bNone = false;
                            }
                        }

                        //Tribe
                        bOutput = false;
                        // bOutput was reset just above, so the tribe section adds its own divider
                        // before its first line.
                        for (TribeType eTribe = 0; eTribe < Infos.tribesNum(); eTribe++)
                        {
                            HelpText.CommaListVariableGenerator list = new HelpText.CommaListVariableGenerator(HelpText.CommaListVariableGenerator.ListType.NONE, TextManager);
                            for (ResourceType eResource = 0; eResource < Infos.resourcesNum(); eResource++)
                            {
                                if (activePlayer.isTribeLuxury(eTribe, eResource))
                                {
                                    list.AddItem(HelpText.buildResourceLinkVariable(eResource));
                                }
                            }

                            if (list.Count > 0)
                            {
                                if (!bOutput)
                                {
                                    HelpText.buildDividerText(text);
                                }
                                HelpText.buildLineText(text, "", "\n");
                                TextManager.TEXT(text, HelpText.buildColonSpaceOne(HelpText.buildTribeLinkVariable(eTribe, Game), list.Finalize()));
                                bOutput = true;
                                bNone = false;
                            }
                        }

                        //Family
                        bOutput = false;
                        // Families are visited through the active player's family list by index,
                        // not through every family type.
                        for (int iFamily = 0; iFamily < activePlayer.getNumFamilies(); iFamily++)
                        {
                            FamilyType eFamily = activePlayer.getFamilyAt(iFamily);
                            HelpText.CommaListVariableGenerator list = new HelpText.CommaListVariableGenerator(HelpText.CommaListVariableGenerator.ListType.NONE, TextManager);
                            for (ResourceType eResource = 0; eResource < Infos.resourcesNum(); eResource++)
                            {
                                // Collects the resources the active player gets from this family.
                                if (activePlayer.isFamilyLuxury(eFamily, eResource))
                                {
                                    list.AddItem(HelpText.buildResourceLinkVariable(eResource));
                                }
                            }

                            if (list.Count > 0)
                            {
                                if (!bOutput)
                                {
                                    HelpText.buildDividerText(text);
                                }
                                HelpText.buildLineText(text, "", "\n");
                                TextManager.TEXT(text, HelpText.buildColonSpaceOne(HelpText.buildFamilyLinkVariable(eFamily, Game), list.Finalize()));
                                bOutput = true;
                                bNone = false;
                            }
                        }

                        //City
                        bOutput = false;
                        // Cities are visited by index among the active player's cities, and a city
                        // gets a line only if it has at least one luxury.
                        for (int iCity = 0; iCity < activePlayer.getNumCities(); iCity++)
                        {
                            City city = activePlayer.cityAt(iCity);
                            HelpText.CommaListVariableGenerator list = new HelpText.CommaListVariableGenerator(HelpText.CommaListVariableGenerator.ListType.NONE, TextManager);
                            for (ResourceType eResource = 0; eResource < Infos.resourcesNum(); eResource++)
                            {
                                if (city.isLuxury(eResource))
                                {
                                    list.AddItem(HelpText.buildResourceLinkVariable(eResource));
                                }
                            }

                            if (list.Count > 0)
                            {
                                if (!bOutput)
                                {
                                    HelpText.buildDividerText(text);
                                }
                                HelpText.buildLineText(text, "", "\n");
                                TextManager.TEXT(text, HelpText.buildColonSpaceOne(HelpText.buildCityLinkVariable(city, activePlayer), list.Finalize()));
                                bOutput = true;
                                bNone = false;
                            }
                        }

                        //None output
                        if (bNone)
                        {
                            // Shown only when no section wrote anything, so the tooltip never ends
                            // at the help line alone.
                            HelpText.buildDividerText(text);
                            HelpText.buildLineText(text, "", "\n");
                            TEXT(text, "TEXT_UI_TOOLTIP_LUXURIES_NONE");
                        }

                        // The pooled builder's value is handed to the ui before the using block
                        // returns the builder.
                        ui.SetSimpleTooltip(builder.Value, pWidget.ToString(), positionFunc);
                    }
                    break;
                case ItemType.COMMUNITY_CONTRIBUTION:
                    using (var sb = CollectionCache.GetStringBuilderScoped())
                    {
                        // The raw text in slot 0 is inserted as the tooltip's variable.
                        TEXT(sb.Value, "TEXT_HELPTEXT_TOOLTIP_COMMUNITY_CONTRIBUTION", TEXTVAR(pWidget[0]));
                        ui.SetSimpleTooltip(sb.Value, pWidget.ToString(), positionFunc);
                    }
                    break;
                case ItemType.CHARACTER_LIST_FILTER:
                    using (var sb = CollectionCache.GetStringBuilderScoped())
                    {
                        // Slot 0 holds the filter as an integer, which is cast to the filter enum
                        // to get its display name.
                        CharacterListFilterType filter = (CharacterListFilterType)pWidget.GetDataInt(0);
                        sb.Value.Append(GetCharacterListFilterName(filter));
                        ui.SetSimpleTooltip(sb.Value, pWidget.ToString(), positionFunc);
                    }
                    break;
                case ItemType.UNIT_LIST_FILTER:
                    using (var sb = CollectionCache.GetStringBuilderScoped())
                    {
                        // Slot 0 holds the unit filter as an integer. The tooltip text is written
                        // by GetUnitListFilterTooltip.
                        UnitListFilterType filter = (UnitListFilterType)pWidget.GetDataInt(0);
                        GetUnitListFilterTooltip(sb.Value, filter);
                        ui.SetSimpleTooltip(sb.Value, pWidget.ToString(), positionFunc);
                    }
                    break;
                case ItemType.TOGGLE_LOG_YEAR:
                    using (var sb = CollectionCache.GetStringBuilderScoped())
                    {
                        // Slot 0 equal to "CURRENT" shows the previous-notifications text. Any
                        // other value shows the current-notifications text.
                        if (pWidget[0] == "CURRENT")
                            TEXT(sb.Value, "TEXT_HELPTEXT_WIDGET_TOGGLE_NOTIFICATIONS_PREVIOUS");
                        else
                            TEXT(sb.Value, "TEXT_HELPTEXT_WIDGET_TOGGLE_NOTIFICATIONS_CURRENT");

                        ui.SetSimpleTooltip(sb.Value, pWidget.ToString(), positionFunc);
                    }
                    break;
                // No hover handling for the mod manager option, and no fallback to UnhoverWidget.
                case ItemType.MOD_MANAGER_OPTION:

                    break;
                default:
                    // Unlisted widget types show nothing here and defer to OnWidgetMouseEnter.
                    UnhoverWidget();
                    break;
            }


            // This runs after every case, including those that already called UnhoverWidget, so
            // OnWidgetMouseEnter can run twice in one call.
            using (var checkScrollingProfile = new UnityProfileScope("ClientUI.OnWidgetHover.CheckScrolling"))
            {
                bool isScrolling = IsScrolling();

                // Fires only when scrolling has just stopped. For example, previous true and
                // current false calls OnWidgetMouseEnter, while false then false does nothing.
                if (wasScrolling && !isScrolling) OnWidgetMouseEnter(pWidget);

                // Stores this call's state so the next hover can detect that transition.
                wasScrolling = isScrolling;
            }
        }
	}
}
