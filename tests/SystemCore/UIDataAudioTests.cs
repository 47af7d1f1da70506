/*
 * Tests for the UI widget-data types and the audio helper extensions. WidgetData is checked for
 * its comma-joined text form, round-trip parsing and out-of-range indexing, and as carried by
 * popup options, button data and a joining scope. FakeSound records the calls the helpers make,
 * and FakeProvider hands out fresh FakeSounds and keeps the last one. The audio tests check how
 * PlayAudio2D and PlayAudio3D set up an instance, and that switch and RTPC updates reach only
 * initialized instances, with a null instance ignored.
 */
using System.Collections.Generic;
using Ixretec.SystemCore.Audio;
using Ixretec.UIInterfaces;
using UnityEngine;
using Xunit;

namespace SystemCoreTests
{
    public class UIDataAudioTests
    {
        [Fact]
        public void WidgetDataRoundTripsThroughTextAndPopupOptionCopiesIt()
        {
            var data = new WidgetData("BUTTON", new List<string> { "3", "x" });
            // The text form is the type followed by each data item, comma-separated, and
            // FromString parses it back to an equal value.
            Assert.Equal("BUTTON,3,x", data.ToString());
            Assert.Equal(data, WidgetData.FromString(data.ToString()));
            // An index past the data gives an empty string.
            Assert.Equal("", data[5]);

            var option = new PopupOption("Found", data, optionID: 7);
            Assert.Equal(data, option.widgetData);
            // An option built without data still has non-null widget data. Clear on button data
            // returns the object with null data.
            Assert.False(new PopupOption("None").widgetData.IsNull());
            Assert.True(new UIButtonData("Label", data, false).Clear().Data.IsNull());
        }

        [Fact]
        public void WidgetDataScopeJoinsDataUpToFirstEmpty()
        {
            using (var scope = new WidgetDataScope("T", "a", "b", "", "d"))
                Assert.Equal("a,b", scope.DataList.ToString());
            Assert.NotEqual(new WidgetData("T", "1"), new WidgetData("T", "2"));
        }

        /// <summary>
        /// Init records whether the sound plays immediately and the z of its position, so the test
        /// can see what was set before Init.
        /// </summary>
        class FakeSound : ILowLevelSoundInstance, ISoundInstance
        {
            public List<string> calls = new List<string>();
            public bool Initialized { get; set; }
            public bool PlayImmediately { get; set; }
            public string AssetName { get; set; }
            public string EventName { get; set; }
            public Vector3? Position { get; set; }
            public GameObject GameObject { get; set; }
            /// <summary>
            /// Counts as playing only once Init has run with PlayImmediately set.
            /// </summary>
            public bool IsPlaying => Initialized && PlayImmediately;
            public bool IsFadingOut => false;
            public bool Init() { calls.Add("Init:" + PlayImmediately + ":" + Position?.z); Initialized = true; return true; }
            public void Play() { }
            public void Stop(float fadeTime = 0) { }
            public void Stop() { }
            public bool IsFinishedPlaying() => false;
            public void InitPositionFrom(GameObject gameObject) { calls.Add("Object"); }
            public void InitPositionFrom(Vector3 position) { Position = position; }
            public void TogglePause() { }
            public void Pause() { }
            public void UnPause() { }
            /// <summary>
            /// ISoundInstance wants IsPlaying as a method, while the low-level interface uses the
            /// property, so this explicit implementation forwards to it.
            /// </summary>
            bool ISoundInstance.IsPlaying() => IsPlaying;
            public bool IsInitialized() => Initialized;
            public void SetSwitch(string group, string value) { calls.Add(group + "=" + value); }
            public void SetRTPC(string name, float value) { calls.Add(name + "=" + value); }
            public void AddPrePlayAction(SoundInstanceAction action) { }
            public void AddPostAction(SoundInstanceAction action) { }
        }

        class FakeProvider : ILowLevelAudioProvider
        {
            public FakeSound last;
            /// <summary>
            /// Keeps the most recent instance so the test can inspect what the helpers built.
            /// </summary>
            public ILowLevelSoundInstance CreateEmptySoundInstance() { return last = new FakeSound(); }
        }

        [Fact]
        public void PlayAudioInitializesAPlayingInstanceAtItsPosition()
        {
            var provider = new FakeProvider();
            // The instance's position z of 3 and PlayImmediately are set before Init runs, which
            // the recorded "Init:True:3" shows.
            var sound = provider.PlayAudio3D("AUDIO_FOUND", new Vector3(1, 2, 3));
            Assert.Same(provider.last, sound);
            Assert.Equal("AUDIO_FOUND", sound.AssetName);
            Assert.True(sound.IsPlaying);
            Assert.Equal(new[] { "Init:True:3" }, provider.last.calls);
            // A 2D sound gets a new instance with no position, so nothing follows the last colon.
            provider.PlayAudio2D("AUDIO_CLICK");
            Assert.Equal(new[] { "Init:True:" }, provider.last.calls);
        }

        [Fact]
        public void SwitchAndRtpcReachOnlyInitializedInstances()
        {
            var sound = new FakeSound();
            ISoundInstance missing = null;
            // Before Init neither update reaches the instance. A null instance is skipped without
            // throwing.
            sound.UpdateSwitchIfInitialized("Season", "Winter");
            missing.UpdateRtpcIfInitialized("Volume", 1);
            Assert.Empty(sound.calls);
            sound.Initialized = true;
            sound.UpdateSwitchIfInitialized("Season", "Winter");
            sound.UpdateRtpcIfInitialized("Volume", 0.5f);
            Assert.Equal(new[] { "Season=Winter", "Volume=0.5" }, sound.calls);
        }
    }
}
