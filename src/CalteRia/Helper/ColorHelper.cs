using System.Globalization;
using Microsoft.Xna.Framework;

namespace CalteRia.Helper
{
    public static class ColorHelper
    {
        /// <summary>The colour with its alpha set to alpha (0 to 1), its other channels kept.</summary>
        public static Color WithAlpha(this Color color, float alpha)
        {
            return new Color(color.R, color.G, color.B, (byte)(MathHelper.Clamp(alpha, 0f, 1f) * 255));
        }

        public static Color WithAlphaByte(this Color color, byte alpha)
        {
            return new Color(color.R, color.G, color.B, alpha);
        }

        /// <summary>
        /// Lays top over bottom as alpha blending does, with top's alpha scaled by amount (0 to 255);
        /// the result keeps bottom's alpha.
        /// </summary>
        public static Color AlphaBlendMerge(Color bottom, Color top, int amount)
        {
            float a = top.A / 255f * MathHelper.Clamp(amount, 0, 255) / 255f;
            return new Color((byte)(bottom.R + (top.R - bottom.R) * a), (byte)(bottom.G + (top.G - bottom.G) * a), (byte)(bottom.B + (top.B - bottom.B) * a), bottom.A);
        }

        /// <summary>Reads "RRGGBB" or "RRGGBBAA", with or without a leading '#'.</summary>
        public static bool TryParseHexColorString(string text, out Color color)
        {
            color = Color.White;
            if (string.IsNullOrEmpty(text))
                return false;
            text = text.TrimStart('#');
            if ((text.Length != 6 && text.Length != 8) || !uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
                return false;
            if (text.Length == 6)
                value = (value << 8) | 0xFF;
            color = new Color((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
            return true;
        }
    }
}
