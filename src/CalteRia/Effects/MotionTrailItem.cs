/*
 * Snapshot of one motion trail entry: visibility, 2D position, animation and frame IDs, flip and
 * rotation.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;

namespace CalteRia.Effects
{
	public struct MotionTrailItem
	{
		public bool Visible;
		public Vector2 Position2D;
		public int AnimationID;
		public int FrameID;
		public bool HorizontalFlipped;
		public float Rotation;
	}
}
