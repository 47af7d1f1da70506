/*
 * Drives the real ClientUI through the host-side interfaces and checks the attributes and popups
 * it produces. The constructor builds the example game, wraps it in a ClientManager with a
 * recording widget host and input, starts it, runs one update, and closes the research chooser the
 * start opened. Tests change game state directly or click widgets, then call update, or Refresh to
 * rebuild every panel, and read attributes by tag. Outgoing commands are read from the client's
 * sent-message list, and popups from the widget host's list, which SubmitInputPopup and
 * SetPopupInactive resolve.
 */
using System.Linq;
using Example;
using Tests.CoreB;
using Ixretec.UIInterfaces;
using WelmeZa.ClientCore;
using WelmeZa.GameCore;
using Xunit;

namespace Tests.UI
{
    /// <summary>
    /// The client as the host joins it: the client manager stand-in makes the real ClientUI over a
    /// game made as the example makes it, and the host's widget host records what the UI sets.
    /// </summary>
    public class ClientUITests
    {
        readonly Game game;
        readonly HostUserInterface ui;
        readonly ClientManager client;
        /// <summary>
        /// Shared with the client so tests can hold control or shift before a click.
        /// </summary>
        readonly HostInput input = new HostInput();

        public ClientUITests()
        {
            ModSettings settings = ExampleGame.MakeModSettings(ExampleGame.MakeInfos());
            game = ExampleGame.Create(settings);
            ui = new HostUserInterface(settings.TextManager, new HostSpriteRepository());
            // Player index 0 makes the client act as the first player, whose settler and leader
            // the tests use.
            client = new ClientManager(settings, game, 0, new GameInterfaces { UserInterface = ui, Input = input, Renderer = new HostRenderer() });
            client.startGame();
            client.update();
            // Nothing is researched, so the start opened the research chooser.
            ui.SetPopupInactive("POPUP_CHOOSE_RESEARCH", true);
        }

        Player P0 => game.player(0);
        Unit Settler => P0.unitAt(0);
        string Attr(string tag) => ui.GetUIAttribute(tag);
        /// <summary>
        /// Founds a city with the first unit of player 0, using its nation and no family.
        /// </summary>
        City FoundCapital() => Settler.foundCity(FamilyType.NONE, P0.getNation(), P0);
        /// <summary>
        /// Turns each data item to text so ids and enum values can be passed as they are.
        /// </summary>
        static WidgetData W(string type, params object[] data) => new WidgetData(type, data.Select(d => d.ToString()).ToList());
        void Click(string type, params object[] data) => ui.ClickWidget(W(type, data));
        /// <summary>
        /// Gives the arguments of the latest sent message of the given type, or null if none was
        /// sent.
        /// </summary>
        object[] Sent(string type) => client.maSentMessages.LastOrDefault(m => m.mzType == type)?.maArgs;

        /// <summary>
        /// Marking everything dirty before the update rebuilds every panel, not only those whose
        /// data changed.
        /// </summary>
        void Refresh()
        {
            client.UI.makeAllDirty();
            client.update();
        }

        [Fact]
        public void TheSelectedCityFillsTheCityPanelTheCityListAndTheQueue()
        {
            City city = FoundCapital();
            // One build with 137 progress of its 500 cost.
            city.pushBuildProjectFirst(0);
            city.changeCurrentBuildProgress(137);
            client.Selection.selectCity(city);
            Refresh();

            int id = city.getID();
            Assert.Equal(id.ToString(), Attr("SelectedPanel-CityID"));
            Assert.Equal("True", Attr("SelectedPanel-City-IsActive"));
            Assert.Equal("1", Attr($"City-{id}-BuildCount"));
            Assert.Equal(city.getPopulation().ToString(), Attr($"City-{id}-Population"));
            Assert.Equal("1", Attr("CityList-NumCities"));
            Assert.Equal(id.ToString(), Attr("CityListCity-0-ID"));
            Assert.Equal("137/500", Attr("QueuePanel-Button-0-ProgressText"));
            // A single build shows without the queue panel.
            Assert.Equal("False", Attr("QueuePanel-Button-1-IsActive"));
            Assert.Equal("False", Attr("QueuePanel-IsActive"));

            // Two builds pushed in front: the queue opens, and the slots beyond the one shown before are lit.
            city.pushBuildProjectFirst(0);
            city.pushBuildProjectFirst(0);
            Refresh();
            Assert.Equal("3", Attr($"City-{id}-BuildCount"));
            // Each push goes in front, so slot 0 is new with 0 progress and the original build has
            // moved to slot 2.
            Assert.Equal("0/500", Attr("QueuePanel-Button-0-ProgressText"));
            Assert.Equal("137/500", Attr("QueuePanel-Button-2-ProgressText"));
            Assert.Equal("False", Attr("QueuePanel-Button-0-Effect-IsActive"));
            Assert.Equal("True", Attr("QueuePanel-Button-1-Effect-IsActive"));
            Assert.Equal("True", Attr("QueuePanel-Button-2-Effect-IsActive"));
            Assert.Equal("True", Attr("QueuePanel-IsActive"));
        }

