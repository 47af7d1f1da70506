// Game services (scheduled pauses, client values and messages, map-class choice, shutdown).
using System;
using System.Collections.Generic;
using System.IO;
using Ixretec.SystemCore;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;
using Xunit;

namespace Tests.CoreB
{
	/// <summary>
	/// Each test creates its own game through CoreGame.Create, and these tests share no state.
	/// </summary>
	public class GameServiceTests
	{
		[Fact]
		public void ScheduledPauseStopsTheTurnUntilLifted()
		{
			Game pGame = CoreGame.Create();
			// The time is read once, so the pause window and the Test call below use the same
			// hour.
			DateTime now = DateTime.Now;
			// Equal start and end make a 24-hour window, here from the start of this hour, every day.
			int iID = pGame.AddScheduledPause(new CalendarEvent(now.Hour, 0, now.Hour, 0, new List<DayOfWeek>()));
			// Exactly one pause is registered, and Test(now) is true because the window starts at
			// the current hour.
			Assert.Equal(1, pGame.GetNumScheduledPauses());
			Assert.True(pGame.GetScheduledPause(iID).Test(now));

			// The sleep of just over a second comes before updateServer, in the same way the
			// queued-build test waits a second before the server update sends.
			System.Threading.Thread.Sleep(1100);
			pGame.updateServer();
			Assert.True(pGame.isPaused());
			CoreGame.EndTurn(pGame);
			// While the pause holds, EndTurn leaves the turn at 0.
			Assert.Equal(0, pGame.getTurn());

			// After the pause is removed, the next server update lifts it and the same EndTurn
			// call moves the turn to 1.
			pGame.RemoveSceduledPause(iID);
			Assert.Equal(0, pGame.GetNumScheduledPauses());
			System.Threading.Thread.Sleep(1100);
			pGame.updateServer();
			Assert.False(pGame.isPaused());
			CoreGame.EndTurn(pGame);
			Assert.Equal(1, pGame.getTurn());
		}

		[Fact]
		public void ClientGameIsBuiltFromTheServerMessages()
		{
			Game pServer = CoreGame.Create();
			Character pFounder = pServer.player(0).leader();
			// A non-default XP value gives the test something it can trace to the client.
			pFounder.setXP(7);
			// The client is built from the server's ModSettings, so both games use the same infos.
			Game pClient = pServer.modSettings().CreateGame();

			// The full state, as a joining client gets it: INIT_CLIENT sizes the client, then every object.
			pServer.IsDirtyOverride = true;
			Read(pClient, pServer.writeDirty(true));
			// The override is turned off again, so the next writeDirty carries only what changed
			// after this send.
			pServer.IsDirtyOverride = false;
			// The client holds what the server sent (its game parameters stay server-side).
			Assert.True(pServer.isEqualTo(pClient, false, true));
			pServer.player(0).compareTo(pClient.player(0));
			pFounder.compareTo(pClient.character(pFounder.getID()));
			Assert.Equal(pServer.getNumTiles(), pClient.getNumTiles());
			Assert.Equal(pServer.getWidth(), pClient.getWidth());
			Assert.Equal(pServer.getNumPlayersInt(), pClient.getNumPlayersInt());
			Assert.Equal(pServer.player(0).startingTile().getTerrain(), pClient.tile(pServer.player(0).getStartingTileID()).getTerrain());
			Assert.Equal(7, pClient.character(pFounder.getID()).getXP());
			// The client's leader and the character looked up by ID are the same object. The link
			// between player and character is rebuilt on the client, and there are not two
			// separate copies.
			Assert.Same(pClient.character(pFounder.getID()), pClient.player(0).leader());

			// Changes since the last send reach the client; an UPDATE message (BinaryFormatter) is read past.
			pFounder.setXP(9);
			// The tile text goes into the server's outgoing messages, which takeMessagesToClients
			// hands over.
			pServer.sendTileText("hello", 5, 0);
			List<byte[]> aMessages = pServer.takeMessagesToClients();
			// The dirty write goes in at index 0, so the client applies the XP change before the
			// queued messages.
			aMessages.Insert(0, pServer.writeDirty(true));
			aMessages.ForEach(aData => Read(pClient, aData));
			Assert.Equal(9, pClient.character(pFounder.getID()).getXP());

			// clearClientValues empties the client's objects; corrupt data throws.
			pClient.clearClientValues();
			// After clearClientValues, a lookup by ID returns null.
			Assert.Null(pClient.character(pFounder.getID()));
			IEnumerator<ICameraUpdate> pBad = pClient.handleMessageClient(new byte[] { 99, 0, 0, 0, 0, 0, 0, 0 }, false, false, false, false);
			// handleMessageClient returns an enumerator, and the error on unreadable data only
			// shows when MoveNext runs, not when the method is called.
			Assert.Throws<InvalidDataException>(() => pBad.MoveNext());
		}

