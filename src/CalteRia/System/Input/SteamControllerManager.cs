/*
 * Wraps a native Steam controller library through P/Invoke and turns its action data into
 * per-controller button and analog state, with up to 16 controller slots. Init looks up a native
 * handle for each value name of three enum types and sizes every slot's arrays from the enum
 * counts. Init must succeed before the rest works; after that Tick runs once per frame: it pumps
 * the native library, reassigns controller handles to slots when the connected count changes, then
 * polls every slot. The query methods only read the stored current and previous values, so edge
 * tests such as IsButtonJustPressed compare the two most recent Tick results.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Runtime.InteropServices;
using NLog;

namespace CalteRia.Input
{   
    /// <summary>
    /// Every slot and binding array lives in this instance, so the queries must go to the same
    /// instance that Init and Tick were called on.
    /// </summary>
    public class SteamControllerManager
    {
        // ******************** pinvoke to the steamworks community wrapper ******************** 
        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        [return: MarshalAsAttribute(UnmanagedType.I1)]
        private static extern bool SyrirenSteamController_Init();

        /// <summary>
        /// Init and Tick call this before they ask for controllers or action data.
        /// </summary>
        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        private static extern void SyrirenSteamController_RunFrame();

        /// <summary>
        /// Init treats a returned handle of 0 as a binding that was not found, but still stores it.
        /// </summary>
        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern UInt64 SyrirenSteamController_GetDigitalActionHandle(string pszActionName);

        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        private static extern Int32 SyrirenSteamController_GetControllersConnected();

        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        private static extern UInt64 SyrirenSteamController_GetControllerForGamepadIndex(Int32 index);

        /// <summary>
        /// The result is a one-byte bool that is true while the digital action is held;
        /// UpdateController maps true to Pressed.
        /// </summary>
        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        [return: MarshalAsAttribute(UnmanagedType.I1)]
        private static extern bool SyrirenSteamController_GetDigitalActionData(UInt64 handle, UInt64 action);

        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern UInt64 SyrirenSteamController_GetAnalogActionHandle(string pszActionSetName);

        /// <summary>
        /// Of these fields UpdateController reads only x and y.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 13)]
        public struct ControllerAnalogActionData_t
        {
            public Int32 eMode;
            public Single x;
            public Single y;
            public bool bActive;
        };

        /// <summary>
        /// The native side fills the struct passed by ref; the caller passes in a fresh default
        /// instance.
        /// </summary>
        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SyrirenSteamController_GetAnalogActionData(UInt64 controllerHandle, UInt64 analogActionHandle, ref ControllerAnalogActionData_t data);

        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern UInt64 SyrirenSteamController_GetActionSetHandle(string pszActionName);

        /// <summary>
        /// SetActionSet calls this on every call, even when the set has not changed.
        /// </summary>
        [DllImport("SyrirenSteam.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void SyrirenSteamController_ActivateActionSet(UInt64 handle, UInt64 actionSet);
      
        // ******************** class interface ********************
        // the maximum number of controllers this will support
        public const int MAX_STEAM_CONTROLLERS = 16;
        /// <summary>
        /// Used only to warn about enum names with no matching Steam binding.
        /// </summary>
        private static Logger log = LogManager.GetCurrentClassLogger();

		// whether the Steamworks API is currently active
        private bool initialized = false;
        // the number of steam controllers connected
        private int connectedControllersCount = 0;
        // handles to the bindings for each monogame button	

        private UInt64[] buttonBinding = null;
        /// <summary>
        /// Parallel to the analog enum in Enum.GetValues order, so position i here is the analogid
        /// that GetAnalog takes.
        /// </summary>
        private UInt64[] analogButtonBinding = null;
        /// <summary>
        /// Indexed by the actionSetId passed to SetActionSet.
        /// </summary>
        private UInt64[] actionSets = null;

        // state of each physical controller
        private SteamControllerState[] controllerState = new SteamControllerState[MAX_STEAM_CONTROLLERS];

        /// <summary>
        /// Each parameter is an enum type, and each value's ToString name is used as the Steam
        /// action name. Enum.GetValues returns values sorted by their underlying value, so a
        /// button's array position is its rank in that order. For example, enum { Jump = 0, Fire =
        /// 1 } puts Fire at button index 1. The whole body runs at most once while initialized is
        /// true.
        /// </summary>
        public void Init(global::System.Type buttons, global::System.Type analogBtns, global::System.Type actionsets)
        {
            if (!initialized)
            {
				// initialize the Steamworks API
                initialized = SyrirenSteamController_Init();
                // If native init fails, no arrays are created and initialized stays false, so Tick
                // does nothing and a later Init call tries again.
                if (initialized)
                {   
					// load button bindings
                    var buttonValues = Enum.GetValues(buttons);
                    var analogButtonValues = Enum.GetValues(analogBtns);

					// initialize controller state
                    for (int i = 0; i < MAX_STEAM_CONTROLLERS; ++i)
                    {
                        // All 16 slots get arrays at once, so a controller can land in any slot
                        // later without further allocation.
                        controllerState[i] = new SteamControllerState();
                        controllerState[i].ButtonStates = new ButtonState[buttonValues.Length];
                        controllerState[i].PreviousButtonStates = new ButtonState[buttonValues.Length];
                        controllerState[i].AnalogButtons = new Vector2[analogButtonValues.Length];
                        controllerState[i].PreviousAnalogButtons = new Vector2[analogButtonValues.Length];
                        // Starts every slot with buttons Released and sticks at zero.
                        ResetButtonStates(i);
                    }

                    // grab the handles for each button in the enum
                    buttonBinding = new UInt64[buttonValues.Length];
                    int index = 0;
                    foreach (var value in buttonValues)
                    {
                        // The position index keeps buttonBinding in step with ButtonStates and
                        // PreviousButtonStates.
                        buttonBinding[index] = SyrirenSteamController_GetDigitalActionHandle(value.ToString());
                        if (buttonBinding[index] == 0)
                        {
                            log.Warn(string.Format("Steam button binding for {0} not found.", value.ToString()));
                        }
                        ++index;
                    }

                    analogButtonBinding = new UInt64[analogButtonValues.Length];
                    index = 0;
                    foreach (var value in analogButtonValues)
                    {
                        analogButtonBinding[index] = SyrirenSteamController_GetAnalogActionHandle(value.ToString());
                        if (analogButtonBinding[index] == 0)
                        {
                            log.Warn(string.Format("Steam analog button binding for {0} not found.", value.ToString()));
                        }
                        ++index;
                    }

                    // Action set handles are looked up the same way, so actionSets[id] matches the
                    // id'th value of the action set enum.
                    var actionSetValues = Enum.GetValues(actionsets);
                    actionSets = new UInt64[actionSetValues.Length];
                    index = 0;
                    foreach(var value in actionSetValues)
                    {
                        actionSets[index] = SyrirenSteamController_GetActionSetHandle(value.ToString());
                        if (actionSets[index] == 0)
                        {
                            log.Warn(string.Format("Steam action set {0} not found.", value.ToString()));
                        }
                        ++index;
                    }

                    // call RunFrame before attempting to manipulate or assign any controllers
                    SyrirenSteamController_RunFrame();

					// locate and assign supported controllers
                    AssignControllers();
                }
            }
        }

        /// <summary>
        /// Clears both current and previous values, so a controller new to a slot starts with no
        /// held buttons or stick values from the slot's last user.
        /// </summary>
        private void ResetButtonStates(int id)
        {
            for (int i = 0; i < controllerState[id].ButtonStates.Length; ++i)
            {
                controllerState[id].ButtonStates[i] = ButtonState.Released;
                controllerState[id].PreviousButtonStates[i] = ButtonState.Released;
            }
            for (int i = 0; i < controllerState[id].AnalogButtons.Length; ++i)
            {
                controllerState[id].AnalogButtons[i] = Vector2.Zero;
                controllerState[id].PreviousAnalogButtons[i] = Vector2.Zero;
            }
        }

        // return the index of the steam controller for this handle
		// assign to {unused, least recently checked} steam controller if steam controller for this handle is not found
        private int FindControllerId(UInt64 controllerHandle)
        {
            // First choice is the slot that already holds this handle, so a controller keeps its
            // slot and state.
            for (int i = 0; i < MAX_STEAM_CONTROLLERS; ++i)
            {
                if (controllerState[i].ControllerHandle == controllerHandle)
                {
                    return i;
                }
            }

            // Next choice is the lowest slot with handle 0, which marks a slot never assigned.
            for (int i = 0; i < MAX_STEAM_CONTROLLERS; ++i)
            {
                if (controllerState[i].ControllerHandle == 0)
                {
                    return i;
                }
            }

            // Otherwise the slot with the oldest LastConnectionCheck is reused. If no span is
            // greater than zero (every check at or after now), the method returns
            // MAX_STEAM_CONTROLLERS, which AssignControllers reads as no room.
            TimeSpan longestSpanTime = new TimeSpan(0);
            DateTime currentTime = DateTime.Now;
            // MAX_STEAM_CONTROLLERS is an out-of-range sentinel meaning no slot was chosen.
            int oldestIndex = MAX_STEAM_CONTROLLERS;

            for (int i = 0; i < MAX_STEAM_CONTROLLERS; ++i)
            {
                // For example, checks made 5 s and 2 s ago give spans of 5 s and 2 s, so the 5 s
                // slot is picked.
                TimeSpan thisSpanTime = currentTime - controllerState[i].LastConnectionCheck;
                if (thisSpanTime > longestSpanTime)
                {
                    oldestIndex = i;
                    longestSpanTime = thisSpanTime;
                }
            }
            return oldestIndex;
        }

        /// <summary>
        /// The index is not range checked and must be 0 to 15.
        /// </summary>
        public bool IsConnected(int index)
        {
            return controllerState[index].Connected;
        }

        /// <summary>
        /// True only on the first Tick where the button reads Pressed after reading Released. It
        /// returns false while the slot is disconnected or during the Tick after an action set
        /// change.
        /// </summary>
        public bool IsButtonJustPressed(int index, int button)
        {
            if (controllerState[index].Connected && !controllerState[index].SuspendOneFrame)
                return controllerState[index].ButtonStates[button] == ButtonState.Pressed && controllerState[index].PreviousButtonStates[button] == ButtonState.Released;
            return false;
        }

        /// <summary>
        /// Holds true on every Tick while pressed, under the same connected and suspend gates.
        /// </summary>
        public bool IsButtonPressed(int index, int button)
        {
            if (controllerState[index].Connected && !controllerState[index].SuspendOneFrame)
                return controllerState[index].ButtonStates[button] == ButtonState.Pressed;
            return false;
        }

        /// <summary>
        /// The mirror of IsButtonJustPressed: Released now and Pressed on the Tick before.
        /// </summary>
        public bool IsButtonJustReleased(int index, int button)
        {
            if (controllerState[index].Connected && !controllerState[index].SuspendOneFrame)
                return controllerState[index].ButtonStates[button] == ButtonState.Released && controllerState[index].PreviousButtonStates[button] == ButtonState.Pressed;
            return false;
        }

        /// <summary>
        /// Rebuilds the mapping from native gamepad index to slot, but only when the count from the
        /// library differs from the count stored last time.
        /// </summary>
        private void AssignControllers()
		{
			// find out how many controllers we have
            int controllersConnected = SyrirenSteamController_GetControllersConnected();

            // if this hasn't changed no need to do furture processing
            if (controllersConnected == connectedControllersCount)
            {
                return;
            }

            // Storing the count is what lets the early return skip later Ticks until the count
            // changes.
            connectedControllersCount = controllersConnected;
            
            // reset connected status on all controllers. those still connected will be properly assigned in the next loop
            for (int i = 0; i < MAX_STEAM_CONTROLLERS; i++)
            {
                // Only Connected is cleared; each slot keeps its handle, so a controller that is
                // still present finds its old slot again in FindControllerId's first pass.
                controllerState[i].Connected = false;
            }

            // Native gamepad indices run from 0 to count - 1.
            for (int i = 0; i < connectedControllersCount; i++)
            {
                // grab the controller for this index from the wrapper
                ulong controllerHandle = SyrirenSteamController_GetControllerForGamepadIndex(i);

                // find our controller state array index for this controller
                int steamControllersIndex = FindControllerId(controllerHandle);

                // if we didnt already have this controller found and theres room in the controllerState array
                // for another controller then store the handle, etc...
                if (steamControllersIndex != MAX_STEAM_CONTROLLERS)
                {
                    // Reached only when FindControllerId found a slot below the sentinel.
                    controllerState[steamControllersIndex].Connected = true;
                    // if this is a new controller reset state
                    if (controllerHandle != controllerState[steamControllersIndex].ControllerHandle)
                        ResetButtonStates(steamControllersIndex);
                    // Store the handle after the compare above, which needs the previous handle to
                    // spot a new controller.
                    controllerState[steamControllersIndex].ControllerHandle = controllerHandle;
                    // Refreshes the timestamp that FindControllerId uses to pick the least
                    // recently seen slot.
                    controllerState[steamControllersIndex].LastConnectionCheck = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// A changed id sets SuspendOneFrame. Until the next UpdateController finishes, queries
        /// return false or zero, and that update copies current into previous, so the switch cannot
        /// report an edge.
        /// </summary>
        public void SetActionSet(int index, int actionSetId)
        {
            if (initialized && index >= 0 && index < MAX_STEAM_CONTROLLERS && controllerState[index].Connected)
            {
                SyrirenSteamController_ActivateActionSet(controllerState[index].ControllerHandle, actionSets[actionSetId]);
                if (controllerState[index].CurrentActionSet != actionSetId)
                {
                    controllerState[index].CurrentActionSet = actionSetId;
                    controllerState[index].SuspendOneFrame = true;
                }
            }
        }

        /// <summary>
        /// Returns 0 for an out-of-range or disconnected slot, which is the same as action set 0.
        /// </summary>
        public int GetCurrentActionSet(int index)
        {
            if (initialized && index >= 0 && index < MAX_STEAM_CONTROLLERS && controllerState[index].Connected)
                return controllerState[index].CurrentActionSet;

            return 0;
        }

        /// <summary>
        /// With delta set, it returns the change since the previous Tick. For example, (0.5, 0) now
        /// and (0.2, 0) before gives (0.3, 0).
        /// </summary>
        public Vector2 GetAnalog(int index, int analogid, bool delta)
        {
            if (controllerState[index].Connected && !controllerState[index].SuspendOneFrame)
            {
                if (delta)
                    return controllerState[index].AnalogButtons[analogid] - controllerState[index].PreviousAnalogButtons[analogid];
                else
                    return controllerState[index].AnalogButtons[analogid];
            }
            else
                return Vector2.Zero;
        }

        /// <summary>
        /// Runs for every slot on each Tick. Connected slots shift current values to previous and
        /// read new ones; disconnected slots are forced to zero or Released.
        /// </summary>
        private void UpdateController(int index)
        {
            for (int i = 0; i < analogButtonBinding.Length; i++)
            {
                if (controllerState[index].Connected)
                {
                    // The shift must come before the native read, or the previous value would be
                    // lost.
                    controllerState[index].PreviousAnalogButtons[i] = controllerState[index].AnalogButtons[i];
                    ControllerAnalogActionData_t outData = new ControllerAnalogActionData_t();
                    SyrirenSteamController_GetAnalogActionData(controllerState[index].ControllerHandle, analogButtonBinding[i], ref outData);
                    controllerState[index].AnalogButtons[i] = new Vector2(outData.x, outData.y);
                    // While suspended, previous is set equal to current, so delta is zero on the
                    // next query.
                    if (controllerState[index].SuspendOneFrame)
                        controllerState[index].PreviousAnalogButtons[i] = controllerState[index].AnalogButtons[i];
                }
                else
                {
                    controllerState[index].PreviousAnalogButtons[i] = Vector2.Zero;
                    controllerState[index].AnalogButtons[i] = Vector2.Zero;
                }
            }

            for (int i = 0; i < buttonBinding.Length; i++)
            {
                if (controllerState[index].Connected)
                {
                    controllerState[index].PreviousButtonStates[i] = controllerState[index].ButtonStates[i];
                    // This reads the same handle order that Init stored.
                    controllerState[index].ButtonStates[i] = SyrirenSteamController_GetDigitalActionData(controllerState[index].ControllerHandle, buttonBinding[i]) ? ButtonState.Pressed : ButtonState.Released;
                    if (controllerState[index].SuspendOneFrame)
                        controllerState[index].PreviousButtonStates[i] = controllerState[index].ButtonStates[i];
                }
                else
                {
                    controllerState[index].PreviousButtonStates[i] = ButtonState.Released;
                    controllerState[index].ButtonStates[i] = ButtonState.Released;
                }
            }
            // The suspension is cleared here, so it lasts exactly one update.
            controllerState[index].SuspendOneFrame = false;
        }

        /// <summary>
        /// The order matters: RunFrame refreshes the native state, AssignControllers fixes the slot
        /// mapping, and then each of the 16 slots is polled.
        /// </summary>
        public void Tick(float i_fDeltaTime)
        {
            if (initialized)
            {
                SyrirenSteamController_RunFrame();
                AssignControllers();
				// loop through all steam controllers
                for (int i = 0; i < MAX_STEAM_CONTROLLERS; ++i)
                {
                    // update flagged controller state
                    UpdateController(i);
                }
            }
        }

        // ******************** inner classes ********************
        private class SteamControllerState
        {
            // whether we should ignore this frame completely, used for when action set changes, so we don't trigger actions
            public bool SuspendOneFrame { get; set; }

            // the active action set
            public int CurrentActionSet { get; set; }
            
            // whether this controller is connected and we can use it
            public bool Connected { get; set; }

            // the handle for the controller from Steam
            public UInt64 ControllerHandle { get; set; }

            // when a controller was last returned from the wrapper (is it still actually connected?)
            public DateTime LastConnectionCheck { get; set; }

            // state of each monogame button
            public ButtonState[] ButtonStates = null;
            /// <summary>
            /// Indexed the same way as buttonBinding.
            /// </summary>
            public ButtonState[] PreviousButtonStates = null;
            /// <summary>
            /// Indexed the same way as analogButtonBinding, as are the previous values below.
            /// </summary>
            public Vector2[] AnalogButtons = null;
            public Vector2[] PreviousAnalogButtons = null;

            // constructor, default has everything sensible
            public SteamControllerState()
            {
                SuspendOneFrame = false;
                // A handle of 0 marks the slot as free for FindControllerId's second pass.
                ControllerHandle = 0;
                Connected = false;
                // A new slot counts as checked at construction time for the oldest-slot search.
                LastConnectionCheck = DateTime.Now;
                CurrentActionSet = 0;
            }
        }
    }
}
