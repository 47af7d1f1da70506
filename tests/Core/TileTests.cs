/*
 * Tests of tile rules, each run on a new example game that xUnit builds through the base class
 * field for every test instance. Each test picks tiles with Find, Open, Inland and E, changes them
 * by revealing, sight counts, ownership, urban ground or height, and asserts what the tiles
 * report. Together they cover city territory and each team's memory of it, the founding check,
 * urban links to city sites, fog, turn records, border spread, units on tiles, and view and attack
 * shapes.
 */
using System.Collections.Generic;
using System.Linq;
using WelmeZa.GameCore;
using Xunit;

namespace Tests.Core
{
    public class TileTests : CoreGame
    {
        /// <summary>
        /// Asks for the tile in each direction from 0 up to NUM_TYPES and drops null results, so a
        /// tile with fewer neighbours yields a shorter sequence.
        /// </summary>
        static IEnumerable<Tile> Neighbours(Tile tile) =>
            Enumerable.Range(0, (int)DirectionType.NUM_TYPES).Select(i => tile.tileAdjacent((DirectionType)i)).Where(t => t != null);

        [Fact]
        public void FoundingClaimsTerritoryThatEachTeamRemembersAsItLastSawIt()
        {
            Tile start = Start;
            // Before founding, the starting tile passes the check for team 0; after founding on
            // it, the check at the end of this block fails.
            Assert.True(start.isValidFoundLocation(T0, T0));
            City city = FoundCapital();
            // Every territory tile belongs to the new city and counts as a rival's ground for team
            // 1 but not for its owner, team 0.
            Assert.All(city.getTerritoryTiles().Select(game.tile), t => Assert.True(t.getCityTerritory() == city.getID() && t.hasRivalOwner(T1) && !t.hasRivalOwner(T0)));
            Assert.Same(city, start.revealedCityTerritory(T0));
            // Team 1 has not seen the territory, so its record is -1 rather than the city's id.
            Assert.Equal(-1, start.getRevealedCityTerritory(T1));
            Assert.False(start.isValidFoundLocation(T0, T0));

            // Team 1 learns the territory when the tile is revealed to it and keeps it under fog.
            Tile tile2 = game.tile(city.getTerritoryTiles().First(id => id != start.getID()));
            // Revealing the tile to team 1 copies the current city territory into that team's
            // record.
            tile2.makeRevealed(T1, P1);
            Assert.Equal(city.getID(), tile2.getRevealedCityTerritory(T1));
            // Clearing the owner changes team 0's record to -1 at once, while team 1 still holds
            // the city id it saw.
            tile2.setOwner(PlayerType.NONE, TribeType.NONE, -1);
            Assert.Equal(-1, tile2.getRevealedCityTerritory(T0));
            Assert.Equal(city.getID(), tile2.getRevealedCityTerritory(T1));
        }

        [Fact]
        public void TheGamesFoundingCheckWantsRevealedUrbanGroundOnAnActiveSiteAndNoForeignUnit()
        {
            Tile start = Start;
            // A revealed open tile is not urban ground, so founding there fails.
            Assert.False(Find(t => t.isRevealed(T0) && Open(t)).isValidFoundLocation(T0, T0));
            Tile otherStart = game.player(P1).startingTile();
            Assert.True(otherStart.isValidFoundLocation(T1, T1));
            // Player 1's start is valid for team 1 but not for team 0, which has never revealed
            // it.
            Assert.False(otherStart.isRevealed(T0) || otherStart.isValidFoundLocation(T0, T0));

            // A unit seen on the start's urban ground blocks founding unless it is team 0's own.
            Tile urban = Neighbours(start).First(t => t.isUrban());
            // One point of sight on the urban tile lets team 0 see the units placed on it.
            urban.changeVisibleCount(T0, 1);
            game.createUnit(0, urban, 0, TribeType.NONE);
            Assert.True(start.isValidFoundLocation(T0, T0));
            // A unit of player 1 on seen urban ground next to the start makes the founding check
            // fail.
            game.createUnit(0, urban, P1, TribeType.NONE);
            Assert.False(start.isValidFoundLocation(T0, T0));
            // With false as the third argument the foreign unit no longer blocks founding, but
            // once the site is used the check fails anyway.
            Assert.True(start.isValidFoundLocation(T0, T0, false));
            start.makeCitySiteUsed();
            Assert.False(start.isValidFoundLocation(T0, T0, false));
        }