		[Fact]
		public void AQueuedBuildReachesTheClientWithTheSendAfterASecond()
		{
			Game pServer = CoreGame.Create();
			Game pClient = pServer.modSettings().CreateGame();
			pServer.IsDirtyOverride = true;
			Read(pClient, pServer.writeDirty(true));
			pServer.IsDirtyOverride = false;
			Player pPlayer = pServer.player(0);
			// The first unit of player 0 founds the city, and build project 0 goes at the front of
			// its queue.
			City pCity = pPlayer.unitAt(0).foundCity(FamilyType.NONE, pPlayer.getNation(), pPlayer);
			pCity.pushBuildProjectFirst(0);

			// A second on, the turn end's server update sends what changed.
			System.Threading.Thread.Sleep(1100);
			Example.ExampleGame.EndTurns(pServer, 1);
			pServer.takeMessagesToClients().ForEach(aData => Read(pClient, aData));
			// The client city shows the queued build only after the messages from the turn end are
			// read.
			Assert.Equal(1, pClient.city(pCity.getID()).getBuildCount());
			Assert.Equal(pServer.getUnits().Count, pClient.getUnits().Count);
		}

		[Fact]
		public void ASaveReloadsAsTheSameGameAndTheCheckFindsWhatALoadChanges()
		{
			Game pGame = CoreGame.Create();
			// A fresh game passes the save-consistency check, and so does the same game after
			// three turns with a city and a queued build.
			Assert.True(pGame.testSaveConsistency(true));
			Player pPlayer = pGame.player(0);
			pPlayer.unitAt(0).foundCity(FamilyType.NONE, pPlayer.getNation(), pPlayer).pushBuildProjectFirst(0);
			Example.ExampleGame.EndTurns(pGame, 3);
			Assert.True(pGame.testSaveConsistency(true));

			// A load hands a human's turns back from the AI, so the reloaded game differs.
			pPlayer.setAIControlled(true);
			// The same check, called with false, fails once player 0 is AI-controlled.
			Assert.False(pGame.testSaveConsistency(false));
		}

		/// <summary>
		/// Reads one message into the client game. The updates are handled lazily, so the loop
		/// drains the enumerator until the whole message is applied. The camera updates it yields
		/// are thrown away.
		/// </summary>
		static void Read(Game pClient, byte[] aData)
		{
			IEnumerator<ICameraUpdate> pUpdates = pClient.handleMessageClient(aData, false, true, false, false);
			while (pUpdates.MoveNext())
			{
			}
		}

		[Fact]
		public void RandomMapClassPicksAPlayableClass()
		{
			Game pGame = CoreGame.Create(pInfos =>
			{
				// The two added classes follow the class already at index 0, so the hidden class
				// is 1 and the random class is 2. Both name a script that does not exist.
				pInfos.maMapClasses.Add(new InfoMapClass { mzType = "MAPCLASS_HIDDEN", mbHidden = true, mzScriptType = "NoSuchScript" });
				pInfos.maMapClasses.Add(new InfoMapClass { mzType = "MAPCLASS_RANDOM", mbRandom = true, mzScriptType = "NoSuchScript" });
			});
			// A default game uses map class 0.
			Assert.Equal((MapClassType)0, pGame.getMapClass());

			Infos pInfos = pGame.infos();
			ModSettings pSettings = pGame.modSettings();
			GameParameters pParameters = new GameParameters();
			pParameters.eMapClass = (MapClassType)2;
			pParameters.lPlayerParameters.Add(new PlayerParameters { Team = 0, bHuman = true, Nation = (NationType)0 });
			Game pRandom = pSettings.CreateGame();
			Assert.True(pRandom.initFromMapScript(pParameters, new MapBuilder()));
			// Choosing the random class 2 picks class 0, records it in eRandomMapClass, and builds
			// the game with it, so the map has tiles.
			Assert.Equal((MapClassType)0, pParameters.eRandomMapClass);
			Assert.Equal((MapClassType)0, pRandom.getMapClass());
			Assert.True(pRandom.getNumTiles() > 0);

			// A class whose script is unknown fails the new game.
			pParameters = new GameParameters();
			pParameters.eMapClass = (MapClassType)1;
			pParameters.lPlayerParameters.Add(new PlayerParameters { Team = 0, bHuman = true, Nation = (NationType)0 });
			// The hidden class 1 names an unknown script, and initFromMapScript returns false.
			Assert.False(pSettings.CreateGame().initFromMapScript(pParameters, new MapBuilder()));
		}

		[Fact]
		public void ShutdownDropsTheSubPredicateAndTellsTheMods()
		{
			Game pGame = CoreGame.Create();
			TextManager pText = pGame.textManager();
			ExitCounter pMod = new ExitCounter();
			// The counter is set as the mod entry point, so the test can see whether shutdown
			// calls OnExitGame.
			pGame.modSettings().ModEntryPoint = pMod;
			pText.TextEntryGlobals.AddPredicate("is_sub", (zInput, zTest) => zInput == zTest);
			pText.AddText("TEXT_SUB", "<p.is_sub.0=x>sub<else>main<end>");
			// While the predicate is registered, the text takes its first branch.
			Assert.Equal("sub", pText.TEXT("TEXT_SUB", "x".TEXTVAR()));

			pGame.shutdown();
			// After shutdown the predicate is gone, so the same text falls to its else branch, as
			// an unknown predicate does. OnExitGame ran exactly once.
			Assert.Equal("main", pText.TEXT("TEXT_SUB", "x".TEXTVAR()));
			Assert.Equal(1, pMod.miExits);
		}

		/// <summary>
		/// Counts OnExitGame calls, so the shutdown test can check that the mods are told exactly
		/// once.
		/// </summary>
		class ExitCounter : WelmeZa.AppCore.ModEntryPointAdapter
		{
			public int miExits;
			public override void OnExitGame()
			{
				miExits++;
			}
		}
	}
}