        [Fact]
        public void TheSelectionSwitchesThePanelBetweenUnitAndCity()
        {
            Unit settler = Settler;
            client.Selection.selectUnit(settler);
            Refresh();
            string unit = $"Unit-{settler.getID()}-";
            Assert.Equal(settler.getID().ToString(), Attr("SelectedPanel-UnitID"));
            Assert.Equal("True", Attr("SelectedPanel-Unit-IsActive"));
            Assert.Equal("True", Attr(unit + "IsPlayer"));
            Assert.Equal(settler.getFatigueLimit().ToString(), Attr(unit + "Movement-Count"));
            // A settler's first action button is MARCH, carrying the unit id.
            Assert.Equal("MARCH", Attr("SelectedPanelActionButtons-Button-0-ItemType"));
            Assert.Equal(settler.getID().ToString(), Attr("SelectedPanelActionButtons-Button-0-Data"));

            City city = FoundCapital();
            client.Selection.selectCity(city);
            Refresh();
            Assert.Equal("False", Attr("SelectedPanel-Unit-IsActive"));
            Assert.Equal("True", Attr("SelectedPanel-City-IsActive"));
            // With a city selected, the unit action buttons hide and the hurry buttons show.
            Assert.Equal("False", Attr("SelectedPanelActionButtons-IsActive"));
            Assert.Equal("True", Attr("QueueHurryButtons-IsActive"));

            // Selecting no unit clears the selection, so the panel and the active build both hide.
            client.Selection.selectUnit(null);
            Refresh();
            Assert.Equal("False", Attr("SelectedPanel-IsActive"));
            Assert.Equal("False", Attr("QueuePanel-ActiveBuild-HasBuild"));
        }

        [Fact]
        public void TheLeaderReminderShowsOnlyWhileAMissionRemindsTheLeader()
        {
            // All subjects are NONE, so whether it reminds the leader depends only on the flag set
            // below.
            var mission = new InfoMission { mzType = "MISSION_EXAMPLE", meSubjectCharacter = SubjectType.NONE, meSubjectCharacterEnabled = SubjectType.NONE, meSubjectTarget = SubjectType.NONE };
            game.infos().maMissions.Add(mission);
            Refresh();
            // Category 7 holds the reminder, and the count goes from 0 to 1 once the flag is set.
            Assert.Equal("0", Attr("NotificationLog-Category-7-Reminder-Count"));

            mission.mbRemindLeader = true;
            Refresh();
            Assert.Equal("1", Attr("NotificationLog-Category-7-Reminder-Count"));
            Assert.Equal("1", Attr("NotificationLog-Reminders-Count"));
            Assert.Equal("REMINDERS", Attr("NotificationLog-Category-7-Reminder-0-Type"));
            // The reminder's data points at player 0's leader.
            Assert.Equal("CHARACTER," + P0.leader().getID(), Attr("NotificationLog-Category-7-Reminder-0-Data"));
        }

        [Fact]
        public void UpdateAloneShowsTheSelectionAChangedCityAndANewTurn()
        {
            // Added so the turn text formats as "Turn 3".
            game.textManager().AddText("TEXT_UI_TURN", "Turn {0}");
            client.Selection.selectUnit(Settler);
            // A plain update, without marking panels dirty, still shows a new selection, a new
            // city and a changed turn.
            client.update();
            Assert.Equal(Settler.getID().ToString(), Attr("SelectedPanel-UnitID"));

            City city = FoundCapital();
            client.update();
            Assert.Equal(city.getPopulation().ToString(), Attr($"CityWidget-{city.getID()}-Population"));

            ExampleGame.EndTurns(game, 3);
            client.update();
            Assert.Equal("Turn 3", Attr("TurnText"));
            // The research chooser closed in the constructor is open again after the turns pass.
            Assert.Contains(ui.maPopups, p => p.mzID == "POPUP_CHOOSE_RESEARCH");
        }

