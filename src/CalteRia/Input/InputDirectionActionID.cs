using Microsoft.Xna.Framework;
using Steamworks;
using System;
using System.Xml.Serialization;

// Analog terminology:		Axis = Stick
//							Component = (DirectionX(float), DirectionY(float)) or (ZAxis(float))
// We can always expect Component to be (DirectionX(float), DirectionY(float)) because only sticks are handled, no triggers.
namespace CalteRia.Input
{
    /// <summary>
    /// Stick action that reads a Steam analog action each tick and rescales it past the dead zone,
    /// giving 0 at the dead zone and 1 at full deflection.
    /// </summary>
    public class InputDirectionActionID : InputDirectionActionIDBase
    {
        // Steam input handle used to get the analog values of the stick
        private SteamInputHandle _steamInputHandle = null;
        // The direction of last tick, used to call GetDirection(justPressed == true)
        Vector2 _previousDirectionState = Vector2.Zero;
        // The direction of this tick, used to call GetDirection(justPressed == false)
        Vector2 _currentDirectionState = Vector2.Zero;

        /// <summary>
        /// A negative value means the dead zone has not been worked out yet; the DeadZone getter
        /// fills it on first use.
        /// </summary>
        private float _deadZone = -1;

        public InputDirectionActionID() : base()
        {

        }

        public InputDirectionActionID(string id) : base(id)
        {
            _steamInputHandle = new SteamInputHandle(id, SteamInputHandle.HandleType.Unknown);
        }

        /// <summary>
        /// Uses the largest dead zone among the Down action's inputs. With no action it is 0; if
        /// the action has no inputs it stays -1 and is worked out again on each read.
        /// </summary>
        private float DeadZone
        {
            get
            {
                // Calculate dead zone if it doesn't exist, which should NEVER happen
                if (_deadZone < 0)
                {
                    InputDirectionAction action = Action;
                    if (action != null)
                    {
                        // Try to pick the biggest deadzone (it will also be the same most of the time lol)
                        foreach (InputData inData in action.Down.Action.GetInputs())
                        {
                            _deadZone = Math.Max(inData.Deadzone, _deadZone);
                        }
                    }
                    else
                    {
                        _deadZone = 0;
                    }
                }

                return Math.Max(_deadZone, 0f);
            }
        }

        public override void Tick(SyrirenInputType controllerType, ulong handle, float deltaTime)
        {
            base.Tick(controllerType, handle, deltaTime);

            // Only analog handles are read here; any other handle type keeps the direction at zero
            // on the Steam path.
            if (SteamHelper.Initialized && _steamInputHandle != null && controllerType == SyrirenInputType.CustomPlatformControllers && handle != 0 && _steamInputHandle.Valid && _steamInputHandle.HandleSource == SteamInputHandle.HandleType.Analog)
            {
                _previousDirectionState = _currentDirectionState;
                InputAnalogActionData_t data = SteamInput.GetAnalogActionData(new InputHandle_t(handle), new InputAnalogActionHandle_t(_steamInputHandle.Handle));
                // When the action is inactive or the game is not active, the stick reads as
                // centred.
                if (data.bActive == 1 && InputManagerBase.Singleton.GameActive)
                {
                    // Use a simple normalization method to ignore deadzone
                    float inv = 1 - DeadZone;
                    // Each axis is rescaled on its own. With a dead zone of 0.2 and x = 0.6, the
                    // result is (0.6 - 0.2) / 0.8 = 0.5.
                    float x = Math.Abs(data.x) > DeadZone ? (data.x - (DeadZone * Math.Sign(data.x))) / inv : 0;
                    float y = Math.Abs(data.y) > DeadZone ? (data.y - (DeadZone * Math.Sign(data.y))) / inv : 0;
                    _currentDirectionState = new Vector2(x, y);
                }
                else
                {
                    _currentDirectionState = Vector2.Zero;
                }
            }
        }

        // We can always expect Component to be (DirectionX(float), DirectionY(float)) because only sticks are handled, no triggers.
        public override Vector2 GetDirection(SyrirenInputType controllerType, bool justPressed, bool smooth = false)
        {
            if (controllerType == SyrirenInputType.CustomPlatformControllers)
            {
                // A direction counts as just pressed only when the stick was exactly centred last
                // tick, so moving between directions without passing through zero does not fire
                // again.
                if (justPressed)
                {
                    // When justPressed, return the just pressed direction, or zero otherwise
                    if (_previousDirectionState.LengthSquared() == 0)
                    {
                        return _currentDirectionState;
                    }
                    else
                    {
                        return Vector2.Zero;
                    }
                }
                else
                {
                    // Otherwise just return the current direction value
                    return _currentDirectionState;
                }
            }
            else
            {
                return base.GetDirection(controllerType, justPressed, smooth);
            }
        }

        // We can always expect Component to be (DirectionX(float), DirectionY(float)) because only sticks are handled, no triggers.
        public override float GetDirection(SyrirenInputType controllerType, InputDirection dir, bool justPressed, bool smooth = false)
        {
            // This per-direction overload is not supported for this type and always throws.
            throw new NotSupportedException();
        }
    }
}
