/*
 * Adds Steam Input to the base input action. The constructor maps the action id through
 * InputManager's name tables onto a Steam action name, possibly with a stick direction modifier,
 * and wraps it in a SteamInputHandle that resolves lazily. Tick, called with a controller handle,
 * samples the digital action into a current/previous pressed pair. IsTriggered and IsJustTriggered
 * read that pair for CustomPlatformControllers; other input types and just-reset actions fall back
 * to the base class. GetButtonForInput asks Steam which physical origin is bound to the action.
 */
using CalteRia;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;

namespace Syriren.System.Input
{
    public class InputActionID : InputActionIDBase
    {
        SteamInputHandle            _steamInputHandle;
        /// <summary>
        /// Stays zero until GetButtonForInput first looks up the action set named by Set. A zero
        /// result is looked up again on the next call.
        /// </summary>
        InputActionSetHandle_t      _steamActionSetHandle = (InputActionSetHandle_t)0;

        /// <summary>
        /// Pressed state from this Tick and the previous one; their difference gives the
        /// just-pressed edge.
        /// </summary>
        bool                        _previousPressed;
        bool                        _currentPressed;
        /// <summary>
        /// Records whether Steam reported the action active on the last Tick. It stops a held
        /// button from counting as a new press when the action turns active.
        /// </summary>
        bool                        _wasActive;

        /// <summary>
        /// Keeps its default value unless the id comes from ActionNameModifiers and contains one of
        /// the four direction words.
        /// </summary>
        SteamInputButtonModifier    _modifier;

        public InputActionID()
            : base()
        {
        }

        public InputActionID(string id)
            : base(id)
        {
            string fixedId = id.ToLower();

            // Alternate names are checked first, so an id listed in both tables is renamed without
            // a modifier. Both lookups use the lower-cased id, while the base class receives the
            // id as passed.
            if (InputManager.AlternateActionNames.ContainsKey(fixedId))
            {
                fixedId = InputManager.AlternateActionNames[fixedId];
            }
            else if (InputManager.ActionNameModifiers.ContainsKey(fixedId))
            {
                // The words are tested in this order, so an id containing both left and up gets
                // Left.
                if (fixedId.Contains("left"))
                {
                    _modifier = SteamInputButtonModifier.Left;
                }
                else if (fixedId.Contains("right"))
                {
                    _modifier = SteamInputButtonModifier.Right;
                }
                else if (fixedId.Contains("up"))
                {
                    _modifier = SteamInputButtonModifier.Up;
                }
                else if (fixedId.Contains("down"))
                {
                    _modifier = SteamInputButtonModifier.Down;
                }

                fixedId = InputManager.ActionNameModifiers[fixedId];
            }

            // Unknown lets the handle try digital, then analog, then action set on first use.
            _steamInputHandle = new SteamInputHandle(fixedId, SteamInputHandle.HandleType.Unknown);
        }