        [Fact]
        public void UrbanGroundLinksTilesToAnActiveSiteUntilTheSiteIsUsed()
        {
            // A row of four tiles, west to east, with no urban ground or site on or beside it.
            Tile site = Find(t => Inland(t) && Enumerable.Range(0, 4).All(i => Ids(l => E(t, i).getTilesInRange(1, l)).All(id => !game.tile(id).isUrban() && !game.tile(id).isCitySiteAny())));
            // The chosen row has no urban ground or site nearby, so only the tiles this test
            // changes can form a link.
            site.makeUrban(PlayerType.NONE);
            site.setCitySite(CitySiteType.ACTIVE);
            // E(site, 2) is not linked yet, because E(site) is still not urban.
            Assert.False(E(site, 2).isConnectedCitySiteActive(TeamType.NONE));
            E(site).makeUrban(PlayerType.NONE);
            // E(site) is the site's only urban neighbour, so the count is 1.
            Assert.Equal(1, site.countAdjacentUrban());
            // E(site, 2) is next to the urban E(site), which touches the active site, so the link
            // holds.
            Assert.True(E(site, 2).isConnectedCitySiteActive(TeamType.NONE));
            // E(site, 3) only borders E(site, 2), which is not urban, so the chain does not reach
            // it.
            Assert.False(E(site, 3).isConnectedCitySiteActive(TeamType.NONE));
            site.makeCitySiteUsed();
            // A used site no longer links anything, even with the urban ground still in place.
            Assert.False(E(site, 2).isConnectedCitySiteActive(TeamType.NONE));
        }

        [Fact]
        public void ATeamSeesATileWhileItHasSightAndForTheRestOfTheTurnAfter()
        {
            Tile unseen = Find(t => !t.isRevealed(T0));
            // Team 0 has never revealed this tile, while TeamType.NONE reports it as visible.
            Assert.Equal(VisibilityType.HIDDEN, unseen.getVisibility(T0));
            Assert.Equal(VisibilityType.VISIBLE, unseen.getVisibility(TeamType.NONE));

            // Under fog the team keeps the old ground; sight brings it up to date.
            Tile tile = Find(t => t.isRevealed(T0) && !t.isVisible(T0) && Open(t));
            // Revealed but without sight, the tile is under fog.
            Assert.Equal(VisibilityType.REVEALED, tile.getVisibility(T0));
            tile.makeUrban(PlayerType.NONE);
            // Urban ground added under fog is not seen, so team 0 keeps the old ground.
            Assert.False(tile.isRevealedUrban(T0));
            tile.changeVisibleCount(T0, 1);
            // Raising the sight count makes the tile visible and updates team 0's view to urban.
            Assert.True(tile.isVisible(T0) && tile.isRevealedUrban(T0));
            tile.changeVisibleCount(T0, -1);
            // Dropping the count back to zero leaves the tile visible for the rest of the turn,
            // and team 1 still does not see it.
            Assert.True(tile.isVisible(T0) && !tile.isVisible(T1));
        }

        [Fact]
        public void ANewTurnRecordsOwnersAndFirstRevealsAndEndsSightLostTheTurnBefore()
        {
            Tile tile = Find(t => !t.isRevealed(T0) && Open(t));
            FoundCapital();
            // The tile is revealed during turn 0, and sight is raised and then dropped in the same
            // turn.
            tile.makeRevealed(T0, 0);
            tile.changeVisibleCount(T0, 1);
            tile.changeVisibleCount(T0, -1);
            Assert.True(tile.isVisible(T0));
            // Ends every player's turn until turn 0 becomes turn 1.
            CoreB.CoreGame.EndTurn(game);
            Assert.Equal(1, game.getTurn());
            // The record for turn 0 holds no owner, and the record for turn 1 holds player 0,
            // whose city was founded during turn 0.
            Assert.Equal((PlayerType.NONE, (PlayerType)0), (Start.getTurnOwner(0), Start.getTurnOwner(1)));
            // The start was revealed when the game began and gets 0, while the tile first revealed
            // during turn 0 gets 1.
            Assert.Equal((0, 1), (Start.getTurnRevealed(T0), tile.getTurnRevealed(T0)));
            // Sight that was lost during turn 0 ends with the new turn, which leaves the tile
            // under fog.
            Assert.Equal(VisibilityType.REVEALED, tile.getVisibility(T0));
        }

