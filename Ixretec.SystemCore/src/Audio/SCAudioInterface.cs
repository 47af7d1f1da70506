/*
 * Declares the provider contracts for audio parameters, game states, switches and user options,
 * plus extension helpers over sound instances. The update helpers pass a switch or RTPC value on
 * only when the instance exists and reports itself initialized. The play helpers all follow one
 * order. The provider creates an empty instance, Create sets its asset name, a 3D helper sets its
 * position, PlayImmediately is set, and only then does Init run, so every setting is in place when
 * initialization reads it.
 */
using UnityEngine;
using Ixretec.UIInterfaces;

namespace Ixretec.SystemCore.Audio
{
    public interface IAudioRtpcProvider
    {
        void InitRtpc(string rtpcName, float value);
        void UpdateRtpc(string paramName, float fValue);
    }

    public interface IAudioGameStateProvider
    {
        void SetGameState(string stateName, string stateValue);
        void SetRtpc(string paramName, float fValue);
    }

    public interface IAudioSwitchProvider
    {
        void InitSwitch(string switchGroupName, string switchNewValue);
        void UpdateSwitch(string switchGroupName, string newValue);
    }

    public interface IAudioUserOptionsProvider
    {
        float GetMusicVolume();
        float GetSfxVolume();
        bool IsMute();
        void ToggleMute();
        bool ShouldContinueAudioWhenLostFocus();
    }

    public static class SoundInstanceExtensions
    {
        /// <summary>
        /// Null instances and uninitialized instances are both ignored silently.
        /// </summary>
        public static void UpdateSwitchIfInitialized(this ISoundInstance @this, string switchName, string switchValue)
        {
            // For a null instance the null-conditional gives null, and ?? false turns that into a
            // skipped update rather than an exception.
            if (@this?.IsInitialized() ?? false)
                @this.SetSwitch(switchName, switchValue);
        }

        /// <summary>
        /// Uses the same guard as the switch helper, so a null or uninitialized instance makes this
        /// call do nothing.
        /// </summary>
        public static void UpdateRtpcIfInitialized(this ISoundInstance @this, string rtpcName, float rtpcValue)
        {
            if (@this?.IsInitialized() ?? false)
                @this.SetRTPC(rtpcName, rtpcValue);
        }
    }

    public delegate void SoundInstanceEvent(ISoundInstance sender);

    public interface ISoundPlaybackEvents
    {
        event SoundInstanceEvent BeforePlayStarts;
        event SoundInstanceEvent AfterPlayStarts;
    }

    public static class AudioInterfaceExtensionMethods
    {
        /// <summary>
        /// Sets PlayImmediately before Init so that Init starts playback; callers get an already
        /// playing instance.
        /// </summary>
        public static ILowLevelSoundInstance PlayAudio2D(this ILowLevelAudioProvider @this, string zAsset)
        {
            var inst = Create(@this, zAsset);
            inst.PlayImmediately = true;
            inst.Init();
            return inst;
        }

        /// <summary>
        /// Position must be set before Init, because it is applied at initialization.
        /// </summary>
        public static ILowLevelSoundInstance PlayAudio3D(this ILowLevelAudioProvider @this, string zAsset, Vector3 position)
        {
            var inst = Create(@this, zAsset);
            inst.InitPositionFrom(position);
            inst.PlayImmediately = true;
            inst.Init();
            return inst;
        }

        /// <summary>
        /// Follows the same order as the Vector3 overload, but takes the position from the game
        /// object before Init.
        /// </summary>
        public static ILowLevelSoundInstance PlayAudio3D(this ILowLevelAudioProvider @this, string zAsset, GameObject gameObject)
        {
            var inst = Create(@this, zAsset);
            inst.InitPositionFrom(gameObject);
            inst.PlayImmediately = true;
            inst.Init();
            return inst;
        }

        /// <summary>
        /// Sets PlayImmediately to true by default; the public Play helpers set it again before
        /// Init.
        /// </summary>
        static ILowLevelSoundInstance Create(this ILowLevelAudioProvider @this, string zAsset)
        {
            // Create is private to this class, so every instance it builds leaves through one of
            // the play helpers, already initialized.
            ILowLevelSoundInstance inst = @this.CreateEmptySoundInstance();
            inst.AssetName = zAsset;
            inst.PlayImmediately = true;
            return inst;
        }
    }
}