        /// <summary>
        /// Returns false, with XBOX as the button type and nothing added, unless Steam is
        /// initialized, the type is CustomPlatformControllers, and both handles exist. Otherwise it
        /// adds at most one button to the caller's list, without clearing the list, and reports
        /// whether Steam returned any origin.
        /// </summary>
        public bool GetButtonForInput(SyrirenInputType inputType, UInt64 handle, out GamePadButtonType resultButtonType, List<Int32> resultButtons)
        {
            resultButtonType = GamePadButtonType.XBOX;

            if (SteamHelper.Initialized && inputType == SyrirenInputType.CustomPlatformControllers && _steamInputHandle != null && handle != 0)
            {
                ESteamInputType controllerType = SteamInput.GetInputTypeForHandle((InputHandle_t)handle);
                resultButtonType = SteamHelper.ToGamePadButton(controllerType);

                if (_steamActionSetHandle == default(InputActionSetHandle_t) && Set != null)
                {
                    _steamActionSetHandle = SteamInput.GetActionSetHandle(Set.Name);
                }

                // Steam writes up to eight origins into this buffer, and count is how many it
                // filled. For action set or unresolved handles, count stays 0.
                EInputActionOrigin[] originsOriginal = new EInputActionOrigin[8];

                int count = 0;

                if (_steamInputHandle.Valid)
                {
                    if(_steamInputHandle.HandleSource == SteamInputHandle.HandleType.Digital)
                        count = SteamInput.GetDigitalActionOrigins((InputHandle_t)handle, _steamActionSetHandle, new InputDigitalActionHandle_t(_steamInputHandle.Handle), originsOriginal);
                    else if (_steamInputHandle.HandleSource == SteamInputHandle.HandleType.Analog)
                        count = SteamInput.GetAnalogActionOrigins((InputHandle_t)handle, _steamActionSetHandle, new InputAnalogActionHandle_t(_steamInputHandle.Handle), originsOriginal);
                }

                // Math.Min limits the loop to the first origin. When that origin maps to BigButton
                // and a second origin exists, the second is used instead; the count > 1 check
                // keeps that read inside the filled part of the array.
                for (int i = 0; i < Math.Min(count, 1); i++)
                {
                    var button = originsOriginal[i].ToSyrirenButton(_modifier);

                    if (button == SyrirenButton.BigButton && count > 1)
                    {
                        button = originsOriginal[i + 1].ToSyrirenButton(_modifier);
                    }

                    resultButtons.Add((int)button);
                }

                return count > 0;
            }

            return false;
        }

        public override float GetValue(SyrirenInputType controllerType, bool justPressed, bool smooth = false)
        {
            return base.GetValue(controllerType, justPressed, smooth);
        }

        /// <summary>
        /// Only digital handles update state here, so analog actions leave both pressed flags
        /// false.
        /// </summary>
        public override void Tick(SyrirenInputType controllerType, UInt64 handle, float deltaTime)
        {
            base.Tick(controllerType, handle, deltaTime);

            if (SteamHelper.Initialized && _steamInputHandle != null && controllerType == SyrirenInputType.CustomPlatformControllers && handle != 0)
            {
                if (_steamInputHandle.Valid)
                {
                    var type = _steamInputHandle.HandleSource;

                    if (type == SteamInputHandle.HandleType.Digital)
                    {
                        // Shifting before the read keeps the previous flag exactly one tick
                        // behind.
                        _previousPressed = _currentPressed;

                        var actionState = SteamInput.GetDigitalActionData((InputHandle_t)handle, new InputDigitalActionHandle_t(_steamInputHandle.Handle));

                        // An inactive action or an inactive game reads as released.
                        if (actionState.bActive == 1 && InputManagerBase.Singleton.GameActive)
                        {
                            _currentPressed = actionState.bState == 1;

                            // A button held while the action was inactive reads true on the first
                            // active tick. Copying that value into previous keeps IsJustTriggered
                            // false until the button is released and pressed again.
                            if (!_wasActive)
                            {
                                _previousPressed = _currentPressed;
                            }
                        }
                        else
                        {
                            _currentPressed = false;
                        }

                        _wasActive = actionState.bActive == 1;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the Steam edge only for CustomPlatformControllers when there is no attached action
        /// or it was not just reset; otherwise the base class answers.
        /// </summary>
        public override bool IsJustTriggered(SyrirenInputType controllerType)
        {
            if ((Action == null || !Action.WasJustReset) && controllerType == SyrirenInputType.CustomPlatformControllers)
            {
                return _currentPressed && !_previousPressed;
            }

            return base.IsJustTriggered(controllerType);
        }

        public override bool IsTriggered(SyrirenInputType controllerType)
        {
            if ((Action == null || !Action.WasJustReset) && controllerType == SyrirenInputType.CustomPlatformControllers)
            {
                return _currentPressed;
            }

            return base.IsTriggered(controllerType);
        }
    }
}
