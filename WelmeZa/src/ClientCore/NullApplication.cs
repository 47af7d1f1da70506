/*
 * Implements IApplication with constant answers: most flags false, IsInternalBuild and
 * CheckContentOwnership true, folders and names empty, language ENGLISH, and asset loader and
 * client null. Most actions are empty, but BrowseLoadGame, LoadGame and LoadCloudGame fail an
 * IxretecAssert. The two achievement queries call onDone at once, while the save, delete and
 * away-message methods never call it. Its only state is a logger created on first request.
 */
using Ixretec.SystemCore;
using WelmeZa.GameCore;
using UnityEngine;

namespace WelmeZa.ClientCore
{
	public class NullApplication : IApplication
	{
		private ILogger logger;

		/// <summary>
		/// Returns true, unlike the other flags here.
		/// </summary>
		public bool IsInternalBuild
		{
			get { return true; }
		}

		public bool IsMessageHandlingInProcess
		{
			get { return false; }
		}

		public bool IsNetworkGame
		{
			get { return false; }
		}

		public bool HasLocalServer
		{
			get { return false; }
		}

		public bool HasHostAccess
		{
			get { return false; }
		}

		public bool IsEnabledCloudPlay
		{
			get { return false; }
		}

		/// <summary>
		/// The setter discards the value, so reads always give false.
		/// </summary>
		public bool DebugMenuVisible
		{
			get { return false; }
			set { }
		}

		public string UserDataFolder
		{
			get { return ""; }
		}

		public string SavesFolder
		{
			get { return ""; }
		}

		public string MPSavesFolder
		{
			get { return ""; }
		}
		public string QuickSavesFolder
		{
			get { return ""; }
		}

		public string AutoSavesFolder
		{
			get { return ""; }
		}

		public string CompletedSavesFolder
		{
			get { return ""; }
		}

		public string MPQuickSavesFolder
		{
			get { return ""; }
		}

		public string MPAutoSavesFolder
		{
			get { return ""; }
		}

		public string OnlineID
		{
			get { return ""; }
		}
		public string DefaultPlayerName
		{
			get { return ""; }
			// The setter discards the value; reads always give "".
			set { }
		}

		public bool GetSavedPlayerOption(GameCore.PlayerOptionType playerOption, GameCore.Infos infos)
		{
			return false;
		}

		public bool HasCompletedGame(string gameId, int playerId)
		{
			return false;
		}

		public void UpdateCompletedGame(Game game, string onlineId, int playerId, string zPath) { }

		public bool SetLocalPlayerCompletedScenario(string scenario)
		{
			return false;
		}

		public bool SetLocalPlayerAchievement(string achievement)
		{
			return false;
		}

		/// <summary>
		/// onDone runs immediately, on the caller's thread, with false.
		/// </summary>
		public void IsPlayerAchievement(string playerId, string achievement, System.Action<bool> onDone)
		{
			onDone(false);
		}

		public void GetPlayerAchievements(string playerId, System.Action<System.Collections.Generic.List<string>> onDone)
		{
			// Passes null rather than an empty list, so callers must handle null.
			onDone(null);
		}

		public bool SetDiscordPresence(string newDetails, string newState, int numPlayers)
		{
			return false;
		}

		/// <summary>
		/// These three count as errors under IxretecAssert, while LoadLastGame below silently does
		/// nothing.
		/// </summary>
		public void BrowseLoadGame(bool multiplayer) { IxretecAssert.Assert(false); }
		public void LoadGame(string path, GameModeType gameMode) { IxretecAssert.Assert(false); }
		public void LoadCloudGame(string gameId) { IxretecAssert.Assert(false); }
		public void LoadLastGame() { }

		/// <summary>
		/// onDone is never invoked here or in the next three methods, so a caller waiting on it
		/// never continues.
		/// </summary>
		public void SaveGame(SaveParameters saveParams, Game game, System.Action<bool> onDone) { }
		public void SaveCloudGame(Game game, PlayerType player, System.Action<bool> onDone) { }
		public void DeleteCloudGame(Game game, PlayerType player, System.Action<bool> onDone) { }
		public void SetCloudGameAwayMessage(Game game, PlayerType player, string awayMessage, System.Action<bool> onDone) { }
		public void UpdateNetworkGameActivePlayer(Game game, PlayerType player, bool active) { }

		public void AddDebugMessage(string message, float duration, UnityEngine.Color color) { }
		public LanguageType GetLanguage() { return LanguageType.ENGLISH; }
		public void ExitApplication() { }
		public void ExitToMenu() { }
		public void CreateSimplePopup(string text) { }
		public void RestartGame(bool randomSeed) { }
		public void OnModChanged() { }

		public void Post(string url, string json) { }
		public IAssetLoader GetAssetLoader() { return null; }
		/// <summary>
		/// Creates one NullLogger on first call and returns that same instance afterwards.
		/// </summary>
		public ILogger GetLogger() { return logger ?? (logger = new NullLogger()); }
		public IClientNetwork GetClient() { return null; }

		/// <summary>
		/// Returns true, so every content ownership check passes.
		/// </summary>
		public bool CheckContentOwnership(GameContentType eContent)
		{
			return true;
		}
	}
}
