/*
 * Tests of unit rules on a new example game made for each test instance: founding, moving,
 * marching, turn resets, and the AI's roles. Most tests take a player's starting settler or create
 * units of type Settler, set an AI Role and Target, then call doMoveRole, play a turn or end a
 * turn, and check where the unit ended up and what it spent. Several tests change Globals or the
 * Settler info first, so that a rule such as march cost, healing or founding applies.
 */
using System.Linq;
using WelmeZa.GameCore;
using Xunit;

namespace Tests.Core
{
    public class UnitTests : CoreGame
    {
        /// <summary>
        /// Every unit these tests create has this type, including the starting settlers the tests
        /// compare against.
        /// </summary>
        const UnitType Settler = 0;

        /// <summary>
        /// Creates a unit with no player and the barbarian tribe on the given tile.
        /// </summary>
        Unit Barbarian(Tile tile) => game.createUnit(Settler, tile, PlayerType.NONE, Globals.BARBARIANS_TRIBE);

        [Fact]
        public void TheStartingSettlerFoundsACityOnItsSiteAndIsUsedUp()
        {
            Unit settler = P0.unitAt(0);
            Tile site = settler.tile();
            // The settler cannot found a city for a player other than its own or for a nation
            // other than its player's.
            Assert.False(settler.canFoundCity(site, game.player(P1), FamilyType.NONE, NationType.NONE));
            Assert.False(settler.canFoundCity(site, P0, FamilyType.NONE, (NationType)1));
            Assert.True(settler.canFoundCity(site, P0, FamilyType.NONE, P0.getNation()));

            City city = settler.foundCity(FamilyType.NONE, P0.getNation(), P0);
            // The city stands on the site, and the site changes to USED.
            Assert.True(site.city() == city && site.getCitySite() == CitySiteType.USED);
            Assert.False(settler.isAlive() || site.hasPlayerUnit(0));
            // Killed, it leaves the game's and the player's lists.
            Assert.True(game.unit(settler.getID()) == null && P0.getNumUnits() == 0);
            // A new unit on the used site can no longer found a city there.
            Assert.False(game.createUnit(Settler, site, 0, TribeType.NONE).canFoundCity(site, P0, FamilyType.NONE, P0.getNation()));
        }

        [Fact]
        public void AnAISettlerStepsToItsSiteAndFoundsThere()
        {
            Unit settler = game.player(P1).unitAt(0);
            Tile site = settler.tile();
            // Moves the settler off its site to an adjacent passable land tile, so the AI has to
            // walk it back.
            settler.move(Find(t => t.isTileAdjacent(site) && t.isLand() && !t.impassable()));
            settler.AI.Role = RoleType.SETTLE;
            settler.AI.Target = site.getID();
            // The first call moves the settler onto its target site.
            Assert.True(settler.AI.doMoveRole() && settler.at(site));
            // The second call founds the city there and uses up the settler, so it returns false.
            Assert.False(settler.AI.doMoveRole() || settler.isAlive());
            Assert.Equal(P1, site.city().getPlayer());
            Assert.Same(site.city(), settler.AI.getTargetCity());
        }

        [Fact]
        public void AnAITurnStillMovesTheUnitAfterOneThatWasUsedUp()
        {
            Unit settler = game.player(P1).unitAt(0);
            // With the whole map revealed, Find and the moves below work on known ground.
            game.makeFullyRevealedMap(true);
            // The guard's target lies 3 tiles away, so the guard has to move during the turn.
            Tile guardTile = Find(t => Open(t) && !t.hasUnit()), target = Find(t => Open(t) && t.distanceTile(guardTile) == 3);
            Unit guard = game.createUnit(Settler, guardTile, P1, TribeType.NONE);
            settler.AI.Role = RoleType.SETTLE;
            settler.AI.Target = settler.getTileID();
            guard.AI.Role = RoleType.DEFEND_TILE;
            guard.AI.Target = target.getID();

            // The settler founds on its own tile and is used up; the turn must still go on to the
            // guard.
            game.player(P1).AI.playTurn();
            // The settler is gone and the guard has left its starting tile.
            Assert.False(settler.isAlive() || guard.at(guardTile));
        }

        [Fact]
        public void AnAIPlayersSettlerFoundsACityWithinAFewTurnsOfANewGame()
        {
            Player ai = game.player(P1);
            // Player 1 is AI-run and has no city yet.
            Assert.False(ai.isHuman() || ai.isFounded());
            // A founder whose role dropped to idle (fatigued, with no march) takes the settle role again.
            ai.unitAt(0).AI.Role = RoleType.IDLE;
            // Only the human ends its turns; the AI plays and ends its own.
            for (int i = 0; i < 10 && game.getTurn() < 3; i++)
            {
                // Marks the human player's turn as ended each pass; the loop stops after 10
                // passes, so a stalled game fails at the asserts rather than looping forever.
                P0.loadTurnEnded(true);
                game.updateServer();
            }
            // The game reaches turn 3, and within that time the AI settler has founded exactly one
            // city.
            Assert.Equal(3, game.getTurn());
            Assert.Equal(1, ai.getNumCities());
        }

