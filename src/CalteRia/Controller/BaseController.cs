/*
 * Wraps one input device, identified by an input type and a handle, and answers action queries by
 * forwarding them to the input singletons along with that type. SetInputType binds the device,
 * Tick activates the action set named by ActiveSet for it each frame, and the query methods then
 * read action state through action IDs. The static helpers work out which default buttons an
 * action is bound to. MainController adds a packing of directions into a byte, plus empty packet
 * and mouse hooks for subclasses to fill.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia.Helper;
using CalteRia.Input;
using System.Collections.Generic;
using System.IO;

namespace CalteRia.Controller
{
    public class BaseController
    {
        /// <summary>
        /// Handle of the bound device, set only through SetInputType; every call forwarded to the
        /// input manager passes it together with the input type.
        /// </summary>
        public ulong InputHandle { get; private set; }

        protected static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        protected SyrirenInputType _inputType;

        /// <summary>
        /// Name of the action set that Tick activates every frame; it starts as "Menu", and a new
        /// value takes effect on the next Tick.
        /// </summary>
        public string ActiveSet { get; set; } = "Menu";
        public virtual SyrirenInputType GetControllerType()
        {
            return _inputType;
        }

        public virtual GamePadButtonType GetButtonType()
        {
            return GamePadButtonType.XBOX;
        }

        public virtual void SetInputType(SyrirenInputType controllerType, ulong handle)
        {
            InputHandle = handle;
            _inputType = controllerType;
        }

        /// <summary>
        /// Re-activates ActiveSet for this device on every tick rather than once, so whichever set
        /// is current stays active for the bound input type and handle.
        /// </summary>
        public virtual void Tick(float deltaTime)
        {
            InputManagerBase.Singleton.ActivateSet(ActiveSet, GetControllerType(), InputHandle);
        }

        /// <summary>
        /// Returns Vector2.Zero for an invalid action; otherwise the action itself decides, for the
        /// current input type, whether the direction is smoothed.
        /// </summary>
        public virtual Vector2 GetDirection(InputDirectionActionID inputId, bool justPressed, bool shouldGetMouseDelta = false)
        {
            if (inputId.IsValid)
            {
                return inputId.GetDirection(GetControllerType(), justPressed, inputId.Action.IsSmooth(GetControllerType()));
            }

            return Vector2.Zero;
        }

        public void SetRumble(RumbleLevel rumble, float duration)
        {
            InputManagerBase.Singleton.SetRumble(GetControllerType(), InputHandle, rumble, duration);
        }

        // rumbles the motor in both hands to a same level
        public void SetRumble(float motor, float duration)
        {
            InputManagerBase.Singleton.SetRumble(GetControllerType(), InputHandle, motor, motor, duration);
        }

        /// <summary>
        /// For a valid action this reads the smoothed, not just-pressed direction; an invalid
        /// action gives Vector2.Zero.
        /// </summary>
        public virtual Vector2 GetSmoothDirection(InputDirectionActionID inputId, bool rightStick)
        {
            if (inputId.IsValid)
            {
                return inputId.GetDirection(GetControllerType(), false, true);
            }

            return Vector2.Zero;
        }

        public virtual bool PressedMouseAccept()
        {
            return false;
        }

        public virtual bool Disconnected()
        {
            return false;
        }

        /// <summary>
        /// Picks the first input whose source suits the controller kind: gamepad axis or button for
        /// controller types, keyboard or mouse button for Keyboard, and nothing for any other type.
        /// On a match the button type comes from the input manager, otherwise the method returns
        /// false with XBOX and an empty list. Both passes enumerate inputs, so the sequence must be
        /// enumerable twice.
        /// </summary>
        private static bool GetDefaultButtonsForInputs(SyrirenInputType controllerType, IEnumerable<InputData> inputs, out GamePadButtonType resultButtonType, List<int> resultButtons)
        {
            resultButtonType = GamePadButtonType.XBOX;
            resultButtons.Clear();

            InputData data = null;

            foreach (InputData i in inputs)
            {
                bool matchesSource = false;
                if (InputManagerBase.IsInputTypeController(controllerType))
                {
                    matchesSource = i.Source == InputSource.GamepadAxis || i.Source == InputSource.GamepadButton;
                }
                else if (controllerType == SyrirenInputType.Keyboard)
                {
                    matchesSource = i.Source == InputSource.Keyboard || i.Source == InputSource.MouseButton;
                }

                if (matchesSource)
                {
                    resultButtonType = InputManagerBase.Singleton.GetButtonType(controllerType);
                    data = i;
                    break;
                }
            }

            // An input outside any combo group yields one ID; one inside a group yields the whole
            // group, so a two-key combo fills resultButtons with two IDs.
            if (data != null)
            {
                if (data.ComboGroupIndex == InputData.ComboGroup.None)
                {
                    resultButtons.Add(data.GetPreswappedInputID(controllerType));
                }
                else
                {
                    // Walks all inputs again and keeps every one in the matched combo group, the
                    // matched input included, in enumeration order.
                    foreach (InputData i in inputs)
                    {
                        if (i.ComboGroupIndex == data.ComboGroupIndex)
                        {
                            resultButtons.Add(i.GetPreswappedInputID(controllerType));
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The outputs are reset before any check, so on every false return callers see XBOX and an
        /// empty list, including when controller or action is null.
        /// </summary>
        public static bool GetDefaultButtonsForAction(BaseController controller, InputActionID action, out GamePadButtonType resultButtonType, List<int> resultButtons)
        {
            resultButtonType = GamePadButtonType.XBOX;
            resultButtons.Clear();

            if (controller == null || action == null)
                return false;

            // Custom platform controllers skip the input table and ask the action directly,
            // passing the handle so the action can resolve that specific device.
            if (controller.GetControllerType() == SyrirenInputType.CustomPlatformControllers)
                return action.GetButtonForInput(controller.GetControllerType(), controller.InputHandle, out resultButtonType, resultButtons);


            IEnumerable<InputData> inputs;
            if (InputActionManager.Singleton.GetInputsForAction(controller, action, out inputs))
            {
                return GetDefaultButtonsForInputs(controller.GetControllerType(), inputs, out resultButtonType, resultButtons);
            }

            return false;
        }

        public virtual void Reset()
        {

        }

        public virtual bool IsTriggered(InputActionID action)
        {
            return action.IsTriggered(GetControllerType());
        }

        public virtual bool IsJustTriggered(InputActionID action)
        {
            return action.IsJustTriggered(GetControllerType());
        }

        public virtual bool IsJustReleased(InputActionID action)
        {
            return action.IsJustReleased(GetControllerType());
        }

        public virtual bool IsReleased(InputActionID action)
        {
            return action.IsReleased(GetControllerType());
        }

        public float GetValue(InputActionID action, bool justPressed, bool smooth = false)
        {
            return action.GetValue(GetControllerType(), justPressed, smooth);
        }

        public virtual void LogDump()
        {
            _log.Info($"ControllerType={GetControllerType()} ButtonType={GetButtonType()} Disconnected={Disconnected()}");
        }
    }

    /// <summary>
    /// Abstract controller for gameplay, built on the menu actions; subclasses supply mouse delta,
    /// player index and packet contents.
    /// </summary>
    public abstract class MainController : MenuController
    {
        /// <summary>
        /// One bit per direction, so a horizontal and a vertical direction can be combined in a
        /// single byte.
        /// </summary>
        private enum ByteDir
        {
            Left = 1,
            Right = 2,
            Up = 4,
            Down = 8,
        }

        /// <summary>
        /// Only the sign of each axis counts: (-0.5, 0.3) sets Left and Up and returns 1 | 4 = 5,
        /// and a zero axis sets no bit for it.
        /// </summary>
        protected byte DirToByte(Vector2 value)
        {
            ByteDir result = (ByteDir)0;

            if (value.X < 0)
                result |= ByteDir.Left;
            else if (value.X > 0)
                result |= ByteDir.Right;

            if (value.Y < 0)
                result |= ByteDir.Down;
            else if (value.Y > 0)
                result |= ByteDir.Up;

            return (byte)result;
        }

        /// <summary>
        /// Inverse of DirToByte with unit lengths: 5 becomes (-1, 1). If both bits of an axis are
        /// set, Left or Down wins, so 3 becomes (-1, 0).
        /// </summary>
        protected Vector2 ByteToDir(byte value)
        {
            Vector2 dir = Vector2.Zero;

            if ((value & (byte)ByteDir.Left) != 0)
                dir.X = -1;
            else if ((value & (byte)ByteDir.Right) != 0)
                dir.X = 1;

            if ((value & (byte)ByteDir.Down) != 0)
                dir.Y = -1;
            else if ((value & (byte)ByteDir.Up) != 0)
                dir.Y = 1;

            return dir;
        }

        public virtual Vector2 GetMouseDelta()
        {
            return Vector2.Zero;
        }

        public virtual PlayerIndex GetPlayerIndex()
        {
            return PlayerIndex.One;
        }

        /// <summary>
        /// Empty hooks; subclasses that exchange controller state in packets override both.
        /// </summary>
        public virtual void ReadPacket(BinaryReader packetReader)
        {
        }

        public virtual void WritePacket(BinaryWriter packetWriter, bool shouldZeroOut)
        {
        }

        public override void LogDump()
        {
            base.LogDump();

            _log.Info($"PlayerIndex={GetPlayerIndex()}");
        }
    }
}
