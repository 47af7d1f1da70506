// Stand-in for the game host's client manager: joins the client to a game, holds what it hands the UI (selection, renderer, interfaces, colors, tech tree, help text) and queues the client's requests to the game server.
using System.Collections.Generic;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.ClientCore
{
	public class ClientManager
	{
		/// <summary>
		/// One request to the game server, with its arguments.
		/// </summary>
		public class ClientMessage
		{
			public string mzType;
			public object[] maArgs;

			public ClientMessage(string zType, params object[] aArgs)
			{
				mzType = zType;
				maArgs = aArgs;
			}
		}

		public Game GameClient;
		public Infos Infos;
		public TextManager TextManager;
		public HelpText HelpText;
		public IApplication App;
		public IClientNetwork ClientNetwork;
		public GameInterfaces Interfaces;
		public ColorManager ColorManager;
		public TechTree TechTree;
		public Selection Selection;
		public ClientRenderer Renderer;
		public ClientUI UI;

		/// <summary>
		/// The requests sent to the game server, oldest first.
		/// </summary>
		public List<ClientMessage> maSentMessages = new List<ClientMessage>();

		protected PlayerType meActivePlayer;
		protected PathFinder mpPathfinder = new PathFinder();
		protected bool mbGameReady;
		protected int miTasksRunning;
		protected int miTurnShown = -1;

		public ClientManager(ModSettings pModSettings, Game pGame, PlayerType eActivePlayer, GameInterfaces pInterfaces)
		{
			GameClient = pGame;
			Infos = pModSettings.Infos;
			TextManager = pModSettings.TextManager;
			HelpText = pModSettings.HelpText;
			App = pModSettings.App;
			ClientNetwork = App?.GetClient();
			Interfaces = pInterfaces;
			ColorManager = new ColorManager(Infos);
			TechTree = new TechTree(Infos);
			meActivePlayer = eActivePlayer;
			Selection = new Selection(this);
			Renderer = new ClientRenderer();
			UI = new ClientUI(this);
			pGame.initClientInterfaces(this);
		}

		public virtual PlayerType getActivePlayer() { return meActivePlayer; }
		public virtual Player activePlayer() { return (meActivePlayer == PlayerType.NONE) ? null : GameClient.player(meActivePlayer); }
		public virtual TeamType getActiveTeam() { return activePlayer()?.getTeam() ?? TeamType.NONE; }
		public virtual bool isObserving() { return meActivePlayer == PlayerType.NONE; }
		public virtual PathFinder pathfinder() { return mpPathfinder; }

		public virtual bool isGameReady() { return mbGameReady; }

		/// <summary>
		/// The game is shown: every panel is rebuilt on the next update.
		/// </summary>
		public virtual void startGame()
		{
			mbGameReady = true;
			UI.makeAllDirty();
		}

		public virtual void stopGame()
		{
			mbGameReady = false;
		}

		/// <summary>
		/// One pass of the client: a new turn marks the panels a turn changes; every city, unit and
		/// character is handed on (a send, such as a unit's death, may have cleared their changes
		/// since the last pass), with every tile that has changes the game has not sent yet (all of
		/// them on a new turn), and the UI handles what changed.
		/// </summary>
		public virtual void update()
		{
			bool bNewTurn = GameClient.getTurn() != miTurnShown;
			if (bNewTurn)
			{
				miTurnShown = GameClient.getTurn();
				makeDirty(ClientUI.DirtyType.NEW_TURN, ClientUI.DirtyType.CYCLE_QUEUES, ClientUI.DirtyType.YIELD_PANEL, ClientUI.DirtyType.TECH_PANEL, ClientUI.DirtyType.CHOOSE_RESEARCH, ClientUI.DirtyType.SELECTION_PANEL, ClientUI.DirtyType.NOTIFICATIONS, ClientUI.DirtyType.LOG_PANEL);
			}
			for (int i = 0; i < GameClient.getNumTiles(); i++)
			{
				handOnChanged(GameClient.tileBoundary(i), bNewTurn);
			}
			foreach (City pCity in GameClient.getCities())
			{
				handOnChanged(pCity, true);
			}
			foreach (Unit pUnit in GameClient.getUnits())
			{
				handOnChanged(pUnit, true);
			}
			foreach (Character pCharacter in GameClient.getCharacters())
			{
				handOnChanged(pCharacter, true);
			}
			UI.update();
		}

		protected virtual void handOnChanged(GameCoreObject pObject, bool bAll)
		{
			if (bAll || pObject.isAnyDirty())
			{
				UI.makeDirty(pObject);
			}
		}

		public virtual void makeDirty(params ClientUI.DirtyType[] aeDirty)
		{
			foreach (ClientUI.DirtyType eDirty in aeDirty)
			{
				UI.makeDirty(eDirty);
			}
		}

		public virtual void AddTask() { miTasksRunning++; }
		public virtual void FreeTask() { miTasksRunning--; }
		public virtual bool AreTasksRunning() { return miTasksRunning > 0; }

		protected virtual void send(string zType, params object[] aArgs)
		{
			maSentMessages.Add(new ClientMessage(zType, aArgs));
		}

		public virtual void sendPass(Unit pUnit) { send("PASS", pUnit.getID()); }
		public virtual void sendWake(Unit pUnit) { send("WAKE", pUnit.getID()); }
		public virtual void sendCityRename(int iCityID, string zName) { send("CITY_RENAME", iCityID, zName); }
		public virtual void sendUnitName(int iUnitID, string zName) { send("UNIT_NAME", iUnitID, zName); }
		public virtual void sendCharacterName(int iCharacterID, string zName) { send("CHARACTER_NAME", iCharacterID, zName); }
		public virtual void sendLandmarkRename(int iTileID, string zName) { send("LANDMARK_RENAME", iTileID, zName); }
		public virtual void sendCustomName(string zType, string zName) { send("CUSTOM_NAME", zType, zName); }
		public virtual void sendCustomPlayerName(string zName) { send("CUSTOM_PLAYER_NAME", zName); }
		public virtual void sendKick(PlayerType ePlayer, bool bKick) { send("KICK", ePlayer, bKick); }
		public virtual void sendLoad(bool bLoad) { send("LOAD", bLoad); }
		public virtual void sendCloudContinue(string zGameID) { send("CLOUD_CONTINUE", zGameID); }
		public virtual void sendPlayerEmail() { send("PLAYER_EMAIL"); }
		public virtual void sendSaveScenario(string zPath, bool bSave) { send("SAVE_SCENARIO", zPath, bSave); }
		public virtual void sendPlayerLogData(PlayerType ePlayer, string zText, GameLogType eLogType) { send("PLAYER_LOG_DATA", ePlayer, zText, eLogType); }
	}
}
