using UnityEngine;

namespace Ixretec.SystemCore.Audio
{
    public interface ILowLevelAudioProvider
    {
        ILowLevelSoundInstance CreateEmptySoundInstance();
    }

    /// <summary>
    /// Lifecycle: set AssetName and PlayImmediately, optionally set position, then Init; Play is
    /// only valid after Init succeeds.
    /// </summary>
    public interface ILowLevelSoundInstance
    {
        #region Core Provider Methods
        bool Init();
        void Play();
        /// <summary>
        /// A fade time of 0 stops the sound at once.
        /// </summary>
        void Stop(float fadeTime = 0);

        /// <summary>
        /// Polls the sound instance to determine if it has finished playing
        /// </summary>
        bool IsFinishedPlaying();
        #endregion

        #region Position Control
        void InitPositionFrom(GameObject gameObject);
        void InitPositionFrom(Vector3 position);
        #endregion

        #region Pause Control
        void TogglePause();
        void Pause();
        void UnPause();
        #endregion

        #region Properties
        GameObject GameObject { get; }

        /// <summary>
        /// If true this means the audio will play immediately if Init is called, otherwise you must call Play after Init to 
        /// start audio
        /// </summary>
        bool PlayImmediately { get; set; }

        /// <summary>
        /// The name of the audio asset that this sound instance tries to play, MAY NOT BE VALID TO SET, you 
        /// may need to re-initialize
        /// </summary>
        string AssetName { get; set; }

        /// <summary>
        /// True if this instance is playing sound, false otherwise
        /// </summary>
        bool IsPlaying { get; }

        /// <summary>
        /// True if this instance is fading out, false otherwise
        /// </summary>
        bool IsFadingOut { get; }

        /// <summary>
        /// True if the sound instance is initialized, false otherwise. 
        /// In uninitialized state you cannot currently call Play on the instance, call Init first
        /// </summary>
        bool Initialized { get; }
        #endregion
    }
}
