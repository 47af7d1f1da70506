/*
 * Tests of cities: build queues and hurrying with orders, per-turn yields and research, governors,
 * agents, culture and discontent, religions and the state religion's effects, luxuries and
 * connections. Each test works on the game it inherits from CoreGame, except the research test,
 * which builds its own game from fresh infos. Data values such as yield rates, costs and flags are
 * changed before the city that reads them is founded. Checks are made both right after a call and
 * after ExampleGame.EndTurns. Progress and rates are kept in tenths and read back as whole units.
 */
using Example;
using WelmeZa.GameCore;
using Xunit;

namespace Tests.Core
{
    public class CityTests : CoreGame
    {
        /// <summary>
        /// The first project in the game data; the tests treat it as a build with a threshold of
        /// 500 tenths.
        /// </summary>
        const ProjectType Project = 0;

        /// <summary>
        /// P0's whole stockpile of the orders yield, so tens of tenths read as units.
        /// </summary>
        int Orders => P0.getYieldStockpileWhole(Globals.ORDERS_YIELD);

        /// <summary>
        /// Adds to P0's orders stockpile; a negative amount takes orders away.
        /// </summary>
        void GiveOrders(int orders) => P0.changeYieldStockpileWhole(Globals.ORDERS_YIELD, orders);

        /// <summary>
        /// A new character of the player's nation, with no tribe or family and the male gender; the
        /// governor and agent tests use it as a character without a job.
        /// </summary>
        Character Adult(PlayerType player) => game.createCharacter(0, player, TribeType.NONE, game.player(player).getNation(), FamilyType.NONE, Globals.MALE_GENDER, 30);

        /// <summary>
        /// A city founded by P0 on the first bare tile, as Find returns it, that lies more than
        /// three tiles from Start.
        /// </summary>
        City FoundSecond() => P0.foundCity(Find(t => ExampleGame.IsBare(t, T0) && t.distanceTile(Start) > 3), FamilyType.NONE, NationType.NONE);

        [Fact]
        public void AQueuedBuildProgressesAndAHurryWithOrdersFinishesIt()
        {
            City city = FoundCapital();
            city.pushBuildProjectFirst(Project);
            CityQueueData build = city.getCurrentBuild();
            Assert.Equal(500, city.getBuildThreshold(build));
            // With 137 of 500 done, 363 tenths remain, which reads as 36 whole.
            city.changeCurrentBuildProgress(137);
            Assert.Equal(36, city.getBuildDiffWholePositive(build));

            GiveOrders(100);
            // The hurry cost is the whole amount remaining plus 10, so 46; from 100 orders this
            // leaves 54.
            Assert.Equal(36 + 10, city.getHurryOrdersCost());
            city.hurryOrdersBuild();
            Assert.Equal(54, Orders);
            Assert.Equal(0, city.getBuildTurnsLeft(build));
            Assert.False(city.canCancelBuildQueue(build, 0));
        }

        [Fact]
        public void OrdersComeInEachTurnAtTheCitysRateInTenths()
        {
            // A rate of 30 tenths gives 3 orders a turn, so four turns give 12.
            game.infos().effectCity(Globals.CAPITAL_EFFECTCITY).maiYieldRate[(int)Globals.ORDERS_YIELD] = 30;
            FoundCapital();
            ExampleGame.EndTurns(game, 4);
            Assert.Equal(12, Orders);
        }

