/*
 * Payload for a shake-object custom message: duration, frequency, amplitude, and whether the shake
 * applies to the object itself and to its linked target.
 */
using System;
using System.ComponentModel;

namespace CalteRia.Graphics.Animations
{
    [DisplayName("Shake Object")]
    [Description("Shake object.")]
    public class ShakeObjectAnimationMessageData : AnimationCustomMessageData
    {
        public float Duration { get; private set; }
        public float Frequency { get; private set; } = 6.0f;
        public float Amplitude { get; private set; }

        [Description("Apply shake to self")]
        public bool ApplyToSelf { get; private set; } = true;

        [Description("Apply to linked target.")]
        public bool ApplyToTarget { get; private set; } = true;

        public override void Parse(string[] pieces)
        {
            Duration = pieces.Length > 0 && float.TryParse(pieces[0], out var duration) ? duration : 0.0f;
            // Frequency falls back to 1.0 when absent, not to its initial 6.0.
            Frequency = pieces.Length > 1 && float.TryParse(pieces[1], out var frequency) ? frequency : 1.0f;
            Amplitude = pieces.Length > 2 && float.TryParse(pieces[2], out var amplitude) ? amplitude : 0.0f;
            // Both flags fall back to false even though they start true, so a three-piece message
            // shakes neither self nor target; bool.TryParse accepts true or false in any letter
            // case.
            ApplyToSelf = pieces.Length > 3 && bool.TryParse(pieces[3], out var applyToSelf) ? applyToSelf : false;
            ApplyToTarget = pieces.Length > 4 && bool.TryParse(pieces[4], out var applyToTarget) ? applyToTarget : false;
        }
    }
}
