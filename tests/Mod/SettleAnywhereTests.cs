/*
 * Tests the SettleAnywhere mod, which adds Harmony prefixes to Tile.isValidFoundLocation and
 * Tile.makeCitySiteUsed. Each test builds a fresh example game, then calls Initialize on the mod
 * with the same settings, and Dispose calls Shutdown once the test ends. The tests check which
 * Harmony owner holds each prefix, and that Shutdown removes only the mod's own prefixes. They
 * also check when a bare tile becomes a valid place to found a city, how founding on a bare site
 * creates urban tiles, and which refusals still apply. One test checks the example map itself,
 * since the other tests rely on its start tiles, urban tiles and barbarian sites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Example;
using HarmonyLib;
using SettleAnywhere;
using WelmeZa.GameCore;
using Xunit;

namespace ModTests
{
    /// <summary>
    /// Each test starts a new game as the example does (ExampleGame) and loads the mod on it the
    /// way the game does; the mod is shut down after the test. Player 0 (team 0) asks.
    /// </summary>
    public class SettleAnywhereTests : IDisposable
    {
        /// <summary>
        /// The overload is picked by its exact parameter list (TeamType, TeamType, bool), so Owners
        /// reads the patch list of the same method that the mod and the test patch.
        /// </summary>
        static readonly MethodInfo isValidFoundLocation = AccessTools.Method(typeof(Tile), "isValidFoundLocation", new[] { typeof(TeamType), typeof(TeamType), typeof(bool) });
        static readonly MethodInfo makeCitySiteUsed = AccessTools.Method(typeof(Tile), "makeCitySiteUsed");

        /// <summary>
        /// The game and the mod share one ModSettings, so infos() returns the same tables the game
        /// was built from.
        /// </summary>
        readonly ModSettings settings = ExampleGame.MakeModSettings(ExampleGame.MakeInfos());
        readonly SettleAnywhereClass mod = new SettleAnywhereClass();
        readonly Game game;
        readonly Player player;
        readonly Tile start;

        public SettleAnywhereTests()
        {
            game = ExampleGame.Create(settings);
            player = game.player(0);
            start = player.startingTile();
            // The game is created before Initialize runs, so the map, start tiles and city sites
            // are all made without the mod's patches in place.
            mod.Initialize(settings);
        }

        public void Dispose() => mod.Shutdown();

        Infos infos() => settings.Infos;

        /// <summary>
        /// Both team arguments are team 0, the team of player 0. checkNoFound defaults to true, and
        /// the tests pass false to show which refusals do not depend on it.
        /// </summary>
        static bool Valid(Tile tile, bool checkNoFound = true) => tile.isValidFoundLocation(0, 0, checkNoFound);

        /// <summary>
        /// GetPatchInfo gives null for a method nobody has patched, and this helper turns that into
        /// an empty sequence, so tests can assert Empty after Shutdown.
        /// </summary>
        static IEnumerable<string> Owners(MethodInfo method) => Harmony.GetPatchInfo(method)?.Prefixes.Select(patch => patch.owner) ?? new string[0];

        /// <summary>
        /// A void prefix with no body, so patching with it adds a second owner to the method
        /// without changing any result.
        /// </summary>
        static void OtherModPrefix() { }

        /// <summary>
        /// The search starts at player 0's starting tile, so the tiles found here are measured from
        /// that tile.
        /// </summary>
        Tile Find(Func<Tile, bool> condition) => ExampleGame.FindTile(start, condition);

        // A bare tile whose neighbours no city holds yet, so an urban site made there is all its own.
        Tile Bare(int minDistance = 3) => Find(tile => ExampleGame.IsBare(tile, 0) && tile.distanceTile(start) >= minDistance && tile.countAdjacentUrban() == 0 && Enumerable.Range(0, (int)DirectionType.NUM_TYPES).All(d => tile.tileAdjacent((DirectionType)d)?.hasCityTerritory() != true));

        /// <summary>
        /// The first unit of player 0, standing on its starting tile, founds the capital there.
        /// </summary>
        City FoundCapital() => player.unitAt(0).foundCity(FamilyType.NONE, player.getNation(), player);

        [Fact]
        public void InitializePatchesTheTwoTileMethodsAndShutdownRemovesOnlyTheModsPatches()
        {
            // A second Harmony owner patches isValidFoundLocation too. The test can then check
            // that the mod's Shutdown leaves another owner's prefix in place.
            var other = new Harmony("tests.othermod");
            other.Patch(isValidFoundLocation, prefix: new HarmonyMethod(typeof(SettleAnywhereTests), nameof(OtherModPrefix)));
            try
            {
                Assert.Contains(SettleAnywhereClass.MY_HARMONY_ID, Owners(isValidFoundLocation));
                Assert.Equal(new[] { SettleAnywhereClass.MY_HARMONY_ID }, Owners(makeCitySiteUsed));
                Tile bare = Bare();
                // Two turns are ended first, because a bare tile only passes from turn 2 on (see
                // the turn-zero-and-one test). The tile's validity here therefore comes from the
                // mod.
                ExampleGame.EndTurns(game, 2);
                Assert.True(Valid(bare));

                mod.Shutdown();

                Assert.Equal(new[] { "tests.othermod" }, Owners(isValidFoundLocation));
                Assert.Empty(Owners(makeCitySiteUsed));
                // With the prefix gone, the same bare tile on the same turn is refused again.
                Assert.False(Valid(bare));
            }
            finally
            {
                // This runs in finally, so the other owner's patch is removed even when an
                // assertion fails and cannot affect later tests.
                other.UnpatchAll("tests.othermod");
            }
        }

        [Fact]
        public void FromTurnTwoASettlerMayFoundOnABareTile()
        {
            FoundCapital();
            ExampleGame.EndTurns(game, 2);
            Tile bare = Bare();
            // The settler is created directly on the bare tile, with no need to walk it there.
            Unit settler = player.createNewUnit(infos().getType<UnitType>("UNIT_SETTLER"), bare, false);

            Assert.True(settler.canFoundCity(bare, player, FamilyType.NONE, player.getNation()));
            City city = settler.foundCity(FamilyType.NONE, player.getNation(), player);
            Assert.Equal(city.getID(), bare.getCityID());
            // The capital founded first makes this the player's second city.
            Assert.Equal(2, player.getNumCities());
        }

        [Fact]
        public void UsingACitySiteWithNoUrbanNextToItGeneratesAnUrbanSite()
        {
            ExampleGame.EndTurns(game, 2);
            // Snapshot of the urban tiles around the start tile, taken before the capital is
            // founded there.
            List<int> startUrban = ExampleGame.UrbanAround(start);
            FoundCapital();
            // The start tile already has urban tiles next to it, so founding there adds none and
            // the set of urban tiles stays the same.
            Assert.Equal(startUrban, ExampleGame.UrbanAround(start));

            Tile bare = Bare();
            Assert.Empty(ExampleGame.UrbanAround(bare));
            // Founding on a bare tile with no adjacent urban makes an urban site. It holds the
            // founding tile plus one to three others (2 to 4 in total), and every one of them goes
            // to the new city's territory.
            City city = player.foundCity(bare, FamilyType.NONE, NationType.NONE);
            List<int> urban = ExampleGame.UrbanAround(bare);
            Assert.Contains(bare.getID(), urban);
            Assert.InRange(urban.Count, 2, 4);
            Assert.Equal(CitySiteType.USED, bare.getCitySite());
            Assert.Equal(city.getID(), bare.getCityID());
            Assert.All(urban, id => Assert.Equal(city.getID(), game.tile(id).getCityTerritory()));

            mod.Shutdown();
            // After Shutdown, a second bare tile more than 3 tiles from the first site is founded
            // on, and no urban tiles appear around it.
            Tile other = Find(tile => ExampleGame.IsBare(tile, 0) && tile.countAdjacentUrban() == 0 && tile.distanceTile(bare) > 3);
            player.foundCity(other, FamilyType.NONE, NationType.NONE);
            Assert.Empty(ExampleGame.UrbanAround(other));
        }

        [Fact]
        public void ANewGameIsBuiltFromTheMapScriptPlacedAndStarted()
        {
            InfoGlobals globals = infos().Globals;
            Assert.Equal(nameof(ExampleMapScript), game.mapClass().mzScriptType);
            // The tile count is width times height of the first map size, edge tiles included.
            Assert.Equal(infos().maMapSizes[0].miWidth * infos().maMapSizes[0].miHeight, game.getNumTiles());
            Assert.True(ExampleGame.CountTiles(game, tile => tile.isWater()) > 0);
            Assert.True(ExampleGame.CountTiles(game, tile => tile.getHeight() == globals.HILL_HEIGHT) > 0);
            Assert.True(ExampleGame.CountTiles(game, tile => tile.getHeight() == globals.MOUNTAIN_HEIGHT) > 0);
            Assert.True(ExampleGame.CountTiles(game, tile => tile.isRiverNW() || tile.isRiverNE() || tile.isRiverE()) > 0);
            // No tile is left with area -1.
            Assert.Equal(0, ExampleGame.CountTiles(game, tile => tile.getArea() == -1));
            Assert.True(ExampleGame.CountTiles(game, tile => tile.getTerrain() == infos().getType<TerrainType>("TERRAIN_DESERT")) > 0);

            // The map's outer edge tiles are its boundary, which the game does not hand out as tiles.
            int width = game.getWidth(), height = game.getHeight();
            for (int i = 0; i < game.getNumTiles(); i++)
            {
                // Row-major index: with width 10 and height 8, i = 19 is column 9 (width - 1) and
                // is an edge, while i = 15 is row 1, column 5 and is not.
                bool edge = i % width == 0 || i % width == width - 1 || i / width == 0 || i / width == height - 1;
                Assert.Equal(edge, game.tileBoundary(i).isBoundary());
                // game.tile gives null for exactly those edge indices, while tileBoundary still
                // returns an object that says it is a boundary.
                Assert.Equal(edge, game.tile(i) == null);
            }

            var starts = new HashSet<int>();
            for (PlayerType p = 0; p < game.getNumPlayers(); p++)
            {
                Tile tile = game.player(p).startingTile();
                starts.Add(tile.getID());
                // Each start tile is urban, has urban next to it, is an active city site with the
                // globals' city-site improvement, is revealed to its owner's team, and holds that
                // player's first unit.
                Assert.True(tile.isUrban() && tile.countAdjacentUrban() > 0);
                Assert.Equal(CitySiteType.ACTIVE, tile.getCitySite());
                Assert.Equal(globals.CITY_SITE_IMPROVEMENT, tile.getImprovement());
                Assert.True(tile.isRevealed(game.player(p).getTeam()));
                Assert.Equal(tile.getID(), game.player(p).unitAt(0).getTileID());
            }
            // The two start tiles are different tiles.
            Assert.Equal(2, starts.Count);
            int leftover = ExampleGame.CountTiles(game, tile => tile.isCitySiteAny() && !starts.Contains(tile.getID()));
            Assert.True(leftover > 0);
            // The number of city sites that are not starts equals the number of urban barbarian
            // settlements.
            Assert.Equal(leftover, ExampleGame.CountTiles(game, tile => tile.isSettlement() && tile.getTribeSite() == globals.BARBARIANS_TRIBE && tile.isUrban()));

            Assert.Equal(0, game.getTurn());
            Assert.False(player.isTurnEnded());
            // On turn 0, player 1 has already ended its turn while player 0 has not.
            Assert.True(game.player((PlayerType)1).isTurnEnded());
        }

        [Fact]
        public void OnTurnsZeroAndOneOnlyRevealedUrbanConnectedToAnActiveSitePasses()
        {
            // An urban tile revealed to team 0 and connected to an active city site passes even on
            // turn 0, as long as no no-found tile is connected to it.
            Tile urban = Find(tile => tile != start && tile.isRevealedUrban(0) && tile.isConnectedCitySiteActive(0) && !tile.isConnectedNoFound(0, 0));
            Tile bare = Bare();
            Assert.True(Valid(urban));
            Assert.False(Valid(bare));
            ExampleGame.EndTurns(game, 1);
            // On turn 1 the bare tile is still refused, and only from turn 2 does it pass.
            Assert.False(Valid(bare));
            ExampleGame.EndTurns(game, 1);
            Assert.Equal(2, game.getTurn());
            Assert.True(Valid(bare));
        }

        [Fact]
        public void RevealedCityTerritoryIsRefusedFirst()
        {
            FoundCapital();
            ExampleGame.EndTurns(game, 2);
            Tile inside = Find(tile => tile != start && tile.isRevealedUrban(0) && tile.getRevealedCityTerritory(0) == player.getCapitalCityID());
            // A tile inside the capital's revealed territory fails whether or not the no-found
            // check is on. At the same time, a bare tile passes with the check off, so the
            // territory refusal does not depend on the flag.
            Assert.False(Valid(inside));
            Assert.False(Valid(inside, false));
            Assert.True(Valid(Bare(), false));
        }

        [Fact]
        public void AConnectedNoFoundTileBlocksUnlessTheCheckIsOff()
        {
            FoundCapital();
            Tile blocked = Find(tile => tile.isRevealedUrban(0) && tile.isConnectedNoFound(0, 0));
            // Before and after turn 2, this tile's result follows the checkNoFound flag alone.
            Assert.False(Valid(blocked));
            Assert.True(Valid(blocked, false));
            ExampleGame.EndTurns(game, 2);
            Assert.False(Valid(blocked));
            Assert.True(Valid(blocked, false));
        }
    }
}