        [Fact]
        public void OwnershipMovesACitysCountsAndBordersSpreadToOpenNeighbours()
        {
            City city = FoundCapital();
            // Picks an urban territory tile other than the city's centre, so that removing it
            // leaves the city standing.
            Tile urban = game.tile(city.getTerritoryTiles().First(id => id != city.getTileID() && game.tile(id).isUrban()));
            int urbanTiles = city.getUrbanTiles();
            urban.setOwner(PlayerType.NONE, TribeType.NONE, -1);
            // Removing the owner takes the tile out of the city's urban count and territory; for
            // example, 3 urban tiles become 2.
            Assert.Equal(urbanTiles - 1, city.getUrbanTiles());
            Assert.DoesNotContain(urban.getID(), city.getTerritoryTiles());
            urban.setOwner(0, TribeType.NONE, city.getID());
            // Giving the tile back to player 0 with the city id restores the count.
            Assert.Equal(urbanTiles, city.getUrbanTiles());

            // A territory tile with at least one neighbour outside all territory and not urban, so
            // borders have room to spread from it.
            Tile edge = game.tile(city.getTerritoryTiles().First(id => Neighbours(game.tile(id)).Any(t => !t.hasCityTerritory() && !t.isUrban())));
            List<Tile> open = Neighbours(edge).Where(t => !t.hasCityTerritory() && !t.isUrban()).ToList();
            // An unclaimed tile next to team 0's border counts as rival ground or adjacent to it
            // for team 1, but not for team 0.
            Assert.True(open[0].hasRivalOwnerOrAdjacent(T1) && !open[0].hasRivalOwnerOrAdjacent(T0));
            var expansion = new HashSet<int>();
            // Fills the set with the tiles player 0 could claim from this edge; every open
            // neighbour must be among them.
            edge.getExpansionTiles(expansion, P0);
            Assert.All(open, t => Assert.Contains(t.getID(), expansion));
            // Spreading borders puts every open neighbour into the city's territory.
            edge.spreadBorders();
            Assert.All(open, t => Assert.Equal(city.getID(), t.getCityTerritory()));

            // The owner's own unit stays on ground that it claims unseen.
            Tile unseen = Find(t => Open(t) && !t.hasOwner() && !t.isVisible(T0) && !t.hasUnit());
            Unit unit = game.createUnit(0, unseen, 0, TribeType.NONE);
            // The unit belongs to the new owner, so claiming the tile without sight leaves it in
            // place.
            unseen.setOwner(0, TribeType.NONE, city.getID());
            Assert.True(unit.at(unseen));
        }

        [Fact]
        public void ATileKnowsItsUnitsAndTheHostileOnesBesideIt()
        {
            Tile next = Neighbours(Start).First(Open);
            // Sight on the tile makes the raider placed there count for team 0.
            next.changeVisibleCount(T0, 1);
            TribeType barbarians = Globals.BARBARIANS_TRIBE;
            // A unit with no player but the barbarian tribe, placed next to the start.
            Unit raider = game.createUnit(0, next, PlayerType.NONE, barbarians);
            Assert.True(Start.hasPlayerUnit(0) && !next.hasPlayerUnit(0) && next.countTribeUnits(barbarians) == 1);
            // The raider is hostile to team 0, and the start tile, its neighbour, reports a
            // hostile unit beside it.
            Assert.True(next.hasHostileUnit(T0) && Start.adjacentToHostileUnit(T0, TribeType.NONE, T0));
            raider.kill();
            // After the kill, the tile has no hostile or tribe unit and the start has no hostile
            // neighbour.
            Assert.False(next.hasHostileUnit(T0) || Start.adjacentToHostileUnit(T0, TribeType.NONE, T0) || next.countTribeUnits(barbarians) > 0);
        }

        [Fact]
        public void ViewReachesTheVisionRangeAndAttackShapesFollowTheTarget()
        {
            // Inland keeps every tile within range 3 on the map and passable, so the shapes below
            // are complete; the target is the tile to the east.
            Tile from = Find(t => Inland(t)), target = E(from);
            Assert.Equal(Ids(l => from.getTilesInRange(1, l)), Ids(l => from.getViewTiles(1, false, l)));
            // With false, the view tiles for ranges 1 and 2 match the plain range sets.
            Assert.Equal(Ids(l => from.getTilesInRange(2, l)), Ids(l => from.getViewTiles(2, false, l)));

            // Sorted ids of the tiles the pattern hits when attacking the target from from; the
            // pattern is cast to AttackType.
            List<int> Attack(AttackPatternType pattern, int value) => Ids(l => from.getAttackTiles(l, target, 0, (AttackType)pattern, value));
            // A splash of 1 covers the ring of 6 tiles around the target, without the target
            // itself.
            Assert.Equal(Ids(l => target.getTilesInRange(1, l)).Where(id => id != target.getID()), Attack(AttackPatternType.SPLASH, 1));
            // A pierce of 2 continues east past the target and takes E(from, 2) and E(from, 3).
            Assert.Equal(new[] { E(from, 2).getID(), E(from, 3).getID() }.OrderBy(id => id), Attack(AttackPatternType.PIERCE, 2));
            E(from, 3).loadHeight(Globals.MOUNTAIN_HEIGHT);
            // Mountain height on E(from, 3) keeps the pierce from reaching it, so only E(from, 2)
            // remains.
            Assert.Equal(new[] { E(from, 2).getID() }, Attack(AttackPatternType.PIERCE, 2));
        }
    }
}
