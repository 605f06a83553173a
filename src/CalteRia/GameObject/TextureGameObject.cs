/*
 * Draws a texture that can be cropped, flipped, rotated and shifted for parallax, tinted by a
 * color that can fade between TextureColor and TriggeredColor. Setting TexturePath loads the
 * texture. StartTriggeredFade and StopTriggeredFade messages, linked only when the two colors
 * differ, set the fade direction and remaining time, and on each Tick UpdateFade interpolates
 * _color from them. Render draws with CurrentColor, where OverrideTextureColor takes precedence
 * over the fade color, and the zone methods size the object from the crop or the texture.
 */
using System.ComponentModel;
using CalteRia.Attributes;
using CalteRia.Messaging;
using CalteRia.Graphics;
using Microsoft.Xna.Framework;
using CalteRia.Graphics.FX;
using CalteRia.Data;
using CalteRia.Helper;
using CalteRia.Scene;
using CalteRia.Context;
using Microsoft.Xna.Framework.Graphics;

namespace CalteRia.GameObject
{
    [DirectInstance]
    public class TextureGameObject : GameObject2d
    {
        private ReloadableTexture _texture = null;
        private string _texturePath = "";

        /// <summary>
        /// Time left in the current fade, counting down to 0. It is also read when a fade reverses
        /// partway through.
        /// </summary>
        private float _fadeDuration;
        private FadeState _currentFadeState;
        private Color _color = Color.White;

        [GameObjectAttributes]
        [Description("Render color tint.")]
        public Color TextureColor { get; set; } = Color.White;
        
        [GameObjectAttributes]
        [Description("Color to fade to on trigger.")]
        public Color TriggeredColor { get; set; } = Color.White;

        [GameObjectAttributes]
        [Description("Position inside the texture")]
        public Vector2 CropPos { get; set; } = Vector2.Zero;

        [GameObjectAttributes]
        [Description("Size of the texture crop")]
        public Vector2 CropSize { get; set; } = Vector2.Zero;

        [GameObjectAttributes]
        [Description("Origin of the render")]
        public Vector2 Origin { get; set; } = Vector2.Zero;

        [GameObjectAttributes]
        [Description("Speed to follow camera")]
        public Vector2 ParallaxSpeed { get; set; } = Vector2.Zero;

        public TextureGameObject()
        {
            // The constructor sets the render priority ID to Background for each instance.
            RenderPriority.ID = "Background";
        }
        /// <summary>
        /// A tint whose alpha is not 255 also makes the object translucent, including partway
        /// through a fade toward such a color.
        /// </summary>
        public override bool IsTranslucent => Translucent || CurrentColor.A != 255;

        public override bool IgnoreOriginPositionCheck => true;

        [GameObjectAttributes]
        [Description("Is the animation translucent and should be rendered in a seperate pass")]
        public bool Translucent { get; set; }

        [GameObjectAttributes]
        [Description("Texture path")]
        [TexturePath]
        public string TexturePath
        {
            get => _texturePath;
            set
            {
                _texturePath = value;
                // The texture is replaced only when ShouldLoadFile accepts the value; otherwise
                // the path is stored and any texture loaded earlier is kept.
                if (SyrirenContentManager.ShouldLoadFile(value, ".zxnb", ".png", true))
                    _texture = ContextManager.Singleton.LoadContent<ReloadableTexture>(_texturePath);
            }
        }

        [GameObjectAttributes]
        [Description("Flip texture horizontally")]
        public bool HorizontalFlip { get; set; }

        [GameObjectAttributes]
        [Description("Flip texture vertically")]
        public bool VerticalFlip { get; set; }

        [GameObjectAttributes]
        [Description("Rotation in degrees")]
        public float Rotation { get; set; }

        public Color? OverrideTextureColor { get; set; } = null;

        public Color CurrentColor => OverrideTextureColor ?? _color;

        public override bool IsVisibleWhenEditingOtherGroups => true;

        public override void Reset()
        {
            base.Reset();
            _fadeDuration = 0.0f;
            _currentFadeState = FadeState.FadedIn;
            _color = TextureColor;
            OverrideTextureColor = null;
        }

        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();
            // With equal colors a fade would interpolate between identical values, so the fade
            // messages are not linked.
            if (TextureColor != TriggeredColor)
            {
                LinkMessage((int)MessageType.StartTriggeredFade);
                LinkMessage((int)MessageType.StopTriggeredFade);
            }
        }