        [Fact]
        public void ANewTurnShowsAPendingDecisionTheTurnSummaryAndTheGameLog()
        {
            // The decision, summary and log entry are queued before the turn ends and show after
            // the next update.
            P0.pushDecisionDataNext(new DecisionData(DecisionType.CHOOSE_RESEARCH));
            P0.addTurnSummary("Contact");
            P0.pushLogData("Flood", GameLogType.NONE);
            ExampleGame.EndTurns(game, 1);
            client.update();
            Assert.Equal("True", Attr("SelectedDecisionPanel-IsActive"));
            Assert.Contains("HELP_DECISION,", Attr("SelectedDecisionPanel-Title"));
            Assert.Equal("1", Attr("NotificationLog-Count"));
            Assert.Equal("Contact", Attr("NotificationLog-Notification-0-Text"));
            Assert.Equal("Flood", Attr("EventLog-Log-0-Text"));

            // With a unit selected, the decisions idle button brings the decision back.
            client.Selection.selectUnit(Settler);
            client.update();
            Assert.Equal("False", Attr("SelectedDecisionPanel-IsActive"));
            Click("CYCLE_IDLE_DECISIONS");
            client.update();
            Assert.Equal("True", Attr("SelectedDecisionPanel-IsActive"));
        }

        [Fact]
        public void TheTabsShowTheFirstListedCharacterWithItsRelativesPlayerTribeAndStateReligion()
        {
            // The child is born to the leader and a relative type is added, so the character panel
            // has a relative to list.
            Character leader = P0.leader(), child = CoreGame.Born(game, 5, leader);
            game.infos().maRelatives.Add(new InfoRelative { mzType = "RELATIVE_EXAMPLE", mShortText = TextType.NONE });
            Click("TAB_PANEL_TAB", "CHARACTERS");
            client.update();
            string selected = Attr("SelectedCharacter-ID");
            Assert.Equal(Attr("CharacterListCharacter-0-ID"), selected);
            // The first listed character is selected, and its relative is whichever of the leader
            // and child it is not.
            Assert.Equal((selected == leader.getID().ToString() ? child : leader).getID().ToString(), Attr("SelectedCharacterPanel-Relative-0-ID"));

            Click("TAB_PANEL_TAB", "DIPLOMACY");
            client.update();
            // The diplomacy tab selects player 1 and shows its actions.
            Assert.Equal("1", Attr("SelectedPlayer-ID"));
            Assert.Equal("True", Attr("SelectedPlayer-Actions-IsActive"));
            Assert.Contains("HELP_TRIBE,0", Attr("SelectedTribe-Name"));

            P0.setStateReligion(0);
            // Added so the religion opinion text can be joined.
            game.textManager().AddText("TEXT_HELPTEXT_CONCAT_SPACE_TWO", "{0} {1}");
            Click("TAB_PANEL_TAB", "RELATIONSHIPS");
            client.update();
            Assert.Contains("HELP_OPINION_RELIGION", Attr("SelectedPanel-Religion-Opinion"));
        }

        [Fact]
        public void HoveringACharacterOrAnIdleButtonShowsItsHelp()
        {
            // A character hover fills the first tooltip. An idle button's tooltip text contains
            // its widget type.
            client.UI.OnWidgetHover(W("CHARACTER", P0.leader().getID()), null);
            Assert.False(string.IsNullOrEmpty(Attr("Tooltip-0-Text")));
            client.UI.OnWidgetHover(W("CYCLE_IDLE_MILITARY"), null);
            Assert.Contains("CYCLE_IDLE_MILITARY", ui.mzTooltipText);
        }