        [Fact]
        public void AnAIUnitStepsAroundAnObstacleOnItsWay()
        {
            FoundCapital();
            game.makeFullyRevealedMap(true);
            // Picks a tile where E(t) and its 6 neighbours, 7 tiles, are all open and empty; near
            // the map edge E(t) is null, so the list stays empty and the count fails.
            Tile from = Find(t => Ids(l => E(t)?.getTilesInRange(1, l)).Count(id => Open(game.tile(id)) && !game.tile(id).hasUnit()) == 7), target = E(from, 2);
            // A mountain on the tile straight ahead blocks the direct path to target.
            E(from).loadHeight(Globals.MOUNTAIN_HEIGHT);
            Unit unit = game.createUnit(Settler, from, 0, TribeType.NONE);
            unit.AI.Role = RoleType.DEFEND_TILE;
            unit.AI.Target = target.getID();
            // The unit needs two moves to go around the mountain, and both calls report a move.
            Assert.True(unit.AI.doMoveRole() && unit.AI.doMoveRole());
            // After two moves the unit stands next to its target.
            Assert.Equal(1, unit.tile().distanceTile(target));
        }

        [Fact]
        public void AMoveSpendsAStepAndIsRefusedOntoImpassableGroundOrWater()
        {
            Unit settler = P0.unitAt(0);
            // An adjacent tile of revealed urban ground, which the settler may enter before a
            // first city.
            Tile start = settler.tile(), next = Find(t => t.isTileAdjacent(start) && t.isRevealedUrban(T0));
            // Impassable ground and water are both refused.
            Assert.False(settler.canOccupyTile(Find(t => t.impassable()), T0) || settler.canOccupyTile(Find(t => t.isWater()), T0));
            // Before its player's first city a settler stays on revealed urban ground.
            Assert.False(settler.canOccupyTile(Find(t => Open(t) && t.isRevealed(T0)), T0));
            // No path leads onto impassable ground.
            Assert.False(settler.canPathTo(Find(t => t.impassable()), -1, false, false, false, T0, new PathFinder()));
            Assert.True(settler.canPathTo(next, 1, false, false, false, T0, new PathFinder()));

            settler.move(next);
            Assert.True(settler.at(next) && next.hasPlayerUnit(0) && !start.hasPlayerUnit(0));
            // One move spends one step, and the settler has 1 left.
            Assert.Equal(1, settler.getMovesLeft());
            settler.move(start);
            // The second move spends the last step, and the settler is now fatigued.
            Assert.True(settler.isFatigued());
        }

        [Fact]
        public void ANewTurnGivesAUnitThatMovedMarchedAndPassedItsStepsBack()
        {
            Unit settler = P0.unitAt(0);
            Tile start = settler.tile(), next = Find(t => t.isTileAdjacent(start) && t.isRevealedUrban(T0));
            // A march bonus of 1 lets the settler march after spending its steps.
            Globals.MARCH_BONUS = 1;
            Assert.True(settler.canMarch(P0, true));
            settler.move(next);
            settler.move(start);
            // After two moves the settler marches for the bonus step, then spends it on a third
            // move and passes.
            settler.march(P0);
            settler.move(next);
            settler.setPass(true);
            Assert.True(settler.isFatigued());

            // Ends the turn through the example host, which brings the start of a new turn.
            Example.ExampleGame.EndTurns(game, 1);
            Assert.False(settler.isFatigued() || settler.isMarch() || settler.isPass());
            // All flags are cleared, and the settler has its full 2 steps again.
            Assert.Equal(2, settler.getMovesLeft());
        }

        [Fact]
        public void RolesNameTheirTargetsAndClearingARoleClearsThem()
        {
            City city = FoundCapital();
            Unit.UnitAI ai = game.createUnit(Settler, Start, 0, TribeType.NONE).AI;
            Tile territory = game.tile(city.getTerritoryTiles().First(id => id != city.getTileID()));
            ai.Role = RoleType.ATTACK_TARGET;
            ai.Target = territory.getID();
            // An attack role reads its target tile from Target.
            Assert.Same(territory, ai.getAttackTargetTile());

            ai.Role = RoleType.IMPROVE;
            ai.TargetData = (int)Globals.CITY_SITE_IMPROVEMENT;
            // An improvement role has no attack target; repair is reported only once the
            // improvement named in TargetData exists on a tile.
            Assert.False(ai.isRepairing() || ai.getAttackTargetTile() != null);
            territory.setImprovementFinished(Globals.CITY_SITE_IMPROVEMENT);
            // With the city site improvement finished, the improve role now counts as repairing.
            Assert.True(ai.isRepairing());

            ai.setMoveTile(territory.getID());
            ai.clearRole();
            // Clearing the role sets it to idle and clears both the target tile and the move tile.
            Assert.True(ai.isIdleRole() && ai.getTargetTile() == null && ai.getMoveTile() == null);
        }

