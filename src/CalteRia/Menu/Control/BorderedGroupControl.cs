/*
 * Draws a rectangular frame of four separately sized edge strips around a group control and
 * reports the area left inside it. Render first lets the base group render, then fills each strip
 * in BorderColor at the control's own render priority. GetInnerArea uses the same Position, Size
 * and border widths, so the inner area and the drawn frame always agree.
 */
using CalteRia.Attributes;
using CalteRia.Data;
using CalteRia.Graphics;
using Microsoft.Xna.Framework;
using System.ComponentModel;

namespace CalteRia.Menu.Control
{
    public class BorderedGroupControl : GroupControl
    {
        public BorderedGroupControl()
        {
            this.BorderColor = new Color(40, 40, 40);
            // Size starts at the full game resolution, and the four border widths start at 0, so a
            // new control covers the screen with no visible frame.
            this.Size = EngineSettings.Singleton.GameResolution;
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Border fill color")]
        public Color BorderColor { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Border on left edge")]
        public int BorderLeft { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Border on right edge")]
        public int BorderRight { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Border on top edge")]
        public int BorderTop { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Border on bottom edge")]
        public int BorderBottom { get; set; }

        public Vector2 Size { get; set; }

        /// <summary>
        /// Fractional Position and Size values are truncated to ints. For example, Position
        /// (10,20), Size (100,50) and borders L2 R3 T4 B5 give the rectangle (12,24,95,41).
        /// </summary>
        public Rectangle GetInnerArea()
        {
            return new Rectangle(
                (int)this.Position.X + this.BorderLeft,
                (int)this.Position.Y + this.BorderTop,
                (int)this.Size.X - this.BorderRight - this.BorderLeft,
                (int)this.Size.Y - this.BorderBottom - this.BorderTop);
        }

        public override void Render()
        {
            base.Render();

            float priority = this.GetRenderPriority();

            // The left and right strips span the full height, and the top and bottom strips span
            // the full width, so each corner is filled twice with the same color.
            Renderer.Singleton.DrawBox(
                new Rectangle((int)this.Position.X, (int)this.Position.Y, this.BorderLeft, (int)this.Size.Y),
                this.BorderColor, priority);
            
            Renderer.Singleton.DrawBox(
                new Rectangle((int)this.Position.X + (int)this.Size.X - this.BorderRight, (int)this.Position.Y, this.BorderRight, (int)this.Size.Y),
                this.BorderColor, priority);
            
            Renderer.Singleton.DrawBox(
                new Rectangle((int)this.Position.X, (int)this.Position.Y, (int)this.Size.X, this.BorderTop),
                this.BorderColor, priority);
            
            Renderer.Singleton.DrawBox(
                new Rectangle((int)this.Position.X, (int)this.Position.Y + (int)this.Size.Y - this.BorderBottom, (int)this.Size.X, this.BorderBottom),
                this.BorderColor, priority);
        }
    }
}