        [Fact]
        public void ClickingASortColumnAgainTurnsTheCityListAround()
        {
            City capital = FoundCapital();
            // The second city goes on a bare tile more than 3 tiles away, so founding it is
            // allowed.
            City other = P0.foundCity(ExampleGame.FindTile(capital.tile(), t => ExampleGame.IsBare(t, P0.getTeam()) && t.distanceTile(capital.tile()) > 3), FamilyType.NONE, NationType.NONE);
            capital.pushBuildProjectFirst(0);
            // Only the capital has a build, so sorting by production puts it first, and clicking
            // the same column again reverses the list.
            Click("CITY_LIST_SORT", (int)ClientUI.CityListSortType.PRODUCTION);
            client.update();
            Assert.Equal(capital.getID().ToString(), Attr("CityListCity-0-ID"));
            Click("CITY_LIST_SORT", (int)ClientUI.CityListSortType.PRODUCTION);
            client.update();
            Assert.Equal(other.getID().ToString(), Attr("CityListCity-0-ID"));
        }

        [Fact]
        public void PreviewingAnAttackOnAUnitFillsTheEnemyPart()
        {
            InfoUnit info = game.infos().unit(Settler.getType());
            // Strength, HP and melee are set on the settler's type, and base damage is set, so the
            // previewed attack does damage.
            info.miStrength = 2;
            info.miHPMax = 10;
            info.mbMelee = true;
            game.infos().Globals.BASE_DAMAGE = 10;
            Unit enemy = game.player((PlayerType)1).unitAt(0);
            client.Selection.selectUnit(Settler);
            client.Selection.setAttackPreview(enemy.tile(), enemy);
            client.update();
            Assert.NotEqual("0", Attr($"Unit-{enemy.getID()}-DamagePreviewHP"));
            // The enemy widget and the enemy part of the panel both show the damage
            // attackUnitDamage computes for this attack.
            Assert.Equal(Settler.attackUnitDamage(Settler.tile(), enemy, 100, -1, true).ToString(), Attr($"Unit-{enemy.getID()}-DamagePreviewHP"));

            Assert.Equal(enemy.getID().ToString(), Attr("SelectedPanel-EnemyUnit-UnitID"));
            // The previewed target is a unit, so its city id is -1.
            Assert.Equal("-1", Attr("SelectedPanel-EnemyUnit-CityID"));
            Assert.Equal(enemy.getHPMax().ToString(), Attr("SelectedPanel-EnemyUnit-MaxHP"));
            Assert.Equal(Settler.attackUnitDamage(Settler.tile(), enemy, 100, -1, true).ToString(), Attr("SelectedPanel-EnemyUnit-DamagePreviewHP"));
            // The attacker's own widget shows the counter damage of the panel.
            Assert.NotEqual("0", Attr("SelectedPanel-Unit-DamagePreviewHP"));
            Assert.Equal(Attr("SelectedPanel-Unit-DamagePreviewHP"), Attr($"Unit-{Settler.getID()}-DamagePreviewHP"));
        }

        [Fact]
        public void RenamingACityFromItsWidgetSendsTheNewNameAndClosesOnlyItsPopup()
        {
            City city = FoundCapital();
            // A second popup shows that a rename submission closes only the rename popup.
            ui.CreatePopup("", "another popup", null);
            Click("RENAME_CITY", city.getID());
            Assert.Equal(2, ui.maPopups.Count);

            ui.SubmitInputPopup("Roma");
            // The submitted name is sent with the city id as CITY_RENAME.
            Assert.Equal(new object[] { city.getID(), "Roma" }, Sent("CITY_RENAME"));
            Assert.Equal("another popup", Assert.Single(ui.maPopups).mzBody);

            // No city, no popup.
            Click("RENAME_CITY", 99);
            Assert.Single(ui.maPopups);
        }

        [Fact]
        public void AKickIsSentOnlyWhenConfirmedForYourselfOrAnotherPlayer()
        {
            Click("KICK_PLAYER", 1);
            // Escaping the confirmation closes it without sending a kick.
            ui.TryEscapeToCloseTopPopup();
            Assert.Null(Sent("KICK"));

            Click("KICK_PLAYER", 1);
            // Confirming sends the target player with true. Kicking yourself needs the same
            // confirmation.
            ui.SetPopupInactive("POPUP_DEFAULT", false);
            Assert.Equal(new object[] { (PlayerType)1, true }, Sent("KICK"));

            Click("KICK_PLAYER", 0);
            ui.SetPopupInactive("POPUP_DEFAULT", false);
            Assert.Equal(new object[] { (PlayerType)0, true }, Sent("KICK"));
            Assert.Empty(ui.maPopups);
        }

