using System;
using System.Collections.Generic;
using System.Linq;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.GUI;
using CalteRia.System;
using CalteRia.System.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SDL2;

namespace Syriren.System.Input
{
    public abstract class InputManagerBase
    {
        public const float INPUTMANAGER_THUMBSTICK_ACCEPTANCE = 0.5f;
        public const float INPUTMANAGER_THUMBSTICK_ACCEPTANCE_SQR = 0.5f * 0.5f;

        public const int MAX_CONTROLLERS = 6;

        private static InputManager singleton;

        private KeyboardState keyboardState = Keyboard.GetState();
        private KeyboardState keyboardOldState = Keyboard.GetState();
        private bool[] keyboardIgnore = new bool[256];
        private Array _enumKeys;

        private GamePadState[] gamePadState = new GamePadState[MAX_CONTROLLERS];
        private GamePadState[] gamePadOldState = new GamePadState[MAX_CONTROLLERS];
        private GamePadCapabilities[] gamePadCapabilities = new GamePadCapabilities[MAX_CONTROLLERS];
        private float[] gamePadRumbleLeftForce = new float[MAX_CONTROLLERS];
        private float[] gamePadRumbleRightForce = new float[MAX_CONTROLLERS];
        private float[] gamePadRumbleTimer = new float[MAX_CONTROLLERS];
        private bool[] allowRumble = new bool[MAX_CONTROLLERS];

        private MouseState mouseState = Mouse.GetState();
        private MouseState mouseOldState = Mouse.GetState();
        private Vector2 oldMousePos = Vector2.Zero;

        private bool wasFullscreenHotkeyPressed;
        private bool isFullscreenHotkeyPressed;

        public bool GameActive { get; set; }

        public bool[] AllowRumble { get => allowRumble; set => allowRumble = value; }
        public bool IsJapanese { get; set; }

        public bool RelativeMouseMovementActive { get; set; }

        public static bool DualStickMode { get; set; }
        public static int KeyboardControlPresetID { get; set; }

        public static InputManager Singleton => InputManagerBase.singleton;

        public virtual bool Ready => true;

