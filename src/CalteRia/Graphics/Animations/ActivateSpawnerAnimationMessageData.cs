/*
 * Custom animation message payload that names an anchor; Parse takes the first piece as that
 * anchor.
 */
using System.ComponentModel;

namespace CalteRia.Graphics.Animations
{
    [DisplayName("Activate Spawner")]
    [Description("Activate an enemy spawner.")]
    public class ActivateSpawnerAnimationMessageData : AnimationCustomMessageData
    {
        [Description("Anchor to spawn by.")]
        [AnimationCustomMessageFieldType("Anchor")]
        public string Anchor { get; private set; } = "";

        public override void Parse(string[] pieces)
        {
            // With no pieces, Anchor becomes null rather than its initial empty string.
            Anchor = pieces.Length > 0 ? pieces[0] : null;
        }
    }
}