        [Fact]
        public void AReminderAndATextLinkReachTheHandlerOfTheWidgetTheyCarry()
        {
            Unit settler = Settler;
            // The reminder carries the rename widget's type and data, so clicking it opens the
            // same rename popup.
            Click("REMINDERS", "RENAME_UNIT", settler.getID());
            ui.SubmitInputPopup("Scout");
            Assert.Equal(new object[] { settler.getID(), "Scout" }, Sent("UNIT_NAME"));

            Character leader = P0.leader();
            // A text link is the widget text, type and data comma-joined, and it reaches the same
            // rename handler.
            client.UI.OnTextLinkClicked("RENAME_CHARACTER," + leader.getID());
            ui.SubmitInputPopup("Ada");
            Assert.Equal(new object[] { leader.getID(), "Ada" }, Sent("CHARACTER_NAME"));
            Assert.Empty(ui.maPopups);
        }

        [Fact]
        public void ATabOpensOnlyWhenItHasContentAndASecondClickClosesIt()
        {
            // With no cities the tab stays closed.
            Click("TAB_PANEL_TAB", "CITIES");
            client.update();
            Assert.Equal("NONE", Attr("TabPanel-State"));

            City city = FoundCapital();
            Click("TAB_PANEL_TAB", "CITIES");
            client.update();
            Assert.Equal("CITIES", Attr("TabPanel-State"));
            Assert.Equal("True", Attr("TabPanel-Cities-IsVisible"));
            Assert.Equal(city.getID().ToString(), Attr("CityListCity-0-ID"));

            // The mode button switches the open tab from the city list to the agents view.
            Click("CITY_LIST_MODE");
            client.update();
            Assert.Equal("True", Attr("TabPanel-Agents-IsVisible"));

            // Clicking the open tab again closes the panel.
            Click("TAB_PANEL_TAB", "CITIES");
            client.update();
            Assert.Equal("NONE", Attr("TabPanel-State"));
            Assert.Equal("False", Attr("TabPanel-IsOpen"));
        }

        [Fact]
        public void AnIdleButtonSelectsTheNextUnitOrWithControlPassesOrWakesTheGroup()
        {
            Unit settler = Settler, other = game.player((PlayerType)1).unitAt(0);
            // The settler and player 1's unit both go in the civilian cycle group.
            client.Selection.maaCycleUnits[(int)UnitCycleGroupType.CIVILIAN].AddRange(new[] { settler, other });
            // Without modifiers the click only selects the next unit and sends nothing.
            Click("CYCLE_IDLE_BUILD");
            Assert.Same(settler, client.Selection.getSelectedUnit());
            Assert.Empty(client.maSentMessages);

            // Only the active player's own units are passed; all of them are woken.
            input.mbControlDown = true;
            Click("CYCLE_IDLE_BUILD");
            Assert.Equal(new[] { "PASS" }, client.maSentMessages.Select(m => m.mzType));
            Assert.Equal(settler.getID(), Sent("PASS")[0]);
            // Control stays held. With shift as well, WAKE is sent for both units in order.
            input.mbShiftDown = true;
            Click("CYCLE_IDLE_BUILD");
            Assert.Equal(new object[] { settler.getID(), other.getID() }, client.maSentMessages.Where(m => m.mzType == "WAKE").Select(m => m.maArgs[0]));
        }

        [Fact]
        public void DraggingAnIdleButtonStoresTheNewOrder()
        {
            // Moving entry 0 to index 2 shifts entries 1 and 2 down one place and leaves the last
            // two as they were.
            var order = ui.GetIdleStateOrder(false).ToList();
            client.UI.OnReorderList(new WidgetData("CYCLE_IDLE_CITIES"), 0, 2);
            Assert.Equal(new[] { order[1], order[2], order[0], order[3], order[4] }, ui.GetIdleStateOrder(false));

            // Neither an index past the end nor a non-idle widget changes the first entry. Only
            // that entry is checked.
            client.UI.OnReorderList(new WidgetData("CYCLE_IDLE_CITIES"), 0, 9);
            client.UI.OnReorderList(new WidgetData("CITY_LIST_MODE"), 0, 1);
            Assert.Equal(order[1], ui.GetIdleStateOrder(false)[0]);
        }
    }
}
