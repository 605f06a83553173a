/*
 * Payload for a throw custom message: flips, rotation, anchor, the animation the grab target
 * should play, a Y offset and a freeze duration, read positionally from up to seven pieces.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace CalteRia.Graphics.Animations
{
    [DisplayName("Throw Reaction")]
    [Description("Throw events.")]
    public class ThrowReactionAnimationMessageData : AnimationCustomMessageData
    {
        [Description("Horizontal flip relative to attaquer")]
        public bool HorizontalFlip { get; private set; }

        [Description("Vertical flip")]
        public bool VerticalFlip { get; private set; }

        [Description("Rotation of the actor")]
        public float Rotation { get; private set; }

        [Description("Anchor point linked to the action")]
        [AnimationCustomMessageFieldType("Anchor")]
        public string Anchor { get; private set; } = "";

        /// <summary>
        /// Animation here is the nested enum below, not Animator2dData.Animation.
        /// </summary>
        [Description("Which animation should the grab target play? (NoChange to leave as-is)")]
        public Animation AnimationToPlay { get; private set; }

        [Description("Offset from the anchor point. Can be useful for small +/- 0.001 px adjustments, to force render priority of the grab target to be ahead of/behind the grab instigator.")]
        public float OffsetY { get; set; }

        [Description("Freeze duration to apply.")]
        public float FreezeDuration { get; set; }

        public override void Parse(string[] pieces)
        {
            // Every absent or unparsable piece gives false, 0 or NoChange.
            HorizontalFlip = pieces.Length > 0 && bool.TryParse(pieces[0], out var horizontalFlip) ? horizontalFlip : false;
            VerticalFlip = pieces.Length > 1 && bool.TryParse(pieces[1], out var verticalFlip) ? verticalFlip : false;
            Rotation = pieces.Length > 2 && float.TryParse(pieces[2], out var rotation) ? rotation : 0.0f;
            // Without a fourth piece, Anchor is null.
            Anchor = pieces.Length > 3 ? pieces[3] : null;
            // Only the enum's names, or numeric strings, parse: "KD" gives Animation.KD, while
            // "Walk" gives NoChange.
            AnimationToPlay = pieces.Length > 4 && Enum.TryParse<Animation>(pieces[4], out var animationToPlay) ? animationToPlay : Animation.NoChange;
            OffsetY = pieces.Length > 5 && float.TryParse(pieces[5], out var offsetY) ? offsetY : 0.0f;
            FreezeDuration = pieces.Length > 6 && float.TryParse(pieces[6], out var freezeDuration) ? freezeDuration : 0.0f;
        }

        /// <summary>
        /// NoChange is first, so it is also AnimationToPlay's value before Parse runs.
        /// </summary>
        public enum Animation
        {
            NoChange,
            Grabbed,
            Hitstun,
            KD,
            KDFall
        }
    }
}
