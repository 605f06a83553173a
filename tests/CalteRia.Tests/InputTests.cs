/*
 * Tests input through the shared engine's InputManagerBase. Frame simulates one game frame: it
 * ticks the manager, then applies a recorded keyboard frame, as playback does. Actions registers a
 * one-action set named "Menu"; InputActionID then finds "MenuAccept" by name without being given
 * the manager. The tests cover press and release edges, remapping with save and load, and
 * recording frames then playing them back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using CalteRia.Context;
using CalteRia.Input;
using Xunit;
using Assert = Xunit.Assert;

namespace CalteRia.Tests
{
    [Collection("Device")]
    public class InputTests
    {
        /// <summary>
        /// An empty key list passed as the third argument of ApplyInputFrame.
        /// </summary>
        static readonly List<Keys> None = new List<Keys>();

        internal static InputManagerBase Input()
        {
            // Starting the engine through DeviceTests is what creates InputManagerBase.Singleton.
            DeviceTests.EnsureDevice();
            return InputManagerBase.Singleton;
        }

        static KeyboardRecorder Keyboard(params Keys[] keys)
        {
            // A KeyboardRecorder filled from a KeyboardState with exactly these keys down.
            var recorder = new KeyboardRecorder();
            recorder.UpdateKeys(new KeyboardState(keys));
            return recorder;
        }

        /// <summary>One frame of the game with these keys down (read from a recorded frame, as playback does).</summary>
        internal static void Frame(InputManagerBase input, params Keys[] keys)
        {
            // The tick comes before the keys are applied, so states read after Frame belong to
            // this frame's keys.
            input.Tick(1f / 60);
            input.ApplyInputFrame(Keyboard(keys), keys.ToList(), None, new GamePadRecorder());
        }

        static InputActionManager Actions(Keys key)
        {
            var manager = new InputActionManager();
            // The action's only input is a keyboard source whose id is the key's enum value.
            var accept = new InputAction { Name = "MenuAccept", Inputs = { new InputData { Source = InputSource.Keyboard, InputID = (int)key } } };
            manager.ActionSets.Add(new InputActionSet { Name = "Menu", Actions = { accept } });
            return manager;
        }

        [Fact]
        public void HeldKey_IsJustPressedOnce_ThenPressed_ThenJustReleased()
        {
            InputManagerBase input = Input();
            // The returned manager is not kept, yet the InputActionID below finds "MenuAccept", so
            // the lookup reaches the manager made here.
            Actions(Keys.Enter);
            var accept = new InputActionID("MenuAccept");

            // An empty frame first makes the Enter frame that follows a fresh press.
            Frame(input);
            Frame(input, Keys.Enter);
            Assert.True(accept.IsJustTriggered(SyrirenInputType.Keyboard));
            Assert.True(accept.IsTriggered(SyrirenInputType.Keyboard));
            Frame(input, Keys.Enter);
            Assert.False(accept.IsJustTriggered(SyrirenInputType.Keyboard));
            Assert.True(accept.IsTriggered(SyrirenInputType.Keyboard));
            Frame(input);
            Assert.True(accept.IsJustReleased(SyrirenInputType.Keyboard));
            Assert.True(accept.IsReleased(SyrirenInputType.Keyboard));

            Frame(input, Keys.Enter);
            // Reset clears the action while Enter is still held, and it stays untriggered through
            // another held frame and an explicit Tick. Only releasing Enter and pressing it again
            // gives a new just-triggered state.
            accept.Reset();
            Assert.False(accept.IsTriggered(SyrirenInputType.Keyboard));
            Frame(input, Keys.Enter);
            accept.Tick(SyrirenInputType.Keyboard, 0, 1f / 60);
            Assert.False(accept.IsTriggered(SyrirenInputType.Keyboard));
            Frame(input);
            accept.Tick(SyrirenInputType.Keyboard, 0, 1f / 60);
            Frame(input, Keys.Enter);
            Assert.True(accept.IsJustTriggered(SyrirenInputType.Keyboard));
            // Only keyboard input was applied, so Controller1 sees nothing.
            Assert.False(accept.IsTriggered(SyrirenInputType.Controller1));
        }

        [Fact]
        public void RemappedAction_FollowsItsNewKey_AndTheMappingSurvivesSaveAndLoad()
        {
            InputManagerBase input = Input();
            InputActionManager manager = Actions(Keys.Enter);
            var accept = new InputActionID("MenuAccept");
            // Rebinding the stored input id moves the action from Enter to Z.
            manager.GetActionSet("Menu").Actions[0].Inputs[0].InputID = (int)Keys.Z;

            Frame(input);
            Frame(input, Keys.Enter);
            Assert.False(accept.IsTriggered(SyrirenInputType.Keyboard));
            Frame(input, Keys.Z);
            Assert.True(accept.IsTriggered(SyrirenInputType.Keyboard));

            var saved = new MemoryStream();
            manager.WriteSave(new BinaryWriter(saved));
            InputActionManager fresh = Actions(Keys.Enter);
            saved.Position = 0;
            // The saved mapping is read onto a new manager that starts bound to Enter, with 1 as
            // the second argument. Z then triggers the action, so the binding came from the save.
            fresh.ReadSave(new BinaryReader(saved), 1);
            Frame(input);
            Frame(input, Keys.Z);
            Assert.True(accept.IsJustTriggered(SyrirenInputType.Keyboard));
        }

        [Fact]
        public void RecordedFrames_PlayBackTheSameKeys_FrameByFrame()
        {
            InputManagerBase input = Input();
            var recorded = new List<KeyboardRecorder>();
            var pad = new GamePadRecorder();
            foreach (Keys[] keys in new[] { new Keys[0], new[] { Keys.Left }, new[] { Keys.Left, Keys.Z }, new Keys[0] })
            {
                Frame(input, keys);
                var keyboard = new KeyboardRecorder();
                // FillInputFrame copies the keys the manager currently holds into a new recorder
                // for each frame.
                input.FillInputFrame(ref keyboard, ref pad);
                recorded.Add(keyboard);
            }

            foreach (KeyboardRecorder frame in recorded)
            {
                input.Tick(1f / 60);
                // Each recorded frame is replayed through the same path that Frame uses, and the
                // pressed state of Left and Z must match what was recorded.
                input.ApplyInputFrame(frame, frame.GetPressedKeys().ToList(), None, pad);
                foreach (Keys key in new[] { Keys.Left, Keys.Z })
                    Assert.Equal(frame.GetPressedKeys().Contains(key), input.IsKeyPressed(key));
            }
        }
    }
}
