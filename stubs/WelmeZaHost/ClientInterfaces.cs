// Stand-in for the game host's client services handed to the core and UI: network, assets, camera, audio lookups.
using System.Collections.Generic;
using WelmeZa.GameCore;

namespace WelmeZa.ClientCore
{
	public interface IClientNetwork
	{
		PlayerType getActivePlayer();
		bool isReplayInProgress();
		void exitClient();
		void setActivePlayerEmail(string zEmail);
	}

	public interface IAssetLoader
	{
	}

	public interface ICamera
	{
	}

	public interface IGameStateConsumer
	{
		void OnGameStateChange(bool bUndo);
	}

	public interface IGameCoreAudioLookupService
	{
		IGameStateConsumer GameStateConsumer { get; }
		void PlayAudio(string zAudio);
		AudioType LookupAudioTypeFromName(string zName);
		InfoAudio LookupInfo(AudioType eAudio);
		IEnumerable<InfoAudio> GetAudioInfosWithTag(string zTag);
	}
}
