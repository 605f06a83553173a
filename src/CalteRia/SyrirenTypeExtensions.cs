/*
 * Adds helpers for XNA vector and colour types: index-based component access on Vector2 and
 * Vector3, binary reading and writing of colours as four bytes, and hex formatting of colours and
 * byte arrays. ReadRGBA and WriteRGBA use the same byte order, so a colour written by one reads
 * back unchanged through the other.
 */
using FNAInput = Microsoft.Xna.Framework.Input;
using FNAGraphics = Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics;


namespace CalteRia
{
    public static class SyrirenTypeExtensions
    {
        /// <summary>
        /// Takes the vector by ref because Vector2 is a struct, so changes reach the caller's copy;
        /// any index other than 0 or 1 leaves it unchanged.
        /// </summary>
        public static void Set(ref Microsoft.Xna.Framework.Vector2 v, int idx, float value)
        {
            switch (idx)
            {
                case 0: v.X = value; break;
                case 1: v.Y = value; break;
            }
        }

        public static float Get(this Microsoft.Xna.Framework.Vector2 v, int idx)
        {
            switch (idx)
                {
                    case 0: return v.X;
                    case 1: return v.Y;
                }

            // Indices outside 0 and 1 fall through the switch and yield 0f rather than throwing.
            return 0f;
        }

        /// <summary>
        /// Same as the Vector2 setter, with index 2 for Z; other indices are ignored.
        /// </summary>
        public static void Set(ref Microsoft.Xna.Framework.Vector3 v, int idx, float value)
        {
            switch (idx)
            {
                case 0: v.X = value; break;
                case 1: v.Y = value; break;
                case 2: v.Z = value; break;
            }
        }

        public static float Get(this Microsoft.Xna.Framework.Vector3 v, int idx)
        {
            switch (idx)
            {
                case 0: return v.X;
                case 1: return v.Y;
                case 2: return v.Z;
            }

            // Indices outside 0 to 2 yield 0f.
            return 0f;
        }

        /// <summary>A colour stored as four bytes: R, G, B, A.</summary>
        public static Microsoft.Xna.Framework.Color ReadRGBA(this System.IO.BinaryReader reader)
        {
            byte r = reader.ReadByte();
            byte g = reader.ReadByte();
            byte b = reader.ReadByte();
            byte a = reader.ReadByte();
            return new Microsoft.Xna.Framework.Color(r, g, b, a);
        }

        public static void WriteRGBA(this System.IO.BinaryWriter writer, Microsoft.Xna.Framework.Color color)
        {
            // Each Write(byte) call emits exactly one byte, giving the R, G, B, A order that
            // ReadRGBA expects.
            writer.Write(color.R);
            writer.Write(color.G);
            writer.Write(color.B);
            writer.Write(color.A);
        }

        /// <summary>"RRGGBBAA" in upper-case hex.</summary>
        public static string ToHexColorString(this Microsoft.Xna.Framework.Color color)
        {
            // X2 pads each channel to two digits, e.g. Color(255, 0, 16, 128) gives "FF001080".
            return color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2") + color.A.ToString("X2");
        }

        /// <summary>Upper-case hex with no separators, e.g. {0x0A, 0xFF} gives "0AFF".</summary>
        public static string ToHexString(this byte[] bytes)
        {
            return System.Convert.ToHexString(bytes);
        }
    }
}
