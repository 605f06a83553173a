/*
 * Adapts one input action to Steam Input for controllers of type CustomPlatformControllers and
 * falls back to the base class for every other controller type. The Steam action handle is
 * resolved once. Its name comes from the action's AlternateActionName, or from the
 * InputManager.ActionNameModifiers lookup, which also picks a direction modifier for button
 * prompts. Tick must run once per frame before the query methods: for a digital handle it samples
 * Steam and shifts the current pressed state into the previous one. IsTriggered, IsJustTriggered,
 * IsReleased and IsJustReleased then read those two buffered flags.
 */
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using Steamworks;
using System;
using System.Xml.Serialization;
using CalteRia.Attributes;

namespace CalteRia.Input
{
    public class InputActionID : InputActionIDBase
    {
        // Cache the handle for a little more speed
        private SteamInputHandle _steamInputHandle = null;
        // Property to check if last tick was pressed (used for JustPressed check)
        private bool _previousPressed = false;
        // property to check if currently pressed (used for IsPressed check)
        private bool _currentPressed = false;
        // Value to check if input was not active the previous tick
        private bool _wasActive = false;

        // Modifier to help us decide the button type on the controller prompts later
        private SteamInputButtonModifier _modifier;

        // Cached action set handle to not have get it all the time
        private InputActionSetHandle_t _steamActionSetHandle = new InputActionSetHandle_t(0);

        public InputActionID() : base() { }

        /// <summary>
        /// Resolves the Steam handle now; a parameterless instance resolves it later, on the first
        /// call to GetButtonForInput or Tick.
        /// </summary>
        public InputActionID(string id) : base(id)
        {
            UpdateSteamInputHandle();
        }

        /// <summary>
        /// Runs its body only while no handle exists and the ID is not empty, so the first resolved
        /// name sticks and later changes to Action or ActionNameModifiers are not picked up.
        /// AlternateActionName wins over the modifier lookup, and only the lookup branch sets
        /// _modifier. The lookup uses the lowercased ID, so keys in ActionNameModifiers must be
        /// lowercase to match. The substrings are tested in the order left, right, up, down: a name
        /// such as "aimupleft" gets Left.
        /// </summary>
        private void UpdateSteamInputHandle()
        {
            if (_steamInputHandle == null && !IsEmpty)
            {
                string actionName = ID.ToLower();
                if (Action != null && !string.IsNullOrEmpty(Action.AlternateActionName))
                {
                    actionName = Action.AlternateActionName.ToLower();
                }
                else if (InputManager.ActionNameModifiers.ContainsKey(actionName))
                {
                    if (actionName.Contains("left"))
                    {
                        _modifier = SteamInputButtonModifier.Left;
                    }
                    else if (actionName.Contains("right"))
                    {
                        _modifier = SteamInputButtonModifier.Right;
                    }
                    else if (actionName.Contains("up"))
                    {
                        _modifier = SteamInputButtonModifier.Up;
                    }
                    else if (actionName.Contains("down"))
                    {
                        _modifier = SteamInputButtonModifier.Down;
                    }

                    actionName = InputManager.ActionNameModifiers[actionName];
                }

                // Unknown makes SteamInputHandle probe digital, then analog, then action set on
                // the first read of Handle, and keep the first kind that resolves.
                _steamInputHandle = new SteamInputHandle(actionName, SteamInputHandle.HandleType.Unknown);
            }
        }

        /// <summary>
        /// Returns true only when Steam reports at least one origin for this action on the given
        /// controller. It appends at most one button to resultButtons, which the caller owns and
        /// which is not cleared here. resultButtonType stays XBOX on every early exit.
        /// </summary>
        public bool GetButtonForInput(SyrirenInputType inputType, ulong handle, out GamePadButtonType resultButtonType, List<int> resultButtons)
        {
            resultButtonType = GamePadButtonType.XBOX;
            if (SteamHelper.Initialized && inputType == SyrirenInputType.CustomPlatformControllers)
            {
                UpdateSteamInputHandle();
                if (_steamInputHandle != null && handle != 0)
                {
                    ESteamInputType steamInputType = SteamInput.GetInputTypeForHandle(new InputHandle_t(handle));
                    // An unrecognised device falls back to Xbox 360 prompts.
                    if (steamInputType == ESteamInputType.k_ESteamInputType_Unknown)
                    {
                        steamInputType = ESteamInputType.k_ESteamInputType_XBox360Controller;
                    }

                    resultButtonType = SteamHelper.ToGamePadButton(steamInputType);

                    // The set handle is cached after the first nonzero lookup. With a null Set it
                    // stays 0 and the lookup is retried on each call.
                    if (_steamActionSetHandle.m_InputActionSetHandle == 0 && Set != null)
                    {
                        _steamActionSetHandle = SteamInput.GetActionSetHandle(Set.Name);
                    }

                    EInputActionOrigin[] origin = new EInputActionOrigin[Constants.STEAM_INPUT_MAX_ORIGINS];
                    int originCount = 0;

                    // An action-set handle or an unresolved handle leaves originCount at 0, so the
                    // method returns false.
                    if (_steamInputHandle.Valid)
                    {
                        if (_steamInputHandle.HandleSource == SteamInputHandle.HandleType.Digital)
                        {
                            originCount = SteamInput.GetDigitalActionOrigins(new InputHandle_t(handle), _steamActionSetHandle, new InputDigitalActionHandle_t(_steamInputHandle.Handle), origin);
                        }
                        else if (_steamInputHandle.HandleSource == SteamInputHandle.HandleType.Analog)
                        {
                            originCount = SteamInput.GetAnalogActionOrigins(new InputHandle_t(handle), _steamActionSetHandle, new InputAnalogActionHandle_t(_steamInputHandle.Handle), origin);
                        }
                    }

                    // Math.Min limits this to the first origin. Example: originCount 3 with
                    // origin[0] mapping to BigButton adds the button for origin[1] instead.
                    for (int i = 0; i < Math.Min(originCount, 1); i++)
                    {
                        SyrirenButton button = SteamHelper.ToSyrirenButton(origin[i], _modifier);

                        // Hack to not take big button if all the other ones aren't present
                        if (button == SyrirenButton.BigButton && originCount > 1)
                        {
                            button = SteamHelper.ToSyrirenButton(origin[i + 1], _modifier);
                        }

                        resultButtons.Add((int)button);
                    }

                    return originCount > 0;
                }
            }

            return false;
        }

