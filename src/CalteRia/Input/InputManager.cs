/*
 * Adds Steam Input on top of InputManagerBase, with connected controllers tracked by slot in the
 * _handles array. Init runs once when Steam is up: it registers the device-connected callback,
 * starts Steam Input, reads the takeover flags and builds action-set handles and rumble slots.
 * Tick then refreshes the connected handles, runs the Steam frame, applies the action set
 * requested for each slot, drives rumble and advances a per-slot press state for five menu
 * actions. The query and command methods scan the same slot array, so a slot index is shared
 * across _handles, _inputStates, _activeSet and _rumbleInfo. Calls that do not match a Steam
 * controller fall through to the base class.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using System.Linq;
using CalteRia.Player;
using CalteRia.Utilities;

using Environment = System.Environment;

namespace CalteRia.Input
{
    public class InputManager : InputManagerBase
    {
        /// <summary>
        /// A value of zero marks an empty slot in _handles and an unresolved action handle.
        /// </summary>
        public const ulong INVALID_CONTROLLER_HANDLE = 0;

        /// <summary>
        /// Refilled on every Tick by GetConnectedControllers.
        /// </summary>
        private InputHandle_t[] _handles = new InputHandle_t[Constants.STEAM_INPUT_MAX_COUNT];

        // Declaring state variables
        private enum ButtonPressState
        {
            Released,
            JustReleased,
            Pressed,
            JustPressed
        }

        /// <summary>
        /// Allocated per slot the first time a controller is seen there. Inner index j matches the
        /// order of _someonePressedHandles.
        /// </summary>
        private ButtonPressState[][] _inputStates = new ButtonPressState[Constants.STEAM_INPUT_MAX_COUNT][];

        /// <summary>
        /// Holds the set name requested for the next Tick. UpdateActiveSets resets it to "Menu"
        /// after applying it.
        /// </summary>
        private string[] _activeSet = new string[Constants.STEAM_INPUT_MAX_COUNT];
        RumbleInfo[] _rumbleInfo = new RumbleInfo[Constants.STEAM_INPUT_MAX_COUNT];

        /// <summary>
        /// Held in a field so the registration stays referenced after Init returns.
        /// </summary>
        static Callback<SteamInputDeviceConnected_t> _deviceConnectedCallback;
        /// <summary>
        /// Set by OnDeviceConnected and never cleared.
        /// </summary>
        bool _ready = false;
        bool _initialized = false;
        /// <summary>
        /// Set when Steam is initialised but the FNA_NUKE_STEAM_INPUT environment variable is "1";
        /// Ready then reports true so nothing waits on Steam Input.
        /// </summary>
        bool _disabled = false;

        SteamInputHandle _pressedAHandle = new SteamInputHandle("MenuAccept");
        /// <summary>
        /// Order matters: index j in _inputStates refers to this array.
        /// </summary>
        SteamInputHandle[] _someonePressedHandles = new SteamInputHandle[]
        {
            new SteamInputHandle("MenuAccept"),
            new SteamInputHandle("MenuCancel"),
            new SteamInputHandle("MenuActionX"),
            new SteamInputHandle("MenuActionY"),
            new SteamInputHandle("MenuPause")
        };
        /// <summary>
        /// Either pause action counts as Start.
        /// </summary>
        SteamInputHandle[] _someonePressedStart = new SteamInputHandle[]
        {
            new SteamInputHandle("PlayerPause"),
            new SteamInputHandle("MenuPause")
        };

        /// <summary>
        /// Keyed by lowercase set name, so names differing only in case would collide when Init
        /// adds them.
        /// </summary>
        Dictionary<string, SteamInputHandle> _actionSets = new Dictionary<string, SteamInputHandle>();

        // Takes one of SteamInputControllerFlag
        public static SteamInputControllerFlag ControllerTakenOver { get; set; } = 0;
        // When this is used in a game, it is set automatically from ActionDefinition.xml file
        // This is used so that SteamInput knows how to know which buttons to show in the prompts for which action (so if we have a custom action set that adds 'left' at the end of a name, we don't want it to show a 'left' button prompt)
        public static Dictionary<string, string> ActionNameModifiers { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// When _initialized is true, this is true whatever _ready is. Otherwise it needs both
        /// base.Ready and a device-connected callback, unless Steam Input is disabled.
        /// </summary>
        public override bool Ready
        {
            get
            {
                if (base.Ready && _ready)
                {
                    return true;
                }
                else
                {
                    return _disabled ? true : _initialized;
                }
            }
        }

        /// <summary>
        /// With any takeover flag set, the controller's prompt family is checked against the
        /// matching bit. Example: a PS5 pad with the PS bit set is disabled. Other families, or no
        /// matching bit, defer to the base.
        /// </summary>
        protected override bool IsControllerDisabled(int type)
        {
            if (ControllerTakenOver != 0)
            {
                GamePadButtonType buttonType = GetButtonType((SyrirenInputType)type);

                switch (buttonType)
                {
                    case GamePadButtonType.PS3:
                    case GamePadButtonType.PS4:
                    case GamePadButtonType.PS5:
                        {
                            if ((ControllerTakenOver & SteamInputControllerFlag.PS) != 0)
                            {
                                return true;
                            }
                            break;
                        }
                    case GamePadButtonType.XBOX:
                    case GamePadButtonType.XBOXONE:
                        {
                            if ((ControllerTakenOver & SteamInputControllerFlag.Xbox) != 0)
                            {
                                return true;
                            }
                            break;
                        }
                    case GamePadButtonType.SWITCH:
                    case GamePadButtonType.SWITCH_LJOYCON:
                    case GamePadButtonType.SWITCH_RJOYCON:
                    case GamePadButtonType.SWITCH_PRO:
                        {
                            if ((ControllerTakenOver & SteamInputControllerFlag.Switch) != 0)
                            {
                                return true;
                            }
                            break;
                        }
                }
            }
            return base.IsControllerDisabled(type);
        }

        /// <summary>
        /// The order matters: handles are refreshed and Steam's frame is run before any action data
        /// is read, so the set, rumble and press-state updates below all see this frame's
        /// controllers.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (_initialized)
            {
                SteamInput.GetConnectedControllers(_handles);
                SteamInput.RunFrame(true);

                UpdateActiveSets();

                UpdateRumble(deltaTime);
                UpdateSomeonePressedSomething();
            }
        }

        /// <summary>
        /// Per slot and action, a down reading moves Released or JustReleased to JustPressed, and
        /// Pressed or JustPressed to Pressed. Up readings mirror this toward Released. So
        /// JustPressed lasts exactly one tick. Empty slots, or ticks where Ready and GameActive are
        /// not both true, reset every state to Released so no stale edge is reported later.
        /// </summary>
        private void UpdateSomeonePressedSomething()
        {
            bool canCheck = Ready && GameActive;
            for (int i = 0; i < Constants.STEAM_INPUT_MAX_COUNT; i++)
            {
                int controllerIndex = i;
                ulong handle = (ulong)_handles[controllerIndex];
                if (handle != INVALID_CONTROLLER_HANDLE && canCheck)
                {
                    if (_inputStates[i] == null)
                    {
                        _inputStates[i] = new ButtonPressState[_someonePressedHandles.Length];
                        for (int j = 0; j < _someonePressedHandles.Length; j++)
                        {
                            _inputStates[i][j] = ButtonPressState.Released;
                        }
                    }

                    for (int j = 0; j < _inputStates[i].Length; j++)
                    {
                        ulong data = _someonePressedHandles[j].Handle;
                        // An unresolved action handle is skipped and keeps its previous state.
                        if (data != INVALID_CONTROLLER_HANDLE)
                        {
                            if (SteamInput.GetDigitalActionData(new InputHandle_t(handle), new InputDigitalActionHandle_t(data)).bState == 1)
                            {
                                if (_inputStates[i][j] != ButtonPressState.Pressed && _inputStates[i][j] != ButtonPressState.JustPressed)
                                {
                                    _inputStates[i][j] = ButtonPressState.JustPressed;
                                }
                                else
                                {
                                    _inputStates[i][j] = ButtonPressState.Pressed;
                                }
                            }
                            else
                            {
                                if (_inputStates[i][j] != ButtonPressState.Released && _inputStates[i][j] != ButtonPressState.JustReleased)
                                {
                                    _inputStates[i][j] = ButtonPressState.JustReleased;
                                }
                                else
                                {
                                    _inputStates[i][j] = ButtonPressState.Released;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (_inputStates[i] != null)
                    {
                        for (int j = 0; j < _inputStates[i].Length; j++)
                        {
                            _inputStates[i][j] = ButtonPressState.Released;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A Steam controller counts as connected if its handle was in the slot array at the last
        /// Tick.
        /// </summary>
        public override bool IsDisconnected(SyrirenInputType input, ulong handle)
        {
            if (input == SyrirenInputType.CustomPlatformControllers)
            {
                for (int i = 0; i < _handles.Length; i++)
                {
                    if (_handles[i] == (InputHandle_t)handle)
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return base.IsDisconnected(input, handle);
            }
        }

        /// <summary>
        /// Runs for every slot, including empty ones. Motor strengths in the range 0 to 1 are
        /// scaled to the ushort range: 0.5 gives (ushort)32767.5 = 32767. When the game is
        /// inactive, durations are cleared and the motors stopped, so rumble does not resume when
        /// the game becomes active again.
        /// </summary>
        private void UpdateRumble(float deltaTime)
        {
            for (int i = 0; i < _handles.Length; i++)
            {
                if (GameActive)
                {
                    _rumbleInfo[i].Tick(deltaTime);
                    if (_rumbleInfo[i].Active)
                    {
                        SteamInput.TriggerVibration(_handles[i], (ushort)(_rumbleInfo[i].LeftMotor * ushort.MaxValue), (ushort)(_rumbleInfo[i].RightMotor * ushort.MaxValue));
                    }
                    else
                    {
                        SteamInput.TriggerVibration(_handles[i], 0, 0);
                    }
                }
                else
                {
                    _rumbleInfo[i].Reset();
                    SteamInput.TriggerVibration(_handles[i], 0, 0);
                }
            }
        }

        /// <summary>
        /// Device callbacks are enabled before SteamInput.Init, and the callback object is created
        /// before it too. Action sets and rumble slots are built only while _actionSets is empty,
        /// so a repeated Init neither re-adds dictionary keys, which Add would reject, nor replaces
        /// RumbleInfo objects. UpdateRumble, run from Tick only once _initialized is true, relies
        /// on those objects.
        /// </summary>
        public override void Init()
        {
            base.Init();

            if (SteamHelper.Initialized)
            {
                if (Environment.GetEnvironmentVariable("FNA_NUKE_STEAM_INPUT") != "1")
                {
                    SteamInput.EnableDeviceCallbacks();
                    _deviceConnectedCallback = Callback<SteamInputDeviceConnected_t>.Create(OnDeviceConnected);

                    //Try to use the Steam Input API
                    SteamInput.Init(true);

                    try
                    {
                        // A missing variable converts to 0. Unparsable text throws, and the catch
                        // leaves the previous flags in place.
                        ControllerTakenOver = (SteamInputControllerFlag)Convert.ToInt32(Environment.GetEnvironmentVariable("EnableConfiguratorSupport"));
                    }
                    catch (Exception)
                    { }

                    if (_actionSets.Count == 0)
                    {
                        // Updating ActionSets. Doing it in here because the instance is not here yet when this is constructed and data is filled
                        // Lazy but HopefullyFine
                        foreach(InputActionSet actionSet in InputActionManager.Singleton.ActionSets)
                        {
                            _actionSets.Add(actionSet.Name.ToLower(), new SteamInputHandle(actionSet.Name, SteamInputHandle.HandleType.ActionSet));
                        }

                        for (int i = 0; i < _rumbleInfo.Length; i++)
                        {
                            _rumbleInfo[i] = new RumbleInfo();
                        }
                    }
                    _initialized = true;
                }
                else
                {
                    _disabled = true;
                }
            }
        }

        void OnDeviceConnected(SteamInputDeviceConnected_t pCallback)
        {
            _ready = true;
        }

        /// <summary>
        /// Each connected slot gets its requested set, or "Menu" by default, as long as the set's
        /// handle resolved. The request is then reset to "Menu", so another set stays active only
        /// while ActivateSet is called before every Tick. Example: calling ActivateSet("Gameplay")
        /// once gives one tick of Gameplay, then Menu again.
        /// </summary>
        private void UpdateActiveSets()
        {
            for (int i = 0; i < _handles.Length; i++)
            {
                // Default to menu action set
                if (string.IsNullOrEmpty(_activeSet[i]))
                {
                    _activeSet[i] = "Menu";
                }

                if ((ulong)_handles[i] != 0 && _actionSets.TryGetValue(_activeSet[i].ToLower(), out SteamInputHandle inputHandle) && inputHandle.Valid)
                {
                    SteamInput.ActivateActionSet(_handles[i], new InputActionSetHandle_t(inputHandle.Handle));
                }

                _activeSet[i] = "Menu";
            }
        }

        /// <summary>
        /// For a connected Steam controller, the request is only stored and takes effect at the
        /// next Tick. The early return skips the base call in that case.
        /// </summary>
        public override void ActivateSet(string set, SyrirenInputType input, ulong handle)
        {
            if (_initialized && input == SyrirenInputType.CustomPlatformControllers && Ready)
            {
                for (int i = 0; i < _handles.Length; i++)
                {
                    if (_handles[i] == (InputHandle_t)handle)
                    {
                        _activeSet[i] = set;
                        return;
                    }
                }
            }

            base.ActivateSet(set, input, handle);
        }

        /// <summary>
        /// Scans slots in index order and takes the first whose MenuAccept reads down. This is a
        /// level check, so it keeps succeeding while the button is held. With i_bNotAnActivePlayer,
        /// controllers PlayerManager already uses are skipped. If no Steam slot matches, the base
        /// call assigns handle.
        /// </summary>
        public override SyrirenInputType SomeonePressedA(bool i_bAllowMouseClick, bool i_bNotAnActivePlayer, out ulong handle)
        {
            if (_initialized && Ready && GameActive)
            {
                for (int i = 0; i < Constants.STEAM_INPUT_MAX_COUNT; i++)
                {
                    int controllerIndex = i;
                    handle = (ulong)_handles[controllerIndex];
                    if (handle != 0)
                    {
                        ulong data = _pressedAHandle.Handle;
                        if (data != 0 && SteamInput.GetDigitalActionData(new InputHandle_t(handle), new InputDigitalActionHandle_t(data)).bState == 1)
                        {
                            if (!i_bNotAnActivePlayer || !PlayerManager.Singleton.ControllerAlreadyUsed(SyrirenInputType.CustomPlatformControllers, handle))
                            {
                                return SyrirenInputType.CustomPlatformControllers;
                            }
                        }
                    }
                }
            }

            return base.SomeonePressedA(i_bAllowMouseClick, i_bNotAnActivePlayer, out handle);
        }

        /// <summary>
        /// A level check like SomeonePressedA, accepting either pause action on the first connected
        /// slot that shows one down.
        /// </summary>
        public override SyrirenInputType SomeonePressedStart(bool i_bAllowMouseClick, bool i_bRequireControllerActive, out ulong handle)
        {
            handle = 0;
            if (_initialized && Ready && GameActive)
            {
                for (int controllerIndex = 0; controllerIndex < Constants.STEAM_INPUT_MAX_COUNT; controllerIndex++)
                {
                    handle = (ulong)_handles[controllerIndex];
                    if (handle != 0)
                    {
                        foreach (SteamInputHandle startButtonHandle in _someonePressedStart)
                        {
                            ulong data = startButtonHandle.Handle;
                            if (data != 0 && SteamInput.GetDigitalActionData(new InputHandle_t(handle), new InputDigitalActionHandle_t(data)).bState == 1)
                            {
                                return SyrirenInputType.CustomPlatformControllers;
                            }
                        }
                    }
                }
            }

            return base.SomeonePressedStart(i_bAllowMouseClick, i_bRequireControllerActive, out handle);
        }

        /// <summary>
        /// Unlike the A and Start checks, this is edge-based: it reports a controller only on the
        /// tick one of the five menu actions reached JustPressed in the last Tick.
        /// </summary>
        public override SyrirenInputType SomeonePressedSomething(bool allowMouseClick, bool allowMoving, out ulong handle)
        {
            handle = 0;
            if (_initialized && Ready && GameActive)
            {
                for (int i = 0; i < Constants.STEAM_INPUT_MAX_COUNT; i++)
                {
                    int controllerIndex = i;
                    ulong _handle = (ulong)_handles[controllerIndex];
                    if (_handle != 0)
                    {
                        for (int j = 0; j < _inputStates[i].Length; j++)
                        {
                            if (_inputStates[i][j] == ButtonPressState.JustPressed)
                            {
                                handle = _handle;
                                return SyrirenInputType.CustomPlatformControllers;
                            }
                        }
                    }
                }
            }

            return base.SomeonePressedSomething(allowMouseClick, allowMoving, out handle);
        }

        /// <summary>
        /// Reports the first connected Steam slot's handle. Without one, or when Steam Input is
        /// disabled, the base decides.
        /// </summary>
        public override int HasPluggedInController(out ulong handle)
        {
            handle = 0;
            if (_initialized && Ready && !_disabled)
            {
                for (int controllerIndex = 0; controllerIndex < Constants.STEAM_INPUT_MAX_COUNT; controllerIndex++)
                {
                    handle = (ulong)_handles[controllerIndex];
                    if (handle != 0)
                    {
                        return 13;
                    }
                }
            }
            return base.HasPluggedInController(out handle);
        }

        /// <summary>
        /// A level check of the five menu actions for one specific handle; Ready is not consulted
        /// here.
        /// </summary>
        public override bool IsPressingSomething(SyrirenInputType syrirenInput, ulong handle)
        {
            if (_initialized && GameActive && syrirenInput == SyrirenInputType.CustomPlatformControllers && handle != 0)
            {
                foreach (SteamInputHandle startButtonHandle in _someonePressedHandles)
                {
                    ulong data = startButtonHandle.Handle;
                    if (data != 0 && SteamInput.GetDigitalActionData(new InputHandle_t(handle), new InputDigitalActionHandle_t(data)).bState == 1)
                    {
                        return true;
                    }
                }
            }

            return base.IsPressingSomething(syrirenInput, handle);
        }

        /// <summary>
        /// The base always receives the call. For a connected Steam controller, the values replace
        /// that slot's current rumble and are sent to the device at the next Tick's UpdateRumble.
        /// </summary>
        public override void SetRumble(SyrirenInputType controllerType, ulong handle, float leftMotor, float rightMotor, float duration)
        {
            base.SetRumble(controllerType, handle, leftMotor, rightMotor, duration);

            if (GameActive && controllerType == SyrirenInputType.CustomPlatformControllers && _initialized)
            {
                if (handle != 0)
                {
                    for (int i = 0; i < _handles.Length; i++)
                    {
                        if (_handles[i] == (InputHandle_t)handle)
                        {
                            _rumbleInfo[i].Duration = duration;
                            _rumbleInfo[i].LeftMotor = leftMotor;
                            _rumbleInfo[i].RightMotor = rightMotor;
                            return;
                        }
                    }
                }
            }
        }
    }
}
