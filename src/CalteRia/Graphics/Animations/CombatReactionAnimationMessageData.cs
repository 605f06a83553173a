/*
 * Payload for a combat-event custom message: which reaction occurred and an optional anchor, read
 * from the first two pieces.
 */
using System;
using System.ComponentModel;
using CalteRia.Utilities;

namespace CalteRia.Graphics.Animations
{
    [DisplayName("Combat Reaction")]
    [Description("Combat events.")]
    public class CombatReactionAnimationMessageData : AnimationCustomMessageData
    {
        public enum Reaction
        {
            EndOfAntic,

            StartOfRecovery,

            Shoot,

            Hurt,

            ArmorOff,

            Landed,

            TeamSpecialHold,
        }

        [Description("State of the attack")]
        public Reaction ReactionState { get; private set; }

        [Description("Anchor point linked to the action")]
        [AnimationCustomMessageFieldType("Anchor")]
        public string Anchor { get; private set; } = "";

        public override void Parse(string[] pieces)
        {
            // Enum.TryParse is case-sensitive here; an absent or unknown name falls back to
            // EndOfAntic, which is also the enum's default.
            ReactionState = pieces.Length > 0 && Enum.TryParse<Reaction>(pieces[0], out var reaction) ? reaction : Reaction.EndOfAntic;
            // Without a second piece, Anchor is null.
            Anchor = pieces.Length > 1 ? pieces[1] : null;
        }
    }
}
