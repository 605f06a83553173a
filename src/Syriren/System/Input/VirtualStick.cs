/*
 * Turns touches inside a rectangle into an analogue stick direction plus an eight-way state. Each
 * Tick first saves the previous direction, then checks every current touch. A touch inside
 * ValidRegion is measured from a pad centre taken from the touch input bound to the analogue
 * move-up action. If no touch falls inside the region, the stick goes back to Idle. The offset is
 * scaled by half the region's shorter side and flipped so that up is positive. Dead and full zones
 * are then applied, and the four straight-line sectors snap to an axis.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using System;

namespace Syriren.System.Input
{
    public class VirtualStick
    {
        /// <summary>
        /// Idle plus eight directions; Count is a size marker, not a state.
        /// </summary>
        public enum StickState
        {
            Idle,
            Top,
            TopRight,
            Right,
            RightBottom,
            Bottom,
            BottomLeft,
            Left,
            LeftTop,
            Count,
        }

        private InputData _data = null;

        public Rectangle ValidRegion { get; private set; }

        /// <summary>
        /// Looked up lazily and cached once found. Until then, every access searches again and
        /// returns null. CalcDirection reads it without a null check, so a touch binding must exist
        /// before any touch lands in the region.
        /// </summary>
        public InputData Data
        {
            get
            {
                if (_data == null)
                {
                    var id = new InputActionID(PlayerActions.PlayerMoveAnalogUp.ToString());
                    var action = InputActionManager.Singleton.GetAction(id);
                    if (action != null && action.GetInputs(SyrirenInputType.Touch).Count > 0)
                    {
                        foreach (var d in action.GetInputs(SyrirenInputType.Touch))
                        {
                            // Only the first input whose source is Touch is used.
                            if (d.Source == InputSource.Touch)
                            {
                                _data = d;
                                break;
                            }
                        }
                    }
                }

                return _data;
            }
        }

        public StickState State { get; private set; }

		public Vector2 Direction { get; private set; } = Vector2.Zero;
		public Vector2 OldDirection { get; set; } = Vector2.Zero;

        public VirtualStick(Rectangle region)
        {
            ValidRegion = region;
        }

		public void Tick(float dt)
		{
			OldDirection = Direction;

            var touches = TouchPanel.GetState();
            bool isValid = false;
            if (touches.Count > 0)
            {
                // Every touch inside the region recomputes the direction, so the last valid touch
                // in the panel's order wins.
                for (int i = 0; i < touches.Count; i++)
                {
                    var pos = touches[i].Position;
                    if (IsTouchValid(pos))
                    {
                        CalcDirection(pos);
                        isValid = true;
                    }
                }
            }

            // Reset only when no touch was inside the region; a valid touch leaves State as
            // ComputeStickState set it.
            if (!isValid)
            {
                Direction = Vector2.Zero;
                State = StickState.Idle;
            }
		}

        private bool IsTouchValid(Vector2 pos)
        {
            return ValidRegion.Contains(pos);
        }

        private void CalcDirection(Vector2 pos)
        {
            // The centre is the bound input's position offset by the static pad axes.
            var center = Data.Position + new Vector2(InputData.PadXAxis, InputData.PadYAxis);
            // Example: a 200x100 region gives radius 50. With centre (100,100) and a touch at
            // (130,60), the offset is (0.6,-0.8), which the flip turns into (0.6,0.8).
            float radius = Math.Min(ValidRegion.Width, ValidRegion.Height) * 0.5f;

            Direction = (pos - center) / radius;
            Direction *= new Vector2(1f, -1f);

            float length = Direction.Length();
            // Both thresholds grow by the factor (1 + CustomScaleFactor * PadScale). Below the
            // dead zone the direction becomes zero.
            if(length < Data.Deadzone + Data.Deadzone*InputData.CustomScaleFactor * InputData.PadScale)
			{
                Direction = Vector2.Zero;
			}
            else if (length >= Data.FullZone + Data.FullZone * InputData.CustomScaleFactor * InputData.PadScale || length >= 1f )
			{
                length = 1f;
                Direction = Vector2.Normalize(Direction);
			}

            ComputeStickState(length);
        }

        /// <summary>
        /// Works from the Atan2 angle in degrees. Diagonal sectors keep the raw direction; cardinal
        /// sectors replace it with an axis vector scaled by length.
        /// </summary>
        private void ComputeStickState(float length)
        {
            if (Direction == Vector2.Zero)
            {
                State = StickState.Idle;
                return;
            }

            if (Direction.X != 0f && Direction.Y != 0f)
            {
                // Example: (0.6,0.8) gives about 53 degrees, which is TopRight, so the direction
                // is unchanged. (-0.5,-0.5) gives -135 degrees, which is BottomLeft.
                double angle = Math.Atan2(Direction.Y, Direction.X);

                angle *= (180 / Math.PI);

                // Right : -30 -> 30
                if (angle < 30 && angle >= -30)
                {
                    State = StickState.Right;
                    Direction = new Vector2(1f, 0f) * length;
                    return;
                }
                // RightTop : 30 -> 60
                else if (angle >= 30 && angle < 60)
                {
                    State = StickState.TopRight;
                    return;
                }
                // Top : 60 -> 120
                else if (angle >= 60 && angle < 120)
                {
                    State = StickState.Top;
                    Direction = new Vector2(0f, 1f) * length;
                    return;
                }
                // TopLeft : 120 -> 150
                else if (angle >= 120 && angle < 150)
                {
                    State = StickState.LeftTop;
                    return;
                }
                // Left : 150 -> -150
                else if (angle >= 150 || angle < -150)
                {
                    State = StickState.Left;
                    Direction = new Vector2(-1f, 0f) * length;
                    return;
                }
                // LeftBottom : -150 -> -120
                else if (angle >= -150 && angle < -120)
                {
                    State = StickState.BottomLeft;
                    return;
                }
                // Bottom : -120 -> -60
                else if (angle >= -120 && angle < -60)
                {
                    State = StickState.Bottom;
                    Direction = new Vector2(0f, -1f) * length;
                    return;
                }
                // RightBottom : -60 -> -30
                else
                {
                    State = StickState.RightBottom;
                    return;
                }
            }
        }
    }
}
