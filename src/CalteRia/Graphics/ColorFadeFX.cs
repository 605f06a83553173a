/*
 * Draws a box in the fade color over the given area. Its alpha is the color's own alpha scaled by
 * the current fade intensity, and the box is drawn at a settable render priority.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CalteRia.Graphics
{
    /// <summary>
    /// Applies a simple, fullscreen color fade.
    /// </summary>
    public class ColorFadeFX : FadeFX
    {
        public float Priority { get; set; }

        public override void Render(Vector2 start, Vector2 end)
        {
            base.Render(start, end);

            // Nothing is drawn once the fade is fully in or while the fade color is fully
            // transparent.
            if (Fadestate != FadeState.FadedIn && _color.A != 0)
            {
                Renderer renderer = Renderer.Singleton;

                // Example: color alpha 255 at intensity 0.5 gives (int)127.5 = 127.
                Color outColor = Color.FromNonPremultiplied((int)_color.R, (int)_color.G, (int)_color.B, (int)(CurrentFadeIntensity * (_color.A / 255f) * 255));
                renderer.DrawBox(new Rectangle((int)start.X, (int)start.Y, (int)end.X, (int)end.Y),
                    outColor, Priority);
            }
        }
    }
}
