/*
 * Captures one frame of game pad or keyboard input into plain fields, then hands it back as the
 * XNA state types, so that recorded frames can be stored and replayed. GamePadRecorder packs every
 * pressed button into one Buttons flag set, and its properties rebuild sticks, triggers, buttons
 * and d-pad from those values on each read; KeyboardRecorder keeps the array of pressed keys.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CalteRia.Input
{
    /// <summary>One frame of a game pad's state, kept in plain values so that a recording can store it.</summary>
    [Serializable]
    public class GamePadRecorder
    {
        private float _leftX, _leftY, _rightX, _rightY, _leftTrigger, _rightTrigger;
        private Buttons _buttons;

        public void UpdateGamePad(GamePadState state)
        {
            _leftX = state.ThumbSticks.Left.X;
            _leftY = state.ThumbSticks.Left.Y;
            _rightX = state.ThumbSticks.Right.X;
            _rightY = state.ThumbSticks.Right.Y;
            _leftTrigger = state.Triggers.Left;
            _rightTrigger = state.Triggers.Right;
            // Cleared first so that buttons released since the last update do not stay set; each
            // pressed button of the enum is then ORed in.
            _buttons = 0;
            foreach (Buttons button in Enum.GetValues(typeof(Buttons)))
            {
                if (state.IsButtonDown(button))
                    _buttons |= button;
            }
        }

        public GamePadThumbSticks ThumbSticks => new GamePadThumbSticks(new Vector2(_leftX, _leftY), new Vector2(_rightX, _rightY));
        public GamePadTriggers Triggers => new GamePadTriggers(_leftTrigger, _rightTrigger);

        /// <summary>The face and shoulder buttons (the d-pad is in DPad).</summary>
        public GamePadButtons Buttons => new GamePadButtons(_buttons & ~(Microsoft.Xna.Framework.Input.Buttons.DPadUp | Microsoft.Xna.Framework.Input.Buttons.DPadDown | Microsoft.Xna.Framework.Input.Buttons.DPadLeft | Microsoft.Xna.Framework.Input.Buttons.DPadRight));

        /// <summary>
        /// The d-pad directions come from the same flag set that Buttons masks them out of, so each
        /// one appears in only one of the two.
        /// </summary>
        public GamePadDPad DPad => new GamePadDPad(
            Pressed(Microsoft.Xna.Framework.Input.Buttons.DPadUp), Pressed(Microsoft.Xna.Framework.Input.Buttons.DPadDown),
            Pressed(Microsoft.Xna.Framework.Input.Buttons.DPadLeft), Pressed(Microsoft.Xna.Framework.Input.Buttons.DPadRight));

        private ButtonState Pressed(Buttons button) => (_buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
    }

    /// <summary>One frame of the keyboard's pressed keys, kept so that a recording can store it.</summary>
    [Serializable]
    public class KeyboardRecorder
    {
        /// <summary>
        /// Starts as an empty array, so GetPressedKeys gives no null before the first update.
        /// </summary>
        private Keys[] _keys = new Keys[0];

        public void UpdateKeys(KeyboardState state)
        {
            _keys = state.GetPressedKeys();
        }

        public Keys[] GetPressedKeys()
        {
            // The stored array itself is returned, not a copy.
            return _keys;
        }
    }
}
