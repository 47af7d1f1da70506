/*
 * Declares the nested state, enum and callback types that ClientUI uses for turn tracking, list
 * filters, dirty flags, deferred tag writes, popups and tooltips, plus comparers for sorting
 * cities and agents. TurnStateInfo takes a snapshot of turn values through update, and its Equals
 * compares two snapshots field by field. QueuedTagUpdate entries carry a tag write that is held
 * back; a matching invalidation event can cancel it before Run applies it. Each small context
 * class captures a ClientUI owner and the objects one callback needs, so a confirm, rename or
 * tooltip handler takes only the arguments the UI passes in. Several handlers reach into owner
 * state such as mManager, mQueuedTagUpdates, mResearchButton and mbShowNetworkOverlay.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.ClientCore
{
    public partial class ClientUI : TextHelper, IUIEventListener
    {

        //
        // NESTED TYPES
        //

        protected struct TurnStateInfo
        {
            /// <summary>
            /// The turn enums come from Game, except eTurnState, which comes from ClientUI's own
            /// getTurnState.
            /// </summary>
            public TurnState    eTurnState;
            public TribeType    eTribeTurn;
            public TeamType     eTeamTurn;
            public PlayerType   ePlayerTurn;

            /// <summary>
            /// bTeamTurn asks Game whether it is the active team's turn; the other three bools and
            /// iOrdersLeft describe the active player or the UI.
            /// </summary>
            public bool    bTeamTurn;
            public bool    bCanEndTurn;
            public bool    bTurnEnded;
            public bool    bChooseResearch;
            public int    iOrdersLeft;

            /// <summary>
            /// This overload takes a TurnStateInfo and does not override object.Equals, so it is
            /// chosen only when the argument's static type is TurnStateInfo. It returns false at
            /// the first of the nine fields that differs; for example, two snapshots that differ
            /// only in iOrdersLeft (3 against 2) are unequal.
            /// </summary>
            public bool Equals(TurnStateInfo rhs)
            {
                if (eTurnState != rhs.eTurnState)
                    return false;
                if (eTribeTurn != rhs.eTribeTurn)
                    return false;
                if (eTeamTurn != rhs.eTeamTurn)
                    return false;
                if (ePlayerTurn != rhs.ePlayerTurn)
                    return false;
                if (bTeamTurn != rhs.bTeamTurn)
                    return false;
                if (bCanEndTurn != rhs.bCanEndTurn)
                    return false;
                if (bTurnEnded != rhs.bTurnEnded)
                    return false;
                if (bChooseResearch != rhs.bChooseResearch)
                    return false;
                if (iOrdersLeft != rhs.iOrdersLeft)
                    return false;

                return true;
            }

            /// <summary>
            /// Overwrites every field in place. Because this is a struct method, calling it on a
            /// copy leaves the original unchanged. It needs mManager to report an active team and
            /// an active player, since four fields are read through them.
            /// </summary>
            public void update(ClientUI ui)
            {
                eTurnState = ui.getTurnState();
                eTribeTurn = ui.Game.getTribeTurn();
                ePlayerTurn = ui.Game.getCurrentTurnPlayer();
                eTeamTurn = ui.Game.getTeamTurn();

                bTeamTurn = ui.Game.isTeamTurn(ui.mManager.getActiveTeam());
                bCanEndTurn = ui.mManager.activePlayer().canEndTurn(false);
                bTurnEnded = ui.mManager.activePlayer().isTurnEnded();
                bChooseResearch = ui.mManager.activePlayer().shouldChooseResearch();
                iOrdersLeft = ui.OrdersLeft;
            }
        }

        /// <summary>
        /// NONE is -1, so FRAME_BARBARIAN is 0.
        /// </summary>
        public enum EventFrameType
        {
            NONE = -1,

            FRAME_BARBARIAN,
            FRAME_CARTHAGE,
            FRAME_GREECE,
            FRAME_GREECE_SMALL,
            FRAME_TUTORIAL,
        }

        /// <summary>
        /// With NONE at -1, CHARACTERS is 0 and NUM_TYPES is 5, the number of real tabs.
        /// </summary>
        public enum TabPanelState
        {
            NONE = -1,

            CHARACTERS,
            RELATIONSHIPS,
            DIPLOMACY,
            CITIES,
            UNITS,

            NUM_TYPES
        }

        /// <summary>
        /// With NONE at -1, the ten sort keys run from 0 to 9 and NUM_TYPES is 10.
        /// </summary>
        public enum CityListSortType
        {
            NONE = -1,

            FOUNDING_TURN,
            NAME,
            PRODUCTION,
            GOVERNOR,
            FAMILY,
            RELIGION,
            POPULATION,
            YIELD,
            DISCONTENT_LEVEL,
            CULTURE_LEVEL,

            NUM_TYPES
        };

        /// <summary>
        /// NONE is an ordinary member here with value 1, and COURT, at 0, is the default value of a
        /// field of this type.
        /// </summary>
        public enum CharacterListFilterType
        {
            COURT,
            NONE,
            GOVERNORS,
            GENERALS,
            AGENTS,
            AMBASSADORS,
            CHANCELLORS,
            SPYMASTERS,

            NUM_TYPES
        }

        /// <summary>
        /// There are seven filters, CIVILIAN 0 through MILITARY_INFANTRY 6, and NUM_TYPES is 7.
        /// </summary>
        public enum UnitListFilterType
        {
            NONE = -1,

            CIVILIAN,
            SCOUT,
            MILITARY_WATER,
            MILITARY_SIEGE,
            MILITARY_RANGED,
            MILITARY_MOUNTED,
            MILITARY_INFANTRY,


            NUM_TYPES
        };

        /// <summary>
        /// There is no NONE entry, so TECH_PANEL is 0 and NUM_TYPES is 48, one past the last flag.
        /// Inserting a member shifts the value of every member after it.
        /// </summary>
        public enum DirtyType
        {
            TECH_PANEL,
            YIELD_PANEL,
            YIELD_STOCKPILES,

            SELECTION_PANEL,
            ACTION_PANEL,
            QUEUE_PANEL,

            COMPLETED_BUILDS_PANEL,

            CHARACTERS_PANEL,
            FAMILY_PANEL,
            RELIGION_PANEL,
            TRIBE_PANEL,
            PLAYER_PANEL,
            LEADER_PANEL,
            GOAL_PANEL,

            LOG_PANEL,
            CITY_LIST_PANEL,

            TRIBE_WIDGETS,
            IDLE_BUTTONS,
            TILE_WIDGETS,

            CHAT_TYPES,
            CHAT_LIST,

            UNIT_LIST,

            UNDO_BUTTONS,
            MOVE_UNDO,
            TAB_PANEL,
            NEW_TURN,
            CYCLE_QUEUES,
            TURN_TEXT,
            TURN_TIMER,

            CHOOSE_RESEARCH,
            NOTIFICATIONS,
            RECOMMENDATIONS,

            MOUSEOVER_TOOLTIP,

            DECISION_LOCK,

            MISSION_INDICATORS,
            AGENT_INDICATORS,
            GOVERNOR_INDICATORS,

            CHARACTER_OPINION,
            LUXURY_BUTTON,
            LAWS_BUTTON,
            MUSIC_BUTTON,
            WATER_CONTROL_PREVIEW,
            WORKER_RECOMMENDATIONS,

            REMINDERS,
            IGNORE_REMINDERS,
            TECH_TREE,
            LAWS_POPUP,
            STATS_SCREEN,

            NUM_TYPES
        };

        /// <summary>
        /// Six modes follow NONE at -1, numbered 0 to 5.
        /// </summary>
        public enum TileWidgetModeType
        {
            NONE = -1,

            UNIT_PROMOTIONS,
            RESOURCES_IMPROVEMENTS,
            CURRENT_YIELDS,
            BUILD,
            IMPROVEMENT_YIELD,
            CITY,

            NUM_TYPES
        }
        /// <summary>
        /// No values are given, so UNAVAILABLE is 0 and is the default.
        /// </summary>
        public enum TechNodeState
        {
            UNAVAILABLE,
            AVAILABLE,
            RESEARCHING,
            RESEARCHED,
            DISCARD,
            DECK,
        }
        public enum TechNodeTargetState
        {
            NONE,
            TARGETED,
            TARGETPREREQ
        }

        /// <summary>
        /// NUM_FILTERS is 5, the count of the filters before it.
        /// </summary>
        public enum WorkerActionFilter
        {
            GENERAL,
            WONDERS,
            RURAL,
            URBAN,
            CULTURE,

            NUM_FILTERS
        };
        /// <summary>
        /// NONE is -1, so an unset field of this type holds 0, which is CITY_SELECTION.
        /// </summary>
        protected enum QueuedTagUpdateInvalidation
        {
            NONE = -1,

            CITY_SELECTION,
            RESEARCH_UPDATE,
            UNIT_SELECTION
        };
        /// <summary>
        /// Base for a single write of one value into tag under key. Once CheckValid receives an
        /// event equal to invalidationType, valid becomes false, and no code here sets it back, so
        /// Run skips the write from then on.
        /// </summary>
        protected abstract class QueuedTagUpdate
        {
            protected bool valid = true;
            public UIAttributeTag tag;
            public string key;
            /// <summary>
            /// Left unassigned, this holds 0 (CITY_SELECTION), so a CITY_SELECTION event cancels
            /// such an update.
            /// </summary>
            public QueuedTagUpdateInvalidation invalidationType;
            /// <summary>
            /// Returns true only if the write was applied; an invalidated entry returns false and
            /// leaves tag untouched.
            /// </summary>
            public abstract bool Run();
            public void CheckValid(QueuedTagUpdateInvalidation uiEvent)
            {
                if (uiEvent == invalidationType)
                {
                    valid = false;
                }
            }
        }

        protected class QueuedTagUpdateInt : QueuedTagUpdate
        {
            public int value;
            public override bool Run()
            {
                if (valid)
                {
                    tag.SetInt(key, value);
                    return true;
                }
                return false;
            }
        }

        protected class QueuedTagUpdateBool : QueuedTagUpdate
        {
            public bool value;
            public override bool Run()
            {
                if (valid)
                {
                    tag.SetBool(key, value);
                    return true;
                }
                return false;
            }
        }

        //
        // FUNCTIONS
        //

        //--------------------------------------------------------------------
        private int SortCitiesByProduction(int x, int y) => this.isCitySortAscending ? this.CompareProduction(x, y) : this.CompareProduction(y, x);


        //--------------------------------------------------------------------
        private int SortCitiesByReligion(int x, int y) => this.isCitySortAscending ? this.CompareReligion(x, y) : this.CompareReligion(y, x);


        //--------------------------------------------------------------------
        private int SortCitiesByGovernor(int x, int y) => this.isCitySortAscending ? this.CompareGovernor(x, y) : this.CompareGovernor(y, x);


        //--------------------------------------------------------------------
        private int SortCitiesByPopulation(int x, int y) => this.isCitySortAscending ? this.ComparePopulation(x, y) : this.ComparePopulation(y, x);


        //--------------------------------------------------------------------
        private int SortAgentsByYield(int x, int y) => this.isAgentSortAscending ? this.CompareYieldProduction(x, y, this.currentAgentYieldSort) : this.CompareYieldProduction(y, x, this.currentAgentYieldSort);


        //--------------------------------------------------------------------
        private int SortAgentsByProduction(int x, int y) => this.isAgentSortAscending ? this.CompareProduction(x, y) : this.CompareProduction(y, x);
    }
}


namespace WelmeZa.ClientCore
{
    using System.Collections.Generic;

    using Ixretec.SystemCore;
    using Ixretec.UIInterfaces;

    using WelmeZa.GameCore;

    public partial class ClientUI
    {
        //
        // NESTED TYPES
        //
        private sealed class LandmarkRenameContext
        {
            //
            // MEMBER VARIABLES
            //
            public int tileID;
            /// <summary>
            /// Pairs the tile ID with the owning ClientUI so that OnLandmarkRenamed can be handed
            /// out as a callback that takes only the new name.
            /// </summary>
            public ClientUI owner;

            //
            // FUNCTIONS
            //
            internal void OnLandmarkRenamed(string name)
            {
                // The rename is sent before the popup is closed with TryEscapeToCloseTopPopup, and
                // the name is passed on exactly as received.
                this.owner.mManager.sendLandmarkRename(this.tileID, name);
                this.owner.ui.TryEscapeToCloseTopPopup();
            }
        }
        /// <summary>
        /// Holds one Instance, created eagerly, and two static delegate fields.
        /// CompareTeamScoresDescending sorts pairs highest score first: with a=5 and b=3 it returns
        /// 3.CompareTo(5), which is below zero, so the 5 comes first.
        /// </summary>
        [System.Serializable]
        private sealed class StaticCallbacks
        {
            //
            // MEMBER VARIABLES
            //
            public static readonly StaticCallbacks Instance = new StaticCallbacks();
            /// <summary>
            /// These fields are static, so every instance, including Instance, shares them; they
            /// stay null until something assigns them.
            /// </summary>
            public static Predicate<Character> CharacterPredicate;
            public static Comparison<KeyValuePair<TeamType, int>> TeamScoreComparison;

            //
            // FUNCTIONS
            //
            internal int CompareTeamScoresDescending(KeyValuePair<TeamType, int> a, KeyValuePair<TeamType, int> b) => b.Value.CompareTo(a.Value);
        }
        /// <summary>
        /// Captures the owner and the widget that started the action. The callbacks read widget
        /// data such as GetDataBool(0) or pWidget[0] when they fire.
        /// </summary>
        private sealed class WidgetActionContext
        {
            //
            // MEMBER VARIABLES
            //
            public ClientUI owner;
            public WidgetData pWidget;

            //
            // FUNCTIONS
            //
            internal void CycleFromUnit(Unit pUnit, bool bIgnoreFree)
            {
                // Cycles the selection away from pUnit unless it still has free actions;
                // bIgnoreFree true cycles regardless.
                if (bIgnoreFree || !pUnit.hasFreeActions())
                    this.owner.mManager.Selection.cycleFromUnit(pUnit);
            }
            internal void OnSaveScenario(string path, bool shouldSave)
            {
                // Here true means go ahead, which is the opposite of the cancel flags in the other
                // callbacks; false does nothing.
                if (shouldSave)
                {
                    this.owner.mManager.sendSaveScenario(path, true);
                }
            }
            /// <summary>
            /// Each confirm callback acts only when cancel is false. The load flag comes from the
            /// widget's first bool.
            /// </summary>
            internal void OnConfirmLoad(bool cancel)
            {
                if (!cancel)
                    this.owner.mManager.sendLoad(this.pWidget.GetDataBool(0));
            }
            internal void OnConfirmKickActivePlayer(bool cancel)
            {
                // Kicks whichever player mManager reports as active when the confirm fires.
                if (!cancel)
                    this.owner.mManager.sendKick(this.owner.mManager.getActivePlayer(), true);
            }
            internal void OnConfirmExitClient(bool cancel)
            {
                if (!cancel)
                    this.owner.mManager.ClientNetwork.exitClient();
            }
            internal void OnConfirmExitApplication(bool cancel)
            {
                if (!cancel)
                    this.owner.mManager.App.ExitApplication();
            }
            internal void OnConfirmRestart(bool cancel)
            {
                if (!cancel)
                    this.owner.mManager.App.RestartGame(this.pWidget.GetDataBool(0));
            }
            internal void OnConfirmCloudContinue(bool cancel)
            {
                if (!cancel)
                    this.owner.mManager.sendCloudContinue(this.pWidget[0]);
            }
            /// <summary>
            /// Blocks the calling thread for 2500 ms, then queues a write of ShowEffect=false for
            /// mResearchButton instead of setting the tag directly. The write happens when that
            /// entry's Run is called, and is skipped if CheckValid has cancelled it first. The
            /// method always returns true.
            /// </summary>
            internal bool HideResearchEffect()
            {
                System.Threading.Thread.Sleep(2500);

                // The lock keeps this Add from interleaving with any other code that locks the
                // same list.
                lock (this.owner.mQueuedTagUpdates)
                {
                    this.owner.mQueuedTagUpdates.Add(new QueuedTagUpdateBool
                    {
                        tag = this.owner.mResearchButton,
                        key = "ShowEffect",
                        value = false
                    });
                }

                return true;
            }
            internal void OnPlayerNameEntered(string s)
            {
                this.owner.mManager.sendCustomPlayerName(s);
                // Besides sending the name, stores it as App.DefaultPlayerName.
                this.owner.mManager.App.DefaultPlayerName = s;
                this.owner.ui.TryEscapeToCloseTopPopup();
            }
            internal void OnPlayerEmailEntered(string zEmail)
            {
                // If ClientNetwork is null, the email is not stored, but sendPlayerEmail and the
                // popup close still run.
                this.owner.mManager.ClientNetwork?.setActivePlayerEmail(zEmail);
                this.owner.mManager.sendPlayerEmail();
                this.owner.ui.TryEscapeToCloseTopPopup();
            }
        }
        /// <summary>
        /// The player to kick is fixed in ePlayer when the context is built; context supplies
        /// mManager.
        /// </summary>
        private sealed class KickPlayerContext
        {
            //
            // MEMBER VARIABLES
            //
            public PlayerType ePlayer;
            public WidgetActionContext context;

            //
            // FUNCTIONS
            //
            internal void OnConfirmKick(bool cancel)
            {
                if (!cancel)
                    this.context.owner.mManager.sendKick(this.ePlayer, true);
            }
        }
        private sealed class CityRenameContext
        {
            //
            // MEMBER VARIABLES
            //
            public WidgetActionContext context;
            /// <summary>
            /// pCity must be set before OnCityRenamed fires, because its getID() is read then.
            /// </summary>
            public City pCity;

            //
            // FUNCTIONS
            //
            internal void OnCityRenamed(string s)
            {
                this.context.owner.mManager.sendCityRename(this.pCity.getID(), s);
                this.context.owner.ui.TryEscapeToCloseTopPopup();
            }
        }
        private sealed class CharacterRenameContext
        {
            //
            // MEMBER VARIABLES
            //
            public WidgetActionContext context;
            /// <summary>
            /// The rename is sent by pCharacter's ID, then the top popup is closed.
            /// </summary>
            public Character pCharacter;

            //
            // FUNCTIONS
            //
            internal void OnCharacterRenamed(string s)
            {
                this.context.owner.mManager.sendCharacterName(this.pCharacter.getID(), s);
                this.context.owner.ui.TryEscapeToCloseTopPopup();
            }
        }
        private sealed class UnitRenameContext
        {
            //
            // MEMBER VARIABLES
            //
            public WidgetActionContext context;
            /// <summary>
            /// The rename is sent by pUnit's ID, then the top popup is closed.
            /// </summary>
            public Unit pUnit;

            //
            // FUNCTIONS
            //
            internal void OnUnitRenamed(string s)
            {
                this.context.owner.mManager.sendUnitName(this.pUnit.getID(), s);
                this.context.owner.ui.TryEscapeToCloseTopPopup();
            }
        }
        /// <summary>
        /// Same fields and behaviour as KickPlayerContext: confirming without cancel sends a kick
        /// for ePlayer.
        /// </summary>
        private sealed class PlayerKickContext
        {
            //
            // MEMBER VARIABLES
            //
            public WidgetActionContext context;
            public PlayerType ePlayer;

            //
            // FUNCTIONS
            //
            internal void OnConfirmKick(bool cancel)
            {
                if (!cancel)
                    this.context.owner.mManager.sendKick(this.ePlayer, true);
            }
        }
        /// <summary>
        /// Shared state for tooltip callbacks: the owner, the hovered widget and a position
        /// function. The per-object contexts below reach the owner through their context field.
        /// </summary>
        private sealed class TooltipContext
        {
            //
            // MEMBER VARIABLES
            //
            public ClientUI owner;
            public WidgetData pWidget;

            public Func<Vector2, float, Vector2> positionFunc;

            //
            // FUNCTIONS
            //
            internal void ShowWidgetHelpTooltip()
            {
                // The builder is disposed when the using block ends, so it must not be kept after
                // this method returns.
                using (var builder = TextBuilder.GetTextBuilder(this.owner.TextManager))
                {
                    this.owner.HelpText.buildWidgetHelp(builder, this.pWidget, this.owner.mManager);
                    if (builder.HasContent)
                    {
                        // The widget's ToString() is used as the tooltip ID.
                        var tooltipId = this.pWidget.ToString();
                        this.owner.ui.SetSimpleTooltip(builder.StringBuilder, tooltipId, this.positionFunc);
                    }
                    else
                    {
                        // If no help text was built, the tooltip is cleared by passing null text
                        // and an empty ID.
                        this.owner.ui.SetSimpleTooltip(null, "");
                    }
                }
            }
            /// <summary>
            /// Each Populate method forwards the tooltip ID to the matching owner method and
            /// returns that method's bool.
            /// </summary>
            internal bool PopulateEventLogTooltip(int tooltipId) => this.owner.populateEventLogTooltip(tooltipId, this.pWidget);
            /// <summary>
            /// The plain form passes false; both Extended forms pass true.
            /// </summary>
            internal bool PopulateTechsTooltip(int tooltipId) => this.owner.populateTechsTooltip(tooltipId, false);
            internal bool PopulateTechsTooltipExtended(int tooltipId) => this.owner.populateTechsTooltip(tooltipId, true);
            internal bool PopulateImprovementTooltip(int tooltipId) => this.owner.populateImprovementTooltip(tooltipId, this.pWidget);
            /// <summary>
            /// Makes the same call, with the same arguments, as PopulateImprovementTooltip.
            /// </summary>
            internal bool PopulateImprovementTooltipAlt(int tooltipId) => this.owner.populateImprovementTooltip(tooltipId, this.pWidget);
            /// <summary>
            /// Waits 500 ms without blocking, then reads mbShowNetworkOverlay again, so if the flag
            /// was cleared during the wait the NETWORK overlay is not turned on. The result is true
            /// either way.
            /// </summary>
            internal async System.Threading.Tasks.Task<bool> ShowNetworkOverlayDelayed()
            {
                await System.Threading.Tasks.Task.Delay(500);

                if (this.owner.mbShowNetworkOverlay)
                    this.owner.mManager.Renderer.setActiveOverlayToggle(MapOverlayType.NETWORK);

                return true;
            }
            internal bool PopulateTechsTooltipExtendedAlt(int tooltipId) => this.owner.populateTechsTooltip(tooltipId, true);
            internal bool PopulateCitiesTooltip(int tooltipId) => this.owner.populateCitiesTooltip(tooltipId);
        }
        private sealed class CharacterTooltipContext
        {
            //
            // MEMBER VARIABLES
            //
            public ClientUI.TooltipContext context;
            /// <summary>
            /// Both trailing flags are false; CharacterTooltipAltContext differs only by passing
            /// true as the last one.
            /// </summary>
            public Character character;

            //
            // FUNCTIONS
            //
            internal bool PopulateCharacterTooltip(int tooltipID) => this.context.owner.populateCharacterTooltip(tooltipID, this.character, false, false);
        }
        private sealed class CharacterTooltipAltContext
        {
            //
            // MEMBER VARIABLES
            //
            public ClientUI.TooltipContext context;
            public Character character;

            //
            // FUNCTIONS
            //
            internal bool PopulateCharacterTooltip(int tooltipID) => this.context.owner.populateCharacterTooltip(tooltipID, this.character, false, true);
        }
        private sealed class UnitTooltipContext
        {
            //
            // MEMBER VARIABLES
            //
            public ClientUI.TooltipContext context;
            public Unit pUnit;

            //
            // FUNCTIONS
            //
            internal bool PopulateUnitTooltip(int tooltipId) => this.context.owner.populateUnitTooltip(tooltipId, this.pUnit);
        }
        /// <summary>
        /// Forwards the tile, the specialist type and bTileTooltip unchanged.
        /// </summary>
        private sealed class SpecialistTooltipContext
        {
            //
            // MEMBER VARIABLES
            //
            public ClientUI.TooltipContext context;
            public Tile pTile;
            public SpecialistType eSpecialist;
            public bool bTileTooltip;

            //
            // FUNCTIONS
            //
            internal bool PopulateBuildSpecialistTooltip(int tooltipId) => this.context.owner.populateBuildSpecialistTooltip(tooltipId, this.pTile, this.eSpecialist, this.bTileTooltip);
        }
        private sealed class CityTooltipContext
        {
            //
            // MEMBER VARIABLES
            //
            public ClientUI.TooltipContext context;
            /// <summary>
            /// The plain and Alt city contexts pass false as the last argument;
            /// CityTooltipExtendedContext passes true.
            /// </summary>
            public City pCity;

            //
            // FUNCTIONS
            //
            internal bool PopulateCityTooltip(int tooltipId) => this.context.owner.populateCityTooltip(tooltipId, this.pCity, false);
        }
        private sealed class CityTooltipExtendedContext
        {
            //
            // MEMBER VARIABLES
            //
            public ClientUI.TooltipContext context;
            public City pCity;

            //
            // FUNCTIONS
            //
            internal bool PopulateCityTooltip(int tooltipId) => this.context.owner.populateCityTooltip(tooltipId, this.pCity, true);
        }
        private sealed class CityTooltipAltContext
        {
            //
            // MEMBER VARIABLES
            //
            public ClientUI.TooltipContext context;
            public City pCity;

            //
            // FUNCTIONS
            //
            internal bool PopulateCityTooltip(int tooltipId) => this.context.owner.populateCityTooltip(tooltipId, this.pCity, false);
        }
        /// <summary>
        /// Makes the same call as UnitTooltipContext.
        /// </summary>
        private sealed class UnitTooltipAltContext
        {
            //
            // MEMBER VARIABLES
            //
            public ClientUI.TooltipContext context;
            public Unit pUnit;

            //
            // FUNCTIONS
            //
            internal bool PopulateUnitTooltip(int tooltipId) => this.context.owner.populateUnitTooltip(tooltipId, this.pUnit);
        }
        private sealed class LeaderTooltipContext
        {
            //
            // MEMBER VARIABLES
            //
            public ClientUI.TooltipContext context;
            public Character pCharacter;
            /// <summary>
            /// bForceLeader is passed as the first flag; the second stays false.
            /// </summary>
            public bool bForceLeader;

            //
            // FUNCTIONS
            //
            internal bool PopulateCharacterTooltip(int tooltipId) => this.context.owner.populateCharacterTooltip(tooltipId, this.pCharacter, this.bForceLeader, false);
        }
        /// <summary>
        /// Passes only the bonus's meType, not the whole InfoBonus, together with a builder set by
        /// whoever creates this context.
        /// </summary>
        private sealed class MarriageBonusTooltipContext
        {
            //
            // MEMBER VARIABLES
            //
            public InfoBonus marryBonus;
            public Character pCharacter;
            public Character pSuitor;
            public TextBuilder builder;
            public ClientUI.TooltipContext context;

            //
            // FUNCTIONS
            //
            internal bool PopulateCharacterBonusTooltip(int tooltipId) => this.context.owner.populateCharacterBonusTooltip(tooltipId, this.marryBonus.meType, this.pCharacter, this.pSuitor, this.builder);
        }
        private sealed class TechTooltipContext
        {
            //
            // MEMBER VARIABLES
            //
            public TechType eTech;
            /// <summary>
            /// The three flags are fixed at false, true, true.
            /// </summary>
            public ClientUI.TooltipContext context;

            //
            // FUNCTIONS
            //
            internal bool PopulateTechTooltip(int tooltipId) => this.context.owner.populateTechTooltip(tooltipId, this.eTech, false, true, true);
        }
    }
}
