// Stand-in for the game host's audio service: looks sounds up in the audio data it is given and keeps what it is asked to play, plays nothing.
using System.Collections.Generic;
using WelmeZa.GameCore;

namespace WelmeZa.ClientCore
{
	public class HostAudio : IGameCoreAudioLookupService
	{
		/// <summary>
		/// The audio data, indexed by AudioType.
		/// </summary>
		public List<InfoAudio> maAudios = new List<InfoAudio>();
		public List<string> mazPlayed = new List<string>();

		public IGameStateConsumer GameStateConsumer { get; set; }

		public virtual void PlayAudio(string zAudio)
		{
			mazPlayed.Add(zAudio);
		}

		public virtual AudioType LookupAudioTypeFromName(string zName)
		{
			return (AudioType)maAudios.FindIndex(p => p.mzType == zName);
		}

		public virtual InfoAudio LookupInfo(AudioType eAudio)
		{
			return (eAudio == AudioType.NONE) ? null : maAudios[(int)eAudio];
		}

		public virtual IEnumerable<InfoAudio> GetAudioInfosWithTag(string zTag)
		{
			return maAudios.FindAll(p => p.mazTags.Contains(zTag));
		}
	}
}
