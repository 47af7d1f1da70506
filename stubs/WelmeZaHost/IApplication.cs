// Stand-in for the game host's application interface (saves, network, platform services); NullApplication in the core implements it.
using WelmeZa.GameCore;

namespace WelmeZa.ClientCore
{
	public interface IApplication
	{
		bool IsInternalBuild { get; }
		bool IsMessageHandlingInProcess { get; }
		bool IsNetworkGame { get; }
		bool HasLocalServer { get; }
		bool HasHostAccess { get; }
		bool IsEnabledCloudPlay { get; }
		bool DebugMenuVisible { get; set; }
		string UserDataFolder { get; }
		string SavesFolder { get; }
		string MPSavesFolder { get; }
		string QuickSavesFolder { get; }
		string AutoSavesFolder { get; }
		string CompletedSavesFolder { get; }
		string MPQuickSavesFolder { get; }
		string MPAutoSavesFolder { get; }
		string OnlineID { get; }
		string DefaultPlayerName { get; set; }
		bool GetSavedPlayerOption(GameCore.PlayerOptionType playerOption, GameCore.Infos infos);
		bool HasCompletedGame(string gameId, int playerId);
		void UpdateCompletedGame(Game game, string onlineId, int playerId, string zPath);
		bool SetLocalPlayerCompletedScenario(string scenario);
		bool SetLocalPlayerAchievement(string achievement);
		void IsPlayerAchievement(string playerId, string achievement, System.Action<bool> onDone);
		void GetPlayerAchievements(string playerId, System.Action<System.Collections.Generic.List<string>> onDone);
		bool SetDiscordPresence(string newDetails, string newState, int numPlayers);
		void BrowseLoadGame(bool multiplayer);
		void LoadGame(string path, GameModeType gameMode);
		void LoadCloudGame(string gameId);
		void LoadLastGame();
		void SaveGame(SaveParameters saveParams, Game game, System.Action<bool> onDone);
		void SaveCloudGame(Game game, PlayerType player, System.Action<bool> onDone = null);
		void DeleteCloudGame(Game game, PlayerType player, System.Action<bool> onDone);
		void SetCloudGameAwayMessage(Game game, PlayerType player, string awayMessage, System.Action<bool> onDone);
		void UpdateNetworkGameActivePlayer(Game game, PlayerType player, bool active);
		void AddDebugMessage(string message, float duration, UnityEngine.Color color);
		LanguageType GetLanguage();
		void ExitApplication();
		void ExitToMenu();
		void CreateSimplePopup(string text);
		void RestartGame(bool randomSeed);
		void OnModChanged();
		void Post(string url, string json);
		IAssetLoader GetAssetLoader();
		ILogger GetLogger();
		IClientNetwork GetClient();
		bool CheckContentOwnership(GameContentType eContent);
	}
}
