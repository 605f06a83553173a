/*
 * Custom animation message payload with no fields; Parse reads nothing from the pieces it
 * receives.
 */
using System.ComponentModel;

namespace CalteRia.Graphics.Animations
{
    [DisplayName("Activate Trigger Handle")]
    [Description("Activate a trigger.")]
    public class ActivateTriggerHandleAnimationMessageData : AnimationCustomMessageData
    {
        public override void Parse(string[] pieces)
        {

        }
    }
}
