/*
 * Clears the paused flag on the cast's animator when the action starts, and leaves a cast without
 * an animator alone. Timing, completion and saving all come from CutsceneAction, since nothing
 * else is overridden.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Input;
using CalteRia.Save;
using CalteRia.Scene;

namespace CalteRia.Cutscenes
{
    [DisplayName("Unpause Animation")]
    public class UnpauseAnimationCutsceneAction : CutsceneAction
    {
        public override string UIDisplay => "Unpause animation on '" + CastName + "'";

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            if (CastInstance is ICutsceneCastWithAnimator cutsceneCastWithAnimator && cutsceneCastWithAnimator.Animator != null)
            {
                cutsceneCastWithAnimator.Animator.Paused = false;
            }
        }
    }
}
