/*
 * Game object driven by an Animator2d, with 3D and 2D positions, an animation offset, flip and
 * pause flags, named animation playback, and spawn-message position and link-type queries per
 * child animator.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics.Animations;

namespace CalteRia.GameObject
{
	public interface IAnimatedGameObject : IGameObject
	{
		Animator2d Animator { get; }

		Vector3 Position { get; set; }
		Vector2 Position2D { get; set; }
		Vector3 AnimationOffset { get; set; }
		bool HorizontalFlipped { get; set; }
		bool VerticalFlipped { get; set; }
		bool Paused { get; set; }

		/// <summary>
		/// keepFrame defaults to false and speed to 1f.
		/// </summary>
		void PlayAnimation(string name, bool keepFrame = false, float speed = 1f);
		void StopAnimation();

		Vector3 GetAnimatorSpawnMessagePosition(Animator2d childAnimator);
		int GetAnimatorSpawnMessageLinkType(Animator2d childAnimator);
	}
}
