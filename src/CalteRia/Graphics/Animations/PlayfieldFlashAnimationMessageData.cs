/*
 * Payload for a playfield-flash custom message: which layer to tint, start and end colors, blend
 * time, alpha and total time, read positionally from up to six pieces.
 */
using Microsoft.Xna.Framework;
using System;
using System.ComponentModel;
using CalteRia.Helper;

namespace CalteRia.Graphics.Animations
{
    [DisplayName("Playfield Flash")]
    [Description("Flash the playfield with a color effect.")]
    public class PlayfieldFlashAnimationMessageData : AnimationCustomMessageData
    {
        /// <summary>
        /// Fallbacks Parse uses when the blend or total duration piece is absent or not a number.
        /// </summary>
        public const float DEFAULT_BLEND_DURATION = 0.3f;
        public const float DEFAULT_TOTAL_DURATION = 0.3f;

        public enum PlayfieldFlashLayer
        {
            Foreground,

            Background
        }

        [Description("Which playfield layer will this flash effect?")]
        public PlayfieldFlashLayer Layer { get; private set; }

        [Description("Start color of the flash.")]
        public Color StartColor { get; private set; } = Color.White;

        [Description("End color of the flash.")]
        public Color EndColor { get; private set; } = Color.White;

        [Description("Duration to blend between start and end color.")]
        public float BlendDuration { get; private set; } = DEFAULT_BLEND_DURATION;

        [Description("Overall alpha of the flash effect.")]
        public float Alpha { get; private set; } = 1f;

        [Description("Total duration of the flash, including the alpha fade.")]
        public float TotalDuration { get; private set; } = DEFAULT_TOTAL_DURATION;

        public override void Parse(string[] pieces)
        {
            // Absent or unknown layer names give Foreground. Pieces ["Background"] alone yield
            // Background, white start and end colors, blend 0.3, alpha 0 and total 0.3.
            Layer = pieces.Length > 0 && Enum.TryParse<PlayfieldFlashLayer>(pieces[0], out var layer) ? layer : PlayfieldFlashLayer.Foreground;
            // Colors go through ColorHelper's hex parser and fall back to white when missing or
            // unreadable.
            StartColor = pieces.Length > 1 && ColorHelper.TryParseHexColorString(pieces[1], out var startColor) ? startColor : Color.White;
            EndColor = pieces.Length > 2 && ColorHelper.TryParseHexColorString(pieces[2], out var endColor) ? endColor : Color.White;
            BlendDuration = pieces.Length > 3 && float.TryParse(pieces[3], out var blendDuration) ? blendDuration : DEFAULT_BLEND_DURATION;
            // Alpha falls back to 0, not its initial 1, so a message with fewer than five pieces
            // parses to zero alpha.
            Alpha = pieces.Length > 4 && float.TryParse(pieces[4], out var alpha) ? alpha : 0.0f;
            TotalDuration = pieces.Length > 5 && float.TryParse(pieces[5], out var totalDuration) ? totalDuration : DEFAULT_TOTAL_DURATION;
        }
    }
}
