/*
 * Sets the paused flag on the cast's animator when the action starts, and does nothing if the cast
 * has no animator. It overrides no IsDone, Tick or serialisation, so timing, completion and saving
 * all come from CutsceneAction.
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
    [DisplayName("Pause Animation")]
    public class PauseAnimationCutsceneAction : CutsceneAction
    {
        public override string UIDisplay => "Pause animation on '" + CastName + "'";

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            if (CastInstance is ICutsceneCastWithAnimator cutsceneCastWithAnimator && cutsceneCastWithAnimator.Animator != null)
            {
                cutsceneCastWithAnimator.Animator.Paused = true;
            }
        }
    }
}
