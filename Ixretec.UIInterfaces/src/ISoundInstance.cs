/*
 * Declares the contract for a sound instance tied to a Unity GameObject or an optional position,
 * covering initialization, playback control, switch and RTPC parameter setting, and registration
 * of instance callbacks.
 */
using UnityEngine;

namespace Ixretec.UIInterfaces
{
    public delegate void SoundInstanceAction(ISoundInstance instance);

    public interface ISoundInstance
    {
        GameObject GameObject { get; set; }
        /// <summary>
        /// Nullable, so an instance can exist with no explicit position set.
        /// </summary>
        Vector3? Position { get; set; }
        bool PlayImmediately { get; set; }
        string EventName { get; set; }

        bool Init();
        bool IsPlaying();                  
        void Stop();
        void Play();
        void SetSwitch(string switchGroupName, string switchNewValue);
        void SetRTPC(string RTPCName, float value);
        void AddPrePlayAction(SoundInstanceAction newAction);
        void AddPostAction(SoundInstanceAction newAction);
        bool IsInitialized();
   }
}