        // GetValue and IsTriggered can happen at any point in time explicitly, but Steamworks doesn't get the input values dynamically, 
        // it only has that on tick.So we get the values on tick and buffer whatever we need in the tick

        public override float GetValue(SyrirenInputType controllerType, bool justPressed, bool smooth = false)
        {
            return base.GetValue(controllerType, justPressed, smooth);
        }

        /// <summary>
        /// Only digital handles are sampled here. For analog or unresolved handles, and for other
        /// controller types, the buffered flags keep their last values.
        /// </summary>
        public override void Tick(SyrirenInputType controllerType, ulong handle, float deltaTime)
        {
            base.Tick(controllerType, handle, deltaTime);

            if (SteamHelper.Initialized && controllerType == SyrirenInputType.CustomPlatformControllers && handle != 0)
            {
                UpdateSteamInputHandle();
                if (_steamInputHandle != null && _steamInputHandle.Valid && _steamInputHandle.HandleSource == SteamInputHandle.HandleType.Digital)
                {
                    // Shifting before reading the new sample gives a one-tick edge between
                    // _previousPressed and _currentPressed.
                    _previousPressed = _currentPressed;
                    InputDigitalActionData_t data = SteamInput.GetDigitalActionData(new InputHandle_t(handle), new InputDigitalActionHandle_t(_steamInputHandle.Handle));
                    // While the action is inactive in Steam or the game is not active, the button
                    // counts as released.
                    if (data.bActive == 1 && InputManagerBase.Singleton.GameActive)
                    {
                        _currentPressed = data.bState == 1;
                        // On the first active tick after inactivity, previous is set equal to
                        // current, so a button already held then reports no edge. Example:
                        // _wasActive false and bState 1 give current true and previous true, so
                        // IsJustTriggered is false.
                        if (!_wasActive)
                        {
                            _previousPressed = _currentPressed;
                        }
                    }
                    else
                    {
                        _currentPressed = false;
                    }
                    _wasActive = data.bActive == 1;
                }
            }
        }
        // The othere three methods are 'simulated' within the Tick method (specifically IsTriggered and IsReleased) for SteamInputHandles,
        // these three are just handled here
        public override bool IsJustTriggered(SyrirenInputType controllerType)
        {
            // While the action's WasJustReset is set, all four Steam-side queries return false.
            // That includes IsReleased, so the button is neither pressed nor released for that
            // frame.
            if (controllerType == SyrirenInputType.CustomPlatformControllers)
            {
                if (Action == null || !Action.WasJustReset)
                {
                    return _currentPressed && !_previousPressed;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return base.IsJustTriggered(controllerType);
            }
        }

        /// <summary>
        /// Edge from pressed to released between the last two ticks.
        /// </summary>
        public override bool IsJustReleased(SyrirenInputType controllerType)
        {
            if (controllerType == SyrirenInputType.CustomPlatformControllers)
            {
                if (Action == null || !Action.WasJustReset)
                {
                    return !_currentPressed && _previousPressed;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return base.IsJustReleased(controllerType);
            }
        }

        /// <summary>
        /// Level query on the buffered state: true for every tick the button is up, unless the
        /// action was just reset.
        /// </summary>
        public override bool IsReleased(SyrirenInputType controllerType)
        {
            if (controllerType == SyrirenInputType.CustomPlatformControllers)
            {
                if (Action == null || !Action.WasJustReset)
                {
                    return !_currentPressed;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return base.IsReleased(controllerType);
            }
        }

        /// <summary>
        /// Level query: true for every tick the last Tick saw the button down.
        /// </summary>
        public override bool IsTriggered(SyrirenInputType controllerType)
        {
            if (controllerType == SyrirenInputType.CustomPlatformControllers)
            {
                if (Action == null || !Action.WasJustReset)
                {
                    return _currentPressed;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return base.IsTriggered(controllerType);
            }
        }
    }
}
