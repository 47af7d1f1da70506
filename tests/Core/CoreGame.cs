using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using WelmeZa.GameCore;

namespace Tests.Core
{
    /// <summary>
    /// A new game made as the example makes it, without the mod. Player 0 (team 0) starts with a
    /// settler on an active city site; player 1 is team 1.
    /// </summary>
    public abstract class CoreGame
    {
        protected const TeamType T0 = 0, T1 = (TeamType)1;
        protected const PlayerType P1 = (PlayerType)1;
        protected readonly Game game = ExampleGame.Create(ExampleGame.MakeModSettings(ExampleGame.MakeInfos()));

        protected Player P0 => game.player(0);
        protected Tile Start => P0.startingTile();
        protected InfoGlobals Globals => game.infos().Globals;
        protected Tile Find(Func<Tile, bool> condition) => ExampleGame.FindTile(Start, condition);
        protected static bool Open(Tile t) => t != null && t.isLand() && !t.impassable() && !t.isUrban();
        protected static Tile E(Tile t, int steps = 1) => steps == 0 ? t : E(t?.tileAdjacent(DirectionType.E), steps - 1);
        protected City FoundCapital() => P0.unitAt(0).foundCity(FamilyType.NONE, P0.getNation(), P0);

        protected static List<int> Ids(Action<List<int>> fill)
        {
            var list = new List<int>();
            fill(list);
            list.Sort();
            return list;
        }

        // The 37 tiles within 3 of t are all on the map and passable.
        protected bool Inland(Tile t) => Ids(l => t.getTilesInRange(3, l)).Count(id => !game.tile(id).impassable()) == 37;
    }
}
