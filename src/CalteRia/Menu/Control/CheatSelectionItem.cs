/*
 * A cheat entry in the cheat menu that holds a current option index and sends a CHEAT message
 * whenever that index is applied. Left and right presses and the keyboard shortcut step the index
 * with wraparound and then call DoAction, while Select fires only items that have no options.
 * Every DoAction sets a flag that JustActivated reads once and clears, so a caller polling it sees
 * each activation a single time. The label that Render draws is built once in the constructor from
 * the name and the shortcut keys.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Input;
using CalteRia.Messaging;

namespace CalteRia.Menu.Control
{
    public class CheatSelectionItem : SelectionItem
    {
        /// <summary>
        /// Two-entry option set for toggles: index 0 reads OFF and index 1 reads ON, which Active
        /// treats as on.
        /// </summary>
        public static readonly string[] OFF_ON = { "OFF", "ON" };

        string _internalName = "";
        string _name = "";
        string[] _options;
        Keys[] _shortcut;

        /// <summary>
        /// Set by every DoAction and cleared by the first read of JustActivated.
        /// </summary>
        bool _justActivated;

        
        /// <summary>
        /// Index into _options; it stays 0 for items with no options, which then send 0 with every
        /// action.
        /// </summary>
        int _val = 0;
        int _id = 0;
        /// <summary>
        /// Passed unchanged as the last argument of SendMessage in DoAction.
        /// </summary>
        bool _networkSend = false;
        /// <summary>
        /// Label text cached at construction so Render builds no strings each frame.
        /// </summary>
        string _nameAndShortcut = "";

        public CheatSelectionItem (int id, string internalName, string name,  string[] options, Keys[] shortcut, bool networkSent)
        {
            _id = id;
            _internalName = internalName;
            _name = name;
            _options = options;
            _shortcut = shortcut;
            _networkSend = networkSent;
            _nameAndShortcut = name;
            // Appends the shortcut keys after the name, e.g. a name of Fly with shortcut
            // LeftControl, D1 gives "Fly (Ctrl+1)"; a null shortcut leaves just the name.
            if (shortcut != null)
            {
                _nameAndShortcut += " (";
                for (int a = 0; a < shortcut.Length; a++)
                {
                    _nameAndShortcut += GetPrettyName(shortcut[a]);
                    if (a < shortcut.Length - 1)
                    {
                        _nameAndShortcut += "+";
                    }
                }
                _nameAndShortcut += ")";
            }
        }

        public int Id => _id;
        public string InternalName => _internalName;
        public string Name => _name;
        public string[] Options => _options;
        /// <summary>
        /// Read-and-clear: returns whether DoAction ran since the last read, so a second read in
        /// the same frame returns false.
        /// </summary>
        public bool JustActivated
        {
            get
            {
                bool j = _justActivated;
                _justActivated = false;
                return j;
            }
        }

        public int Value
        {
            get
            {
                return _val;
            }
            // Assigning the current value does nothing; any change sends the cheat message at
            // once, with no range check against _options.
            set
            {
                if (_val != value)
                {
                    _val = value;
                    DoAction();
                }
            }
        }

        public bool Active
        {
            get
            {
                // Items with no options or a single option are never reported active; otherwise
                // any index other than 0 counts as on.
                if (_options == null || _options.Length < 2)
                {
                    return false;
                }
                return (_val != 0);
            }
        }

        public string ActivationMessage
        {
            get
            {
                // Name followed by the label of the current option, or by a trailing space alone
                // when there are no options.
                return  _name + " " + (_options != null ? _options[_val] : "");
            }
        }

        /// <summary>
        /// Maps left and right modifiers to one word and the top-row digit keys to their digit;
        /// every other key uses its enum name.
        /// </summary>
        private string GetPrettyName (Keys key)
        {
            switch (key)
            {
                case Keys.LeftControl:
                case Keys.RightControl:
                    return "Ctrl";
                case Keys.RightShift:
                case Keys.LeftShift:
                    return "Shift";
                case Keys.LeftAlt:
                case Keys.RightAlt:
                    return "Alt";
                case Keys.D0:
                    return "0";
                case Keys.D1:
                    return "1";
                case Keys.D2:
                    return "2";
                case Keys.D3:
                    return "3";
                case Keys.D4:
                    return "4";
                case Keys.D5:
                    return "5";
                case Keys.D6:
                    return "6";
                case Keys.D7:
                    return "7";
                case Keys.D8:
                    return "8";
                case Keys.D9:
                    return "9";
                default:
                    return key.ToString();
            }
        }

        public override void Tick (bool selected, bool hovered, float deltaTime)
        {
            base.Tick(selected, hovered, deltaTime);
            // The shortcut cycles forward like PressedRight, but unlike the arrow keys it also
            // fires option-less items, which send value 0.
            if (ShortcutPressed())
            {
                if (_options != null)
                {
                    _val++;
                    if (_val >= _options.Length)
                    {
                        _val = 0;
                    }
                }
                DoAction();
            }
        }

        public void DoAction ()
        {
            MessageSystem.Singleton.SendMessage(null, (int) EngineMessage.CHEAT, new CheatMessageExtraInfo(_id, _val), _networkSend);
            _justActivated = true;
        }

        private bool IsShiftKeyPressed()
        {
            return InputManagerBase.Singleton.IsKeyPressed(Keys.LeftShift) || InputManagerBase.Singleton.IsKeyPressed(Keys.RightShift);
        }

        private bool IsControlKeyPressed()
        {
            return InputManagerBase.Singleton.IsKeyPressed(Keys.LeftControl) || InputManagerBase.Singleton.IsKeyPressed(Keys.RightControl);
        }

        private bool IsAltKeyPressed()
        {
            return InputManagerBase.Singleton.IsKeyPressed(Keys.LeftAlt) || InputManagerBase.Singleton.IsKeyPressed(Keys.RightAlt);
        }

        /// <summary>
        /// Checks the shortcut as a chord: every key before the last must be held, and the last
        /// must go down this frame, so holding the chord fires once. A null shortcut never matches.
        /// </summary>
        private bool ShortcutPressed()
        {
            bool shifted = false;
            bool controlled = false;
            bool alted = false;
            if (_shortcut != null)
            {
                for (int a = 0; a < _shortcut.Length; a++)
                {
                    // On the last key, a held Shift, Ctrl or Alt that did not appear earlier in
                    // the shortcut rejects the match, so Ctrl+Shift+1 does not trigger a Ctrl+1
                    // cheat. Only the left variants are tracked, as the shortcut lists them.
                    if (a == _shortcut.Length - 1 && (!shifted && IsShiftKeyPressed() || !controlled && IsControlKeyPressed() || !alted && IsAltKeyPressed()))
                    {
                        return false;
                    }
                    if ((a == _shortcut.Length - 1 && !InputManagerBase.Singleton.IsKeyJustPressed(_shortcut[a])) || (a < _shortcut.Length - 1 && !InputManagerBase.Singleton.IsKeyPressed(_shortcut[a])))
                    {
                        // A failed check on LeftControl, LeftShift or LeftAlt is forgiven when the
                        // matching right-hand key is held, so either side of the keyboard works.
                        if (_shortcut[a] != Keys.LeftControl || (_shortcut[a] == Keys.LeftControl && !InputManagerBase.Singleton.IsKeyPressed(Keys.RightControl)))
                        {
                            if (_shortcut[a] != Keys.LeftShift || (_shortcut[a] == Keys.LeftShift && !InputManagerBase.Singleton.IsKeyPressed(Keys.RightShift)))
                            {
                                if (_shortcut[a] != Keys.LeftAlt || (_shortcut[a] == Keys.LeftAlt && !InputManagerBase.Singleton.IsKeyPressed(Keys.RightAlt)))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    // Records modifiers already used by the shortcut so the last-key check above
                    // does not count them as extra.
                    shifted = shifted || _shortcut[a] == Keys.LeftShift;
                    controlled = controlled || _shortcut[a] == Keys.LeftControl;
                    alted = alted || _shortcut[a] == Keys.LeftAlt;
                }
                return true;
            }
            return false;
        }

        public override void PressedLeft()
        {
            base.PressedLeft();
            if (_options != null)
            {
                // Steps back with wraparound: from 0 it goes to the last option, e.g. 0 becomes 1
                // for OFF_ON.
                _val--;
                if (_val < 0)
                {
                    _val = _options.Length - 1;
                }
                DoAction();
            }
        }

        public override void PressedRight()
        {
            base.PressedRight();
            if (_options != null)
            {
                // Steps forward and wraps back to 0 after the last option.
                _val++;
                if (_val >= _options.Length)
                {
                    _val = 0;
                }
                DoAction();
            }
        }

        public override void Select()
        {
            base.Select();
            // Selecting triggers only option-less items; items with options change through left,
            // right or the shortcut instead.
            if (_options == null)
            {
                DoAction();
            }
        }

        public override void Render(Vector2 pos, bool selected, Renderer.Alignment alignment, float renderPriority)
        {
            base.Render(pos, selected, alignment, renderPriority);
            Renderer renderer = Renderer.Singleton;
            // Selected rows use a highlight color and move 4 pixels left.
            Color c = selected ? new Color(216, 109, 125) : new Color(206, 203, 191);
            Vector2 posi = selected ? pos - (Vector2.UnitX * 4) : pos;
            // Each text is drawn twice: a black copy one pixel lower as a shadow, then the colored
            // copy on top.
            renderer.DrawTextAligned(CheatManager.Singleton.CheatMenuMainFont, Position2D + posi + Vector2.UnitY, _nameAndShortcut, Color.Black, Color.Transparent, Renderer.Alignment.Left, 1f, renderPriority, false, int.MaxValue);
            renderer.DrawTextAligned(CheatManager.Singleton.CheatMenuMainFont, Position2D + posi, _nameAndShortcut, c, Color.Transparent, Renderer.Alignment.Left, 1f, renderPriority, false, int.MaxValue);

            if (_options != null)
            {
                // A non-zero value on an unselected row is tinted gold so enabled cheats stand
                // out; otherwise it takes the row color. The value is right-aligned 36 pixels in
                // from the game resolution width and is not moved by the selection offset.
                Color v = (_val == 0 | selected) ? c : new Color(240, 209, 136);
                renderer.DrawTextAligned(CheatManager.Singleton.CheatMenuMainFont, Position2D + pos +
                    new Vector2(EngineSettings.Singleton.GameResolution.X - 36, 1), _options[_val], Color.Black, Color.Transparent, Renderer.Alignment.Right, 1f, renderPriority, false, int.MaxValue);
                renderer.DrawTextAligned(CheatManager.Singleton.CheatMenuMainFont, Position2D + pos +
                    new Vector2(EngineSettings.Singleton.GameResolution.X - 36, 0), _options[_val], v, Color.Transparent, Renderer.Alignment.Right, 1f, renderPriority, false, int.MaxValue);
            }
        }
    }
}
