using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Helper;

namespace CalteRia.Graphics.FX
{
    /// <summary>
    /// A FadeFX that renders a black transparent rectangle the size of the screen.
    /// A fade state when rendered will have the desired scene faded to black, faded
    /// to white, or by both at a certain percentage.
    /// </summary>
    public class ColorFadeFX : FadeFX
    {
        #region Data Members

        /// <summary>
        /// Priority for rendering the black rectangle.
        /// </summary>
        public float Priority
        {
            // Draw priority passed to the renderer for the overlay box. It is not changed by
            // Reset.
            get; set;
        }

        #endregion Data Members

        #region Public Methods

        /// <summary>
        /// The color being rendered to the screen from the current fade progress,
        /// in for non-premultiplied alpha.
        /// </summary>
        public Color CurrentColor
        {
            get
            {
                // Fully faded in always yields transparent, even when ForceFadeIntensity is set,
                // because this check runs before the intensity is read.
                if (Fadestate == FadeState.FadedIn)
                {
                    return Color.Transparent;
                }

                // Scales the fade color's own alpha by the intensity. For example, A = 128 at
                // intensity 0.5 gives (0.5 * 128 / 255) * 255 = 64, truncated to an int.
                return Color.FromNonPremultiplied(
                    _color.R,
                    _color.G,
                    _color.B,
                    (int)((float)(CurrentFadeIntensity * (_color.A/255.0f)) * 255.0f));
            }
        }

        /// <summary>
        /// Renders a black rectangle over the screen based on the current fade progress.
        /// </summary>
        /// <param name="start">The rectangle being rendered's start position.</param>
        /// <param name="end">The end position of the zone being rendered at the specific fade progress.</param>
        public override void Render(Vector2 start, Vector2 end)
        {
            base.Render(start, end);
            
            // Nothing is drawn when fully faded in or when the fade color has zero alpha.
            if (Fadestate != FadeState.FadedIn && _color.A != 0)
            {
                Color color = CurrentColor;
                Renderer.Singleton.DrawBox(new Rectangle((int)start.X, (int)start.Y, (int)end.X, (int)end.Y),
                                           color,
                                           Priority);
            }
        }

        #endregion Public Methods
    }
}