        public override void ProcessMessage(SyrirenObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            MessageType type = (MessageType)messageType;
            switch (type)
            {
                case MessageType.StartTriggeredFade:
                    if (_currentFadeState == FadeState.FadedOut || _currentFadeState == FadeState.FadingOut)
                        return;

                    float start = 1.0f;
                    // If a stop fade is still running, the new fade resumes from where that fade
                    // had reached: start is the fraction of the stop fade already done. With
                    // StopTriggeredFadeDuration 2 and 0.5 s left, start is 0.75. With
                    // StartTriggeredFadeDuration 1, 0.75 s then remain, so UpdateFade begins at
                    // alpha 0.25, matching the 0.75 the stop fade had covered toward TextureColor.
                    if (_fadeDuration != 0.0f)
                    {
                        start = 1.0f - SyrirenMath.Clamp(_fadeDuration / EngineSettings.Singleton.StopTriggeredFadeDuration, 0.0f, 1.0f);
                    }
                    _fadeDuration = EngineSettings.Singleton.StartTriggeredFadeDuration * start;

                    _currentFadeState = FadeState.FadingOut;
                    break;
                case MessageType.StopTriggeredFade:
                    if (_currentFadeState == FadeState.FadedIn || _currentFadeState == FadeState.FadingIn)
                        return;

                    float end = 1.0f;
                    // Mirror of the start case: the stop fade's remaining time is scaled by how
                    // much of the start fade had already run.
                    if (_fadeDuration != 0.0f)
                    {
                        end = 1.0f - SyrirenMath.Clamp(_fadeDuration / EngineSettings.Singleton.StartTriggeredFadeDuration, 0.0f, 1.0f);
                    }
                    _fadeDuration = EngineSettings.Singleton.StopTriggeredFadeDuration * end;

                    _currentFadeState = FadeState.FadingIn;
                    break;
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            UpdateFade(deltaTime);
        }

        private void UpdateFade(float deltaTime)
        {
            // Nothing changes once the remaining time is 0, so _color keeps the last fade color
            // until a new message arrives.
            if (_fadeDuration > 0)
            {
                _fadeDuration -= deltaTime;

                float time = 0;
                Color start;
                Color end;
                FadeState endState = _currentFadeState;
                if (_currentFadeState == FadeState.FadingIn)
                {
                    time = EngineSettings.Singleton.StopTriggeredFadeDuration;
                    start = TriggeredColor;
                    end = TextureColor;
                    endState = FadeState.FadedIn;
                }
                else
                {
                    time = EngineSettings.Singleton.StartTriggeredFadeDuration;
                    start = TextureColor;
                    end = TriggeredColor;
                    endState = FadeState.FadedOut;
                }

                // Alpha is the fraction of the full fade duration already elapsed. A resumed fade
                // starts above 0 because its remaining time was shortened; for example, 0.3 s left
                // of a 1 s fade gives alpha 0.7.
                float alpha = SyrirenMath.Clamp(1.0f - (_fadeDuration / time), 0.0f, 1.0f);

                Color result = SyrirenMath.Lerp(start, end, alpha);

                _color = result;

                // The last step clamps alpha to 1 before the state switches to FadedIn or
                // FadedOut.
                if (_fadeDuration <= 0)
                {
                    _fadeDuration = 0;
                    _currentFadeState = endState;
                }
            }
        }

        public override void Render()
        {
            SpriteEffects flipflags = SpriteEffects.None;
            if (HorizontalFlip)
                flipflags |= SpriteEffects.FlipHorizontally;
            if (VerticalFlip)
                flipflags |= SpriteEffects.FlipVertically;

            var priority = GetRenderPriority();

            if (_texture != null)
            {
                Vector2 bgParallaxOffset = Vector2.Zero;
                if (ParallaxSpeed != Vector2.Zero)
                {
                    Vector2 cameraPos = Scene2d.Active.CurrentCamera.CenterPos;
                    // The offset grows with the distance between the object's anchor point and the
                    // camera centre. With Position2D (100,0), Origin zero, camera centre (300,0)
                    // and ParallaxSpeed (0.5,0), the offset is (-100,0), so the texture is drawn
                    // at x 0.
                    bgParallaxOffset = (Position2D + Origin - cameraPos) * ParallaxSpeed;
                }
                // CropSize is passed both as the source size and as the destination size.
                Renderer.Singleton.DrawTexture(_texture.Texture, CropPos, CropSize, Position2D + bgParallaxOffset, CropSize, Rotation, Origin, flipflags, CurrentColor, priority);
            }

            base.Render();
        }

        public override void RenderEditor()
        {
            base.RenderEditor();
            // In the editor the fade tint is overwritten on each render, so the object shows its
            // untriggered TextureColor.
            _color = TextureColor;
        }

        public override Rectangle GetVisibilityZone()
        {
            Texture2D tex = _texture?.Texture;
            if (tex == null)
                return Rectangle.Empty;

            // Uses the full texture size, not CropSize, and returns an empty zone until a texture
            // is loaded.
            return new Rectangle((int)(Position.X - Origin.X), (int)(Position.Y - Origin.Y), tex.Width, tex.Height);
        }

        public override Rectangle GetSelectionZone()
        {
            int width = (int)CropSize.X;
            int height = (int)CropSize.Y;
            if (_texture != null)
            {
                // A zero crop dimension falls back to the texture's own size.
                if (width == 0) width = _texture.Texture.Width;
                if (height == 0) height = _texture.Texture.Height;
            }

            var res = new Rectangle((int)(Position.X - Origin.X), (int)(Position.Y - Origin.Y), width, height);
            // A zone width of 2 or less, as happens with no texture and no crop, becomes a 10 by
            // 10 square.
            if (res.Width <= 2)
            {
                res.Width = 10;
                res.Height = 10;
            }
            return res;
        }
    }
}
