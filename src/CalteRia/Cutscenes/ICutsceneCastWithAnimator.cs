/*
 * Cutscene cast member that also exposes an Animator2d.
 */
using CalteRia.Graphics.Animations;

namespace CalteRia.Cutscenes
{
	public interface ICutsceneCastWithAnimator : ICutsceneCast
	{
		Animator2d Animator
		{
			get;
		}
	}
}