        [Fact]
        public void ResearchCompletesWhenItsTurnsLeftRunOut()
        {
            Infos infos = ExampleGame.MakeInfos();
            // The tech is appended to the infos, and the test then researches TechType 0 as this
            // tech.
            infos.maTechs.Add(new InfoTech { miCost = 5, meBonusDiscover = BonusType.NONE });
            Game g = ExampleGame.Create(ExampleGame.MakeModSettings(infos));
            infos.effectCity(infos.Globals.CAPITAL_EFFECTCITY).maiYieldRate[(int)infos.Globals.SCIENCE_YIELD] = 30;
            Player player = g.player(0);
            player.unitAt(0).foundCity(FamilyType.NONE, player.getNation(), player);
            player.setTechResearching(0);
            // 5 science at 3 a turn.
            Assert.Equal(2, infos.Helpers.turnsLeft(player.getTechCostWhole(0), player.getTechProgressExtra(0, false), player.calculateNetYieldAfterUnits(infos.Globals.SCIENCE_YIELD)));
            // After one turn the progress is 3 of 5, so the tech is not yet acquired; the second
            // turn brings it to 6.
            ExampleGame.EndTurns(g, 1);
            Assert.False(player.isTechAcquired(0));
            ExampleGame.EndTurns(g, 1);
            Assert.True(player.isTechAcquired(0));
        }

        [Fact]
        public void EachTurnTheBuildGainsTheCitysRateAndACompletedBuildLeavesTheQueue()
        {
            // A rate of 200 tenths is 20 civics a turn, against a threshold of 500 tenths (50
            // civics).
            game.infos().effectCity(Globals.CAPITAL_EFFECTCITY).maiYieldRate[(int)Globals.CIVICS_YIELD] = 200;
            City city = FoundCapital();
            city.pushBuildProjectFirst(Project);
            city.pushBuildProjectFirst(Project);
            // 50 civics at 20 a turn.
            Assert.Equal(3, city.getBuildTurnsLeft(city.getCurrentBuild()));
            ExampleGame.EndTurns(game, 2);
            // After two turns the build has 400 of 500 tenths, and both builds are still queued.
            Assert.Equal(400, city.getCurrentBuild().miProgress);
            Assert.Equal(2, city.getBuildCount());

            // The third turn completes the first build: it leaves the queue, the next build starts
            // at 0 and the project count rises.
            ExampleGame.EndTurns(game, 1);
            Assert.Equal(1, city.getBuildCount());
            Assert.Equal(0, city.getCurrentBuild().miProgress);
            Assert.Equal(1, city.getProjectCount(Project));
            Assert.True(city.hasCompletedBuild());
            // The completed-build flag lasts for a single turn.
            ExampleGame.EndTurns(game, 1);
            Assert.False(city.hasCompletedBuild());
        }

        [Fact]
        public void AHurryIsRefusedWithoutOrdersOrForANoHurryBuildAndCostsMoreEachTime()
        {
            City city = FoundCapital();
            // Each check refuses for its own reason: first the queue is empty, then there are no
            // orders, then the project has mbNoHurry.
            Assert.False(city.canHurryOrdersBuild());
            city.pushBuildProjectFirst(Project);
            Assert.False(city.canHurryOrdersBuild());
            GiveOrders(200);
            Assert.True(city.canHurryOrdersBuild());
            game.infos().project(Project).mbNoHurry = true;
            Assert.False(city.canHurryOrdersBuild());
            game.infos().project(Project).mbNoHurry = false;

            // The hurried build stays queued with its full 500 tenths. Pushing another build first
            // puts the new one at node 0, and the hurried one moves to node 1.
            city.hurryOrdersBuild();
            city.pushBuildProjectFirst(Project);
            Assert.Equal(0, city.getBuildQueueNode(0).miProgress);
            Assert.Equal(500, city.getBuildQueueNode(1).miProgress);
            // The second hurry costs a tenth more: the full 50 plus 10 is 60, and 60 times 11 over
            // 10 gives 66.
            Assert.Equal((50 + 10) * 11 / 10, city.getHurryOrdersCost());
        }

