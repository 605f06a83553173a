/*
 * Holds the cutscene until the cast's animator reports Finished. The constructor marks the action
 * as blocking, and IsDone reads the animator each time it is asked, so no state is kept here.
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
    [DisplayName("Wait for Animation Finish")]
    public class WaitAnimationFinishCutsceneAction : CutsceneAction
    {
        public override string UIDisplay => "Wait for Animation on '" + CastName + "' to finish";

        public override bool IsDone
        {
            get
            {
                if (CastInstance is ICutsceneCastWithAnimator cutsceneCastWithAnimator && cutsceneCastWithAnimator.Animator != null)
                {
                    return cutsceneCastWithAnimator.Animator.Finished;
                }
                // A cast with no animator has nothing to wait for, so the action counts as done at
                // once.
                return true;
            }
        }

        public WaitAnimationFinishCutsceneAction()
        {
            IsBlocking = true;
        }
    }
}
