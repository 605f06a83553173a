/*
 * Extends a gauge bar with feedback for ratio changes: a timed flash over the changed span and a
 * colored band showing the gap between the displayed and target ratio. SetRatio records the flash
 * span and length and picks a transition duration before handing the new target to GaugeBar, Tick
 * counts the flash down, and Render overlays the flash and band on the base drawing. While a flash
 * runs the bar reports itself paused, and MainBarRatio shortens the solid part so the band has
 * room to show.
 */
using System;
using System.ComponentModel;
using CalteRia.Attributes;
using Microsoft.Xna.Framework;
using NLog;
using CalteRia.Graphics;

namespace CalteRia.Menu.Control
{
    public class GaugeBarWithFX : GaugeBar
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display"), Description("Flash color of the value lost.")]
        public Color LossFlashColor { get; set; } = Color.White;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display"), Description("Flash color of the value gained.")]
        public Color GainFlashColor { get; set; } = Color.White;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display"), Description("Flash color of the value lost.")]
        public float LossFlashDuration { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display"), Description("Flash color of the value gained.")]
        public float GainFlashDuration { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display"), Description("Duration of the flash when the bar is filled.")]
        public float FlashOnFillDuration { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display"), Description("Loss of ratio duration.")]
        public float LossDuration { get; set; } = 0.3F;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display"), Description("Gain of ratio duration.")]
        public float GainDuration { get; set; } = 0.3F;

        /// <summary>
        /// Flash time left, counted down by Tick in deltaTime units; a flash is shown only while
        /// this is above zero, and a negative leftover counts as none.
        /// </summary>
        private float _flashDuration = 0F;
        /// <summary>
        /// Fraction of the bar the flash covers; exactly 1 marks the on-fill flash, which spans the
        /// full bar.
        /// </summary>
        private float _flashRatio = 0F;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display"), Description("Color of the lost ratio.")]
        public Color LossColor { get; set; } = Color.Transparent;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display"), Description("Color of the gained ratio.")]
        public Color GainColor { get; set; } = Color.Transparent;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Display"), Description("Color of the flash when the bar is filled.")]
        public Color FlashOnFill { get; set; } = Color.White;

        /// <summary>
        /// Reports paused for as long as a flash is running, so the base gauge sees the bar as
        /// paused until _flashDuration reaches zero; the setter only writes the base value.
        /// </summary>
        public override bool Paused
        {
            get => base.Paused || _flashDuration > 0;
            set => base.Paused = value;
        }

        /// <summary>
        /// Losing with a visible LossColor shrinks the solid bar straight to the new target, while
        /// gaining with a visible GainColor holds it at the current ratio; either way the lower
        /// ratio is used and Render fills the gap. A fully transparent color falls back to the base
        /// ratio.
        /// </summary>
        public override float MainBarRatio
        {
            get
            {
                if (TargetRatio < CurrentRatio && LossColor.A > 0)
                {
                    // We're currently losing the ratio
                    return TargetRatio;
                }

                if (TargetRatio > CurrentRatio && GainColor.A > 0)
                {
                    // We're currently gaining the ratio
                    return CurrentRatio;
                }
                
                return base.MainBarRatio;
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (_flashDuration > 0)
            {
                _flashDuration -= deltaTime;
            }
        }

        /// <summary>
        /// Effects are set up only for an animated change to a different target; forced or instant
        /// calls go straight to the base with the given duration.
        /// </summary>
        public override void SetRatio(float ratio, float animate = 0, bool forceInstant = false)
        {
            float oldRatio = TargetRatio;
            float theDuration = animate;

            if (!forceInstant
                && animate > 0
                && !ratio.Equals(TargetRatio))
            {
                _flashDuration = 0F;

                if (oldRatio > ratio)
                {
                    // A gain still in progress is completed at once so the loss starts from the
                    // old target; the gain branch does the same for an unfinished loss.
                    if (CurrentRatio < TargetRatio)
                    {
                        CurrentRatio = TargetRatio;
                    }

                    // We've lost
                    _flashDuration = LossFlashDuration;
                    // Going from 0.8 to 0.5 records a flash span of 0.3 and, when LossDuration is
                    // positive, replaces the caller's duration with it.
                    _flashRatio = oldRatio - ratio;

                    if (LossDuration > 0F)
                    {
                        theDuration = LossDuration;
                    }
                }
                else if (oldRatio < ratio)
                {
                    if (CurrentRatio > TargetRatio)
                    {
                        CurrentRatio = TargetRatio;
                    }

                    // We've gained
                    _flashDuration = GainFlashDuration;
                    _flashRatio = ratio - oldRatio;

                    if (GainDuration > 0F)
                    {
                        theDuration = GainDuration;
                    }
                }

                // On fill flair
                if (FlashOnFillDuration > 0F && ratio == 1.0F)
                {
                    // Reaching exactly 1 overrides any loss or gain flash with a full-bar flash
                    // lasting FlashOnFillDuration.
                    _flashDuration = FlashOnFillDuration;
                    _flashRatio = 1F;
                }
            }

            base.SetRatio(ratio, theDuration, forceInstant);
        }

        public override void Render()
        {
            base.Render();
            Renderer renderer = Renderer.Singleton;

            // Calc width of the bar
            float barAmount = Math.Abs(TargetRatio - CurrentRatio);
            int width = (int)Math.Ceiling(BarRegion.Width * MainBarRatio);

            // Colored ratio
            Vector2 startPoint = new Vector2(Position.X + BarRegion.X + width, Position.Y + BarRegion.Y);
            int maxSize = BarRegion.Width - width;

            // Flash
            if (_flashDuration > 0)
            {
                // Flash width is capped to the space right of the solid bar. With a 100 px region
                // going from 0.8 to 0.5 while CurrentRatio is still 0.8, width is 50 and maxSize
                // 50; the flash is 30 px from x 50, startPoint moves to 80 and barAmount drops to
                // 0, so no band is drawn.
                int xSize = Math.Min(maxSize, (int)Math.Ceiling(BarRegion.Width * Math.Abs(_flashRatio)));
                Rectangle flashZone = new Rectangle((int)startPoint.X, (int)startPoint.Y, xSize, BarRegion.Height);
                if (_flashRatio == 1F)
                {
                    flashZone.X = (int)(Position.X + BarRegion.X);
                    flashZone.Width = BarRegion.Width;
                }

                Color flashColor = LossFlashColor;
                if (TargetRatio > CurrentRatio)
                {
                    // Flash per difference
                    flashColor = GainFlashColor;
                    // A gain flash is right-aligned to the target: from 0.2 to 0.6 on 100 px the
                    // solid bar is 20 px and the 40 px flash starts at 60 minus 40, ending at the
                    // target.
                    flashZone.X = (int)Position.X + BarRegion.X + (int)Math.Ceiling(BarRegion.Width * TargetRatio) - flashZone.Width;
                }
                else
                {
                    startPoint.X += xSize; // Offset the main color emitted before
                }

                // Draw the flash
                renderer.DrawBox(flashZone, flashColor);

                // Adjust the main bar position after the flash
                barAmount -= _flashRatio;
                // Taking the flash span out of barAmount and maxSize leaves the band only the part
                // of the gap the flash does not already cover.
                maxSize -= xSize;
            }

            // Main color
            if (!barAmount.Equals(0F))
            {
                int xSize = Math.Min(maxSize, (int)Math.Ceiling(BarRegion.Width * Math.Abs(barAmount)));
                Rectangle zoneToDraw = new Rectangle((int)startPoint.X, (int)startPoint.Y, xSize, BarRegion.Height);
                // The band is drawn only in a nonzero-alpha color matching the direction of
                // change; with equal ratios nothing is drawn.
                if (TargetRatio < CurrentRatio && LossColor.A > 0)
                {
                    // Currently losing ratio
                    renderer.DrawBox(zoneToDraw, LossColor);
                }
                else if (TargetRatio > CurrentRatio && GainColor.A > 0)
                {
                    // Gaining ratio
                    renderer.DrawBox(zoneToDraw, GainColor);
                }
            }
        }
    }
}
