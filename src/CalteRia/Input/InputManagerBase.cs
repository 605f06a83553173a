/*
 * Polls the keyboard, up to six gamepads and the mouse once per Tick, keeping both the current and
 * the previous frame's state so that held, just-pressed and just-released queries can compare two
 * polls. Per-pad arrays are indexed by a slot found by subtracting SyrirenInputType.Controller0
 * from an input type. Rumble force and duration are stored per slot and reapplied on each Tick
 * until the timer runs out. Recorded frames can overwrite the live keyboard state and pad slot 0
 * through ApplyInputFrame once Tick has polled. Higher-level helpers scan every device to find who
 * pressed Start, accept or anything, and convert between the engine's button enum and FNA's
 * Buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Helper;
using CalteRia.Player;

namespace CalteRia.Input
{
	/// <summary>
	/// Provides a centralized interface to query input devices
	/// while abstracting away platform specific APIs.
	/// </summary>
	public abstract class InputManagerBase
	{
		/// <summary>
		/// Thumbstick deflection a stick must pass before it counts as a direction. Digital reads
		/// test each axis against it separately. Smoothed reads test the vector length against its
		/// square instead.
		/// </summary>
		public const float INPUTMANAGER_THUMBSTICK_ACCEPTANCE = 0.5f;
		/// <summary>
		/// Squared so the length test can use LengthSquared without a square root. With 0.5 this is
		/// 0.25, so a smoothed stick at (0.3, 0.4) has squared length 0.25 and is kept, while (0.3,
		/// 0.3) gives 0.18 and is zeroed.
		/// </summary>
		public const float INPUTMANAGER_THUMBSTICK_ACCEPTANCE_SQR = INPUTMANAGER_THUMBSTICK_ACCEPTANCE * INPUTMANAGER_THUMBSTICK_ACCEPTANCE;

		/// <summary>
		/// Sizes every per-pad array. Controller ids are also clamped by comparing against
		/// SyrirenInputType.Controller5, so this count and that enum range have to stay in step.
		/// </summary>
		public const int MAX_CONTROLLERS = 6;

		//FNA's Keys enumeration doesn't exactly support D0, D1 etc. So, we have to grab all the enumerations and do this magic on the pressed keys...
		private System.Array _enumKeys = Enum.GetValues(typeof (Keys));

		public enum RecordingState
		{
			Idle,
			Recording,
			Playing
		}

		public RecordingState recordingState;
		public int currentPlaybackFrameIndex = 0;
		public float playbackTime = 0f;

		private KeyboardState keyboardState = Keyboard.GetState();
		private KeyboardState keyboardOldState = Keyboard.GetState();
		/// <summary>
		/// Per-key mask indexed by the integer value of Keys. Tick clears it at the start of every
		/// frame. A set entry makes IsKeyPressed and IsKeyJustPressed report that key as up for the
		/// rest of the frame. Keys whose value is 256 or more bypass the mask, and
		/// IsKeyJustReleased never reads it.
		/// </summary>
		private bool[] keyboardIgnore = new bool[256];

		/// <summary>
		/// Tick copies each current entry into the old array before polling, so the just-pressed
		/// and just-released tests always compare two consecutive polls.
		/// </summary>
		private GamePadState[] gamePadState = new GamePadState[MAX_CONTROLLERS];
		private GamePadState[] gamePadOldState = new GamePadState[MAX_CONTROLLERS];
		/// <summary>
		/// Read by ApplyRumble to detect pads that have only one vibration motor.
		/// </summary>
		private GamePadCapabilities[] gamePadCapabilities = new GamePadCapabilities[MAX_CONTROLLERS];
		/// <summary>
		/// Force per motor and remaining duration per slot, all set by SetRumble. Tick subtracts
		/// deltaTime from the timer and resends the stored forces until the timer reaches zero,
		/// then stops the motors.
		/// </summary>
		private float[] gamePadRumbleLeftForce = new float[MAX_CONTROLLERS];
		private float[] gamePadRumbleRightForce = new float[MAX_CONTROLLERS];
		private float[] gamePadRumbleTimer = new float[MAX_CONTROLLERS];
		/// <summary>
		/// Per-slot rumble permission, set to true for every slot by the constructor. A false entry
		/// ends an active rumble at the next Tick and stops SetRumble from starting a new one.
		/// </summary>
		private bool[] allowRumble = new bool[MAX_CONTROLLERS];
		// Switch between fullscreen and window mode fires multiple Trigger() calls due to focus change. This is workaround for that.
		private bool wasFullscreenHotkeyPressed;
		/// <summary>
		/// Paired with wasFullscreenHotkeyPressed as the current and previous value of an edge
		/// detector that IsFullscreenHotkeyJustPressed reads.
		/// </summary>
		private bool isFullscreenHotkeyPressed;
		private MouseState mouseState = Mouse.GetState();
		private MouseState mouseOldState = Mouse.GetState();
		/// <summary>
		/// Mouse position in device pixels taken from the previous poll, or the value written by
		/// SetMousePosition or ResetMouse. GetMouseDeltaPosition measures movement from it.
		/// </summary>
		private Vector2 oldMousePos = Vector2.Zero;
		private static InputManager singleton;
        

		/// <summary>
		/// Set by the base constructor each time an instance is created, so the most recently
		/// constructed manager is the one returned.
		/// </summary>
		public static InputManager Singleton { get { return singleton; } }
		/// <summary>
		/// While false, Tick replaces keyboard and pad states with empty ones, stops rumble, and
		/// reports all mouse buttons as released. The mouse delta is also reported as zero.
		/// </summary>
		public bool GameActive { get; set; }
		public bool[] AllowRumble 
		{ 
			get 
			{
				return allowRumble;
			}
			set 
			{
				allowRumble = value;
			}
		}
		
		/// <summary>
		/// Combined with a PlayStation pad type in ShouldSwapAcceptCancel to swap the A and B
		/// buttons.
		/// </summary>
		public bool IsJapanese { get; set; }
		public bool RelativeMouseMovementActive { get; set; }
		public static bool DualStickMode { get; set; }
		public static int KeyboardControlPresetID { get; set; }
		/// <summary>
		/// The base class reports true; platform subclasses can override it.
		/// </summary>
		public virtual bool Ready { get { return true; } }

		/// <summary>
		/// The cast requires the runtime type to be InputManager or a subclass of it, otherwise
		/// construction throws. It also takes an initial snapshot of each pad, so the first Tick
		/// has an old state to copy.
		/// </summary>
		public InputManagerBase()
		{
			//if we got here somehow save over us, stupid!
			singleton = (InputManager)this;
			
			IsJapanese = false;
			GameActive = true;
		
			for (int i = 0; i < MAX_CONTROLLERS; i++)
			{
				allowRumble[i] = true;
				gamePadState[i] = GamePad.GetState((PlayerIndex)i);
			}
		}
		
		/// <summary>
		/// Initializes the singleton InputManager.
		/// This is done in a separate method from the constructor
		/// so that per platform inheritance customization hooks
		/// are available.
		/// </summary>
		public virtual void Init()
		{
		}

		/// <summary>
		/// Should be called once per update.
		/// Platforms can override to provide custom implementations
		/// but must call the base behavior.
		/// </summary>
		/// <param name="deltaTime">The time since OnUpdate was last called, in milliseconds</param>
		public virtual void Tick(float deltaTime)
		{
			// The old state has to be saved before polling. If the order were reversed, current
			// and old would match and no key would ever read as just pressed.
			keyboardOldState = keyboardState;
			if (GameActive)
			{
				keyboardState = Keyboard.GetState();
			}
			else
			{
				// An empty state makes every key read as up. A key that is still held when
				// activity resumes will then register as just pressed on the next Tick.
				keyboardState = new KeyboardState();
			}
			// Keys consumed on one frame are hidden only for that frame. While a combination stays
			// held, it has to be consumed again on every Tick.
			for (int i = 0; i < keyboardIgnore.Length; i++)
			{
				keyboardIgnore[i] = false;
			}

			// Fullscreen switch
			wasFullscreenHotkeyPressed = isFullscreenHotkeyPressed;
			// Enter is read here before the mask entry below is set, so it is still visible to
			// this check. When Alt is also held, Enter is then hidden from the other key queries
			// for the rest of this frame.
			if (IsKeyPressed(Keys.Enter))
			{
				if (IsKeyPressed(Keys.LeftAlt) || IsKeyPressed(Keys.RightAlt))
				{
					//consume the input once the game is running, so that next time the game is focused
					//the hotkey won't be active anymore
					isFullscreenHotkeyPressed = true;
					keyboardIgnore[(int)Keys.Enter] = true;
				}
				else
				{
					isFullscreenHotkeyPressed = false;
				}
			}
			else
            {
				isFullscreenHotkeyPressed = false;				
			}

			// Gamepad input
			for (int i = 0; i < MAX_CONTROLLERS; i++)
			{
				gamePadOldState[i] = gamePadState[i];
				if (GameActive)
				{
					// FNA applies a circular dead zone to the sticks when polling.
					gamePadState[i] = GamePad.GetState((PlayerIndex)i, GamePadDeadZone.Circular);
					// A disabled slot is blanked to a default state, which reads as not connected.
					// If a rumble was running, it is stopped once and its timer cleared.
					if (IsControllerDisabled(i)) {
						gamePadState[i] = new GamePadState();
						// Stop the rumble if it's happening
						if (gamePadRumbleTimer[i] > 0.0f) {
							gamePadRumbleTimer[i] = 0.0f;
							ApplyRumble((SyrirenInputType)((int)SyrirenInputType.Controller0 + i), 0.0f, 0.0f);
						}
					} else if (gamePadRumbleTimer[i] > 0.0f)
					{
						// If rumble has been disallowed, the rumble ends immediately. Otherwise
						// the timer counts down in the same units as deltaTime. For example, 500
						// with a deltaTime of 16 leaves 484 and the stored forces are sent again.
						// Once the timer is at or below zero the motors are zeroed, and this block
						// is skipped on later Ticks.
						if (!AllowRumble[i]) 
						{
							gamePadRumbleTimer[i] = 0.0f;							
						}
						else
						{
							gamePadRumbleTimer[i] -= deltaTime;
						}

						if(gamePadRumbleTimer[i] <= 0.0f)
						{
							ApplyRumble((SyrirenInputType)((int)SyrirenInputType.Controller0 + i), 0.0f, 0.0f);
						}
						else
						{
							ApplyRumble((SyrirenInputType)((int)SyrirenInputType.Controller0 + i), gamePadRumbleLeftForce[i], gamePadRumbleRightForce[i]);
						}
					}
				}
				else
				{
					// While inactive, every slot is blanked and sent a zero-vibration command on
					// every Tick.
					gamePadState[i] = new GamePadState();
					//Stop the rumble if it's happening
					gamePadRumbleTimer[i] = 0.0f;
					ApplyRumble((SyrirenInputType)((int)SyrirenInputType.Controller0 + i), 0.0f, 0.0f);
				}
			}

			// Mouse input
			if (Renderer.Singleton != null && !Renderer.Singleton.HasNoMouse && EngineSettings.Singleton.MenuAllowMouse)
			{
				mouseOldState = mouseState;
				// Taken from the state before it is replaced, so it holds last frame's position in
				// device pixels.
				oldMousePos = new Vector2(mouseState.X, mouseState.Y);
				// With no active game or no SDL window holding mouse focus, the position and wheel
				// are kept but all five buttons are forced to released.
				if (!GameActive || SDL2.SDL.SDL_GetMouseFocus() == IntPtr.Zero)
				{
					mouseState = new MouseState(mouseState.X, mouseState.Y, mouseState.ScrollWheelValue, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
				}
				else
				{
					mouseState = Mouse.GetState();
				}
			}
		}

		/// <summary>
		/// Fill the passed in KeyboardState with fields corresponding to what is currently being pressed.
		/// </summary>
		/// <param name="i_keyboard">The returned value of a call to recordKeys</param>
		public void FillInputFrame(ref KeyboardRecorder i_keyboard, ref GamePadRecorder i_gamePad)
		{
			// Only pad slot 0 is recorded, matching ApplyInputFrame, which replays into slot 0
			// only.
			i_keyboard.UpdateKeys(keyboardState);

			//Gamepad
			i_gamePad.UpdateGamePad(gamePadState[0]);
		}

		/// <summary>
		/// Only the current keyboard state is rebuilt; keyboardOldState is left alone. A disabled
		/// key that was down last frame therefore reads as just released on this frame.
		/// </summary>
		public void ApplyDisableKeys(List<Microsoft.Xna.Framework.Input.Keys> DisabledKeys)
		{
			List<Microsoft.Xna.Framework.Input.Keys> pressedKeys = keyboardState.GetPressedKeys().ToList();
			pressedKeys = pressedKeys.Except(DisabledKeys).ToList();
			keyboardState = new KeyboardState(pressedKeys.ToArray());
		}

		/// <summary>
		/// This is evil. Fill the InputManager InputState items with the recorded info.
		/// </summary>
		/// <param name="i_keyboard">The returned value of a call to recordKeys</param>
		public void ApplyInputFrame( KeyboardRecorder i_keyboardNext,
									List<Microsoft.Xna.Framework.Input.Keys> i_enabledKeys, List<Microsoft.Xna.Framework.Input.Keys> i_disabledKeys,
									GamePadRecorder i_gamePad, GamePadRecorder i_gamePadPrev = null)
		{
			// Computes ((live ∩ enabled) ∪ recorded) − disabled. For example, live {A, Space} with
			// enabled {Space}, recorded {Left} and disabled {Left} gives {Space}. This must run
			// after Tick, because Tick overwrites both keyboardState and gamePadState.
			List<Microsoft.Xna.Framework.Input.Keys> pressedKeys = keyboardState.GetPressedKeys().ToList();
			//keep only the stuff user wants
			pressedKeys = pressedKeys.Intersect(i_enabledKeys).ToList();
			//add what was recorded
			pressedKeys = pressedKeys.Union(i_keyboardNext.GetPressedKeys()).ToList();
			//remove what's disabled
			pressedKeys = pressedKeys.Except(i_disabledKeys).ToList();

			keyboardState = new KeyboardState(pressedKeys.ToArray());

			//Gamepad (will always be updated for player 1)
			for (int i = 0; i < 1; i++)
			{
				GamePadRecorder formattedPad = i_gamePad;
				// Pad slot 0 is replaced completely by the recorded sticks, triggers, buttons and
				// d-pad. The old state stays as it was polled, so edge tests compare it with the
				// recorded frame.
				gamePadState[i] = new GamePadState(formattedPad.ThumbSticks, formattedPad.Triggers, formattedPad.Buttons, formattedPad.DPad);
			}
		}

		public bool IsSignedIn(PlayerIndex i_playerIndex)
		{
			// Reports every player index as signed in.
			return true;
		}

		/// <summary>
		/// Finds the first enabled controller that is plugged in.
		/// </summary>
		/// <param name="handle">Handle ID, always 0</param>
		/// <returns>The index of the plugged-in controller, would be between 0 and MAX_CONTROLLERS. -1 is returned
		/// if no controllers are plugged in.</returns>
		public virtual int HasPluggedInController(out ulong handle)
		{
			// Returns the lowest slot, 0 through 5, that is both enabled and connected as of the
			// last Tick. The handle is set to zero.
			handle = 0;
			for (int i = 0; i < gamePadState.Length; i++)
			{
				if (IsControllerDisabled(i) == false && gamePadState[i].IsConnected == true)
				{
					return i;
				}
			}
			return -1;
		}

		public bool IsKeyPressed(Keys key, bool rawScancode = false)
		{
			if (!rawScancode)
			{
				// Unless rawScancode is set, the key is translated through FNA's scancode mapping
				// before the lookup. The ignore mask is then checked against the translated value.
				key = Keyboard.GetKeyFromScancodeEXT(key);
			}

			return keyboardState.IsKeyDown(key) && ((int)key >= keyboardIgnore.Length || !keyboardIgnore[(int)key]);
		}

		public bool IsKeyJustPressed(Keys key, bool rawScancode = false)
		{
			if (!rawScancode)
			{
				key = Keyboard.GetKeyFromScancodeEXT(key);
			}

			// True only when the key is down now, was up at the previous poll, and is not masked
			// this frame.
			return keyboardState.IsKeyDown(key) 
				&& !keyboardOldState.IsKeyDown(key)
				&& ((int)key >= keyboardIgnore.Length || !keyboardIgnore[(int)key]);
		}

		public bool IsKeyJustReleased(Keys key, bool rawScancode = false)
		{
			if (!rawScancode)
			{
				key = Keyboard.GetKeyFromScancodeEXT(key);
			}

			// Unlike the pressed checks, this one does not consult the ignore mask.
			return !keyboardState.IsKeyDown(key) && keyboardOldState.IsKeyDown(key);
		}

		public virtual bool IsDisconnected(SyrirenInputType input, ulong handle)
		{
			// Input types past Controller5 are never reported as disconnected. Nothing is reported
			// as disconnected while the game is inactive.
			if ((int) input > (int) SyrirenInputType.Controller5)
				return false;

			if (!GameActive)
				return false;

			int pID = (int) input - (int) SyrirenInputType.Controller0;
			return !gamePadState[pID].IsConnected;
		}
		
		// Version of the IsButtonX methods that take a player ID
		public bool IsButtonPressed(SyrirenInputType inputType, SyrirenButton button)
		{
			return IsButtonPressed((int)inputType, SyrirenButtonToFNAButton(button));
		}
		
		// Version of the IsButtonX methods that take a player ID
		public bool IsButtonPressed(SyrirenInputType inputType, Buttons button)
		{
			return IsButtonPressed((int)inputType, button);
		}

		// Version of the IsButtonX methods that take a player ID
		public bool IsButtonPressed(int playerID, Buttons button)
		{
			// The integer is used directly as the slot index, and any value greater than
			// Controller5 falls back to slot 0. A disconnected slot returns false whatever its
			// stored state holds.
			int newPlay = playerID;
			if (newPlay > (int)SyrirenInputType.Controller5)
				newPlay = 0;

			if (!gamePadState[newPlay].IsConnected)
				return false;

			return gamePadState[newPlay].IsButtonDown(button);
		}
		
		// Version of the IsButtonX methods that take a player ID
		public bool IsButtonJustPressed(SyrirenInputType inputType, SyrirenButton button)
		{
			return IsButtonJustPressed((int)inputType, SyrirenButtonToFNAButton(button));
		}
		
		// Version of the IsButtonX methods that take a player ID
		public bool IsButtonJustPressed(SyrirenInputType inputType, Buttons button)
		{
			return IsButtonJustPressed((int)inputType, button);
		}
		
		// Version of the IsButtonX methods that take a player ID
		public bool IsButtonJustPressed(int playerID, Buttons button)
		{
			int newPlay = playerID;
			if (newPlay > (int)SyrirenInputType.Controller5)
				newPlay = 0;

			if (!gamePadState[newPlay].IsConnected)
				return false;

			// True only on the poll where the button goes from up to down.
			return gamePadState[newPlay].IsButtonDown(button) && !gamePadOldState[newPlay].IsButtonDown(button);
		}

		// Version of the IsButtonX methods that take a player ID
		public bool IsButtonJustReleased(SyrirenInputType inputType, SyrirenButton button)
		{
			return IsButtonJustReleased((int)inputType, SyrirenButtonToFNAButton(button));
		}
		
		// Version of the IsButtonX methods that take a player ID
		public bool IsButtonJustReleased(SyrirenInputType inputType, Buttons button)
		{
			return IsButtonJustReleased((int)inputType, button);
		}
		
		// Version of the IsButtonX methods that take a player ID
		public bool IsButtonJustReleased(int playerID, Buttons button)
		{
			int newPlay = playerID;
			if (newPlay > (int)SyrirenInputType.Controller5)
				newPlay = 0;

			if (!gamePadState[newPlay].IsConnected)
				return false;

			// True only on the poll where the button goes from down to up.
			return !gamePadState[newPlay].IsButtonDown(button) && gamePadOldState[newPlay].IsButtonDown(button);
		}

		public GamePadThumbSticks GetThumbsticks(int playerID)
		{
			// This uses the same clamp as the button queries but skips the connection check.
			int newPlay = playerID;
			if (newPlay > (int)SyrirenInputType.Controller5)
				newPlay = 0;

			return gamePadState[newPlay].ThumbSticks;
		}

		public GamePadTriggers GetTriggers(int playerID)
		{
			int newPlay = playerID;
			if (newPlay > (int)SyrirenInputType.Controller5)
				newPlay = 0;

			return gamePadState[newPlay].Triggers;
		}

		public bool IsCtrlPressed()
		{
			return IsKeyPressed(Keys.LeftControl) || IsKeyPressed(Keys.RightControl);
		}

		public bool IsAltPressed()
		{
			return IsKeyPressed(Keys.LeftAlt) || IsKeyPressed(Keys.RightAlt);
		}

		public bool IsShiftPressed()
		{
			return IsKeyPressed(Keys.LeftShift) || IsKeyPressed(Keys.RightShift);
		}

		/// <summary>
		/// Any mouse button value not listed here reads as released.
		/// </summary>
		internal ButtonState GetMouseButtonState(SyrirenMouseButton button)
		{
			switch (button)
			{
				case SyrirenMouseButton.Left:
					return mouseState.LeftButton;
				case SyrirenMouseButton.Middle:
					return mouseState.MiddleButton;
				case SyrirenMouseButton.Right:
					return mouseState.RightButton;
				case SyrirenMouseButton.X1:
					return mouseState.XButton1;
				case SyrirenMouseButton.X2:
					return mouseState.XButton2;
				default:
					return ButtonState.Released;
			}
		}

		/// <summary>
		/// Reads the previous poll, for use in the edge tests below.
		/// </summary>
		internal ButtonState GetMouseButtonOldState(SyrirenMouseButton button)
		{
			switch (button)
			{
				case SyrirenMouseButton.Left:
					return mouseOldState.LeftButton;
				case SyrirenMouseButton.Middle:
					return mouseOldState.MiddleButton;
				case SyrirenMouseButton.Right:
					return mouseOldState.RightButton;
				case SyrirenMouseButton.X1:
					return mouseOldState.XButton1;
				case SyrirenMouseButton.X2:
					return mouseOldState.XButton2;
				default:
					return ButtonState.Released;
			}
		}

		public bool IsMouseButtonClicked(SyrirenMouseButton button)
		{
			return GetMouseButtonState(button) == ButtonState.Pressed;
		}

		public bool IsMouseButtonJustClicked(SyrirenMouseButton button)
		{
			ButtonState newState = GetMouseButtonState(button);
			ButtonState oldState = GetMouseButtonOldState(button);
			return newState == ButtonState.Pressed && oldState == ButtonState.Released;
		}

		public bool IsMouseButtonJustReleased(SyrirenMouseButton button)
		{
			ButtonState newState = GetMouseButtonState(button);
			ButtonState oldState = GetMouseButtonOldState(button);
			return newState == ButtonState.Released && oldState == ButtonState.Pressed;
		}

		/// <summary>
		/// The delta is in device pixels and is not scaled to game resolution. For example, a
		/// current position of (110, 50) with an old position of (100, 50) gives (10, 0). It is
		/// zero while inactive.
		/// </summary>
		public Vector2 GetMouseDeltaPosition(int playerId)
		{
			if (GameActive)
			{
				return new Vector2(mouseState.X - oldMousePos.X, mouseState.Y - oldMousePos.Y);
			}
			else
			{
				return Vector2.Zero;
			}
		}

        /// <summary>
        /// LandscapeLeft swaps the axes. LandscapeRight swaps them and subtracts the new X from
        /// 480, so (100, 30) becomes (450, 100). Any other orientation returns the input unchanged.
        /// </summary>
        private Vector2 GetRotatedPosition(Vector2 l_vPosition, DisplayOrientation l_orientation)
        {
            switch (l_orientation)
            {
                case DisplayOrientation.LandscapeLeft:
                    return new Vector2(l_vPosition.Y, l_vPosition.X);
                case DisplayOrientation.LandscapeRight:
                    return new Vector2(480f - l_vPosition.Y, l_vPosition.X);
                default:
                    return l_vPosition;
            }
        }

		/// <summary>
		/// Scales device pixels to game resolution and then applies SyrirenMath.GetFloor. For
		/// example, (961, 540) on a 1920×1080 device with a 640×360 game resolution scales to
		/// (320.33, 180) before that call.
		/// </summary>
		public Vector2 GetMousePosition()
		{
			Vector2 actualResolution = Renderer.Singleton.DeviceResolution;
			return SyrirenMath.GetFloor(new Vector2(mouseState.X, mouseState.Y) / actualResolution * EngineSettings.Singleton.GameResolution);
		}

		/// <summary>
		/// Acts only while the cursor is hidden and the game is active. Converts from game to
		/// device pixels, so (320, 180) becomes (960, 540) with the same resolutions as above. The
		/// cursor is moved only when an SDL window has mouse focus.
		/// </summary>
		public void SetMousePosition(Vector2 position)
		{
			if (!Renderer.Singleton.IsMouseVisible && GameActive)
			{
				if (mouseState.X != (int)position.X || mouseState.Y != (int)position.Y)
				{
					Vector2 actualResolution = Renderer.Singleton.DeviceResolution;
					int x = (int)(position.X / EngineSettings.Singleton.GameResolution.X * actualResolution.X);
					int y = (int)(position.Y / EngineSettings.Singleton.GameResolution.Y * actualResolution.Y);
					if (SDL2.SDL.SDL_GetMouseFocus() != IntPtr.Zero)
					{
						Mouse.SetPosition(x, y);
					}
					// Recorded even when the cursor was not moved. GetMouseDeltaPosition therefore
					// measures from this target until the next Tick overwrites it.
					oldMousePos = new Vector2(x, y);
				}
			}
		}

		public Vector2 GetOldMousePosition()
		{
			// Uses the same device-to-game scaling as GetMousePosition.
			return SyrirenMath.GetFloor(oldMousePos / Renderer.Singleton.DeviceResolution * EngineSettings.Singleton.GameResolution);
		}

		public bool MouseScrolledUp()
		{
			// Compares the cumulative wheel values of the last two polls.
			return mouseState.ScrollWheelValue > mouseOldState.ScrollWheelValue;
		}

		public bool MouseScrolledDown()
		{
			return mouseState.ScrollWheelValue < mouseOldState.ScrollWheelValue;
		}

		/// <summary>
		/// Direction buttons choose a stick, trigger buttons are handed to GetValueFromTrigger, and
		/// anything else returns 0. The result is signed, so Down and Left give negative values.
		/// For a left stick at (0.4, 0.4) with LeftStickRight and a deadzone of 0.5, the smoothed
		/// path keeps it (squared length 0.32 is not below 0.25) and returns 0.4. The per-axis path
		/// returns 0 because 0.4 does not exceed 0.5.
		/// </summary>
		public float GetGamePadAxis(SyrirenInputType i_controllerType, SyrirenButton axis, float deadzone, bool justPressed, bool analog, bool smooth = false)
		{
			int iPad = (int) i_controllerType - (int) SyrirenInputType.Controller0;
			SyrirenButton buttonType = SyrirenButton.Count;

			switch (axis)
			{
				case SyrirenButton.LeftStickUp:
				case SyrirenButton.LeftStickDown:
				case SyrirenButton.LeftStickLeft:
				case SyrirenButton.LeftStickRight:
					buttonType = SyrirenButton.LeftStick;
					break;
				case SyrirenButton.RightStickUp:
				case SyrirenButton.RightStickDown:
				case SyrirenButton.RightStickLeft:
				case SyrirenButton.RightStickRight:
					buttonType = SyrirenButton.RightStick;
					break;
				case SyrirenButton.LeftTrigger:
				case SyrirenButton.RightTrigger:
					return GetValueFromTrigger(iPad, axis, deadzone, justPressed, analog);
				default:
					return 0;
			}
			Vector2 dir = Vector2.Zero;
			if (smooth)
			{
				//only accept directions that exceed the cone of acceptance
				dir = GetDirectionFromStick(iPad, buttonType, 0f, justPressed, analog);
				// A radial test: the whole vector is dropped when its length is below the
				// deadzone, and otherwise each axis is kept at any size.
				if (dir.LengthSquared() < deadzone * deadzone)
				{
					return 0;
				}
			}
			else
			{
				dir = GetDirectionFromStick(iPad, buttonType, deadzone, justPressed, analog);
			}
			
			// Only the component on the requested side is returned. The opposite sign, and exactly
			// zero, give 0.
			switch (axis)
			{
				case SyrirenButton.LeftStickUp:
				case SyrirenButton.RightStickUp:
					if (dir.Y <= 0f)
					{
						return 0;
					}
					return dir.Y;
				case SyrirenButton.LeftStickDown:
				case SyrirenButton.RightStickDown:
					if (dir.Y >= 0f)
					{
						return 0;
					}
					return dir.Y;
				case SyrirenButton.LeftStickLeft:
				case SyrirenButton.RightStickLeft:
					if (dir.X >= 0f)
					{
						return 0;
					}
					return dir.X;
				case SyrirenButton.LeftStickRight:
				case SyrirenButton.RightStickRight:
					if (dir.X <= 0f)
					{
						return 0;
					}
					return dir.X;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Returns a vector with Y positive for up. On the d-pad, left wins over right and up wins
		/// over down when both are held. The sticks use the fixed acceptance constant rather than a
		/// caller-supplied deadzone.
		/// </summary>
		internal Vector2 GetGamePadDirection(SyrirenInputType i_controllerType, SyrirenButton button, bool justPressed, bool analog, bool smooth = false)
		{
			Vector2 dir = Vector2.Zero;
			int iPad = (int)i_controllerType - (int) SyrirenInputType.Controller0;

			switch (button)
			{
				case SyrirenButton.DPad:
					if (justPressed ? IsButtonJustPressed(iPad, Buttons.DPadLeft) : IsButtonPressed(iPad, Buttons.DPadLeft))
					{
						dir.X = -1;
					}
					else if (justPressed ? IsButtonJustPressed(iPad, Buttons.DPadRight) : IsButtonPressed(iPad, Buttons.DPadRight))
					{
						dir.X = 1;
					}
					if (justPressed ? IsButtonJustPressed(iPad, Buttons.DPadUp) : IsButtonPressed(iPad, Buttons.DPadUp))
					{
						dir.Y = 1;
					}
					else if (justPressed ? IsButtonJustPressed(iPad, Buttons.DPadDown) : IsButtonPressed(iPad, Buttons.DPadDown))
					{
						dir.Y = -1;
					}
					break;
				case SyrirenButton.LeftStick:
					if (smooth)
					{
						//only accept directions that exceed the cone of acceptance
						dir = GetDirectionFromStick(iPad, button, 0f, justPressed, analog);
						if (dir.LengthSquared() < INPUTMANAGER_THUMBSTICK_ACCEPTANCE_SQR)
						{
							dir = Vector2.Zero;
						}
					}
					else
					{
						//if we're strictly digital, every motion is full in a direction
						dir = GetDirectionFromStick(iPad, button, INPUTMANAGER_THUMBSTICK_ACCEPTANCE, justPressed, analog);
					}
					break;
				case SyrirenButton.RightStick:
					if (smooth)
					{
						//only accept directions that exceed the cone of acceptance
						dir = GetDirectionFromStick(iPad, button, 0f, justPressed, analog);
						if (dir.LengthSquared() < INPUTMANAGER_THUMBSTICK_ACCEPTANCE_SQR)
						{
							dir = Vector2.Zero;
						}
					}
					else
					{
						//if we're strictly digital, every motion is full in a direction
						dir = GetDirectionFromStick(iPad, button, INPUTMANAGER_THUMBSTICK_ACCEPTANCE, justPressed, analog);
					}
					break;
				default:
					//The button passed is not a direction. Do nothing.
					break;
			}
			
			return dir;
		}

		/// <summary>
		/// Each axis counts only beyond ±threshold and gives the raw value when analog is set, or
		/// ±1 otherwise. With justPressed, an axis counts only if its previous value was not
		/// already past the threshold on the same side. With a threshold of 0.5, a move from X −0.2
		/// to −0.8 reports −1, while a move from −0.7 to −0.8 reports 0. The d-pad is not a stick,
		/// so it returns zero.
		/// </summary>
		internal Vector2 GetDirectionFromStick(int controllerID, SyrirenButton button, float threshold, bool justPressed, bool analog)
		{
			if (button == SyrirenButton.DPad)
			{
				return Vector2.Zero;
			}

			Vector2 thumbStick = button == SyrirenButton.LeftStick ? GetThumbsticks(controllerID).Left : GetThumbsticks(controllerID).Right;
			Vector2 oldThumbStick = button == SyrirenButton.LeftStick ? gamePadOldState[controllerID].ThumbSticks.Left : gamePadOldState[controllerID].ThumbSticks.Right;
			Vector2 result = Vector2.Zero;

			if (thumbStick.X < -threshold)
			{
				if (!justPressed || System.Math.Sign(thumbStick.X) != (oldThumbStick.X > -threshold ? 0 : System.Math.Sign(oldThumbStick.X)))
				{
					result.X = analog ? thumbStick.X : -1f;
				}
			}
			else if (thumbStick.X > threshold)
			{
				if (!justPressed || System.Math.Sign(thumbStick.X) != (oldThumbStick.X < threshold ? 0 : System.Math.Sign(oldThumbStick.X)))
				{
					result.X = analog ? thumbStick.X : 1f;
				}
			}
			if (thumbStick.Y < -threshold)
			{
				if (!justPressed || System.Math.Sign(thumbStick.Y) != (oldThumbStick.Y > -threshold ? 0 : System.Math.Sign(oldThumbStick.Y)))
				{
					result.Y = analog ? thumbStick.Y : -1f;
				}
			}
			else if (thumbStick.Y > threshold)
			{
				if (!justPressed || System.Math.Sign(thumbStick.Y) != (oldThumbStick.Y < threshold ? 0 : System.Math.Sign(oldThumbStick.Y)))
				{
					result.Y = analog ? thumbStick.Y : 1f;
				}
			}
			return result;
		}

		/// <summary>
		/// A trigger counts above the threshold. With justPressed, its previous value must also be
		/// strictly below the threshold. With a threshold of 0.3, a move from 0.1 to 0.6 returns 1
		/// (or 0.6 when analog), but a previous value of 0.3 or more returns 0. Non-trigger buttons
		/// give 0.
		/// </summary>
		internal float GetValueFromTrigger(int controllerID, SyrirenButton button, float threshold, bool justPressed, bool analog)
		{
			if (button != SyrirenButton.LeftTrigger &&
				button != SyrirenButton.RightTrigger
			)
			{
				return 0;
			}
			float stickValue = button == SyrirenButton.LeftTrigger ? GetTriggers(controllerID).Left : GetTriggers(controllerID).Right;
			float oldStickValue = button == SyrirenButton.LeftTrigger ? gamePadOldState[controllerID].Triggers.Left : gamePadOldState[controllerID].Triggers.Right;
			float result = 0;

			if (stickValue > threshold) 
			{
				if (!justPressed || oldStickValue < threshold)
				{
					result = analog ? stickValue : 1;
				}
			}
			return result;
		}

		private void ApplyRumble(SyrirenInputType controllerType, float leftMotor, float rightMotor)
		{
			// Non-controller types are ignored.
			if (IsInputTypeController(controllerType))
			{
				// Zero-force commands skip the permission and activity checks, so stop requests
				// still reach pads that have rumble disabled or while the game is inactive.
				if ((AllowRumble[(int)controllerType - (int) SyrirenInputType.Controller0] && GameActive)
					|| (leftMotor == 0f && rightMotor == 0))
				{
					int pid = (int)controllerType - (int) SyrirenInputType.Controller0;
					
					//Handle cases where only one motor is possible
					if ((gamePadCapabilities[pid].HasLeftVibrationMotor && !gamePadCapabilities[pid].HasRightVibrationMotor)
					    ||
					    (!gamePadCapabilities[pid].HasLeftVibrationMotor && gamePadCapabilities[pid].HasRightVibrationMotor))
					{
						// A pad with only one motor gets the stronger of the two forces on both
						// motors, so (0.2, 0.7) becomes (0.7, 0.7).
						leftMotor = rightMotor = Math.Max(leftMotor, rightMotor);
					}
								
					GamePad.SetVibration((PlayerIndex) pid, leftMotor, rightMotor);
				}
			}
		}

		public void SetRumble(SyrirenInputType controllerType, ulong handle, RumbleLevel rumble, float duration)
		{
			float force = 0;
			// None returns at once and leaves any running rumble alone. The other levels apply the
			// configured force equally to both motors.
			switch(rumble)
			{
				case RumbleLevel.None:
					return;
				case RumbleLevel.Light:
					force = EngineSettings.Singleton.LightRumble;
					break;
				case RumbleLevel.Mid:
					force = EngineSettings.Singleton.MidRumble;
					break;
				case RumbleLevel.Big:
					force = EngineSettings.Singleton.BigRumble;
					break;
			}

			SetRumble(controllerType, handle, force, force, duration);
		}

		public virtual void SetRumble(SyrirenInputType controllerType, ulong handle, float leftMotor, float rightMotor, float duration)
		{
			// Max fans the request out to each local player that has a controller, using that
			// controller's own input type and handle.
			if (controllerType == SyrirenInputType.Max)
			{
				foreach (PlayerInfo p in PlayerManager.Singleton.Players)
				{
					if (p.IsLocalPlayer && p.Controller != null)
					{
						SetRumble(p.Controller.GetControllerType(), p.Controller.InputHandle, leftMotor, rightMotor, duration);
					}
				}
			}

			// The request is stored only for a controller type whose slot allows rumble, while the
			// game is active, and when CheatManager does not report id 16 as active. Storing the
			// forces and duration lets Tick keep reapplying them until the timer runs out.
			if (IsInputTypeController(controllerType) 
			    && (AllowRumble[(int)controllerType - (int) SyrirenInputType.Controller0] 
			    && GameActive)
				   && !Menu.CheatManager.Singleton.IsActive(16)) 
			{
				int pid = (int)controllerType - (int) SyrirenInputType.Controller0;
				gamePadRumbleLeftForce[pid] = leftMotor;
				gamePadRumbleRightForce[pid] = rightMotor;
				gamePadRumbleTimer[pid] = duration;
				ApplyRumble(controllerType, leftMotor, rightMotor);
			}
		}

		/// <summary>
		/// Sets both the current state and oldMousePos to the live mouse, so the delta reads zero
		/// until the next Tick. mouseOldState is left as it was.
		/// </summary>
		public void ResetMouse()
		{
			oldMousePos = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);
			mouseState = Mouse.GetState();
		}

		/// <summary>
		/// After this call, no key and not the fullscreen hotkey reads as just pressed or just
		/// released until the next Tick. Pad and mouse states are not touched.
		/// </summary>
		public void Reset()
		{
			keyboardOldState = keyboardState;

			wasFullscreenHotkeyPressed = isFullscreenHotkeyPressed;
		}

		public GamePadButtonType GetButtonType(SyrirenInputType i_controllerType)
		{
			if (InputManagerBase.IsInputTypeController(i_controllerType))
			{
				// The pad's identifier string is compared against a few fixed values. Any other
				// controller is treated as XBOX, the keyboard as KEYBOARD, and every remaining
				// type also as XBOX.
				string guid = GamePad.GetGUIDEXT(i_controllerType);

				if (guid.Equals("4c05c405") || guid.Equals("4c05cc09")) 
				{
					return GamePadButtonType.PS4;					
				}
				else if (guid.Equals("4c05e60c")) 
				{
					return GamePadButtonType.PS5;				
				}
				else if (guid.Equals("7e050920")) 
				{
					return GamePadButtonType.SWITCH_PRO;				
				}

				return GamePadButtonType.XBOX;				
			}
			else if (i_controllerType == SyrirenInputType.Keyboard)
			{
				return GamePadButtonType.KEYBOARD;
			}
			
			return GamePadButtonType.XBOX;
		}

		public bool SomeoneUsingKeyboard()
		{
			// Players without a controller are skipped.
			foreach (PlayerInfo p in PlayerManager.Singleton.Players)
			{
				if (p.Controller != null && p.Controller.GetControllerType() == SyrirenInputType.Keyboard)
				{
					return true;
				}			
			}

			return false;
		}

		public SyrirenInputType SomeonePressedStart(bool i_bAllowMouseClick, out ulong handle) 
		{
			handle = 0;
			// Equivalent to the full overload with the active-controller requirement turned off.
			return SomeonePressedStart(i_bAllowMouseClick, false, out handle);
		}

		public virtual SyrirenInputType SomeonePressedStart(bool i_bAllowMouseClick, bool i_bRequireControllerActive, out ulong handle)
		{
			handle = 0;
			
			// In this mode, only each player's own MenuStart binding is consulted, in player
			// order.
			if (i_bRequireControllerActive)
			{
				for (int index = 0; index < PlayerManager.Singleton.Players.Count; ++index)
				{
					Controller.MainController c = PlayerManager.Singleton.Players[index].Controller;
					if (c.IsJustTriggered(c.MenuStart))
					{
						return PlayerManager.Singleton.Players[index].Controller.GetControllerType();
					}
				}
			}
			else
			{
				// Otherwise, pad indices 0 through Controller5's value are checked for Start
				// first. After that, Enter, or a left click when allowed, reports Keyboard.
				for (int index = 0; index <= (int) SyrirenInputType.Controller5; ++index)
				{
					if (InputManager.Singleton.IsButtonJustPressed(index, Buttons.Start))
					{
						return (SyrirenInputType) index;
					}
				}

				if (
					(InputManager.Singleton.IsKeyJustPressed(Keys.Enter)
					 || (i_bAllowMouseClick && InputManager.Singleton.IsMouseButtonJustClicked(SyrirenMouseButton.Left))))
				{
					// Determine which input is used
					return SyrirenInputType.Keyboard;
				}
			}

			return SyrirenInputType.None;
		}
		
		public virtual SyrirenInputType SomeonePressedA(bool i_bAllowMouseClick, bool i_bNotAnActivePlayer, out ulong handle) 
		{
			handle = 0;
			
			// Check if any player has buttons going down
			for (SyrirenInputType pDevice = SyrirenInputType.ControllerMin; pDevice <= SyrirenInputType.Controller5; pDevice++)
			{
				if (InputManager.Singleton.IsButtonJustPressed(pDevice, InputManager.Singleton.ApplySwapAcceptCancelSetting(pDevice, SyrirenButton.A)))
				{
					bool bWasAlreadyUsed = false;
					if (i_bNotAnActivePlayer)
					{
						bWasAlreadyUsed = PlayerManager.Singleton.ControllerAlreadyUsed(pDevice, 0);
					}

					if (bWasAlreadyUsed == false)
					{
						return pDevice;
					}
				}
			}
			
			if (
				InputManager.Singleton.IsKeyJustPressed(Keys.Enter)
				|| (i_bAllowMouseClick && InputManager.Singleton.IsMouseButtonJustClicked(SyrirenMouseButton.Left)))
			{
				// The keyboard is also rejected when it already belongs to a player and
				// i_bNotAnActivePlayer is set.
				if (false == i_bNotAnActivePlayer || false == PlayerManager.Singleton.ControllerAlreadyUsed(SyrirenInputType.Keyboard, 0))
					return SyrirenInputType.Keyboard;
			}

			return SyrirenInputType.None;
		}


		public virtual void ActivateSet(string set, SyrirenInputType input, ulong handle)
		{
		}

		public virtual bool IsPressingSomething(SyrirenInputType syrirenInput, ulong handle)
		{
			//there will only be a handle if it's a real controller
			if((int)syrirenInput >= (int)SyrirenInputType.Controller0 && (int)syrirenInput <= (int)SyrirenInputType.Controller5)
			{			
				if (IsButtonPressed(syrirenInput, Buttons.A) 
				    || IsButtonPressed(syrirenInput, Buttons.B) 
				    || IsButtonPressed(syrirenInput, Buttons.X) 
				    || IsButtonPressed(syrirenInput, Buttons.Y) 
				    || IsButtonPressed(syrirenInput, Buttons.Back)
				    || IsButtonPressed(syrirenInput, Buttons.Start)
				)
				{	
					return true;
				}
			}
			else if (syrirenInput == SyrirenInputType.Keyboard)
			{
				// For the keyboard, every Keys value is tested raw, without translation, except
				// F1–F24, Caps Lock, Num Lock and Print Screen.
				foreach(Microsoft.Xna.Framework.Input.Keys key in Enum.GetValues(typeof(Microsoft.Xna.Framework.Input.Keys)))
				{
					//The (int) cast here is required because Xbox doesn't like it otherwise.
					//It does nothing different on other platforms.
					if ((int)key >= (int)Microsoft.Xna.Framework.Input.Keys.F1
					    && (int)key <= (int)Microsoft.Xna.Framework.Input.Keys.F24)
					{
						continue;
					}
					switch (key)
					{
						case Microsoft.Xna.Framework.Input.Keys.CapsLock:
							continue;
						case Microsoft.Xna.Framework.Input.Keys.NumLock:
							continue;
					}

					//Remove Print screen to avoid it being picked up as a currently pressed key after taking a screenshot
					if(key == Microsoft.Xna.Framework.Input.Keys.PrintScreen)
					{
						continue;
					}
					if (IsKeyPressed(key, true))
					{
						return true;
					}
				}
			}

			return false;
		}

		public virtual SyrirenInputType SomeonePressedSomething(bool allowMouseClick, bool allowMoving, out ulong handle)
		{
			handle = 0;
			// Pads are checked first in slot order, so a lower slot wins when several act in the
			// same frame.
			for (int iPad = 0; iPad < MAX_CONTROLLERS; iPad++)
			{
				if (IsButtonJustPressed(iPad, Buttons.A) || IsButtonJustPressed(iPad, Buttons.B) || IsButtonJustPressed(iPad, Buttons.X) || IsButtonJustPressed(iPad, Buttons.Y)
				    || IsButtonJustPressed(iPad, Buttons.Back) || IsButtonJustPressed(iPad, Buttons.Start)
				)
				{
					return SyrirenInputType.Controller0 + iPad;							
				}

				if (allowMoving)
				{
					// The direction reads pass justPressed as false, so a stick or d-pad that is
					// simply held keeps reporting that slot on every frame.
					if (GetGamePadDirection((SyrirenInputType)((int)SyrirenInputType.Controller0 + iPad), SyrirenButton.DPad, false, true) != Vector2.Zero
						|| GetGamePadDirection((SyrirenInputType)((int)SyrirenInputType.Controller0 + iPad), SyrirenButton.LeftStick, false, true) != Vector2.Zero
						|| GetGamePadDirection((SyrirenInputType)((int)SyrirenInputType.Controller0 + iPad), SyrirenButton.RightStick, false, true) != Vector2.Zero
						|| IsButtonJustPressed(iPad, Buttons.DPadLeft) || IsButtonJustPressed(iPad, Buttons.DPadRight) || IsButtonJustPressed(iPad, Buttons.DPadUp) || IsButtonJustPressed(iPad, Buttons.DPadDown)
						|| IsButtonJustPressed(iPad, Buttons.LeftStick) || IsButtonJustPressed(iPad, Buttons.RightStick)
						|| IsButtonJustPressed(iPad, Buttons.LeftShoulder) || IsButtonJustPressed(iPad, Buttons.RightShoulder)
						|| IsButtonJustPressed(iPad, Buttons.LeftTrigger) || IsButtonJustPressed(iPad, Buttons.RightTrigger)
					)
					{
						return SyrirenInputType.Controller0 + iPad;							
					}
				}
			}
			
			bool bShift, bControl, bAlt, bOS;
			
			bAlt = (IsKeyPressed(Keys.LeftAlt) || IsKeyPressed(Keys.RightAlt));
			bControl = (IsKeyPressed(Keys.LeftControl) || IsKeyPressed(Keys.RightControl));
			bShift = (IsKeyPressed(Keys.LeftShift) || IsKeyPressed(Keys.RightShift));
			bOS = (IsKeyPressed(Keys.LeftWindows) || IsKeyPressed(Keys.RightWindows));

			//Unfortunately, there's no way to tell FNA to prevent certain modifier keys from firing, so we do it this way.
			if (
				false == bAlt
				&& false == bControl
				&& false == bShift
				&& false == bOS
			)
			{			
				foreach (Microsoft.Xna.Framework.Input.Keys key in _enumKeys)
				{
					//The (int) cast here is required because Xbox doesn't like it otherwise.
					//It does nothing different on other platforms.
					if ((int)key >= (int)Microsoft.Xna.Framework.Input.Keys.F1
					    && (int)key <= (int)Microsoft.Xna.Framework.Input.Keys.F24)
					{
						continue;
					}
					switch (key)
					{
						case Microsoft.Xna.Framework.Input.Keys.CapsLock:
							continue;
						case Microsoft.Xna.Framework.Input.Keys.NumLock:
							continue;
					}

					//Remove Print screen to avoid it being picked up as a currently pressed key after taking a screenshot
					if(key == Microsoft.Xna.Framework.Input.Keys.PrintScreen)
					{
							continue;
					}
					
					// Arrow keys count only when movement is allowed.
					if (
						!allowMoving 
						&& 
							(
								key == Microsoft.Xna.Framework.Input.Keys.Left 
								|| key == Microsoft.Xna.Framework.Input.Keys.Right
								|| key == Microsoft.Xna.Framework.Input.Keys.Up 
								|| key == Microsoft.Xna.Framework.Input.Keys.Down
							)
					)
					{
						continue;
					}
					
					if (IsKeyJustPressed(key, true))
					{
						return SyrirenInputType.Keyboard;
					}
				}

				if (true == EngineSettings.Singleton.MenuAllowMouse)
				{
					// Mouse activity reports Keyboard as the device. Clicks need allowMouseClick,
					// and any movement since the last poll needs allowMoving.
					if (
						(allowMouseClick && (IsMouseButtonJustClicked(SyrirenMouseButton.Left) 
						                     || IsMouseButtonJustClicked(SyrirenMouseButton.Right)))
						||
						(allowMoving && GetMouseDeltaPosition(0) != Vector2.Zero)
					)
					{
						return SyrirenInputType.Keyboard;
					}
				}
			}

			return SyrirenInputType.None;
		}
		
		/// <summary>
		/// Returns the first just-pressed button in a fixed priority order. Left-stick directions
		/// are reported as the matching d-pad button. When nothing was pressed, the result is
		/// (Buttons)(-1).
		/// </summary>
		public Buttons ControllerPressedKey(int i_joystickID)
		{
			if (IsButtonJustPressed(i_joystickID, Buttons.A))
			{
				return Buttons.A;
			}

			if (IsButtonJustPressed(i_joystickID, Buttons.B))
			{
				return Buttons.B;
			}
			
			if (IsButtonJustPressed(i_joystickID, Buttons.X))
			{
				return Buttons.X;
			}
			
			if (IsButtonJustPressed(i_joystickID, Buttons.Y))
			{
				return Buttons.Y;
			}
			
			if (IsButtonJustPressed(i_joystickID, Buttons.Back))
			{
				return Buttons.Back;
			}
			
			if (IsButtonJustPressed(i_joystickID, Buttons.Start))
			{
				return Buttons.Start;
			}
			
			if (IsButtonJustPressed(i_joystickID, Buttons.LeftShoulder))
			{
				return Buttons.LeftShoulder;
			}
			
			if (IsButtonJustPressed(i_joystickID, Buttons.RightShoulder))
			{
				return Buttons.RightShoulder;
			}
			
			if (IsButtonJustPressed(i_joystickID, Buttons.LeftTrigger))
			{
				return Buttons.LeftTrigger;
			}
			
			if (IsButtonJustPressed(i_joystickID, Buttons.RightTrigger))
			{
				return Buttons.RightTrigger;
			}
			
			if (IsButtonJustPressed(i_joystickID, Buttons.LeftStick))
			{
				return Buttons.LeftStick;
			}
			
			if (IsButtonJustPressed(i_joystickID, Buttons.RightStick))
			{
				return Buttons.RightStick;
			}
			
			if (
				IsButtonJustPressed(i_joystickID, Buttons.DPadDown)
				|| IsButtonJustPressed(i_joystickID, Buttons.LeftThumbstickDown)
			)
			{
				return Buttons.DPadDown;
			}
			
			if (
				IsButtonJustPressed(i_joystickID, Buttons.DPadUp)
				|| IsButtonJustPressed(i_joystickID, Buttons.LeftThumbstickUp)
			)
			{
				return Buttons.DPadUp;
			}
			
			if (
				IsButtonJustPressed(i_joystickID, Buttons.DPadLeft)
				|| IsButtonJustPressed(i_joystickID, Buttons.LeftThumbstickLeft)
			)
			{
				return Buttons.DPadLeft;
			}
			
			if (
				IsButtonJustPressed(i_joystickID, Buttons.DPadRight)
				|| IsButtonJustPressed(i_joystickID, Buttons.LeftThumbstickRight)
			)
			{
				return Buttons.DPadRight;
			}
			
			return (Buttons) (-1);
		}

		public Microsoft.Xna.Framework.Input.Keys KeyboardJustPressedKey(bool rawScancode = false)
		{
			// Returns the first just-pressed key in enum order, or Keys.None if there is none. By
			// default the key goes through scancode translation.
			foreach(Microsoft.Xna.Framework.Input.Keys key in _enumKeys)
			{
				if (IsKeyJustPressed(key, rawScancode))
				{
					return key;								
				}
			}

			return Microsoft.Xna.Framework.Input.Keys.None;
		}

		public bool IsFullscreenHotkeyJustPressed()
		{
			// True only on the Tick where Alt+Enter goes from not held to held.
			return isFullscreenHotkeyPressed && !wasFullscreenHotkeyPressed;
		}
		
		
		/// <summary>
		/// Since FNA is very flexible with input controllers, its buttons enumerator doesn't match our own.
		/// </summary>
		/// <param name="button"></param>
		/// <returns></returns>
		public static SyrirenButton FNAButtonToSyrirenButton(Buttons button)
		{
			switch (button)
			{
				case Buttons.A:
					return SyrirenButton.A;
				case Buttons.B:
					return SyrirenButton.B;
				case Buttons.X:
					return SyrirenButton.X;
				case Buttons.Y:
					return SyrirenButton.Y;
				case Buttons.DPadUp:
					return SyrirenButton.DPadUp;
				case Buttons.DPadDown:
					return SyrirenButton.DPadDown;
				case Buttons.DPadLeft:
					return SyrirenButton.DPadLeft;
				case Buttons.DPadRight:
					return SyrirenButton.DPadRight;
				case Buttons.Start:
					return SyrirenButton.Start;
				case Buttons.Back:
					return SyrirenButton.Back;
				case Buttons.BigButton:
					return SyrirenButton.BigButton;
				case Buttons.LeftShoulder:
					return SyrirenButton.LeftShoulder;
				case Buttons.RightShoulder:
					return SyrirenButton.RightShoulder;
				case Buttons.RightTrigger:
					return SyrirenButton.RightTrigger;
				case Buttons.LeftTrigger:
					return SyrirenButton.LeftTrigger;
				case Buttons.LeftStick:
					return SyrirenButton.LeftStickClick;
				case Buttons.RightStick:
					return SyrirenButton.RightStickClick;

				case Buttons.LeftThumbstickUp:
					return SyrirenButton.LeftStickUp;
				case Buttons.LeftThumbstickDown:
					return SyrirenButton.LeftStickDown;
				case Buttons.LeftThumbstickLeft:
					return SyrirenButton.LeftStickLeft;
				case Buttons.LeftThumbstickRight:
					return SyrirenButton.LeftStickRight;

				case Buttons.RightThumbstickUp:
					return SyrirenButton.RightStickUp;
				case Buttons.RightThumbstickDown:
					return SyrirenButton.RightStickDown;
				case Buttons.RightThumbstickLeft:
					return SyrirenButton.RightStickLeft;
				case Buttons.RightThumbstickRight:
					return SyrirenButton.RightStickRight;
			}
			// Buttons without a counterpart map to SyrirenButton.Count.
			return SyrirenButton.Count;
		}

		public static Buttons SyrirenButtonToFNAButton(SyrirenButton button)
		{
			switch (button)
			{
				case SyrirenButton.A:
					return Buttons.A;
				case SyrirenButton.B:
					return Buttons.B;
				case SyrirenButton.X:
					return Buttons.X;
				case SyrirenButton.Y:
					return Buttons.Y;
				case SyrirenButton.DPadUp:
					return Buttons.DPadUp;
				case SyrirenButton.DPadDown:
					return Buttons.DPadDown;
				case SyrirenButton.DPadLeft:
					return Buttons.DPadLeft;
				case SyrirenButton.DPadRight:
					return Buttons.DPadRight;
				case SyrirenButton.Start:
					return Buttons.Start;
				case SyrirenButton.Back:
					return Buttons.Back;
				case SyrirenButton.BigButton:
					return Buttons.BigButton;
				case SyrirenButton.LeftShoulder:
					return Buttons.LeftShoulder;
				case SyrirenButton.RightShoulder:
					return Buttons.RightShoulder;
				case SyrirenButton.RightTrigger:
					return Buttons.RightTrigger;
				case SyrirenButton.LeftTrigger:
					return Buttons.LeftTrigger;
				case SyrirenButton.LeftStickClick:
					return Buttons.LeftStick;
				case SyrirenButton.RightStickClick:
					return Buttons.RightStick;

				case SyrirenButton.LeftStickUp:
					return Buttons.LeftThumbstickUp;
				case SyrirenButton.LeftStickDown:
					return Buttons.LeftThumbstickDown;
				case SyrirenButton.LeftStickLeft:
					return Buttons.LeftThumbstickLeft;
				case SyrirenButton.LeftStickRight:
					return Buttons.LeftThumbstickRight;

				case SyrirenButton.RightStickUp:
					return Buttons.RightThumbstickUp;
				case SyrirenButton.RightStickDown:
					return Buttons.RightThumbstickDown;
				case SyrirenButton.RightStickLeft:
					return Buttons.RightThumbstickLeft;
				case SyrirenButton.RightStickRight:
					return Buttons.RightThumbstickRight;
			}
			// Unmapped Syriren buttons, including the DPad and stick groups, become
			// default(Buttons). That value is not a real button, so a press query with it never
			// matches.
			return default(Buttons);
		}

		public static bool IsDirectionalButton(SyrirenButton button)
		{
			// These are the three grouped direction inputs, as opposed to the individual d-pad and
			// stick-direction buttons.
			return button == SyrirenButton.DPad || button == SyrirenButton.LeftStick || button == SyrirenButton.RightStick;
		}

		public bool ShouldSwapAcceptCancel(SyrirenInputType controllerType)
		{
			bool bIsPlayStation = false;
			bool bIsSwitch = false;
			
			// Switch-family pads always swap accept and cancel. PlayStation types swap only when
			// IsJapanese is set. Every other type keeps the default.
			GamePadButtonType grip = InputManager.Singleton.GetButtonType(controllerType);

			bIsPlayStation = (grip == GamePadButtonType.PS4 || grip == GamePadButtonType.PS3 || grip == GamePadButtonType.PS5);
			bIsSwitch = (grip == GamePadButtonType.SWITCH || grip == GamePadButtonType.SWITCH_LJOYCON || grip == GamePadButtonType.SWITCH_RJOYCON || grip == GamePadButtonType.SWITCH_PRO);

			if (true == IsJapanese && true == bIsPlayStation)
			{
				return true;
			}
			else if (true == bIsSwitch)
			{
				return true;
			}

			return false;
		}

		public SyrirenButton ApplySwapAcceptCancelSetting(SyrirenInputType controllerType, SyrirenButton button)
		{
			if (ShouldSwapAcceptCancel(controllerType))
			{
				// Only A and B are exchanged; any other button passes through unchanged.
				switch (button)
				{
					case SyrirenButton.A:
						return SyrirenButton.B;
					case SyrirenButton.B:
						return SyrirenButton.A;
				}
			}

			return button;
		}

		public static bool IsInputTypeController(SyrirenInputType type)
		{
			// An inclusive range covering the six controller slots.
			return type >= SyrirenInputType.Controller0 && type <= SyrirenInputType.Controller5;
		}

		public static bool IsInputTypeController(int type)
		{
			return type >= (int)SyrirenInputType.Controller0 && type <= (int)SyrirenInputType.Controller5;
		}
		
		/// <summary>
		/// A hook for subclasses. A slot reported as disabled is blanked in Tick and skipped by
		/// HasPluggedInController.
		/// </summary>
		protected virtual bool IsControllerDisabled(int type)
		{
			return false;
		}
	}
}
