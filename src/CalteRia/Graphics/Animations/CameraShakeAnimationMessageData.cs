/*
 * Payload for a camera-shake custom message: X and Y offsets, a duration, and a rumble level with
 * its own duration, read positionally from the message pieces.
 */
using System;
using System.ComponentModel;
using CalteRia.Input;

namespace CalteRia.Graphics.Animations
{
    [DisplayName("Camera Shake")]
    [Description("Shake the camera.")]
    public class CameraShakeAnimationMessageData : AnimationCustomMessageData
    {
        [Description("Offset of the camera shake in X.")]
        public float OffsetX { get; private set; } = 2.0f;

        [Description("Offset of the camera shake in X.")]
        public float OffsetY { get; private set; } = 2.0f;

        [Description("Duration of the camera shake.")]
        public float Duration { get; private set; } = 0.08f;

        [Description("Rumble to apply")]
        public RumbleLevel RumbleLevel { get; private set; } = RumbleLevel.Mid;

        [Description("Duration of the camera shake.")]
        public float RumbleDuration { get; private set; } = 0.08f;

        public override void Parse(string[] pieces)
        {
            // Any missing or unparsable piece gives 0 or RumbleLevel.None rather than the initial
            // values, so pieces ["4", "3"] yield offsets 4 and 3, duration 0 and no rumble.
            // float.TryParse follows the current culture's number format.
            OffsetX = pieces.Length > 0 && float.TryParse(pieces[0], out var offsetX) ? offsetX : 0.0f;
            OffsetY = pieces.Length > 1 && float.TryParse(pieces[1], out var offsetY) ? offsetY : 0.0f;
            Duration = pieces.Length > 2 && float.TryParse(pieces[2], out var duration) ? duration : 0.0f;
            RumbleLevel = pieces.Length > 3 && Enum.TryParse<RumbleLevel>(pieces[3], out var rumbleLevel) ? rumbleLevel : RumbleLevel.None;
            RumbleDuration = pieces.Length > 4 && float.TryParse(pieces[4], out var rumbleDuration) ? rumbleDuration : 0.0f;
        }
    }
}