        public InputManagerBase()
        {
            InputManagerBase.singleton = (InputManager)(object)this;
            IsJapanese = false;
            GameActive = true;
            _enumKeys = Enum.GetValues(typeof(Keys));

            for (int i = 0; i < MAX_CONTROLLERS; i++)
            {
                allowRumble[i] = true;
                gamePadState[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        public virtual void Init()
        {
            
        }

        public virtual void Tick(float deltaTime)
        {
            // Keyboard
            keyboardOldState = keyboardState;

            if (GameActive)
            {
                keyboardState = Keyboard.GetState();
            }
            else
            {
                keyboardState = new KeyboardState();
            }

            Array.Clear(keyboardIgnore, 0, keyboardIgnore.Length);

            wasFullscreenHotkeyPressed = isFullscreenHotkeyPressed;
            if (IsKeyPressed(Keys.Enter) && (IsKeyPressed(Keys.LeftAlt) || IsKeyPressed(Keys.RightAlt)))
            {
                isFullscreenHotkeyPressed = true;
                keyboardIgnore[(int)Keys.Enter] = true;
            }
            else
            {
                isFullscreenHotkeyPressed = false;
            }

            // Gamepad
            for (int i = 0; i < MAX_CONTROLLERS; i++)
            {
                gamePadOldState[i] = gamePadState[i];

                if (GameActive)
                {
                    gamePadState[i] = GamePad.GetState((PlayerIndex)i, GamePadDeadZone.None);

                    if (IsControllerDisabled(i))
                    {
                        gamePadState[i] = new GamePadState();

                        if (gamePadRumbleTimer[i] > 0)
                        {
                            gamePadRumbleTimer[i] = 0;
                            ApplyRumble((SyrirenInputType)i, 0, 0);
                        }
                    }
                    else if (gamePadRumbleTimer[i] > 0)
                    {
                        if (!AllowRumble[i])
                        {
                            gamePadRumbleTimer[i] = 0;
                        }
                        else
                        {
                            gamePadRumbleTimer[i] -= deltaTime;
                        }

                        if (gamePadRumbleTimer[i] <= 0)
                        {
                            ApplyRumble((SyrirenInputType)i, 0, 0);
                        }
                        else
                        {
                            ApplyRumble((SyrirenInputType)i, gamePadRumbleLeftForce[i], gamePadRumbleRightForce[i]);
                        }
                    }
                }
                else
                {
                    gamePadState[i] = new GamePadState();
                    gamePadRumbleTimer[i] = 0;
                    ApplyRumble((SyrirenInputType)i, 0, 0);
                }
            }

            // Mouse
#if !MONOGAME
            // https://github.com/FNA-XNA/FNA/wiki/2:-FNA-XNA-Differences has some info on why we only use mouse positions when the mouse focus is in our window.
            if (Renderer.Singleton != null && !Renderer.Singleton.HasNoMouse && EngineSettings.Singleton.MenuAllowMouse)
            {
                mouseOldState = mouseState;
                oldMousePos = new Vector2(mouseState.X, mouseState.Y);
                if (GameActive && SDL.SDL_GetMouseFocus() != IntPtr.Zero)
                {
                    mouseState = Mouse.GetState();
                }
                else
                {
                    mouseState = new MouseState(mouseState.X, mouseState.Y, mouseState.ScrollWheelValue, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                }
            }
#endif
        }

        public void FillInputFrame(ref KeyboardRecorder i_keyboard, ref GamePadRecorder i_gamePad)
        {
            i_keyboard.UpdateKeys(keyboardState);
            i_gamePad.UpdateGamePad(gamePadState[0]);
        }

        public void ApplyDisableKeys(List<Keys> DisabledKeys)
        {
            var pressedKeys = keyboardState.GetPressedKeys();
            var NewKeys = pressedKeys.Except(DisabledKeys).ToArray();
            keyboardState = new KeyboardState(NewKeys);
        }

        public void ApplyInputFrame(KeyboardRecorder i_keyboardNext, List<Keys> i_enabledKeys, List<Keys> i_disabledKeys, GamePadRecorder i_gamePad, GamePadRecorder i_gamePadPrev = null)
        {
            var newKeys = i_enabledKeys.Intersect(keyboardState.GetPressedKeys()).Union(i_keyboardNext.GetPressedKeys());
            var totalKeys = newKeys.Except(i_disabledKeys).ToArray();

            keyboardState = new KeyboardState(totalKeys);

            for (int i = 0; i < 1; i++) // Just set player 1 for now. Not sure how many controllers we want to record yet.
            {
                GamePadRecorder gp = i_gamePad;
                gamePadState[i] = new GamePadState(gp.ThumbSticks, gp.Triggers, gp.Buttons, gp.DPad);
            }
        }

        public bool IsSignedIn(PlayerIndex i_playerIndex)
        {
            return true;
        }

        /// <summary>
        /// Returns first player index of a controller that is plugged in.
        /// </summary>
        public virtual int HasPluggedInController(out ulong handle)
        {
            handle = 0;

            for (int i = 0; i < gamePadState.Length; i++)
            {
                if (!IsControllerDisabled(i))
                {
                    if (gamePadState[i].IsConnected)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        public bool IsKeyPressed(Keys key, bool rawScancode = false)
        {
            if (!rawScancode)
                key = Keyboard.GetKeyFromScancodeEXT(key);

            return keyboardState.IsKeyDown(key) && ((int)key >= keyboardIgnore.Length || keyboardIgnore[(int)key] == false);
        }

        public bool IsKeyJustPressed(Keys key, bool rawScancode = false)
        {
            if (!rawScancode)
                key = Keyboard.GetKeyFromScancodeEXT(key);

            return keyboardState.IsKeyDown(key) && keyboardOldState.IsKeyUp(key) && ((int)key >= keyboardIgnore.Length || keyboardIgnore[(int)key] == false);
        }

        public bool IsKeyJustReleased(Keys key, bool rawScancode = false)
        {
            if (!rawScancode)
                key = Keyboard.GetKeyFromScancodeEXT(key);

            return keyboardState.IsKeyUp(key) && keyboardOldState.IsKeyDown(key);
        }

        public virtual bool IsDisconnected(SyrirenInputType input, ulong handle)
        {
            if ((int)input >= MAX_CONTROLLERS)
                return false;

            if (!GameActive)
                return false;

            int i = (int)input;
            return !gamePadState[i].IsConnected;
        }

        public bool IsButtonPressed(SyrirenInputType inputType, SyrirenButton button)
        {
            return IsButtonPressed((int)inputType, SyrirenButtonToFNAButton(button));
        }

        public bool IsButtonPressed(SyrirenInputType inputType, Buttons button)
        {
            return IsButtonPressed((int)inputType, button);
        }

        public bool IsButtonPressed(int playerID, Buttons button)
        {
            if (playerID > 5) // Map all higher controllers to first controller
                playerID = 0;

            if (!gamePadState[playerID].IsConnected)
                return false;

            return gamePadState[playerID].IsButtonDown(button);
        }

        public bool IsButtonJustPressed(SyrirenInputType inputType, SyrirenButton button)
        {
            return IsButtonJustPressed((int)inputType, SyrirenButtonToFNAButton(button));
        }

        public bool IsButtonJustPressed(SyrirenInputType inputType, Buttons button)
        {
            return IsButtonJustPressed((int)inputType, button);
        }

        public bool IsButtonJustPressed(int playerID, Buttons button)
        {
            if (playerID > 5) // Map all higher controllers to first controller
                playerID = 0;

            if (!gamePadState[playerID].IsConnected)
                return false;

            return gamePadState[playerID].IsButtonDown(button) && gamePadOldState[playerID].IsButtonUp(button);
        }

        public bool IsButtonJustReleased(SyrirenInputType inputType, SyrirenButton button)
        {
            return IsButtonJustReleased((int)inputType, SyrirenButtonToFNAButton(button));
        }

        public bool IsButtonJustReleased(SyrirenInputType inputType, Buttons button)
        {
            return IsButtonJustReleased((int)inputType, button);
        }

        public bool IsButtonJustReleased(int playerID, Buttons button)
        {
            if (playerID > 5) // Map all higher controllers to first controller
                playerID = 0;

            if (!gamePadState[playerID].IsConnected)
                return false;

            return gamePadState[playerID].IsButtonUp(button) && gamePadOldState[playerID].IsButtonDown(button);
        }

        public GamePadThumbSticks GetThumbsticks(int playerID)
        {
            if (playerID > 5) // Map all higher controllers to first controller
                playerID = 0;

            return gamePadState[playerID].ThumbSticks;
        }

        public GamePadTriggers GetTriggers(int playerID)
        {
            if (playerID > 5) // Map all higher controllers to first controller
                playerID = 0;

            return gamePadState[playerID].Triggers;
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

        internal ButtonState GetMouseButtonState(SyrirenMouseButton button)
        {
            switch (button)
            {
                default:
                case SyrirenMouseButton.None: return ButtonState.Released;
                case SyrirenMouseButton.Left: return mouseState.LeftButton;
                case SyrirenMouseButton.Middle: return mouseState.MiddleButton;
                case SyrirenMouseButton.Right: return mouseState.RightButton;
                case SyrirenMouseButton.X1: return mouseState.XButton1;
                case SyrirenMouseButton.X2: return mouseState.XButton2;
            }
        }

        internal ButtonState GetMouseButtonOldState(SyrirenMouseButton button)
        {
            switch (button)
            {
                default:
                case SyrirenMouseButton.None: return ButtonState.Released;
                case SyrirenMouseButton.Left: return mouseOldState.LeftButton;
                case SyrirenMouseButton.Middle: return mouseOldState.MiddleButton;
                case SyrirenMouseButton.Right: return mouseOldState.RightButton;
                case SyrirenMouseButton.X1: return mouseOldState.XButton1;
                case SyrirenMouseButton.X2: return mouseOldState.XButton2;
            }
        }

        public bool IsMouseButtonClicked(SyrirenMouseButton button)
        {
            return GetMouseButtonState(button) == ButtonState.Pressed;
        }

        public bool IsMouseButtonJustClicked(SyrirenMouseButton button)
        {
            ButtonState state = GetMouseButtonState(button);
            ButtonState oldState = GetMouseButtonOldState(button);

            return state == ButtonState.Pressed && oldState == ButtonState.Released;
        }

        public bool IsMouseButtonJustReleased(SyrirenMouseButton button)
        {
            ButtonState state = GetMouseButtonState(button);
            ButtonState oldState = GetMouseButtonOldState(button);

            return state == ButtonState.Released && oldState == ButtonState.Pressed;
        }

        public Vector2 GetMouseDeltaPosition(int playerId)
        {
            if (!GameActive)
                return Vector2.Zero;

            return new Vector2(mouseState.X - oldMousePos.X, mouseState.Y - oldMousePos.Y);
        }

        private Vector2 GetRotatedPosition(Vector2 l_vPosition, DisplayOrientation l_orientation)
        {
            switch (l_orientation)
            {
                case DisplayOrientation.LandscapeLeft:
                    return new Vector2(l_vPosition.Y, l_vPosition.X);
                case DisplayOrientation.LandscapeRight:
                    return new Vector2(480 - l_vPosition.Y, l_vPosition.X);
                case DisplayOrientation.Portrait:
                default:
                    return l_vPosition;
            }
        }

        public Vector2 GetMousePosition()
        {
            Vector2 ratio = Renderer.Singleton.DeviceResolution;
            return SyrirenMath.GetFloor((new Vector2(mouseState.X, mouseState.Y) / ratio) * EngineSettings.Singleton.GameResolution);
        }

        public void SetMousePosition(Vector2 position)
        {
            if (Renderer.Singleton.IsMouseVisible)
                return;

            if (!GameActive)
                return;

            if (mouseState.X != (int)position.X || mouseState.Y != (int)position.Y)
            {
                Vector2 ratio = Renderer.Singleton.DeviceResolution;
                var deviceX = (int)((position.X / EngineSettings.Singleton.GameResolution.X) * ratio.X);
                var deviceY = (int)((position.Y / EngineSettings.Singleton.GameResolution.Y) * ratio.Y);

                if (SDL.SDL_GetMouseFocus() != IntPtr.Zero)
                    Mouse.SetPosition(deviceX, deviceY);
                oldMousePos = new Vector2(deviceX, deviceY);
            }
        }

        public Vector2 GetOldMousePosition()
        {
            return SyrirenMath.GetFloor((oldMousePos / Renderer.Singleton.DeviceResolution) * EngineSettings.Singleton.GameResolution);
        }

        public bool MouseScrolledUp()
        {
            return mouseState.ScrollWheelValue > mouseOldState.ScrollWheelValue;
        }

        public bool MouseScrolledDown()
        {
            return mouseState.ScrollWheelValue < mouseOldState.ScrollWheelValue;
        }

        public float GetGamePadAxis(SyrirenInputType i_controllerType, SyrirenButton axis, float deadzone, bool justPressed, bool analog, bool smooth = false)
        {
            int controllerID = (int)i_controllerType - (int)SyrirenInputType.ControllerMin;

            SyrirenButton direction = SyrirenButton.Count;
            switch (axis)
            {
                case SyrirenButton.LeftStickUp:
                case SyrirenButton.LeftStickDown:
                case SyrirenButton.LeftStickLeft:
                case SyrirenButton.LeftStickRight: direction = SyrirenButton.LeftStick; break;

                case SyrirenButton.RightStickUp:
                case SyrirenButton.RightStickDown:
                case SyrirenButton.RightStickLeft:
                case SyrirenButton.RightStickRight: direction = SyrirenButton.RightStick; break;

                case SyrirenButton.LeftTrigger:
                case SyrirenButton.RightTrigger:
                    return GetValueFromTrigger(controllerID, axis, deadzone, justPressed, analog);

                default:
                    return 0;
            }

            Vector2 vect = Vector2.Zero;
            if (smooth) // This just leaves off the threshold from GetDirectionFromStick and then enforces it manually. It's extra dumb.
            {
                vect = GetDirectionFromStick(controllerID, direction, 0, justPressed, analog);
                if (vect.LengthSquared() < deadzone * deadzone)
                    return 0;
            }
            else
            {
                vect = GetDirectionFromStick(controllerID, direction, deadzone, justPressed, analog);
            }

            switch (axis)
            {
                case SyrirenButton.LeftStickUp:
                case SyrirenButton.RightStickUp:
                    return vect.Y > 0 ? vect.Y : 0;
                case SyrirenButton.LeftStickDown:
                case SyrirenButton.RightStickDown:
                    return vect.Y < 0 ? vect.Y : 0;
                case SyrirenButton.LeftStickLeft:
                case SyrirenButton.RightStickLeft:
                    return vect.X < 0 ? vect.X : 0;
                case SyrirenButton.LeftStickRight:
                case SyrirenButton.RightStickRight:
                    return vect.X > 0 ? vect.X : 0;
                default:
                    return 0;
            }
        }

        internal Vector2 GetGamePadDirection(SyrirenInputType i_controllerType, SyrirenButton button, bool justPressed, bool analog, bool smooth = false)
        {
            Vector2 direction = Vector2.Zero;
            int controllerID = i_controllerType - SyrirenInputType.ControllerMin;

            switch (button)
            {
                case SyrirenButton.DPad:
                    {
                        if (justPressed ? IsButtonJustPressed(controllerID, Buttons.DPadLeft) : IsButtonPressed(controllerID, Buttons.DPadLeft))
                            direction.X -= 1;
                        else if (justPressed ? IsButtonJustPressed(controllerID, Buttons.DPadRight) : IsButtonPressed(controllerID, Buttons.DPadRight))
                            direction.X += 1;

                        if (justPressed ? IsButtonJustPressed(controllerID, Buttons.DPadUp) : IsButtonPressed(controllerID, Buttons.DPadUp))
                            direction.Y += 1;
                        else if (justPressed ? IsButtonJustPressed(controllerID, Buttons.DPadDown) : IsButtonPressed(controllerID, Buttons.DPadDown))
                            direction.Y -= 1;
                    }
                    break;
                case SyrirenButton.LeftStick:
                case SyrirenButton.RightStick:
                    {
                        if (smooth)
                        {
                            direction = GetDirectionFromStick(controllerID, button, 0, justPressed, analog);
                            if (direction.LengthSquared() < INPUTMANAGER_THUMBSTICK_ACCEPTANCE_SQR)
                                direction = Vector2.Zero;
                        }
                        else
                        {
                            direction = GetDirectionFromStick(controllerID, button, INPUTMANAGER_THUMBSTICK_ACCEPTANCE, justPressed, analog);
                        }
                    }
                    break;
            }

            return direction;
        }

        internal Vector2 GetDirectionFromStick(int controllerID, SyrirenButton button, float threshold, bool justPressed, bool analog)
        {
            if (button == SyrirenButton.DPad)
                return Vector2.Zero;

            Vector2 vect = button == SyrirenButton.LeftStick ? GetThumbsticks(controllerID).Left : GetThumbsticks(controllerID).Right;
            Vector2 old = button == SyrirenButton.LeftStick ? gamePadOldState[controllerID].ThumbSticks.Left : gamePadOldState[controllerID].ThumbSticks.Right;
            Vector2 direction = Vector2.Zero;

            if (vect.X < -threshold)
            {
                if (!justPressed || Math.Sign(vect.X) != (old.X > -threshold ? 0 : Math.Sign(old.X)))
                    direction.X = analog ? vect.X : -1;
            }
            else if (vect.X > threshold)
            {
                if (!justPressed || Math.Sign(vect.X) != (old.X < threshold ? 0 : Math.Sign(old.X)))
                    direction.X = analog ? vect.X : 1;
            }

            if (vect.Y < -threshold)
            {
                if (!justPressed || Math.Sign(vect.Y) != (old.Y > -threshold ? 0 : Math.Sign(old.Y)))
                    direction.Y = analog ? vect.Y : -1;
            }
            else if (vect.Y > threshold)
            {
                if (!justPressed || Math.Sign(vect.Y) != (old.Y < threshold ? 0 : Math.Sign(old.Y)))
                    direction.Y = analog ? vect.Y : 1;
            }

            return direction;
        }

        internal float GetValueFromTrigger(int controllerID, SyrirenButton button, float threshold, bool justPressed, bool analog)
        {
            if (button != SyrirenButton.LeftTrigger && button != SyrirenButton.RightTrigger)
                return 0;

            float vect = button == SyrirenButton.LeftTrigger ? GetTriggers(controllerID).Left : GetTriggers(controllerID).Right;
            float old = button == SyrirenButton.LeftTrigger ? gamePadOldState[controllerID].Triggers.Left : gamePadOldState[controllerID].Triggers.Right;
            float direction = 0;

            if (vect > threshold)
            {
                if (!justPressed || old < threshold)
                    direction = analog ? vect : 1;
            }

            return direction;
        }

        private void ApplyRumble(SyrirenInputType controllerType, float leftMotor, float rightMotor)
        {
            if (IsInputTypeController(controllerType))
            {
                if ((AllowRumble[(int)controllerType - (int)SyrirenInputType.ControllerMin] && GameActive) || (leftMotor == 0 && rightMotor == 0))
                {
                    int controllerID = (int)controllerType - (int)SyrirenInputType.ControllerMin;
                    if ((gamePadCapabilities[controllerID].HasLeftVibrationMotor && !gamePadCapabilities[controllerID].HasRightVibrationMotor) || (!gamePadCapabilities[controllerID].HasLeftVibrationMotor && gamePadCapabilities[controllerID].HasRightVibrationMotor))
                    {
                        leftMotor = rightMotor = Math.Max(leftMotor, rightMotor);
                    }
                    GamePad.SetVibration((PlayerIndex)controllerID, leftMotor, rightMotor);
                }
            }
        }

        public void SetRumble(SyrirenInputType controllerType, ulong handle, RumbleLevel rumble, float duration)
        {
            float motorForce = 0;
            switch (rumble)
            {
                case RumbleLevel.None:
                    return;
                case RumbleLevel.Light:
                    motorForce = EngineSettings.Singleton.LightRumble;
                    break;
                case RumbleLevel.Mid:
                    motorForce = EngineSettings.Singleton.MidRumble;
                    break;
                case RumbleLevel.Big:
                    motorForce = EngineSettings.Singleton.BigRumble;
                    break;
            }

            SetRumble(controllerType, handle, motorForce, motorForce, duration);
        }

        public virtual void SetRumble(SyrirenInputType controllerType, ulong handle, float leftMotor, float rightMotor, float duration)
        {
            if (controllerType == SyrirenInputType.Max)
            {
                foreach (PlayerInfo p in PlayerManager.Singleton.Players)
                {
                    if (p.IsLocalPlayer)
                    {
                        if (p.Controller != null)
                            SetRumble(p.Controller.GetControllerType(), p.Controller.InputHandle, leftMotor, rightMotor, duration);
                    }
                }
            }

            if (IsInputTypeController(controllerType) && AllowRumble[(int)controllerType - (int)SyrirenInputType.ControllerMin] && GameActive)
            {
                int controllerID = (int)controllerType - (int)SyrirenInputType.ControllerMin;
                gamePadRumbleLeftForce[controllerID] = leftMotor;
                gamePadRumbleRightForce[controllerID] = rightMotor;
                gamePadRumbleTimer[controllerID] = duration;
                ApplyRumble(controllerType, leftMotor, rightMotor);
            }
        }

        public void ResetMouse()
        {
            oldMousePos = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);
            mouseState = Mouse.GetState();
        }

        public void Reset()
        {
            keyboardOldState = keyboardState;
            wasFullscreenHotkeyPressed = isFullscreenHotkeyPressed;
        }

        public GamePadButtonType GetButtonType(SyrirenInputType i_controllerType)
        {
            if (IsInputTypeController(i_controllerType))
            {
                string guid = GamePad.GetGUIDEXT(i_controllerType);
                if (guid.Equals("4c05c405") || guid.Equals("4c05cc09")) // Both types of PS4 controller
                    return GamePadButtonType.PS4;
                if (guid.Equals("4c05e60c"))
                    return GamePadButtonType.PS5;
                if (guid.Equals("7e050920"))
                    return GamePadButtonType.SWITCH_PRO;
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
            foreach (PlayerInfo p in PlayerManager.Singleton.Players)
            {
                if (p.Controller != null && p.Controller.GetControllerType() == SyrirenInputType.Keyboard)
                    return true;
            }
            return false;
        }

        public SyrirenInputType SomeonePressedStart(bool i_bAllowMouseClick, out ulong handle)
        {
            handle = 0;
            return SomeonePressedStart(i_bAllowMouseClick, false, out handle);
        }

        public virtual SyrirenInputType SomeonePressedStart(bool i_bAllowMouseClick, bool i_bRequireControllerActive, out ulong handle)
        {
            handle = 0;
            
            if (i_bRequireControllerActive)
            {
                for (int i = 0; i < PlayerManager.Singleton.Players.Count; i++)
                {
                    MainController control = PlayerManager.Singleton.Players[i].Controller;
                    if (control != null && control.IsJustTriggered(control.MenuStart))
                        return PlayerManager.Singleton.Players[i].Controller.GetControllerType();
                }
            }
            else
            {
                for (int i = 0; i < MAX_CONTROLLERS; i++)
                {
                    if (InputManager.Singleton.IsButtonJustPressed(i, Buttons.Start))
                        return (SyrirenInputType)i;
                }

                if (InputManager.Singleton.IsKeyJustPressed(Keys.Enter) || (i_bAllowMouseClick && InputManager.Singleton.IsMouseButtonJustClicked(SyrirenMouseButton.Left)))
                    return SyrirenInputType.Keyboard;
            }

            return SyrirenInputType.None;
        }

        public virtual SyrirenInputType SomeonePressedA(bool i_bAllowMouseClick, bool i_bNotAnActivePlayer, out ulong handle)
        {
            handle = 0;
            
            for (SyrirenInputType i = SyrirenInputType.ControllerMin; (int)i < MAX_CONTROLLERS; ++i)
            {
                if (InputManager.Singleton.IsButtonJustPressed(i, InputManager.Singleton.ApplySwapAcceptCancelSetting(i, SyrirenButton.A)))
                {
                    bool alreadyUsed = false;
                    if (i_bNotAnActivePlayer)
                    {
                        alreadyUsed = PlayerManager.Singleton.ControllerAlreadyUsed(i, 0);
                    }
                    
                    if (!alreadyUsed)
                        return i;
                }
            }

            if (InputManager.Singleton.IsKeyJustPressed(Keys.Enter) || (i_bAllowMouseClick && InputManager.Singleton.IsMouseButtonJustClicked(SyrirenMouseButton.Left)))
            {
                if (!i_bNotAnActivePlayer || !PlayerManager.Singleton.ControllerAlreadyUsed(SyrirenInputType.Keyboard, 0))
                    return SyrirenInputType.Keyboard;
            }

            return SyrirenInputType.None;
        }

        public virtual void ActivateSet(string set, SyrirenInputType input, ulong handle)
        {
        }

        public virtual bool IsPressingSomething(SyrirenInputType syrirenInput, ulong handle)
        {
            if ((int)syrirenInput >= 0 && (int)syrirenInput < MAX_CONTROLLERS)
            {
                if (IsButtonPressed(syrirenInput, Buttons.A) || IsButtonPressed(syrirenInput, Buttons.B) ||
                    IsButtonPressed(syrirenInput, Buttons.X) || IsButtonPressed(syrirenInput, Buttons.Y) ||
                    IsButtonPressed(syrirenInput, Buttons.Back) || IsButtonPressed(syrirenInput, Buttons.Start))
                {
                    return true;
                }
            }
            else if (syrirenInput == SyrirenInputType.Keyboard)
            {
                foreach (Keys key in Enum.GetValues(typeof(Keys)))
                {
                    if (key >= Keys.F1 && key <= Keys.F24)
                        continue;
                    switch (key) // Don't allow any of the lock keys to count.
                    {
                        case Keys.CapsLock:
                        case Keys.NumLock:
                            continue;
                    }
                    if (key == Keys.PrintScreen)
                        continue;

                    if (IsKeyPressed(key, true))
                        return true;
                }
            }

            return false;
        }

        public virtual SyrirenInputType SomeonePressedSomething(bool allowMouseClick, bool allowMoving, out ulong handle)
        {
            handle = 0;

            var isLeftAlt = IsKeyPressed(Keys.LeftAlt);
            var isRightAlt = IsKeyPressed(Keys.RightAlt);
            var isLeftControl = IsKeyPressed(Keys.LeftControl);
            var isRightControl = IsKeyPressed(Keys.RightControl);
            var isLeftShift = IsKeyPressed(Keys.LeftShift);
            var isRightShift = IsKeyPressed(Keys.RightShift);
            var isLeftOS = IsKeyPressed(Keys.LeftWindows);
            var isRightOS = IsKeyPressed(Keys.RightWindows);

            for (int i = 0; i < MAX_CONTROLLERS; i++)
            {
                if (InputManager.Singleton.IsButtonJustPressed(i, Buttons.A) || InputManager.Singleton.IsButtonJustPressed(i, Buttons.B) ||
                    InputManager.Singleton.IsButtonJustPressed(i, Buttons.X) || InputManager.Singleton.IsButtonJustPressed(i, Buttons.Y) || 
                    InputManager.Singleton.IsButtonJustPressed(i, Buttons.Back) || InputManager.Singleton.IsButtonJustPressed(i, Buttons.Start))
                {
                    return (SyrirenInputType)i;
                }

                if (allowMoving && (
                    InputManager.Singleton.GetGamePadDirection((SyrirenInputType)i, SyrirenButton.DPad, false, true) != Vector2.Zero ||
                    InputManager.Singleton.GetGamePadDirection((SyrirenInputType)i, SyrirenButton.LeftStick, false, true) != Vector2.Zero ||
                    InputManager.Singleton.GetGamePadDirection((SyrirenInputType)i, SyrirenButton.RightStick, false, true) != Vector2.Zero ||
                    InputManager.Singleton.IsButtonJustPressed(i, Buttons.DPadLeft) || InputManager.Singleton.IsButtonJustPressed(i, Buttons.DPadRight) ||
                    InputManager.Singleton.IsButtonJustPressed(i, Buttons.DPadUp) || InputManager.Singleton.IsButtonJustPressed(i, Buttons.DPadDown) ||
                    InputManager.Singleton.IsButtonJustPressed(i, Buttons.LeftStick) || InputManager.Singleton.IsButtonJustPressed(i, Buttons.RightStick) ||
                    InputManager.Singleton.IsButtonJustPressed(i, Buttons.LeftShoulder) || InputManager.Singleton.IsButtonJustPressed(i, Buttons.RightShoulder) ||
                    InputManager.Singleton.IsButtonJustPressed(i, Buttons.LeftTrigger) || InputManager.Singleton.IsButtonJustPressed(i, Buttons.RightTrigger)))
                {
                    return (SyrirenInputType)i;
                }
            }

            if (!(isLeftAlt || isRightAlt || isLeftControl || isRightControl || isLeftShift || isRightShift || isLeftOS || isRightOS))
            {
                foreach (Keys key in _enumKeys)
                {
                    if (key >= Keys.F1 && key <= Keys.F24)
                        continue;
                    switch (key) // Don't allow any of the lock keys to count.
                    {
                        case Keys.CapsLock:
                        case Keys.NumLock:
                            continue;
                    }
                    if (key == Keys.PrintScreen)
                        continue;

                    if (!allowMoving)
                    {
                        if (key == Keys.Left || key == Keys.Right)
                            continue;

                        if (key == Keys.Up || key == Keys.Down)
                            continue;
                    }

                    if (InputManager.Singleton.IsKeyJustPressed(key, true))
                        return SyrirenInputType.Keyboard;
                }

                if (EngineSettings.Singleton.MenuAllowMouse)
                {
                    if ((allowMouseClick && (InputManager.Singleton.IsMouseButtonJustClicked(SyrirenMouseButton.Left) || InputManager.Singleton.IsMouseButtonJustClicked(SyrirenMouseButton.Right))) ||
                        (allowMoving && InputManager.Singleton.GetMouseDeltaPosition(0) != Vector2.Zero))
                    {
                        return SyrirenInputType.Keyboard;
                    }
                }
            }

            return SyrirenInputType.None;
        }

        public Buttons ControllerPressedKey(int i_joystickID)
        {
            if (InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.A))
                return Buttons.A;
            if (InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.B))
                return Buttons.B;
            if (InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.X))
                return Buttons.X;
            if (InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.Y))
                return Buttons.Y;
            if (InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.Back))
                return Buttons.Back;
            if (InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.Start))
                return Buttons.Start;
            if (InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.LeftShoulder))
                return Buttons.LeftShoulder;
            if (InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.RightShoulder))
                return Buttons.RightShoulder;
            if (InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.LeftTrigger))
                return Buttons.LeftTrigger;
            if (InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.RightTrigger))
                return Buttons.RightTrigger;
            if (InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.LeftStick))
                return Buttons.LeftStick;
            if (InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.RightStick))
                return Buttons.RightStick;

            if (InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.DPadDown) || InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.LeftThumbstickDown))
                return Buttons.DPadDown;
            if (InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.DPadUp) || InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.LeftThumbstickUp))
                return Buttons.DPadUp;
            if (InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.DPadLeft) || InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.LeftThumbstickLeft))
                return Buttons.DPadLeft; // Return DPadLeft in case of LeftStickLeft to simulate DPad-only input.
            if (InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.DPadRight) || InputManager.Singleton.IsButtonJustPressed(i_joystickID, Buttons.LeftThumbstickRight))
                return Buttons.DPadRight;

            return (Buttons)(-1);
        }
        public Keys KeyboardJustPressedKey(bool rawScancode = false)
        {
            foreach (Keys key in _enumKeys)
            {
                if (InputManager.Singleton.IsKeyJustPressed(key, rawScancode))
                {
                    return key;
                }
            }

            return Keys.None;
        }

        public bool IsFullscreenHotkeyJustPressed()
        {
            return isFullscreenHotkeyPressed && !wasFullscreenHotkeyPressed;
        }

        public static SyrirenButton FNAButtonToSyrirenButton(Buttons button)
        {
            switch (button)
            {
                case Buttons.A: return SyrirenButton.A;
                case Buttons.B: return SyrirenButton.B;
                case Buttons.X: return SyrirenButton.X;
                case Buttons.Y: return SyrirenButton.Y;
                case Buttons.DPadUp: return SyrirenButton.DPadUp;
                case Buttons.DPadDown: return SyrirenButton.DPadDown;
                case Buttons.DPadLeft: return SyrirenButton.DPadLeft;
                case Buttons.DPadRight: return SyrirenButton.DPadRight;
                case Buttons.Start: return SyrirenButton.Start;
                case Buttons.Back: return SyrirenButton.Back;
                case Buttons.BigButton: return SyrirenButton.BigButton;
                case Buttons.LeftShoulder: return SyrirenButton.LeftShoulder;
                case Buttons.RightShoulder: return SyrirenButton.RightShoulder;
                case Buttons.RightTrigger: return SyrirenButton.RightTrigger;
                case Buttons.LeftTrigger: return SyrirenButton.LeftTrigger;
                case Buttons.LeftStick: return SyrirenButton.LeftStickClick;
                case Buttons.RightStick: return SyrirenButton.RightStickClick;
                case Buttons.LeftThumbstickUp: return SyrirenButton.LeftStickUp;
                case Buttons.LeftThumbstickDown: return SyrirenButton.LeftStickDown;
                case Buttons.LeftThumbstickLeft: return SyrirenButton.LeftStickLeft;
                case Buttons.LeftThumbstickRight: return SyrirenButton.LeftStickRight;
                case Buttons.RightThumbstickUp: return SyrirenButton.RightStickUp;
                case Buttons.RightThumbstickDown: return SyrirenButton.RightStickDown;
                case Buttons.RightThumbstickLeft: return SyrirenButton.RightStickLeft;
                case Buttons.RightThumbstickRight: return SyrirenButton.RightStickRight;
                default: return SyrirenButton.Count;
            }
        }

        public static Buttons SyrirenButtonToFNAButton(SyrirenButton button)
        {
            switch (button)
            {
                case SyrirenButton.A: return Buttons.A;
                case SyrirenButton.B: return Buttons.B;
                case SyrirenButton.X: return Buttons.X;
                case SyrirenButton.Y: return Buttons.Y;
                case SyrirenButton.DPadUp: return Buttons.DPadUp;
                case SyrirenButton.DPadDown: return Buttons.DPadDown;
                case SyrirenButton.DPadLeft: return Buttons.DPadLeft;
                case SyrirenButton.DPadRight: return Buttons.DPadRight;
                case SyrirenButton.Start: return Buttons.Start;
                case SyrirenButton.Back: return Buttons.Back;
                case SyrirenButton.BigButton: return Buttons.BigButton;
                case SyrirenButton.LeftShoulder: return Buttons.LeftShoulder;
                case SyrirenButton.RightShoulder: return Buttons.RightShoulder;
                case SyrirenButton.RightTrigger: return Buttons.RightTrigger;
                case SyrirenButton.LeftTrigger: return Buttons.LeftTrigger;
                case SyrirenButton.LeftStickClick: return Buttons.LeftStick;
                case SyrirenButton.RightStickClick: return Buttons.RightStick;
                case SyrirenButton.LeftStickUp: return Buttons.LeftThumbstickUp;
                case SyrirenButton.LeftStickDown: return Buttons.LeftThumbstickDown;
                case SyrirenButton.LeftStickLeft: return Buttons.LeftThumbstickLeft;
                case SyrirenButton.LeftStickRight: return Buttons.LeftThumbstickRight;
                case SyrirenButton.RightStickUp: return Buttons.RightThumbstickUp;
                case SyrirenButton.RightStickDown: return Buttons.RightThumbstickDown;
                case SyrirenButton.RightStickLeft: return Buttons.RightThumbstickLeft;
                case SyrirenButton.RightStickRight: return Buttons.RightThumbstickRight;
                default: return (Buttons)0;
            }
        }

        public static bool IsDirectionalButton(SyrirenButton button)
        {
            return button == SyrirenButton.DPad || button == SyrirenButton.LeftStick || button == SyrirenButton.RightStick;
        }

        public bool ShouldSwapAcceptCancel(SyrirenInputType controllerType)
        {
            bool jpController = false;
            bool nintendoController = false;

            GamePadButtonType controllerName = Singleton.GetButtonType(controllerType);
            jpController = controllerName == GamePadButtonType.PS4 ||
                        controllerName == GamePadButtonType.PS3 ||
                        controllerName == GamePadButtonType.PS5;

            nintendoController = controllerName == GamePadButtonType.SWITCH ||
                        controllerName == GamePadButtonType.SWITCH_LJOYCON ||
                        controllerName == GamePadButtonType.SWITCH_RJOYCON ||
                        controllerName == GamePadButtonType.SWITCH_PRO;

            if (IsJapanese && jpController)
                return true;

            if (nintendoController)
                return true;

            return false;
        }

        public SyrirenButton ApplySwapAcceptCancelSetting(SyrirenInputType controllerType, SyrirenButton button)
        {
            if (ShouldSwapAcceptCancel(controllerType))
            {
                switch (button)
                {
                    case SyrirenButton.A: return SyrirenButton.B;
                    case SyrirenButton.B: return SyrirenButton.A;
                }
            }
            return button;
        }

        public static bool IsInputTypeController(SyrirenInputType type)
        {
            return type >= SyrirenInputType.ControllerMin && (int)type < MAX_CONTROLLERS;
        }

        public static bool IsInputTypeController(int type)
        {
            return type >= (int)SyrirenInputType.ControllerMin && type < MAX_CONTROLLERS;
        }

        protected virtual bool IsControllerDisabled(int type)
        {
            return false;
        }

        public enum RecordingState
        {
            Idle,
            Recording,
            Playing
        }

        public RecordingState recordingState = RecordingState.Idle;
        public int currentPlaybackFrameIndex = 0;
        public float playbackTime = 0;
    }
}