        [Fact]
        public void AGovernorNeedsAnEnablingEffectAFreeAdultAndTheYieldCost()
        {
            game.infos().effectCity(Globals.CAPITAL_EFFECTCITY).mbEnablesGovernor = true;
            game.infos().yield(Globals.ORDERS_YIELD).miGovernorCost = 5;
            City city = FoundCapital();
            // The capital effect has mbEnablesGovernor, so this city is NO_GOVERNOR, unlike the
            // second city founded below.
            Assert.Equal(1, city.getEffectCityCount(Globals.CAPITAL_EFFECTCITY));
            Assert.Equal(CityStatusType.NO_GOVERNOR, city.getStatus());

            Character adult = Adult(0);
            // With no orders, neither the leader nor the new character can be made governor.
            Assert.False(city.canMakeGovernor(P0.leader()) || city.canMakeGovernor(adult));
            GiveOrders(5);
            city.makeGovernor(adult);
            Assert.Same(adult, city.governor());
            Assert.Equal(0, Orders);
            // The governor cannot be released while the stockpile is 0. After 5 more orders the
            // release takes them all, and the character no longer has a job.
            Assert.False(city.canReleaseGovernor());
            GiveOrders(5);
            city.releaseGovernor();
            Assert.False(city.hasGovernor() || adult.isJob());
            Assert.Equal(0, Orders);

            City other = FoundSecond();
            // The second city lacks the capital effect, so governors are disabled there.
            Assert.Equal(CityStatusType.GOVERNOR_DISABLED, other.getStatus());
            Assert.False(adult.canMakeGovernor(other));
        }

        [Fact]
        public void AnAgentGivesItsTeamSightButOnlyAnAgentCharacterGivesTheCitysInfo()
        {
            City city = FoundCapital();
            Assert.False(city.tile().isVisible(T1));
            // An agent turn alone lets T1 see the city's tile but not the city's info; only an
            // agent character placed in the city gives the info.
            city.setAgentTurn(P1, game.getTurn());
            Assert.True(city.isAgentTeam(T1) && city.tile().isVisible(T1));
            Assert.False(city.isInfoVisible(T1, null));

            Character spy = Adult(P1);
            Assert.True(city.canMakeAgentCharacter(spy));
            city.makeAgentCharacter(spy);
            Assert.True(city.isInfoVisible(T1, null));
            // Clearing the agent turn removes the team's agent, clears the agent character and
            // frees the spy's job.
            city.clearAgentTurn(P1);
            Assert.False(city.isAgentTeam(T1) || city.hasAgentCharacter(P1) || spy.isJob());
        }

        [Fact]
        public void CultureGrowsToTheLastLevelThenStepsAndDiscontentNeverFallsBelowZero()
        {
            City city = FoundCapital();
            city.growCulture();
            city.growCulture();
            Assert.Equal((CultureType)1, city.getCulture());
            // Once the culture is at 1, a further grow leaves it there and raises the culture step
            // to 1 instead.
            city.growCulture();
            Assert.Equal((CultureType)1, city.getCulture());
            Assert.Equal(1, city.getCultureStep());

            city.changeDiscontentLevel(2);
            city.changeYieldProgress(Globals.DISCONTENT_YIELD, 5, false);
            // Discontent stops at 0 rather than going to -1, and the discontent progress is
            // cleared. The team's highest level stays at the 2 it reached.
            city.changeDiscontentLevel(-3);
            Assert.Equal(0, city.getDiscontentLevel());
            Assert.Equal(0, city.getYieldProgress(Globals.DISCONTENT_YIELD));
            Assert.Equal(2, city.getTeamDiscontentLevelHighest(T0));
        }

        [Fact]
        public void AReligionIsFoundedWhereItFirstSpreadsAndOnlyOtherCitiesMayLoseIt()
        {
            const ReligionType religion = 0;
            City city = FoundCapital();
            // The first city a religion spreads to becomes its holy city, and the holy city cannot
            // lose that religion.
            city.spreadReligion(religion);
            Assert.True(city.isReligionHolyCity(religion) && !city.canRemoveReligion(religion));

            City second = P0.foundCity(Find(t => ExampleGame.IsBare(t, T0) && t.distanceTile(Start) > 3), FamilyType.NONE, NationType.NONE);
            second.spreadReligion(religion);
            Assert.True(second.isReligion(religion) && second.canRemoveReligion(religion));
            Assert.Equal(2, game.getReligionCount(religion));
            second.removeReligion(religion);
            Assert.Equal(1, game.getReligionCount(religion));
        }