        [Fact]
        public void AFatiguedUnitPassesOnSafeGroundMarchesWhenItMustAndATribeUnitGoesIdle()
        {
            game.infos().unit(Settler).mbFound = false; // free to leave urban ground before a first city
            Unit settler = P0.unitAt(0), raider = Barbarian(Find(t => Open(t) && !t.hasUnit()));
            Tile start = settler.tile(), far = Find(t => Open(t) && t.distanceTile(start) == 3);
            settler.AI.Role = raider.AI.Role = RoleType.DEFEND_TILE;
            settler.AI.Target = raider.AI.Target = far.getID();
            // Both units spend 2 steps, the whole turn's move for the settler (see the move
            // tests), before their roles are run.
            settler.changeTurnSteps(2);
            raider.changeTurnSteps(2);
            Assert.False(settler.AI.doMoveRole());
            // On safe ground the tired settler passes in place and keeps its role.
            Assert.True(settler.isPass() && settler.at(start) && settler.AI.Role == RoleType.DEFEND_TILE);
            Assert.True(raider.AI.doMoveRole());
            // The tired barbarian moves anyway, and its role drops to idle.
            Assert.Equal(RoleType.IDLE, raider.AI.Role);

            // A settler moves at all costs: it marches on for the bonus step, paid in training.
            Globals.MARCH_BONUS = 1;
            // A march costs 2 training, and player 0 has none, so the settler cannot march yet.
            Globals.UNIT_MARCH_COST = 2;
            Assert.False(settler.canMarch(P0, true));
            // Two training is exactly enough for one march.
            P0.changeYieldStockpileWhole(Globals.TRAINING_YIELD, 2);
            settler.setPass(false);
            settler.AI.Role = RoleType.SETTLE;
            // With the settle role, the settler marches for the bonus step and moves.
            Assert.True(settler.AI.doMoveRole());
            Assert.True(settler.isMarch() && settler.isFatigued() && settler.tile().isTileAdjacent(start));
            // The march took all 2 training and left none.
            Assert.Equal(0, P0.getYieldStockpileWhole(Globals.TRAINING_YIELD));
        }

        [Fact]
        public void AWoundedUnitInGraveDangerStepsAwayFromTheThreat()
        {
            InfoUnit info = game.infos().unit(Settler);
            info.miStrength = 2;
            info.miHPMax = 10;
            Globals.BASE_DAMAGE = 10;
            info.mbFound = false; // free to leave urban ground before a first city
            game.makeFullyRevealedMap(true);
            // Picks a row of five open, empty tiles whose middle tile has only open neighbours,
            // and takes that middle tile, E(t, 2).
            Tile tile = E(Find(t => Enumerable.Range(0, 5).All(i => Open(E(t, i)) && !E(t, i).hasUnit()) && Ids(l => E(t, 2).getTilesInRange(1, l)).All(id => Open(game.tile(id)))), 2);
            // Two steps west of the middle tile is the first tile of the row, where the barbarian
            // stands.
            Tile enemy = tile.tileAdjacent(DirectionType.W).tileAdjacent(DirectionType.W);
            enemy.changeVisibleCount(T0, 1);
            Barbarian(enemy);
            Unit unit = game.createUnit(Settler, tile, 0, TribeType.NONE);

            unit.AI.Role = RoleType.SENTRY;
            // Unhurt, the sentry does not move and passes on its tile.
            Assert.False(unit.AI.doMoveRole());
            Assert.True(unit.at(tile) && unit.isPass());
            unit.setPass(false);
            // One point of damage puts the unit in grave danger, and it moves.
            unit.changeDamage(1);
            Assert.True(unit.AI.doMoveRole());
            // One step east takes it from 2 to 3 tiles from the enemy.
            Assert.Equal(3, unit.tile().distanceTile(enemy));

            // Out of reach, on a new turn it heals by the heal rate and pays the heal cost.
            Globals.UNIT_HEAL_RATE = 2;
            Globals.HEAL_COST = 1;
            // Sets the orders stockpile to exactly 1, whatever it held, so the heal cost uses it
            // all.
            P0.changeYieldStockpileWhole(Globals.ORDERS_YIELD, 1 - P0.getYieldStockpileWhole(Globals.ORDERS_YIELD));
            unit.changeDamage(2);
            // The new turn heals 2 of the 3 damage and leaves 1, paying 1 orders.
            unit.doTurn();
            unit.AI.Role = RoleType.RETREAT;
            // The retreat role finds nothing to move away from.
            Assert.False(unit.AI.doMoveRole());
            Assert.Equal(1, unit.getDamage());
            Assert.Equal(0, P0.getYieldStockpileWhole(Globals.ORDERS_YIELD));
        }
    }
}
