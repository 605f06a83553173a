/*
 * A gauge whose shown ratio, CurrentRatio, moves at a constant rate toward TargetRatio. SetRatio
 * clamps the target to 0..1 and either jumps to it or sets a speed that closes the gap in the
 * given number of seconds. Tick steps toward the target unless Paused is set. Render fills the
 * bar's background, then draws the solid part to MainBarRatio of BarRegion's width. Subclasses can
 * override Paused and MainBarRatio to change when the bar moves and how far it is drawn.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using CalteRia.Graphics;

namespace CalteRia.Menu.Control
{
    /// <summary>
    /// A bar filled to a ratio (0 to 1). SetRatio moves the shown ratio to the new one at once or
    /// over the time given.
    /// </summary>
    [SyrirenSerializable]
    public class GaugeBar : MenuObject
    {
        /// <summary>The bar's area, from the control's position.</summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All), Category(CATEGORY_DISPLAY)]
        public Rectangle BarRegion { get; set; } = new Rectangle(0, 0, 64, 4);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All), Category(CATEGORY_COLOR)]
        public Color BarColor { get; set; } = Color.White;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All), Category(CATEGORY_COLOR)]
        public Color BackgroundColor { get; set; } = Color.Transparent;

        /// <summary>The ratio the bar is going to.</summary>
        protected float TargetRatio { get; set; } = 1f;

        /// <summary>The ratio shown now.</summary>
        protected float CurrentRatio { get; set; } = 1f;

        /// <summary>
        /// Ratio units per second. It is never negative; Tick works out the direction by comparing
        /// the current ratio with the target.
        /// </summary>
        private float _speed;

        [Browsable(false)]
        public virtual bool Paused { get; set; }

        /// <summary>The ratio the solid bar is drawn to.</summary>
        [Browsable(false)]
        public virtual float MainBarRatio => CurrentRatio;

        public virtual void SetRatio(float ratio, float animate = 0, bool forceInstant = false)
        {
            TargetRatio = MathHelper.Clamp(ratio, 0f, 1f);
            // A duration of zero or less, or forceInstant, makes the bar jump straight to the
            // target.
            if (forceInstant || animate <= 0)
            {
                CurrentRatio = TargetRatio;
                _speed = 0;
            }
            else
            {
                // For example, going from 1 to 0.25 over 0.5 seconds gives a speed of 0.75 / 0.5 =
                // 1.5 per second. If the target equals the current ratio, the speed is 0.
                _speed = Math.Abs(TargetRatio - CurrentRatio) / animate;
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            if (Paused || CurrentRatio == TargetRatio)
                return;
            float step = _speed * deltaTime;
            // Min and Max stop the bar from stepping past the target. For example, current 0.4,
            // target 0.25 and a step of 0.2 give Max(0.25, 0.2) = 0.25.
            CurrentRatio = CurrentRatio < TargetRatio ? Math.Min(TargetRatio, CurrentRatio + step) : Math.Max(TargetRatio, CurrentRatio - step);
        }

        public override void Render()
        {
            if (!Visible)
                return;
            Renderer renderer = Renderer.Singleton;
            Rectangle bar = new Rectangle((int)Position.X + BarRegion.X, (int)Position.Y + BarRegion.Y, BarRegion.Width, BarRegion.Height);
            // A fully transparent background is not drawn at all.
            if (BackgroundColor.A > 0)
                renderer.DrawBox(bar, BackgroundColor, GetRenderPriority());
            // Rounding up keeps any non-zero ratio visible. For example, 64 * 0.01 = 0.64 is drawn
            // 1 pixel wide.
            renderer.DrawBox(new Rectangle(bar.X, bar.Y, (int)Math.Ceiling(bar.Width * MainBarRatio), bar.Height), BarColor, GetRenderPriority());
            base.Render();
        }

        public override Rectangle GetSelectionZone()
        {
            return new Rectangle((int)Position.X + BarRegion.X, (int)Position.Y + BarRegion.Y, BarRegion.Width, BarRegion.Height);
        }
    }
}
