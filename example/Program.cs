// The example's start: a new game from the host's map script, then the mod loaded as the game loads it and asked about founding on real tiles of that game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using SettleAnywhere;
using WelmeZa.GameCore;

namespace Example
{
	public static class Program
	{
		public static void Main()
		{
			// Each ask calls isValidFoundLocation with the player's team in both team arguments.
			ModSettings pModSettings = ExampleGame.MakeModSettings(ExampleGame.MakeInfos());
			Game pGame = ExampleGame.Create(pModSettings);
			Player pPlayer = pGame.player(0);
			TeamType eTeam = pPlayer.getTeam();
			Tile pStart = pPlayer.startingTile();
			Console.WriteLine("New game from " + pGame.mapClass().mzScriptType + ": " + pGame.getNumTiles() + " tiles, turn " + pGame.getTurn() + ", player 0 starts on tile " + pStart.getID() + ", player 1 on tile " + pGame.player((PlayerType)1).getStartingTileID() + ", " + ExampleGame.CountTiles(pGame, pTile => pTile.isSettlement()) + " tribe settlements");

			SettleAnywhereClass pMod = new SettleAnywhereClass();
			// The mod gets the same ModSettings the game was made from, and patches() then shows
			// who owns the prefixes on the two patched methods.
			pMod.Initialize(pModSettings);
			Console.WriteLine("Mod loaded: " + patches());

			Console.WriteLine("Turn " + pGame.getTurn() + ", player 0 (team " + (int)eTeam + ") asks Tile.isValidFoundLocation:");
			Tile pUrban = ExampleGame.FindTile(pStart, pTile => pTile != pStart && pTile.isRevealedUrban(eTeam) && pTile.isConnectedCitySiteActive(eTeam) && !pTile.isConnectedNoFound(eTeam, eTeam));
			ask("revealed urban tile " + pUrban.getID() + " connected to the active city site on " + pStart.getID(), pUrban, eTeam);
			Unit pSettler = pPlayer.unitAt(0);
			// canFoundCity is asked before foundCity, so it reports on the start tile while no
			// city exists there yet.
			bool bCanFound = pSettler.canFoundCity(pStart, pPlayer, FamilyType.NONE, pPlayer.getNation());
			City pCapital = pSettler.foundCity(FamilyType.NONE, pPlayer.getNation(), pPlayer);
			Console.WriteLine("The settler may found on its start: " + bCanFound + "; founded city " + pCapital.getID() + " on tile " + pStart.getID() + " (tile's city " + pStart.getCityID() + ", site " + pStart.getCitySite() + ", " + pCapital.getTerritoryTileCount() + " territory tiles)");
			// The same urban tile is asked again now that the capital's territory holds it.
			ask("tile " + pUrban.getID() + " inside the city's revealed territory", pUrban, eTeam);
			Tile pNoFound = ExampleGame.FindTile(pStart, pTile => pTile.isRevealedUrban(eTeam) && pTile.isConnectedNoFound(eTeam, eTeam));
			ask("revealed urban tile " + pNoFound.getID() + " connected to a tribe settlement", pNoFound, eTeam);
			// Only bCheckNoFound differs from the previous question, so the two answers isolate
			// the no-found check.
			ask("the same tile with the no-found check off", pNoFound, eTeam, false);

			// Keeping the tile more than two steps from the start keeps it away from the capital's
			// immediate ring.
			Tile pBare = ExampleGame.FindTile(pStart, pTile => ExampleGame.IsBare(pTile, eTeam) && pTile.distanceTile(pStart) > 2);
			ask("bare tile " + pBare.getID(), pBare, eTeam);

			ExampleGame.EndTurns(pGame, 2);
			Console.WriteLine("Turn " + pGame.getTurn() + " (the human ends its turns, the AI player plays its own, Game.updateServer moves the game on):");
			ask("bare tile " + pBare.getID(), pBare, eTeam);

			// The site has no adjacent urban tile, so the before and after lists show only what
			// founding adds around it.
			Tile pSite = ExampleGame.FindTile(pStart, pTile => ExampleGame.IsBare(pTile, eTeam) && pTile.countAdjacentUrban() == 0 && pTile.distanceTile(pStart) > 2 && pTile.distanceTile(pBare) > 3);
			string zBefore = urbanAround(pSite);
			City pCity = pPlayer.foundCity(pSite, FamilyType.NONE, NationType.NONE);
			Console.WriteLine("Founded city " + pCity.getID() + " on bare tile " + pSite.getID() + " (site " + pSite.getCitySite() + "); urban tiles on and around it before: " + zBefore + ", after: " + urbanAround(pSite));

			// After Shutdown the prefix list is printed again, and the bare tile is asked once
			// more to compare with the patched answer.
			pMod.Shutdown();
			Console.WriteLine("Mod shut down: " + patches());
			ask("bare tile " + pBare.getID() + " again", pBare, eTeam);
		}

		static void ask(string zWhat, Tile pTile, TeamType eTeam, bool bCheckNoFound = true)
		{
			Console.WriteLine("  " + zWhat + ": " + pTile.isValidFoundLocation(eTeam, eTeam, bCheckNoFound));
		}

		static string urbanAround(Tile pTile)
		{
			List<int> aiUrban = ExampleGame.UrbanAround(pTile);
			return (aiUrban.Count == 0) ? "none" : string.Join(" ", aiUrban);
		}

		static string patches()
		{
			// isValidFoundLocation is looked up by its three parameter types, while
			// makeCitySiteUsed is looked up by name alone.
			return prefixes("Tile.isValidFoundLocation", AccessTools.Method(typeof(Tile), "isValidFoundLocation", new[] { typeof(TeamType), typeof(TeamType), typeof(bool) })) + "; " + prefixes("Tile.makeCitySiteUsed", AccessTools.Method(typeof(Tile), "makeCitySiteUsed"));
		}

		static string prefixes(string zName, MethodBase pMethod)
		{
			// GetPatchInfo gives null for a method Harmony never patched, and that case prints
			// "none", the same as an empty prefix list.
			Patches pInfo = Harmony.GetPatchInfo(pMethod);
			// Each prefix is shown by its owner, the Harmony ID that applied it.
			return zName + " prefixes: " + ((pInfo == null || pInfo.Prefixes.Count == 0) ? "none" : string.Join(", ", pInfo.Prefixes.Select(pPatch => pPatch.owner)));
		}
	}
}
