using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Input;
using CalteRia.Scene;
using CalteRia.Stages;
using Xunit;
using Assert = Xunit.Assert;

namespace CalteRia.Tests
{
    /// <summary>Contexts as the program switches, ticks and draws them: the stage, and what goes over it.</summary>
    [Collection("Device")]
    public class ContextTests
    {
        /// <summary>Frames of the program: a tick, the graphics work that the loader queued, a draw.</summary>
        internal static void Frames(int count, bool active = true)
        {
            for (int i = 0; i < count; i++)
            {
                CalteRiaGame.TickEngine(1f / 60, active);
                DeviceTests.RunQueuedGraphicsWork();
                CalteRiaGame.DrawEngine();
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Frames until the context manager has loaded its context and faded it in: two frames in a
        /// row that are not loading, as the load ends on the tick after its thread does.
        /// </summary>
        internal static Context.Context Settle()
        {
            for (int i = 0, settled = 0; i < 600 && settled < 2; i++)
            {
                Frames(1);
                settled = ContextManager.Singleton.Loading || !ContextManager.Singleton.Ready ? 0 : settled + 1;
            }
            Assert.False(ContextManager.Singleton.Loading);
            return ContextManager.Singleton.CurrentContext;
        }

        /// <summary>The first stage, played as the program starts it.</summary>
        internal static Stage PlayFirstStage()
        {
            MenuTests.Setup();
            StageList.Singleton.SwitchToStage(StageList.Singleton.GetStageDataByIndex(0), true);
            return Assert.IsType<Stage>(Settle());
        }

        [Fact]
        public void FadingSwitch_AddsItsContextOnTheStage_AndThePopReturnsToTheStage()
        {
            Stage stage = PlayFirstStage();

            // Added on top with a fade, as a recording's level is played: the stage stays beneath.
            ContextManager.Singleton.SwitchToContext(StageList.Singleton.GetStageDataByIndex(0).CurrentLevelPath, 0.25f, Color.Red, true);
            Scene2d added = Assert.IsType<Scene2d>(Settle());
            Assert.Same(added, Scene2d.Active);

            // Popped with a fade, the stage is current again, its level active and drawn.
            ContextManager.Singleton.PopContext(0.25f, Color.Black);
            Assert.Same(stage, Settle());
            Assert.Same(stage.Level, Scene2d.Active);
            Frames(3);
        }

        [Fact]
        public void Stage_HandsItsLevelTheFocusLost_AndItsMusic()
        {
            Stage stage = PlayFirstStage();
            var audio = (AudioManager)AudioManagerBase.Singleton;
            SoundEventInstance music = audio.FMODMusicEvents.Single(e => e.Name == Scene2d.LEVEL_MUSIC_EVENT_PATH + stage.Level.Music);
            Assert.True(music.IsPlaying);

            // The game window loses focus: the level pauses.
            Frames(1, active: false);
            Assert.True(stage.Level.Paused);

            // The stage ends: its level's music stops.
            ContextManager.Singleton.SwitchToContext(typeof(Context.Context).FullName);
            Settle();
            Frames(2);
            Assert.False(music.IsPlaying);
        }

        /// <summary>A frame of the program with these keys held on the keyboard (as the window's keyboard reports them); the keys the engine then reads.</summary>
        static Keys[] Held(params Keys[] keys)
        {
            var live = (List<Keys>)typeof(Keyboard).GetField("_keys", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            live.Clear();
            live.AddRange(keys);
            Frames(1);
            live.Clear();
            return Keys.GetValues<Keys>().Where(k => k != Keys.F7 && k != Keys.F8 && InputManager.Singleton.IsKeyPressed(k)).ToArray();
        }

        /// <summary>Frames with no key held while the recorder plays: the keys read in each (the frame that ends the playback reads none).</summary>
        static List<Keys[]> PlayedBack()
        {
            var played = new List<Keys[]>();
            for (Keys[] keys = Held(); GameRecorder.Singleton.IsPlaying && played.Count < 600; keys = Held())
                played.Add(keys);
            return played;
        }

        [Fact]
        public void Recorder_RecordsOnF7_PlaysBackOnF8_AndFromItsSavedFile()
        {
            PlayFirstStage();
            var recorder = GameRecorder.Singleton;
            var recorded = new List<Keys[]> { Held(Keys.F7) };
            Assert.True(recorder.IsRecording);
            foreach (Keys[] keys in Enumerable.Repeat(new[] { Keys.Right }, 10).Concat(Enumerable.Repeat(new[] { Keys.Right, Keys.Up }, 5)).Append(new Keys[0]))
                recorded.Add(Held(keys));
            Held(Keys.F7);
            Assert.True(recorder.IsIdle);

            Held();
            var played = new List<Keys[]> { Held(Keys.F8) };
            Assert.True(recorder.IsPlaying);
            played.AddRange(PlayedBack());
            Assert.Equal(recorded, played);

            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "calteria-recordings-" + System.Guid.NewGuid().ToString("N"));
            recorder.Recording.Save(folder);
            GameRecording loaded = GameRecording.Load(Assert.Single(System.IO.Directory.GetFiles(folder, "*.rec")));
            Assert.IsType<GamePlayerSave>(loaded.SaveGame);
            recorder.StartPlayback(loaded);
            Assert.Equal(recorded, PlayedBack());
        }

        /// <summary>The pixels of the program's window as the last frame drew them.</summary>
        static Color[] Screen()
        {
            var device = CalteRia.Graphics.Renderer.Singleton.GraphicsDevice;
            var pixels = new Color[device.PresentationParameters.BackBufferWidth * device.PresentationParameters.BackBufferHeight];
            device.GetBackBufferData(pixels);
            return pixels;
        }

        [Fact]
        public void F4_DrawsTheNetworkOverlay_OverTheStage()
        {
            PlayFirstStage();
            Held();
            Color[] stage = Screen();
            Held();
            Assert.Equal(stage, Screen());
            Held(Keys.F4);
            Color[] overlay = Screen();
            Held();
            Held(Keys.F4);
            Assert.NotEqual(stage, overlay);
        }

        [Fact]
        public void ImmediateStop_StopsASoundAtOnce_AndAFadingOneFadesOut()
        {
            MenuTests.Setup();
            var audio = (AudioManager)AudioManagerBase.Singleton;
            int confirm = CalteRia.Data.MenuSettings.Singleton.MenuConfirmSound.GetIndex();
            SoundEventInstance sound = audio.FMODSFXEvents[confirm];

            audio.PlaySound(confirm);
            audio.StopSound(confirm, true);
            Assert.False(sound.IsPlaying || sound.IsStopping);

            audio.PlaySound(confirm);
            audio.StopSound(confirm, false);
            Assert.True(sound.IsStopping);
        }
    }
}
