using FNAInput = Microsoft.Xna.Framework.Input;
using FNAGraphics = Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics;


namespace CalteRia
{
    public static class SyrirenTypeExtensions
    {
        /// <summary>
        /// Not an extension method. Vector2 is a struct, so the caller must pass the vector by ref,
        /// or the write is lost. Any index other than 0 or 1 is silently ignored.
        /// </summary>
        public static void Set(ref Microsoft.Xna.Framework.Vector2 v, int idx, float value)
        {
            switch (idx)
            {
                case 0: v.X = value; break;
                case 1: v.Y = value; break;
            }
        }

        /// <summary>
        /// Any index other than 0 or 1 yields 0, not an exception, so a bad index is
        /// indistinguishable from a zero component.
        /// </summary>
        public static float Get(this Microsoft.Xna.Framework.Vector2 v, int idx)
        {
            switch (idx)
                {
                    case 0: return v.X;
                    case 1: return v.Y;
                }

            return 0f;
        }

        /// <summary>
        /// Takes ref because Vector3 is a struct. An index outside 0 to 2 leaves the vector
        /// unchanged.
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

        /// <summary>
        /// An index outside 0 to 2 returns 0 instead of throwing.
        /// </summary>
        public static float Get(this Microsoft.Xna.Framework.Vector3 v, int idx)
        {
            switch (idx)
            {
                case 0: return v.X;
                case 1: return v.Y;
                case 2: return v.Z;
            }

            return 0f;
        }
    }
}
