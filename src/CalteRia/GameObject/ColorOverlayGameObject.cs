/*
 * Produces a screen-sized colored overlay. On every tick, including freeze-frame ticks, TickFlash
 * starts from AmbientColor and blends a timed flash color over it while the flash runs, then
 * stores both the raw result and the premultiplied result. Render draws a box around the camera
 * with the premultiplied color. StartFlash and ResetFlash set the flash parameters that TickFlash
 * reads, and Reset restores AmbientColor from InitialAmbientColor and clears any flash.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Attributes;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Helper;
using CalteRia.Messaging;
using CalteRia.Scene;
using System.ComponentModel;

namespace CalteRia.GameObject
{
    public class ColorOverlayGameObject : GameObject2d
    {
        /// <summary>
        /// Margin passed to InflateExt in Render around the game-resolution rectangle.
        /// </summary>
        private int OVERLAY_PADDING = 32;

        [GameObjectAttributes]
        [Description("Ambient color to use at start")]
        public Color InitialAmbientColor { get; set; }

        public override bool IsTranslucent => true;

        public Color FlashBlendStartColor { get; set; } = Color.Transparent;
        public Color FlashBlendEndColor { get; set; } = Color.Transparent;
        public float FlashBlendDuration { get; set; } = 0.0f;
        public float FlashBlendProgress
        {
            get
            {
                if (_flashBlendTimer == 0.0f)
                    return 0.0f;
                return _flashBlendTimer / FlashBlendDuration;
            }
        }
        public float FlashOpacity { get; set; } = 0.0f;
        public float FlashDuration { get; set; } = 0.0f;
        public float FlashProgress
        {
            get
            {
                if (FlashDuration == 0.0f)
                    return 0.0f;
                return _flashTimer / FlashDuration;
            }
        }

        /// <summary>
        /// Color that every TickFlash starts from; Reset sets it to InitialAmbientColor.
        /// </summary>
        public Color AmbientColor { get; set; }

        public Color OutputRawColor => _outputRawColor;
        public Color OutputPremultipliedColor => _outputPremultipliedColor;
        public float _flashTimer = 0.0f;
        private float _flashBlendTimer = 0.0f;

        private Color _outputRawColor;
        private Color _outputPremultipliedColor;

        public override void Reset()
        {
            base.Reset();

            ResetFlash();

            AmbientColor = InitialAmbientColor;

            // Render draws fully transparent until the first tick computes a color.
            _outputPremultipliedColor = Color.Transparent;
        }

        public void ResetFlash()
        {
            _flashTimer = 0.0f;
            _flashBlendTimer = 0.0f;
            FlashBlendStartColor = Color.Transparent;
            FlashBlendEndColor = Color.Transparent;
            FlashBlendDuration = 0.0f;
            FlashOpacity = 0.0f;
            FlashDuration = 0.0f;
        }

        /// <summary>
        /// Both timers restart, so a new flash replaces one that is in progress. blendDuration sets
        /// how long the flash color moves from blendStartColor to blendEndColor, and totalDuration
        /// sets how long the flash lasts and how fast its alpha ramps up to opacity.
        /// </summary>
        public void StartFlash(Color blendStartColor, Color blendEndColor, float blendDuration, float opacity, float totalDuration)
        {
            _flashTimer = 0;
            _flashBlendTimer = 0;

            FlashBlendStartColor = blendStartColor;
            FlashBlendEndColor = blendEndColor;
            FlashBlendDuration = blendDuration;
            FlashOpacity = opacity;
            FlashDuration = totalDuration;
        }

        private void TickFlash(float deltaTime)
        {
            _flashTimer += deltaTime;
            _flashBlendTimer += deltaTime;

            Color outputColor = AmbientColor;

            // Once _flashTimer reaches FlashDuration this branch is skipped and the output falls
            // back to AmbientColor, so with FlashDuration 0 no flash is drawn.
            if (_flashTimer < FlashDuration)
            {
                // The blend weight is the blend progress scaled to 0–255, or 255 at once when
                // FlashBlendDuration is 0. For example, 0.25 s into a 0.5 s blend gives
                // 0.25*255/0.5 = 127.
                Color blendColor = ColorHelper.AlphaBlendMerge(FlashBlendStartColor, FlashBlendEndColor, (int)SyrirenMath.Clamp(FlashBlendDuration > 0.0f ? _flashBlendTimer * 255 / FlashBlendDuration : 255, 0, 255));
                // The flash alpha rises linearly toward FlashOpacity over the flash and is clamped
                // to 0–1. With FlashDuration 1 and FlashOpacity 0.8, the alpha at 0.5 s is 0.4.
                outputColor = ColorHelper.AlphaBlendMerge(outputColor, ColorHelper.WithAlpha(blendColor, SyrirenMath.Clamp(FlashDuration > 0.0f ? (_flashTimer / FlashDuration) * FlashOpacity : 1.0f, 0.0f, 1.0f)), 255);
            }

            _outputRawColor = outputColor;
            // FromNonPremultiplied multiplies RGB by alpha, and that premultiplied form is what
            // Render passes to DrawBox.
            _outputPremultipliedColor = Color.FromNonPremultiplied(outputColor.ToVector4());
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            TickFlash(deltaTime);
        }

        public override void TickFreezeFrame(float deltaTime)
        {
            base.TickFreezeFrame(deltaTime);
            TickFlash(deltaTime);
        }

        public override void Render()
        {
            base.Render();

            Renderer renderer = Renderer.Singleton;

            var res = EngineSettings.Singleton.GameResolution;
            var camera = Scene2d.Active?.CurrentCamera;
            Rectangle rect = new Rectangle(0, 0, (int)res.X, (int)res.Y).InflateExt(OVERLAY_PADDING, OVERLAY_PADDING).OffsetExt(camera.Position);

            var priority = GetRenderPriority();

            renderer.DrawBox(rect, _outputPremultipliedColor, priority);
        }
    }
}
