/*
 * Describes one input binding: a source (keyboard, mouse button, gamepad button or gamepad axis)
 * plus an integer ID, which is the value saved and compared. The editor-facing properties Key,
 * Axis, Button and MouseButton are kept in step with that ID. Setting them, or changing Source in
 * editor mode, recomputes the ID. While the action manager is serializing in editor mode, setting
 * Source or InputID works the other way and restores the editor field from the ID. Gamepad IDs are
 * SyrirenButton values translated through two static tables, while keyboard and mouse IDs are raw
 * enum values.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Xml.Serialization;

using Microsoft.Xna.Framework.Input;

using CalteRia;
using CalteRia.Context;
using CalteRia.Data;

namespace Syriren.System.Input
{
    [SyrirenSerializable]
    public class InputData
    {
        #region Button Enums

        /// <summary>
        /// None is -1 so the real groups are numbered from 0, and Count equals the number of
        /// groups. Browsable(false) hides Count from property grids.
        /// </summary>
        public enum ComboGroup
        {
            None = -1,
            ComboGroup1,
            ComboGroup2,
            ComboGroup3,
            ComboGroup4,
            [Browsable(false)]
            Count,
        }
        /// <summary>
        /// Count is not a real axis. The lookups return it for "no match", and it is the unset
        /// default of the joycon axis properties.
        /// </summary>
        public enum GamepadAxis
        {
            LeftTrigger,
            RightTrigger,
            LeftStickUp,
            LeftStickDown,
            LeftStickLeft,
            LeftStickRight,
            RightStickUp,
            RightStickDown,
            RightStickLeft,
            RightStickRight,
            [Browsable(false)]
            Count,
        }

        /// <summary>
        /// Count is the "no match" result of GetGamepadButtonFromSyrirenButton and the unset
        /// default of the joycon button properties. BigButton is hidden from property grids but
        /// still has a table entry.
        /// </summary>
        public enum GamepadButton
        {
            A, 
            B, 
            X, 
            Y, 
            Start, 
            Back,
            LeftShoulder,
            RightShoulder,
            LeftTrigger,
            RightTrigger,
            LeftStickClick,
            RightStickClick,
            [Browsable(false)]
            BigButton,
            DPadUp,
            DPadDown,
            DPadLeft,
            DPadRight,
            [Browsable(false)]
            Count
        }


        /// <summary>
        /// Each axis and each SyrirenButton appear once, so the lookups below map one-to-one in
        /// both directions. Lookups return the first match, so a duplicate entry would shadow later
        /// ones.
        /// </summary>
        private static readonly Tuple<GamepadAxis, SyrirenButton>[] GamepadAxisAndSyrirenButton = new[]
        {
            new Tuple<GamepadAxis, SyrirenButton>(GamepadAxis.LeftStickDown, SyrirenButton.LeftStickDown),
            new Tuple<GamepadAxis, SyrirenButton>(GamepadAxis.LeftStickLeft, SyrirenButton.LeftStickLeft),
            new Tuple<GamepadAxis, SyrirenButton>(GamepadAxis.LeftStickRight, SyrirenButton.LeftStickRight),
            new Tuple<GamepadAxis, SyrirenButton>(GamepadAxis.LeftStickUp, SyrirenButton.LeftStickUp),
            new Tuple<GamepadAxis, SyrirenButton>(GamepadAxis.LeftTrigger, SyrirenButton.LeftTrigger),

            new Tuple<GamepadAxis, SyrirenButton>(GamepadAxis.RightStickDown, SyrirenButton.RightStickDown),
            new Tuple<GamepadAxis, SyrirenButton>(GamepadAxis.RightStickLeft, SyrirenButton.RightStickLeft),
            new Tuple<GamepadAxis, SyrirenButton>(GamepadAxis.RightStickRight, SyrirenButton.RightStickRight),
            new Tuple<GamepadAxis, SyrirenButton>(GamepadAxis.RightStickUp, SyrirenButton.RightStickUp),
            new Tuple<GamepadAxis, SyrirenButton>(GamepadAxis.RightTrigger, SyrirenButton.RightTrigger),
        };

        /// <summary>
        /// LeftTrigger and RightTrigger map to the same SyrirenButton values as the trigger axes in
        /// the table above. A stored ID alone therefore cannot tell a trigger button from a trigger
        /// axis, and Source decides.
        /// </summary>
        private static readonly Tuple<GamepadButton, SyrirenButton>[] GamepadButtonsAndSyrirenButton = new[]
        {
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.A, SyrirenButton.A),
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.B, SyrirenButton.B),
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.Back, SyrirenButton.Back),
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.BigButton, SyrirenButton.BigButton),
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.DPadDown, SyrirenButton.DPadDown),
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.DPadLeft, SyrirenButton.DPadLeft),
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.DPadRight, SyrirenButton.DPadRight),
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.DPadUp, SyrirenButton.DPadUp),
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.LeftShoulder, SyrirenButton.LeftShoulder),
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.LeftTrigger, SyrirenButton.LeftTrigger),
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.LeftStickClick, SyrirenButton.LeftStickClick),
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.RightShoulder, SyrirenButton.RightShoulder),
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.RightTrigger, SyrirenButton.RightTrigger),
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.RightStickClick, SyrirenButton.RightStickClick),
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.Start, SyrirenButton.Start),
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.X, SyrirenButton.X),
            new Tuple<GamepadButton, SyrirenButton>(GamepadButton.Y, SyrirenButton.Y),
        };

        #endregion

        #region Attributes

        private Keys _key;
        private GamepadButton _button;
        private SyrirenMouseButton _mouseButton;
        /// <summary>
        /// -1 in _inputID means no ID has been assigned. The setters test for it before restoring
        /// editor values.
        /// </summary>
        private GamepadAxis _axis = GamepadAxis.LeftStickUp;
        private InputSource _source = InputSource.None;
        private int _inputID = -1;

        [Category("Data"), Description("If Source is GamepadAxis, this is the value [0.0 .. 1.0] of the deadzone, below which the axis will report 0.")]
        public float Deadzone { get; set; } = 0.3f;
        [Category("Data"), Description("If this belongs to a combo group, then all buttons in the same group must be pressed together.")]
        public ComboGroup ComboGroupIndex { get; set; } = ComboGroup.None;

        /// <summary>
        /// Count, the default, is the unset value for these four properties. Nothing in this class
        /// reads them.
        /// </summary>
        [Category("Switch"), Description("On the Switch only: if set, Source is set to GamepadButton and this becomes the default button for this action in Left Horizontal Solo Grip (single joycon mode)")]
        public GamepadButton DefaultButtonLeftJoycon { get; set; } = GamepadButton.Count;
        [Category("Switch"), Description("On the Switch only: if set, Source is set to GamepadButton and this becomes the default button for this action in Right Horizontal Solo Grip (single joycon mode)")]
        public GamepadButton DefaultButtonRightJoycon { get; set; } = GamepadButton.Count;
        [Category("Switch"), Description("On the Switch only: if set, Source is set to GamepadAxis and this becomes the default button for this action in Left Horizontal Solo Grip (single joycon mode)")]
        public GamepadAxis DefaultAxisLeftJoycon { get; set; } = GamepadAxis.Count;
        [Category("Switch"), Description("On the Switch only: if set, Source is set to GamepadAxis and this becomes the default button for this action in Right Horizontal Solo Grip (single joycon mode)")]
        public GamepadAxis DefaultAxisRightJoycon { get; set; } = GamepadAxis.Count;

        public InputData()
        {
        }

        /// <summary>
        /// The value is assigned first; only then, during editor-mode serialization, is the editor
        /// field rebuilt. Source and InputID each trigger that rebuild only once the other is
        /// present (Source not None here, ID not -1 there), so whichever is set last does the
        /// restore, whatever the order.
        /// </summary>
        [Browsable(false)]
        public int InputID
        {
            get { return _inputID; }
            set
            {
                _inputID = value;
                if (ContextManager.Singleton.EditorMode && InputActionManager.Singleton.Serializing)
                {
                    if (_source != InputSource.None)
                    {
                        this.ApplySourceAndInputIDToEditorValue();
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on a real change, so assigning the current source again leaves the ID
        /// untouched. Outside editor mode only the field changes. In editor mode outside
        /// serialization, the ID is recomputed from the matching editor field, and None or unlisted
        /// sources keep the old ID.
        /// </summary>
        [Category("Data"), Description("")]
        public InputSource Source
        {
            get { return _source; }
            set
            {
                if (_source != value)
                {
                    _source = value;
                    if (ContextManager.Singleton.EditorMode)
                    {
                        if (InputActionManager.Singleton.Serializing)
                        {
                            if (_inputID != -1)
                            {
                                this.ApplySourceAndInputIDToEditorValue();
                            }
                        }
                        else
                        {
                            switch (_source)
                            {
                                default:
                                    break;
                                case InputSource.GamepadAxis:
                                    // An axis with no table entry maps to SyrirenButton.Count, which
                                    // is then stored as the ID.
                                    _inputID = (int)GetSyrirenButtonFromGamepadAxis(_axis);
                                    break;
                                case InputSource.GamepadButton:
                                    _inputID = (int)GetSyrirenButtonFromGamepadButton(_button);
                                    break;
                                case InputSource.Keyboard:
                                    this.ApplyKeyboard();
                                    break;
                                case InputSource.MouseButton:
                                    this.ApplyMouseButton();
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read only by GetPreswappedInputID, which passes the ID through the input manager's swap
        /// setting.
        /// </summary>
        [Category("Switch"), Description("On the Switch only: if TRUE, using the A button as input will actually require the B button to be pressed, and vice-versa. Will also affect button rendering.")]
        public bool SwapAandB { get; set; }


        #region Input Specific to Source


        /// <summary>
        /// XmlIgnore leaves only the ID and Source to persist in XML, and Key is rebuilt from them.
        /// Setting Key while another source is active only stores it. It becomes the ID when Source
        /// later changes to Keyboard in editor mode.
        /// </summary>
        [XmlIgnore, Category("Input Specific to Source"), Description("If Source is Keyboard, this is the Key input.")]
        public Keys Key
        {
            get { return _key; }
            set
            {
                _key = value;
                if (this.Source == InputSource.Keyboard)
                {
                    this.ApplyKeyboard();
                }
            }
        }

        /// <summary>
        /// Unlike the Source setter, this updates the ID in any mode. For example, Axis =
        /// RightStickUp with Source GamepadAxis stores (int)SyrirenButton.RightStickUp.
        /// GamepadAxis.Count has no entry and stores SyrirenButton.Count.
        /// </summary>
        [XmlIgnore, Category("Input Specific to Source"), Description("If Source is GamepadButton, this is the Button input.")]
        public GamepadAxis Axis
        {
            get { return _axis; }
            set
            {
                _axis = value;
                if (this.Source == InputSource.GamepadAxis)
                {
                    _inputID = (int)GetSyrirenButtonFromGamepadAxis(_axis);
                }
            }
        }
        /// <summary>
        /// For example, Button = DPadUp with Source GamepadButton stores (int)SyrirenButton.DPadUp.
        /// With any other source, only the field changes.
        /// </summary>
        [XmlIgnore, Category("Input Specific to Source"), Description("If Source is GamepadButton, this is the Button input.")]
        public GamepadButton Button
        {
            get { return _button; }
            set
            {
                _button = value;
                if (this.Source == InputSource.GamepadButton)
                {
                    _inputID = (int)GetSyrirenButtonFromGamepadButton(_button);
                }
            }
        }

        /// <summary>
        /// Mouse IDs are the raw SyrirenMouseButton value, so they can share numbers with keyboard
        /// or gamepad IDs; Source tells them apart.
        /// </summary>
        [XmlIgnore, Category("Input Specific to Source"), Description("If Source is MouseButton, this is the Mouse Button input.")]
        public SyrirenMouseButton MouseButton
        {
            get { return _mouseButton; }
            set
            {
                _mouseButton = value;
                if (this.Source == InputSource.MouseButton)
                {
                    this.ApplyMouseButton();
                }
            }
        }
        #endregion

        /// <summary>
        /// Built from the editor fields, not from the ID, so it reflects the ID only after those
        /// fields were set or restored. For example, Source Keyboard with Key Space gives
        /// "Keyboard:Space", and Source None gives "None:?".
        /// </summary>
        [Browsable(false), XmlIgnore]
        public string Description
        {
            get
            {
                string description = string.Format("{0}:", this.Source);

                switch (this.Source)
                {
                    case InputSource.GamepadAxis:
                        description += _axis.ToString();
                        break;
                    case InputSource.GamepadButton:
                        description += _button.ToString();
                        break;
                    case InputSource.Keyboard:
                        description += _key.ToString();
                        break;
                    case InputSource.MouseButton:
                        description += _mouseButton.ToString();
                        break;
                    default:
                        description += "?";
                        break;
                }
                return description;
            }
        }

        /// <summary>
        /// Gives "InputData" with no source, or "InputData (GamepadButton)" once a source is set.
        /// </summary>
        public override string ToString()
        {
            return "InputData" + (this.Source == InputSource.None ? "" : string.Format(" ({0})", this.Source));
        }

        /// <summary>
        /// Casts the ID to SyrirenButton whatever the source. The swap is applied only when
        /// SwapAandB is set, and its result comes from the input manager for the given controller
        /// type.
        /// </summary>
        public int GetPreswappedInputID(SyrirenInputType controllerType)
        {
            SyrirenButton id = (SyrirenButton)this.InputID;
            if (this.SwapAandB)
            {
                id = InputManagerBase.Singleton.ApplySwapAcceptCancelSetting(controllerType, id);
            }
            return (int)id;
        }

        
        /// <summary>
        /// Inverse of the ID computation. Keyboard and mouse IDs are cast back directly. Gamepad
        /// IDs go through the tables, so an ID with no entry leaves the axis or button at Count.
        /// </summary>
        private void ApplySourceAndInputIDToEditorValue()
        {

            switch (_source)
            {
                default:
                    break;
                case InputSource.GamepadAxis:
                    _axis = GetGamepadAxisFromSyrirenButton((SyrirenButton)_inputID);
                    break;
                case InputSource.GamepadButton:
                    _button = GetGamepadButtonFromSyrirenButton((SyrirenButton)_inputID);
                    break;
                case InputSource.Keyboard:
                    _key = (Keys)_inputID;
                    break;
                case InputSource.MouseButton:
                    _mouseButton = (SyrirenMouseButton)_inputID;
                    break;
            }
        }

        /// <summary>
        /// The axis table is checked first, so SyrirenButton.LeftTrigger, present in both tables,
        /// reports GamepadAxis. Keyboard and MouseButton are never returned; anything outside both
        /// tables gives None.
        /// </summary>
        public static InputSource GetInputSourceFromSyrirenButton(SyrirenButton button)
        {
            if (GetGamepadAxisFromSyrirenButton(button) != GamepadAxis.Count)
            {
                return InputSource.GamepadAxis;
            }
            if (GetGamepadButtonFromSyrirenButton(button) != GamepadButton.Count)
            {
                return InputSource.GamepadButton;
            }
            return InputSource.None;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the mouse is accepted for keyboard input only when
        /// MenuAllowMouse is on. Any other input type must count as a controller and accepts only
        /// gamepad axis or gamepad button sources.
        /// </summary>
        public static bool IsInputSourceSupportedByInputType(InputSource inputSource, SyrirenInputType inputType)
        {
            if (inputType == SyrirenInputType.Keyboard)
            {
                return inputSource == InputSource.Keyboard || EngineSettings.Singleton.MenuAllowMouse && inputSource == InputSource.MouseButton;
            }
            else
            {
                return InputManagerBase.IsInputTypeController(inputType) && (inputSource == InputSource.GamepadAxis || inputSource == InputSource.GamepadButton);
            }
        }

        /// <summary>
        /// Linear scan of the axis table, returning GamepadAxis.Count when the button has no axis
        /// entry.
        /// </summary>
        public static GamepadAxis GetGamepadAxisFromSyrirenButton(SyrirenButton button)
        {
            foreach (Tuple<GamepadAxis, SyrirenButton> item in GamepadAxisAndSyrirenButton)
            {
                if (item.Item2 == button)
                {
                    return item.Item1;
                }
            }
            return GamepadAxis.Count;
        }
        /// <summary>
        /// Returns SyrirenButton.Count for an axis with no table entry, including GamepadAxis.Count
        /// itself.
        /// </summary>
        public static SyrirenButton GetSyrirenButtonFromGamepadAxis(GamepadAxis axis)
        {
            foreach (Tuple<GamepadAxis, SyrirenButton> item in GamepadAxisAndSyrirenButton)
            {
                if (item.Item1 == axis)
                {
                    return item.Item2;
                }
            }
            return SyrirenButton.Count;
        }
        /// <summary>
        /// Linear scan of the button table, returning GamepadButton.Count when the SyrirenButton
        /// has no button entry.
        /// </summary>
        public static GamepadButton GetGamepadButtonFromSyrirenButton(SyrirenButton button)
        {
            foreach (Tuple<GamepadButton, SyrirenButton> item in GamepadButtonsAndSyrirenButton)
            {
                if (item.Item2 == button)
                {
                    return item.Item1;
                }
            }
            return GamepadButton.Count;
        }
        /// <summary>
        /// Returns SyrirenButton.Count for a button with no table entry, including
        /// GamepadButton.Count.
        /// </summary>
        public static SyrirenButton GetSyrirenButtonFromGamepadButton(GamepadButton button)
        {
            foreach (Tuple<GamepadButton, SyrirenButton> item in GamepadButtonsAndSyrirenButton)
            {
                if (item.Item1 == button)
                {
                    return item.Item2;
                }
            }
            return SyrirenButton.Count;
        }

        /// <summary>
        /// The raw Keys value becomes the ID, and ApplySourceAndInputIDToEditorValue casts it
        /// straight back.
        /// </summary>
        private void ApplyKeyboard()
        {
            _inputID = (int)_key;
        }
        private void ApplyMouseButton()
        {
            _inputID = (int)_mouseButton;
        }

        /// <summary>
        /// Compares only source and ID. Combo group, deadzone and SwapAandB are ignored, so
        /// bindings that differ only in those count as matching.
        /// </summary>
        public bool Matches(InputData other)
        {
            return other != null && this.Source == other.Source && this.InputID == other.InputID;
        }


        /// <summary>
        /// Writes three Int32 values in a fixed order (ID, source, combo group), which ReadSave
        /// must read back in the same order. Deadzone, SwapAandB and the joycon defaults are not
        /// written.
        /// </summary>
        public void WriteSave(BinaryWriter writer)
        {
            writer.Write(_inputID);
            writer.Write((int)_source);
            writer.Write((int)this.ComboGroupIndex);
        }
        /// <summary>
        /// Assigns the backing fields directly, so no setter logic runs. Key, Button, Axis and
        /// MouseButton keep their previous values and may no longer agree with the loaded ID.
        /// </summary>
        public void ReadSave(BinaryReader reader, int version)
        {
            _inputID = reader.ReadInt32();
            _source = (InputSource)reader.ReadInt32();
            this.ComboGroupIndex = (ComboGroup)reader.ReadInt32();
        }


        /// <summary>
        /// Shallow memberwise copy of every field, including ID, source and editor values, made
        /// without running any setter.
        /// </summary>
        public InputData Clone()
        {
            return (InputData)this.MemberwiseClone();
        }

        #endregion
    }

}
