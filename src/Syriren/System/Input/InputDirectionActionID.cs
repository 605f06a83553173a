/*
 * Adds Steam Input analog reading to the base direction action. Tick samples the analog action for
 * a controller handle, removes a dead zone from each axis, and keeps the current and previous
 * vectors. GetDirection returns those vectors for CustomPlatformControllers and passes other types
 * to the base class.
 */
using CalteRia;
using Steamworks;
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Syriren.System.Input
{
    public class InputDirectionActionID : InputDirectionActionIDBase
    {
        private SteamInputHandle    _steamInputHandle;

        private Vector2             _previousDirectionState = Vector2.Zero;
        private Vector2             _currentDirectionState = Vector2.Zero;
        /// <summary>
        /// A value of -1 marks the dead zone as not yet computed.
        /// </summary>
        private float               _deadZone = -1f;

        /// <summary>
        /// Computed on first read as the largest Deadzone among the inputs of the action's Down
        /// action, or 0 when there is no Action; that 0 stays even if an Action appears later. With
        /// no inputs the field remains -1, so the scan repeats on each read and 0 is returned.
        /// </summary>
        private float DeadZone
        {
            get
            {
                if (_deadZone < 0)
                {
                    InputDirectionAction action;

                    if ((action = Action) != null)
                    {
                        var inputs = action.Down.Action.GetInputs();
                        
                        foreach (var input in inputs)
                        {
                            _deadZone = Math.Max(input.Deadzone, _deadZone);
                        }
                    }
                    else
                    {
                        _deadZone = 0f;
                    }
                }

                return Math.Max(_deadZone, 0f);
            }
        }

        public InputDirectionActionID()
            : base()
        {
        }

        public InputDirectionActionID(string id)
            : base(id)
        {
            _steamInputHandle = new SteamInputHandle(id, SteamInputHandle.HandleType.Unknown);
        }

        public override void Tick(SyrirenInputType controllerType, UInt64 handle, float deltaTime)
        {
            base.Tick(controllerType, handle, deltaTime);

            if (SteamHelper.Initialized && _steamInputHandle != null && controllerType == SyrirenInputType.CustomPlatformControllers && handle != 0)
            {
                if (_steamInputHandle.Valid)
                {
                    var type = _steamInputHandle.HandleSource;

                    if (type == SteamInputHandle.HandleType.Analog)
                    {
                        // Current moves to previous before the read, so while the action or game
                        // is inactive both hold the last vector.
                        _previousDirectionState = _currentDirectionState;

                        var actionState = SteamInput.GetAnalogActionData((InputHandle_t)handle, new InputAnalogActionHandle_t(_steamInputHandle.Handle));

                        if (actionState.bActive == 1 && InputManagerBase.Singleton.GameActive)
                        {
                            float correctedDeadZone = 1f - DeadZone;

                            // Each axis has the dead zone removed and is stretched back to 0..1.
                            // With dead zone 0.2, x = 0.6 gives (0.6 - 0.2) / 0.8 = 0.5, x = -0.6
                            // gives -0.5, and any |x| ≤ 0.2 gives 0.
                            float x = Math.Abs(actionState.x) > DeadZone ? (actionState.x - DeadZone * Math.Sign(actionState.x)) / (correctedDeadZone) : 0f;
                            float y = Math.Abs(actionState.y) > DeadZone ? (actionState.y - DeadZone * Math.Sign(actionState.y)) / (correctedDeadZone) : 0f;

                            _currentDirectionState = new Vector2(x, y);
                        }
                    }
                }
            }
        }

        public override Vector2 GetDirection(SyrirenInputType controllerType, bool justPressed, bool smooth = false)
        {
            if (controllerType == SyrirenInputType.CustomPlatformControllers)
            {
                if (justPressed)
                {
                    // Returns the vector only on the tick the stick leaves zero; while the stick
                    // stays off centre, this returns Vector2.Zero.
                    return _previousDirectionState.LengthSquared() != 0 ? Vector2.Zero : _currentDirectionState;
                }
                else
                {
                    return _currentDirectionState;
                }
            }

            return base.GetDirection(controllerType, justPressed, smooth);
        }

        /// <summary>
        /// Per-direction reads are not supported by this type and always throw.
        /// </summary>
        public override float GetDirection(SyrirenInputType controllerType, InputDirection dir, bool justPressed, bool smooth = false)
        {
            throw new NotSupportedException();
        }
    }
}