        [Fact]
        public void TheStateReligionsEffectHoldsInItsCitiesWhileItIsTheStateReligion()
        {
            const ReligionType religion = 0;
            EffectCityType state = Globals.LUXURY_EFFECTCITY;
            game.infos().religion(religion).meStateEffectCity = state;
            // A third opinion level, reached at rate 100 (the state religion in one city), has an
            // effect; a fourth, reached at five cities of the state religion, has none.
            const EffectCityType pleased = 0;
            game.infos().maOpinionReligions.Add(new InfoOpinionReligion { meEffectCity = pleased });
            game.infos().maOpinionReligions.Add(new InfoOpinionReligion { meEffectCity = EffectCityType.NONE });
            City city = FoundCapital();
            City second = FoundSecond();
            city.spreadReligion(religion);
            // The capital's count of the pleased effect before the state religion is set, used as
            // the baseline below.
            int capital = city.getEffectCityCount(pleased);
            P0.setStateReligion(religion);
            // The state effect holds only in cities that have the religion, so the second city
            // gets none.
            Assert.Equal(new[] { 1, 0 }, new[] { city.getEffectCityCount(state), second.getEffectCityCount(state) });
            Assert.Equal(new[] { capital + 1, 0 }, new[] { city.getEffectCityCount(pleased), second.getEffectCityCount(pleased) });
            // Five cities of the state religion reach the fourth opinion level, which has no
            // effect, so the capital drops back to the baseline; removing the four restores the
            // third level.
            P0.changeReligionCount(religion, 4); // as four more cities holding it would
            Assert.Equal(capital, city.getEffectCityCount(pleased));
            P0.changeReligionCount(religion, -4);
            Assert.Equal(capital + 1, city.getEffectCityCount(pleased));
            second.spreadReligion(religion);
            Assert.Equal(1, second.getEffectCityCount(pleased));
            second.removeReligion(religion);
            // Once the second city loses the religion, both of its effects are gone.
            Assert.Equal(new[] { 0, 0 }, new[] { second.getEffectCityCount(state), second.getEffectCityCount(pleased) });
            second.spreadReligion(religion);
            // Clearing the state religion removes the state effect in every city, even those that
            // still hold the religion.
            P0.setStateReligion(ReligionType.NONE);
            Assert.Equal(new[] { 0, 0 }, new[] { city.getEffectCityCount(state), second.getEffectCityCount(state) });
        }

        [Fact]
        public void LuxuriesAndConnectionsCountTheirCityEffectsOnceAndBalance()
        {
            const ResourceType luxury = 0;
            City city = FoundCapital();
            city.setLuxuryTurn(luxury, game.getTurn());
            Assert.Equal(1, city.getEffectCityCount(Globals.LUXURY_EFFECTCITY));
            // A luxury sent to a city counts as -1 in P0's own luxury count.
            Assert.Equal(-1, P0.getLuxuryCount(luxury));
            ExampleGame.EndTurns(game, 2);
            // The trade length counts the turns since the luxury turn was set, so two ended turns
            // give 2.
            Assert.Equal(2, city.getLuxuryTradeLength(luxury));
            city.clearLuxuryTurnAll();
            Assert.Equal(new[] { 0, 0, 0 }, new[] { city.getLuxuryCount(), city.getEffectCityCount(Globals.LUXURY_EFFECTCITY), P0.getLuxuryCount(luxury) });

            EffectCityType connected = Globals.CONNECTED_EFFECTCITY;
            city.setConnectedPlayer(P1, true);
            Assert.True(city.isConnectedForeign(P1) && !city.isConnected());
            // A foreign connection alone gives no connected effect. updateConnected must run
            // first, and the city is then counted as connected.
            Assert.Equal(0, city.getEffectCityCount(connected));
            city.updateConnected(TeamType.NONE);
            Assert.Equal(1, city.getEffectCityCount(connected));
            // Clearing the city's connection to player 0 removes the effect at once, with no
            // further updateConnected call.
            city.setConnectedPlayer(0, false);
            Assert.Equal(0, city.getEffectCityCount(connected));
        }
    }
}
