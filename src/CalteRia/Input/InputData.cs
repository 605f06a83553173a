/*
 * Describes one input binding as a source kind (keyboard key, mouse button, gamepad button or
 * gamepad axis) plus one integer ID, and it is the ID that gets compared, saved and
 * XML-serialized. The editor-facing Key, Button, Axis and MouseButton properties are XML-ignored.
 * Their setters, and the Source setter in editor mode, recompute the ID from them. While XML loads
 * in editor mode, the InputID and Source setters copy the ID back into them. Gamepad IDs pass
 * through two static tables that translate local gamepad enums to engine SyrirenButton codes,
 * while keyboard and mouse IDs are the raw enum values. Matches, the binary save pair and
 * GetPreswappedInputID read only the source and the ID.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework.Input;
using CalteRia.Attributes;
using CalteRia.Data;
using CalteRia.Context;
using System.Xml.Serialization;

namespace CalteRia.Input
{
    [SyrirenSerializable]
    public class InputData
    {
        /// <summary>
        /// Field initializers leave Source at None and InputID at -1, so a new instance holds no
        /// binding until a source and an input are chosen.
        /// </summary>
        public InputData()
        {
        }

        // xml serialization ONLY: how we handle InputID to support moving buttons between controllers.
        // this property is being serialized and saved in the map files.
        [Browsable(false)]
        public int InputID
        {
            get { return _inputID; }
            // The copy into editor values waits until Source is known. If InputID arrives while
            // Source is still None, nothing happens here and the Source setter does the copy
            // later, so either arrival order ends with matching editor values.
            set
            {
                _inputID = value;
                if (ContextManager.Singleton.EditorMode && InputActionManager.Singleton.Serializing)
                {
                    if (_source != InputSource.None)
                    {
                        ApplySourceAndInputIDToEditorValue();
                    }
                }
            }
        }

        [Category("Data")]
        [Description("If Source is GamepadAxis, this is the value [0.0 .. 1.0] of the deadzone, below which the axis will report 0.")]
        public float Deadzone { get; set; } = 0.3f;

        [Category("Data")]
        [Description("If this belongs to a combo group, then all buttons in the same group must be pressed together.")]
        public ComboGroup ComboGroupIndex { get; set; } = ComboGroup.None;

        [Category("Data")]
        [Description("")]
        public InputSource Source
        {
            get { return _source; }
            set
            {
                // Assigning the current source again does nothing, so it never recomputes the ID
                // from the editor values.
                if (_source != value)
                {
                    _source = value;
                    // Outside editor mode only the source changes, and InputID keeps whatever
                    // value it already had.
                    if (ContextManager.Singleton.EditorMode)
                    {
                        if (InputActionManager.Singleton.Serializing)
                        {
                            // While InputID still holds -1 it has not been read yet, and the
                            // InputID setter makes the copy when it arrives.
                            if (_inputID != -1)
                            {
                                // xml serialization ONLY: switch the editor values to the parsed data values, for backwards compatibility.
                                ApplySourceAndInputIDToEditorValue();
                            }
                        }
                        else // if not serializing, only need to synchronize the parsed values with the editor-only values as defined by the player.
                        {
                            // The two gamepad sources store the engine SyrirenButton code, not the
                            // gamepad enum value. Keyboard and mouse store their enum value
                            // unchanged, as in ApplyKeyboard and ApplyMouseButton. With
                            // InputSource.None, the input ID is left as it was.
                            switch (_source)
                            {
                                case InputSource.GamepadAxis:
                                    // An axis missing from the mapping table turns into
                                    // SyrirenButton.Count, which is stored as the ID.
                                    _inputID = (int)GetSyrirenButtonFromGamepadAxis(_axis);
                                    break;
                                case InputSource.GamepadButton:
                                    // For example, Button X stores the SyrirenButton.X code, found
                                    // by a linear search of the button table.
                                    _inputID = (int)GetSyrirenButtonFromGamepadButton(_button);
                                    break;
                                case InputSource.Keyboard:
                                    ApplyKeyboard();
                                    break;
                                case InputSource.MouseButton:
                                    ApplyMouseButton();
                                    break;
                            }
                        }
                    }
                }
            }
        }

        [Category("Data")]
        [Description("If Source is GamepadAxis, set if we should have a ratio instead of 0 or 1.")]
        public bool Smooth { get; set; } = false;

        [Category("Switch")]
        [Description("On the Switch only: if TRUE, using the A button as input will actually require the B button to be pressed, and vice-versa. Will also affect button rendering.")]
        public bool SwapAandB { get; set; } = false;

        [XmlIgnore]
        [Category("Input Specific to Source")]
        [Description("If Source is Keyboard, this is the Key input.")]
        public Keys Key
        {
            get { return _key; }
            set
            {
                _key = value;
                // For any other source the key is only kept. It becomes the ID later if the editor
                // switches Source to Keyboard, through the Source setter's ApplyKeyboard call.
                if (Source == InputSource.Keyboard)
                {
                    ApplyKeyboard();
                }
            }
        }

        [Category("Switch")]
        [Description("On the Switch only: if set, Source is set to GamepadButton and this becomes the default button for this action in Left Horizontal Solo Grip (single joycon mode)")]
        public GamepadButton DefaultButtonLeftJoycon { get; set; } = GamepadButton.Count;

        [Category("Switch")]
        [Description("On the Switch only: if set, Source is set to GamepadButton and this becomes the default button for this action in Right Horizontal Solo Grip (single joycon mode)")]
        public GamepadButton DefaultButtonRightJoycon { get; set; } = GamepadButton.Count;

        [Category("Switch")]
        [Description("On the Switch only: if set, Source is set to GamepadAxis and this becomes the default button for this action in Left Horizontal Solo Grip (single joycon mode)")]
        public GamepadAxis DefaultAxisLeftJoycon { get; set; } = GamepadAxis.Count;

        [Category("Switch")]
        [Description("On the Switch only: if set, Source is set to GamepadAxis and this becomes the default button for this action in Right Horizontal Solo Grip (single joycon mode)")]
        public GamepadAxis DefaultAxisRightJoycon { get; set; } = GamepadAxis.Count;

        [XmlIgnore]
        [Category("Input Specific to Source")]
        [Description("If Source is GamepadButton, this is the Button input.")]
        public GamepadAxis Axis
        {
            get { return _axis; }
            set
            {
                _axis = value;
                // As with Key, the axis is always kept, but the ID changes only when Source is
                // already GamepadAxis.
                if (Source == InputSource.GamepadAxis)
                {
                    _inputID = (int)GetSyrirenButtonFromGamepadAxis(_axis);
                }
            }
        }

        [XmlIgnore]
        [Category("Input Specific to Source")]
        [Description("If Source is GamepadButton, this is the Button input.")]
        public GamepadButton Button
        {
            get { return _button; }
            set
            {
                _button = value;
                // The ID changes only when Source is already GamepadButton; otherwise the button
                // waits for a later switch of Source.
                if (Source == InputSource.GamepadButton)
                {
                    _inputID = (int)GetSyrirenButtonFromGamepadButton(_button);
                }
            }
        }

        [XmlIgnore]
        [Category("Input Specific to Source")]
        [Description("If Source is MouseButton, this is the Mouse Button input.")]
        public SyrirenMouseButton MouseButton
        {
            get { return _mouseButton; }
            set
            {
                _mouseButton = value;
                // The ID follows the mouse button only while Source is MouseButton.
                if (Source == InputSource.MouseButton)
                {
                    ApplyMouseButton();
                }
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public string Description
        {
            get
            {
                // Produces text such as "GamepadButton:X" or "Keyboard:A", and "None:?" when there
                // is no source. The text comes from the editor fields rather than from InputID.
                string desc = string.Format("{0}:", Source);

                switch (Source)
                {
                    case InputSource.GamepadAxis:
                        desc += _axis.ToString();
                        break;
                    case InputSource.GamepadButton:
                        desc += _button.ToString();
                        break;
                    case InputSource.Keyboard:
                        desc += _key.ToString();
                        break;
                    case InputSource.MouseButton:
                        desc += _mouseButton.ToString();
                        break;
                    default:
                        desc += "?";
                        break;
                }
                return desc;
            }
        }

        public override string ToString()
        {
            // Gives plain "InputData" for Source None, otherwise for example "InputData
            // (Keyboard)".
            return "InputData" + (Source == InputSource.None ? "" : string.Format(" ({0})", Source));
        }

        /// <summary>
        /// With SwapAandB false this returns InputID unchanged. Otherwise the code goes through
        /// InputManagerBase's accept/cancel swap for the given controller type.
        /// </summary>
        public int GetPreswappedInputID(SyrirenInputType controllerType)
        {
            // InputID holds the unswapped SyrirenButton code. The A/B swap is applied on each read
            // for the given controller type and never stored.
            SyrirenButton toReturn = (SyrirenButton)InputID;

            if (SwapAandB)
            {
                toReturn = InputManagerBase.Singleton.ApplySwapAcceptCancelSetting(controllerType, toReturn);
            }

            return (int)toReturn;
        }

        // xml serialization ONLY: updates the editor values from the serialized source and input ID.
        // Effectively copies the serialized backing value to the "front-end" values when in editor mode, for backwards compatibility.
        private void ApplySourceAndInputIDToEditorValue()
        {
            // Reverses the setters' conversions. Gamepad IDs are looked up as SyrirenButton codes,
            // and a code missing from the tables yields that enum's Count member. Keyboard and
            // mouse IDs are cast straight back, and a None source changes nothing.
            switch (_source)
            {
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

        public static InputSource GetInputSourceFromSyrirenButton(SyrirenButton button)
        {
            // The axis table is checked first, so LeftTrigger and RightTrigger, which appear in
            // both tables, report GamepadAxis. Keyboard and MouseButton are never returned, since
            // only the gamepad tables are consulted.
            if (GetGamepadAxisFromSyrirenButton(button) != GamepadAxis.Count)
                return InputSource.GamepadAxis;
            else if (GetGamepadButtonFromSyrirenButton(button) != GamepadButton.Count)
                return InputSource.GamepadButton;
            else
                return InputSource.None;
        }

        public static bool IsInputSourceSupportedByInputType(InputSource inputSource, SyrirenInputType inputType)
        {
            // Keyboard input types accept keyboard bindings, and accept mouse buttons only while
            // EngineSettings allows the menu mouse. Any other type accepts the two gamepad sources
            // only if InputManagerBase treats it as a controller, and otherwise returns false.
            if (inputType == SyrirenInputType.Keyboard)
                return inputSource == InputSource.Keyboard || (EngineSettings.Singleton.MenuAllowMouse && inputSource == InputSource.MouseButton);
            else
                return InputManagerBase.IsInputTypeController(inputType) && (inputSource == InputSource.GamepadAxis || inputSource == InputSource.GamepadButton);
        }

        /// <summary>
        /// Maps gamepad axis directions to engine button codes. The order here only affects lookup
        /// order, not the enum values. An axis left out of this table converts to
        /// SyrirenButton.Count.
        /// </summary>
        private static readonly Tuple<GamepadAxis, SyrirenButton>[] GamepadAxisAndSyrirenButton = new Tuple<GamepadAxis, SyrirenButton>[] {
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

        public static GamepadAxis GetGamepadAxisFromSyrirenButton(SyrirenButton button)
        {
            // Linear search on the engine code where the first match wins. A code absent from the
            // table returns GamepadAxis.Count.
            foreach (Tuple<GamepadAxis, SyrirenButton> tuple in GamepadAxisAndSyrirenButton)
            {
                if (tuple.Item2 == button)
                    return tuple.Item1;
            }
            return GamepadAxis.Count;
        }

        /// <summary>
        /// Returns SyrirenButton.Count when the axis is not in the table, for example
        /// GamepadAxis.Count.
        /// </summary>
        public static SyrirenButton GetSyrirenButtonFromGamepadAxis(GamepadAxis axis)
        {
            // Reverse lookup on the axis, used by the Axis and Source setters to build the stored
            // ID.
            foreach (Tuple<GamepadAxis, SyrirenButton> tuple in GamepadAxisAndSyrirenButton)
            {
                if (tuple.Item1 == axis)
                    return tuple.Item2;
            }
            return SyrirenButton.Count;
        }

        /// <summary>
        /// Pairs digital buttons with engine codes. LeftTrigger and RightTrigger map to the same
        /// codes as in the axis table, so a trigger button and a trigger axis store equal IDs and
        /// differ only by Source.
        /// </summary>
        private static readonly Tuple<GamepadButton, SyrirenButton>[] GamepadButtonsAndSyrirenButton = new Tuple<GamepadButton, SyrirenButton>[] {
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

        public static GamepadButton GetGamepadButtonFromSyrirenButton(SyrirenButton button)
        {
            // A code not in the table, including every stick direction, returns
            // GamepadButton.Count.
            foreach (Tuple<GamepadButton, SyrirenButton> tuple in GamepadButtonsAndSyrirenButton)
            {
                if (tuple.Item2 == button)
                    return tuple.Item1;
            }
            return GamepadButton.Count;
        }

        public static SyrirenButton GetSyrirenButtonFromGamepadButton(GamepadButton button)
        {
            // GamepadButton.Count is not in the table, so it converts to SyrirenButton.Count.
            foreach (Tuple<GamepadButton, SyrirenButton> tuple in GamepadButtonsAndSyrirenButton)
            {
                if (tuple.Item1 == button)
                    return tuple.Item2;
            }
            return SyrirenButton.Count;
        }

        private void ApplyKeyboard()
        {
            // Keyboard IDs are the Keys value itself; for example, Keys.A stores 65.
            _inputID = (int)_key;
        }

        private void ApplyMouseButton()
        {
            // Mouse IDs are the SyrirenMouseButton value cast to int.
            _inputID = (int)_mouseButton;
        }

        public bool Matches(InputData other)
        {
            // Only source and ID are compared, and Deadzone, Smooth, SwapAandB and ComboGroupIndex
            // are ignored. An equal ID under a different source never matches, as with the trigger
            // codes shared by the gamepad button and axis tables.
            if (other == null)
                return false;
            return Source == other.Source && InputID == other.InputID;
        }

        public void WriteSave(BinaryWriter writer)
        {
            // Writes three Int32 values, twelve bytes, in the order ID, source, combo group, and
            // ReadSave must read them in the same order. ComboGroup.None goes out as -1.
            writer.Write(_inputID);
            writer.Write((int)_source);
            writer.Write((int)ComboGroupIndex);
        }

        public void ReadSave(BinaryReader reader, int version)
        {
            // Assigns the backing fields directly and bypasses the setters. No editor-value copy
            // or ID recomputation runs, and Key, Button, Axis and MouseButton keep their previous
            // values.
            _inputID = reader.ReadInt32();
            _source = (InputSource)reader.ReadInt32();
            ComboGroupIndex = (ComboGroup)reader.ReadInt32();
        }

        public InputData Clone()
        {
            // Every field is a value type, so the shallow copy shares no state with the original.
            return (InputData)MemberwiseClone();
        }

        Keys _key;
        /// <summary>
        /// These defaults stay in place until the editor sets them, and each one feeds the ID only
        /// while its matching Source is selected.
        /// </summary>
        GamepadButton _button = GamepadButton.A;
        SyrirenMouseButton _mouseButton = SyrirenMouseButton.Left;
        GamepadAxis _axis = GamepadAxis.LeftStickUp;
        InputSource _source = InputSource.None;
        /// <summary>
        /// -1 means no ID has been assigned yet, and the Source setter skips its serialization copy
        /// while it holds this value.
        /// </summary>
        int _inputID = -1;
        /// <summary>
        /// These numeric values are what the enum names map to in the editor. Stored IDs for
        /// gamepad sources use SyrirenButton codes instead, so reordering this enum does not change
        /// saved IDs.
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
            /// <summary>
            /// Hidden from the editor, Count is also the table lookups' not-found result and the
            /// default for the joycon axis settings.
            /// </summary>
            [Browsable(false)]
            Count
        }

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

            /// <summary>
            /// Hidden from the editor, BigButton is still in the conversion table, so loaded IDs
            /// can resolve to it.
            /// </summary>
            [Browsable(false)]
            BigButton,

            DPadUp, 
            DPadDown,
            DPadLeft,
            DPadRight,

            /// <summary>
            /// Count is the lookups' not-found result and the joycon button defaults, so an
            /// unchanged joycon entry names no real button.
            /// </summary>
            [Browsable(false)]
            Count
        };

        public enum ComboGroup
        {
            /// <summary>
            /// -1 marks no group. The real groups run from 0 to 3 and Count is 4, and WriteSave
            /// stores these numbers as written.
            /// </summary>
            None = -1,
            ComboGroup1 = 0,
            ComboGroup2,
            ComboGroup3,
            ComboGroup4,
            [Browsable(false)]
            Count
        };
    }
}
