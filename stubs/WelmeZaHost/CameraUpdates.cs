// Stand-in for the game host's camera updates: what reading game messages hands the client camera to play.
using Ixretec.UIInterfaces;
using UnityEngine;
using WelmeZa.ClientCore;

namespace WelmeZa.GameCore
{
	public interface ICameraUpdate
	{
	}

	/// <summary>
	/// Look at a position after a delay, with a sound.
	/// </summary>
	public class LookAtSoundUpdate : ICameraUpdate
	{
		public Vector3 mvPosition;
		public ISoundInstance mpSound;
		public ICamera mpCamera;
		public System.Action mpOnDone;
		public float mfDelay;
		public bool mbForce;

		public LookAtSoundUpdate(Vector3 vPosition, ISoundInstance pSound, ICamera pCamera, System.Action pOnDone, float fDelay, bool bForce)
		{
			mvPosition = vPosition;
			mpSound = pSound;
			mpCamera = pCamera;
			mpOnDone = pOnDone;
			mfDelay = fDelay;
			mbForce = bForce;
		}
	}
}
