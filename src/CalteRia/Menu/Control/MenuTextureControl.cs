/*
 * A menu object that draws one texture, loaded from an editable path, at its position with a color
 * tint, scale, offset and optional vertical flip. Setting Path loads the texture right away,
 * except while the context manager is serializing. A runtime OverrideTexture takes precedence over
 * the loaded one when drawing and is cleared by Reset. In the editor a purple box marks the
 * control's area when no texture is loaded.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Attributes;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace CalteRia.Menu.Control
{
    public class MenuTextureControl : MenuObject
    {
        Texture2D _texture;
        string _path = "";

        /// <summary>
        /// Defaults draw the texture untinted, unflipped, at its own size and with no offset.
        /// </summary>
        public MenuTextureControl()
        {
            Color = Color.White;
            VerticalFlip = false;
            Scale = 1f;
            Offset = Vector2.Zero;
        }

        /// <summary>
        /// The texture path to load.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Texture file path")]
        [TexturePath]
        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
                // Empty paths and paths set during serialization only store the string; any
                // previously loaded texture is kept.
                if (!string.IsNullOrEmpty(_path) && !ContextManager.Singleton.Serializing)
                {
                    _texture = ContextManager.Singleton.LoadContent<Texture2D>(_path);
                }
            }
        }

        /// <summary>
        /// Color.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Color")]
        public Color Color
        {
            get; set;
        }

        /// <summary>
        /// If flipped vertically or not.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Flip texture vertically")]
        public bool VerticalFlip
        {
            get; set;
        }

        /// <summary>
        /// Drawing scale.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Scale factor")]
        public float Scale
        {
            get; set;
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Offset of drawing from position.")]
        public Vector2 Offset
        {
            get; set;
        }

        /// <summary>
        /// Set at runtime to replace the loaded texture when drawing; it carries no editor
        /// attributes, and Reset sets it back to null.
        /// </summary>
        public Texture2D OverrideTexture
        {
            get; set;
        }

        public override Microsoft.Xna.Framework.Rectangle GetSelectionZone()
        {
            // Without a loaded texture the zone falls back to 10 by 10 pixels at the position so
            // the control can still be picked; the override texture and Scale do not change it.
            return new Rectangle((int)Position.X, (int)Position.Y, _texture == null ? 10 : _texture.Width, _texture == null ? 10 : _texture.Height);
        }

        public override void Reset()
        {
            base.Reset();
            OverrideTexture = null;
        }

        public override void Render()
        {
            // Both branches draw the whole texture from its origin, sized by Scale, e.g. a 64 by
            // 32 texture at Scale 2 is drawn 128 by 64, with Offset divided by Scale passed
            // alongside.
            if (OverrideTexture != null)
            {
                Vector2 overrideSize = new Vector2(OverrideTexture.Width, OverrideTexture.Height);
                Renderer.Singleton.DrawTexture(OverrideTexture, Vector2.Zero, overrideSize, Position2D, overrideSize * Scale, 0f, Offset / Scale, VerticalFlip ? SpriteEffects.FlipVertically : SpriteEffects.None, Color, 1f);
            }
            else if (_texture != null)
            {
                Vector2 textSize = new Vector2(_texture.Width, _texture.Height);
                Renderer.Singleton.DrawTexture(_texture, Vector2.Zero, textSize, Position2D, textSize * Scale, 0f, Offset / Scale, VerticalFlip ? SpriteEffects.FlipVertically : SpriteEffects.None, Color, 1f);
            }
            base.Render();
        }

        public override void RenderEditor()
        {
            // Only the file texture is checked, so the purple placeholder shows even while an
            // override texture is set.
            if (_texture == null)
            {
                Renderer.Singleton.DrawBox(GetSelectionZone(), Color.Purple, 0f);
            }
            base.RenderEditor();
        }
    }
}
