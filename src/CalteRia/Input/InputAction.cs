using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia.Attributes;

namespace CalteRia.Input
{
    /// <summary>
    /// An input action (Jump, MenuAccept, ...) and the keys, buttons and axes bound to it. It reads
    /// the InputManager's state for one input type; after Reset it stays off until its inputs are
    /// all released.
    /// </summary>
    [SyrirenSerializable]
    public class InputAction
    {
        public string Name { get; set; } = "";

        /// <summary>The Steam Input action it stands for, when not its own name.</summary>
        public string AlternateActionName { get; set; } = "";

        public List<InputData> Inputs { get; set; } = new List<InputData>();

        [XmlIgnore]
        public bool WasJustReset { get; private set; }

        public IEnumerable<InputData> GetInputs()
        {
            return Inputs;
        }

        public bool IsSmooth(SyrirenInputType controllerType)
        {
            return Inputs.Any(i => i.Smooth && InputData.IsInputSourceSupportedByInputType(i.Source, controllerType));
        }

        /// <summary>Turns the action off until every input bound to it is released.</summary>
        public void Reset()
        {
            WasJustReset = true;
        }

        /// <summary>Called each frame by the controllers: a reset action comes back once its inputs are all let go.</summary>
        public void Tick(SyrirenInputType controllerType)
        {
            if (WasJustReset && !Inputs.Any(i => ReadInput(i, controllerType, false) > 0))
                WasJustReset = false;
        }

        private bool Blocked(SyrirenInputType controllerType)
        {
            return WasJustReset;
        }

        /// <summary>The value of one input for the input type: 0 or 1 for keys and buttons, 0 to 1 for an axis.</summary>
        private static float ReadInput(InputData input, SyrirenInputType controllerType, bool justPressed, bool smooth = false)
        {
            if (!InputData.IsInputSourceSupportedByInputType(input.Source, controllerType))
                return 0;
            InputManagerBase manager = InputManagerBase.Singleton;
            switch (input.Source)
            {
                case InputSource.Keyboard:
                    return (justPressed ? manager.IsKeyJustPressed((Keys)input.InputID) : manager.IsKeyPressed((Keys)input.InputID)) ? 1 : 0;
                case InputSource.MouseButton:
                    return (justPressed ? manager.IsMouseButtonJustClicked((SyrirenMouseButton)input.InputID) : manager.IsMouseButtonClicked((SyrirenMouseButton)input.InputID)) ? 1 : 0;
                case InputSource.GamepadButton:
                    SyrirenButton button = (SyrirenButton)input.GetPreswappedInputID(controllerType);
                    return (justPressed ? manager.IsButtonJustPressed(controllerType, button) : manager.IsButtonPressed(controllerType, button)) ? 1 : 0;
                case InputSource.GamepadAxis:
                    return manager.GetGamePadAxis(controllerType, (SyrirenButton)input.InputID, input.Deadzone, justPressed, true, smooth || input.Smooth);
                default:
                    return 0;
            }
        }

        public bool IsTriggered(SyrirenInputType controllerType)
        {
            return IsTriggered(controllerType, InputData.ComboGroup.None);
        }

        /// <summary>Whether an input of the group (or any input, for ComboGroup.None) is held.</summary>
        protected virtual bool IsTriggered(SyrirenInputType controllerType, InputData.ComboGroup comboGroupIndex)
        {
            if (Blocked(controllerType))
                return false;
            return Inputs.Any(i => (comboGroupIndex == InputData.ComboGroup.None || i.ComboGroupIndex == comboGroupIndex) && ReadInput(i, controllerType, false) > 0);
        }

        public virtual bool IsJustTriggered(SyrirenInputType controllerType)
        {
            return !Blocked(controllerType) && Inputs.Any(i => ReadInput(i, controllerType, true) > 0);
        }

        public bool IsJustReleased(SyrirenInputType controllerType)
        {
            return Inputs.Any(i => i.Source == InputSource.Keyboard && InputData.IsInputSourceSupportedByInputType(i.Source, controllerType) && InputManagerBase.Singleton.IsKeyJustReleased((Keys)i.InputID))
                || Inputs.Any(i => i.Source == InputSource.GamepadButton && InputData.IsInputSourceSupportedByInputType(i.Source, controllerType) && InputManagerBase.Singleton.IsButtonJustReleased(controllerType, (SyrirenButton)i.GetPreswappedInputID(controllerType)));
        }

        /// <summary>The strongest of the action's inputs.</summary>
        public virtual float GetValue(SyrirenInputType controllerType, bool justPressed, bool smooth = false)
        {
            if (Blocked(controllerType))
                return 0;
            float value = 0;
            foreach (InputData input in Inputs)
                value = MathHelper.Max(value, ReadInput(input, controllerType, justPressed, smooth));
            return value;
        }
    }

    /// <summary>An action that counts as just triggered on every frame its input is held.</summary>
    [SyrirenSerializable]
    public class HeldInputAction : InputAction
    {
        public override bool IsJustTriggered(SyrirenInputType controllerType)
        {
            return IsTriggered(controllerType);
        }
    }

    /// <summary>A direction made of four actions.</summary>
    [SyrirenSerializable]
    public class InputDirectionAction
    {
        public string Name { get; set; } = "";
        public InputActionID Up { get; set; } = new InputActionID();
        public InputActionID Down { get; set; } = new InputActionID();
        public InputActionID Left { get; set; } = new InputActionID();
        public InputActionID Right { get; set; } = new InputActionID();

        public bool IsSmooth(SyrirenInputType controllerType)
        {
            return (Up.Action?.IsSmooth(controllerType) ?? false) || (Down.Action?.IsSmooth(controllerType) ?? false)
                || (Left.Action?.IsSmooth(controllerType) ?? false) || (Right.Action?.IsSmooth(controllerType) ?? false);
        }
    }

    /// <summary>The actions used together (menu, gameplay), which Steam Input activates as one set.</summary>
    [SyrirenSerializable]
    public class InputActionSet
    {
        public string Name { get; set; } = "";
        public List<InputAction> Actions { get; set; } = new List<InputAction>();
        public List<InputDirectionAction> DirectionActions { get; set; } = new List<InputDirectionAction>();

        public void Reset()
        {
            foreach (InputAction action in Actions)
                action.Reset();
        }
    }
}
