/*
 * An abstract controller for one local player. GetDirection adds a mouse-delta fallback for
 * keyboard and touch, WritePacket appends the current direction as two floats, and GetPlayerIndex
 * maps controller input types to a PlayerIndex. DidTributeCode matches a fixed input sequence one
 * press per call, keeping its progress in _tributeCodeStep, which ResetTributeCode clears.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NLog;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Input;
using Syriren.Game;

namespace CalteRia.Controller
{
	public abstract class PlayerController : MainController
	{
		private static readonly Logger log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Has 12 entries, one per step. DidTributeCode checks for completion against
		/// TRIBUTE_CODE_BUTTONS.Length, so both arrays must stay the same length and order.
		/// </summary>
		public static readonly Keys[] TRIBUTE_CODE_KEYS = {
			Keys.Left, Keys.Left, Keys.Left,
			Keys.Right, Keys.Right, Keys.Right,
			Keys.Up, Keys.Down, Keys.Up, Keys.Down,
			Keys.E,
			Keys.Space,
		};

		public static readonly Buttons[] TRIBUTE_CODE_BUTTONS = {
			Buttons.DPadLeft, Buttons.DPadLeft, Buttons.DPadLeft,
			Buttons.DPadRight, Buttons.DPadRight, Buttons.DPadRight,
			Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadUp, Buttons.DPadDown,
			Buttons.RightTrigger,
			Buttons.Y,
		};

		protected Vector2 _mouseAnalogPosition = Vector2.Zero;
		protected Vector2 _lastMouseAnalogPosition = Vector2.Zero;
		private int _tributeCodeStep = 0;

		public PlayerController()
			: base()
		{
		}

		public override Vector2 GetDirection(InputDirectionActionID inputId, bool justPressed, bool shouldGetMouseDelta = false)
		{
			Vector2 dir = base.GetDirection(inputId, justPressed, shouldGetMouseDelta);

			if (shouldGetMouseDelta)
			{
				// Mouse is a delta, we don't poll it
				if (_inputType == SyrirenInputType.Keyboard || _inputType == SyrirenInputType.Touch)
				{
					// The mouse delta is used only when the base lookup returned no direction, so
					// key input takes priority over the mouse.
					if (dir == Vector2.Zero)
					{
						dir = InputManagerBase.Singleton.GetMouseDeltaPosition((int)_inputType);
					}
				}
			}

			return dir;
		}

		public abstract Vector2 GetDirection(bool justPressed);

		public override void WritePacket(BinaryWriter packetWriter, bool shouldZeroOut)
		{
			base.WritePacket(packetWriter, shouldZeroOut);

			Vector2 dir = Vector2.Zero;
			// When zeroing out, (0,0) is still written, so the packet always carries exactly two
			// floats here.
			if (!shouldZeroOut)
			{
				dir = GetDirection(false);
			}

			packetWriter.Write(dir.X);
			packetWriter.Write(dir.Y);
		}

		public override void ReadPacket(BinaryReader packetReader)
		{
			base.ReadPacket(packetReader);
		}

		public override bool Disconnected()
		{
			return InputManagerBase.Singleton.IsDisconnected(GetControllerType(), InputHandle);
		}

		public override PlayerIndex GetPlayerIndex()
		{
			if (InputManagerBase.IsInputTypeController(_inputType))
			{
				// This relies on Controller1 to Controller4 being consecutive enum values. For
				// example, Controller1 maps to index 0 (One) and Controller3 maps to index 2
				// (Three).
				return (PlayerIndex)(_inputType - SyrirenInputType.Controller1);
			}

			return base.GetPlayerIndex();
		}

		public override Vector2 GetMouseDelta()
		{
			return InputManagerBase.Singleton.GetMouseDeltaPosition((int)_inputType);
		}

		public void ResetTributeCode()
		{
			_tributeCodeStep = 0;
		}

		public bool DidTributeCode()
		{
			bool didButton = false;
			bool rightButton = false;

			if (_inputType == SyrirenInputType.Keyboard)
			{
				Keys key = InputManagerBase.Singleton.KeyboardJustPressedKey(false);
				if (key != Keys.None)
				{
					didButton = true;

					Keys checkKey = TRIBUTE_CODE_KEYS[_tributeCodeStep];
					if (key == checkKey)
					{
						rightButton = true;
					}
				}
			}
			else if (_inputType <= SyrirenInputType.Controller4)
			{
				Buttons button = InputManagerBase.Singleton.ControllerPressedKey((int)_inputType);
				// (Buttons)(-1) is treated as "nothing pressed this call", which leaves the step
				// unchanged.
				if (button != (Buttons)(-1))
				{
					didButton = true;

					Buttons checkButton = TRIBUTE_CODE_BUTTONS[_tributeCodeStep];
					if (button == checkButton)
					{
						rightButton = true;
					}
				}
			}

			if (didButton)
			{
				// A wrong press resets to step 0, and that press is not re-checked as step 0. For
				// example, pressing Left four times fails on the fourth press, because step 3
				// expects Right, so the player must start over.
				if (!rightButton)
				{
					ResetTributeCode();
				}
				else
				{
					++_tributeCodeStep;

					// Done
					if (_tributeCodeStep == TRIBUTE_CODE_BUTTONS.Length)
					{
						ResetTributeCode();
						return true;
					}
				}
			}

			return false;
		}

	}
}
