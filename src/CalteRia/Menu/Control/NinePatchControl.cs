/*
 * Draws a resizable box from one texture by cutting it into nine pieces: the four corners keep
 * their texture size, while the edges and center are fitted to the box given by Size.
 * StretchMiddle picks whether the edges and center are scaled with DrawTexture or passed as
 * rectangles to DrawTextureWrapped. The texture loads when TexturePath is assigned, except while
 * the context is serializing. Render works in three columns (left, middle, right), each drawing
 * its top, middle and bottom pieces and skipping any piece whose margin or fitted size is zero or
 * less. GetSelectionZone reports the same offset box, measured from Position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Attributes;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Helper;
using System.ComponentModel;

namespace CalteRia.Menu.Control
{
    public class NinePatchControl : MenuObject
    {
        /// <summary>
        /// Holds the path even when loading is skipped, for example while the context is
        /// serializing.
        /// </summary>
        private string _path = "";
        /// <summary>
        /// Stays null until a non-empty path is assigned outside serialization; while it is null,
        /// Render draws none of the box.
        /// </summary>
        private Texture2D _texture;

        [TexturePath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Texture file path")]
        public string TexturePath
        {
            get => _path;
            set
            {
                _path = value;
                // While serializing, only the string is stored, and _texture keeps its old value
                // until the path is assigned again outside serialization.
                if (!string.IsNullOrEmpty(_path) && !ContextManager.Singleton.Serializing)
                {
                    _texture = ContextManager.Singleton.LoadContent<Texture2D>(_path);
                }
            }

        }

        /// <summary>
        /// Width in texture pixels of the left border strip; the left corners and side are drawn at
        /// this same width on screen, so this axis is never scaled.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Patch margin left")]
        public uint MarginLeft
        {
            get;
            set;
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Patch margin right")]
        public uint MarginRight
        {
            get;
            set;
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Patch margin top")]
        public uint MarginTop
        {
            get;
            set;
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Patch margin bottom")]
        public uint MarginBottom
        {
            get;
            set;
        }

        /// <summary>
        /// X and Y offset the box from Position2D, and Width and Height give its full on-screen
        /// extent including margins. For example, Width 100 with MarginLeft and MarginRight both 8
        /// leaves a center 84 wide.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Size of the box")]
        public Rectangle Size
        {
            get;
            set;
        }

        /// <summary>
        /// When false, the edges and center go through DrawTextureWrapped with a source and target
        /// rectangle instead of a scaled DrawTexture.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Stretch middle of tile")]
        public bool StretchMiddle
        {
            get;
            set;
        } = true;

        /// <summary>
        /// Unlike the margin and size properties, this one carries no instance attributes; Reset
        /// sets it back to white.
        /// </summary>
        public Color TintColor
        {
            get;
            set;
        } = Color.White;

        /// <summary>
        /// Reads _texture directly, so a texture must already be loaded. Because int minus uint is
        /// evaluated as long, margins wider than the texture give a negative size instead of
        /// wrapping around.
        /// </summary>
        public Vector2 TextureCenterSize => new Vector2(_texture.Width - MarginLeft - MarginRight, _texture.Height - MarginTop - MarginBottom);

        public override void Reset()
        {
            base.Reset();
            // Only the tint is restored here; the margins, Size and the texture keep their values.
            TintColor = Color.White;
        }

        public override void Render()
        {
            // Render only if visible and texture present
            if (Visible && _texture != null)
            {
                // Render patched ninepatches
                Renderer renderer = Renderer.Singleton;
                // Room left for the fitted parts inside the box. Since int minus uint is evaluated
                // as long, a box narrower than its margins yields a negative value, and the > 0
                // checks below then skip the middle pieces.
                Vector2 targetCenterSize = new Vector2(Size.Width - MarginLeft - MarginRight, Size.Height - MarginTop - MarginBottom);
                // Size of the texture's region between the margins. Example: a 32x32 texture with
                // all margins 8 gives 16x16; with Size 100x50 the target center is 84x34, so the
                // left strip is taken from texture (0,8) at 8x16 and drawn at box (0,8) at 8x34.
                Vector2 centerSize = new Vector2(_texture.Width - MarginLeft - MarginRight, _texture.Height - MarginTop - MarginBottom);
                // All nine pieces share this one priority.
                float renderPriotiy = GetRenderPriority();

                // With MarginLeft 0 no left corners or left side are drawn, and the middle column
                // starts at the box's left edge.
                if (MarginLeft > 0)
                {
                    if (MarginTop > 0)
                    {
                        // Draw top left corner
                        renderer.DrawTexture(_texture, Vector2.Zero, new Vector2(MarginLeft, MarginTop), Position2D + new Vector2(Size.X, Size.Y), new Vector2(MarginLeft, MarginTop), TintColor, renderPriotiy);
                    }

                    // Both heights must be positive: a zero source height leaves nothing to
                    // sample, and a non-positive target height leaves no room.
                    if (targetCenterSize.Y > 0 && centerSize.Y > 0)
                    {
                        if (StretchMiddle)
                        {
                            // Draw left side
                            renderer.DrawTexture(_texture, new Vector2(0, MarginTop), new Vector2(MarginLeft, (int)centerSize.Y), Position2D + new Vector2(Size.X, MarginTop + Size.Y), new Vector2(MarginLeft, (int)targetCenterSize.Y), TintColor, renderPriotiy);
                        }
                        else
                        {
                            renderer.DrawTextureWrapped(_texture, SyrirenMath.RectFrom(new Vector2(0, MarginTop), new Vector2(MarginLeft, (int)centerSize.Y)),
                                SyrirenMath.RectFrom(Position2D + new Vector2(Size.X, MarginTop + Size.Y), new Vector2(MarginLeft, (int)targetCenterSize.Y)), SpriteEffects.None, TintColor, renderPriotiy);
                        }
                    }

                    //Draw bottom left corner
                    if (MarginBottom > 0)
                    {
                        // Placed below the fitted center; in the example y = 8 + 34 = 42, and its
                        // 8 rows end at the box height of 50.
                        renderer.DrawTexture(_texture, new Vector2(0, MarginTop + centerSize.Y), new Vector2(MarginLeft, MarginBottom), Position2D + new Vector2(Size.X, MarginTop + targetCenterSize.Y + Size.Y), new Vector2(MarginLeft, MarginBottom), TintColor, renderPriotiy);
                    }
                }

                // Draw top and bottom bar
                {
                    // The middle column needs horizontal room in the box; the source width
                    // centerSize.X is not checked here.
                    if (targetCenterSize.X > 0)
                    {
                        if (StretchMiddle)
                        {
                            // Draw top middle
                            if (MarginTop > 0)
                            {
                                renderer.DrawTexture(_texture, new Vector2((int)MarginLeft, 0), new Vector2(centerSize.X, MarginTop), Position2D + new Vector2(MarginLeft + Size.X, Size.Y), new Vector2((int)targetCenterSize.X, MarginTop), TintColor, renderPriotiy);
                            }

                            // Draw middle
                            if (targetCenterSize.Y > 0 && centerSize.Y > 0)
                            {
                                // Despite its name, this holds the box offset Size.X and Size.Y;
                                // the margins are added to it to find the center's top-left
                                // corner.
                                var centerRectSize = new Vector2(Size.X, Size.Y);
                                var p = new Vector2(MarginLeft + centerRectSize.X, MarginTop + centerRectSize.Y);
                                var gl_s = Position2D + p;
                                renderer.DrawTexture(_texture, new Vector2(MarginLeft, (int)MarginTop), new Vector2(centerSize.X, centerSize.Y), gl_s, new Vector2((int)targetCenterSize.X, (int)targetCenterSize.Y), TintColor, renderPriotiy);
                            }

                            //Draw bottom middle
                            if (MarginBottom > 0)
                            {
                                renderer.DrawTexture(_texture, new Vector2(MarginLeft, MarginTop + centerSize.Y), new Vector2(centerSize.X, MarginBottom), Position2D + new Vector2(MarginLeft + Size.X, MarginTop + targetCenterSize.Y + Size.Y), new Vector2(targetCenterSize.X, (int)MarginBottom), TintColor, renderPriotiy);
                            }
                        }
                        else
                        {
                            // Draw top middle
                            if (MarginTop > 0)
                            {
                                renderer.DrawTextureWrapped(_texture,
                                    SyrirenMath.RectFrom(new Vector2(MarginLeft, 0), new Vector2(centerSize.X, MarginTop)),
                                    SyrirenMath.RectFrom(Position2D + new Vector2(MarginLeft + Size.X, Size.Y), new Vector2(targetCenterSize.X, MarginTop)), SpriteEffects.None, TintColor, renderPriotiy);
                            }

                            // Draw middle
                            if (targetCenterSize.Y > 0 && centerSize.Y > 0)
                            {
                                var src = SyrirenMath.RectFrom(new Vector2(MarginLeft, MarginTop), new Vector2(centerSize.X, centerSize.Y));
                                var centerRectSize = SyrirenMath.Origin2D(Size);
                                var p = new Vector2(MarginLeft + centerRectSize.X, MarginTop + centerRectSize.Y);
                                var gl_s = Position2D + p;
                                var targetSize = targetCenterSize;

                                // Position and size are truncated to whole pixels to build the
                                // target rectangle.
                                var target = new Rectangle((int)gl_s.X, (int)gl_s.Y, (int)targetSize.X, (int)targetSize.Y);
                                renderer.DrawTextureWrapped(_texture, src, target, SpriteEffects.None, TintColor, renderPriotiy);
                            }

                            //Draw bottom middle
                            if (MarginBottom > 0)
                            {
                                renderer.DrawTextureWrapped(_texture,
                                    SyrirenMath.RectFrom(new Vector2(MarginLeft, MarginTop + centerSize.Y), new Vector2(centerSize.X, MarginBottom)),
                                    SyrirenMath.RectFrom(Position2D + new Vector2(MarginLeft + Size.X, MarginTop + targetCenterSize.Y + Size.Y), new Vector2(targetCenterSize.X, MarginBottom)), SpriteEffects.None, TintColor, renderPriotiy);
                            }
                        }
                    }
                }

                // The right column starts at MarginLeft + targetCenterSize.X; in the example 8 +
                // 84 = 92, so its 8-pixel strip ends at 100, the box width.
                if (MarginRight > 0)
                {
                    if (MarginTop > 0)
                    {
                        // Draw top right corner
                        renderer.DrawTexture(_texture, new Vector2(MarginLeft + centerSize.X, 0), new Vector2(MarginRight, MarginTop), Position2D + new Vector2(MarginLeft + targetCenterSize.X + Size.X, Size.Y), new Vector2(MarginRight, MarginTop), TintColor, renderPriotiy);
                    }

                    // Draw right side
                    if (targetCenterSize.Y > 0 && centerSize.Y > 0)
                    {

                        if (StretchMiddle)
                        {
                            renderer.DrawTexture(_texture, new Vector2(MarginLeft + centerSize.X, (int)MarginTop), new Vector2(MarginRight, centerSize.Y), Position2D + new Vector2(MarginLeft + targetCenterSize.X + Size.X, MarginTop + Size.Y), new Vector2(MarginRight, targetCenterSize.Y), TintColor, renderPriotiy);
                        }
                        else
                        {
                            renderer.DrawTextureWrapped(_texture,
                                SyrirenMath.RectFrom(new Vector2(MarginLeft + centerSize.X, MarginTop), new Vector2(MarginRight, centerSize.Y)),
                                SyrirenMath.RectFrom(Position2D + new Vector2(MarginLeft + targetCenterSize.X + Size.X, MarginTop + Size.Y), new Vector2(MarginRight, targetCenterSize.Y)), SpriteEffects.None, TintColor, renderPriotiy);
                        }
                    }

                    //Draw bottom right corner
                    if (MarginBottom > 0)
                    {
                        renderer.DrawTexture(_texture, new Vector2(MarginLeft + centerSize.X, (int)(MarginTop + centerSize.Y)), new Vector2((int)MarginRight, (int)MarginBottom), Position2D + new Vector2(MarginLeft + targetCenterSize.X + Size.X, MarginTop + targetCenterSize.Y + Size.Y), new Vector2((int)MarginRight, (int)MarginBottom), TintColor, renderPriotiy);
                    }
                }
            }

            // Runs even when the box is hidden or has no texture.
            base.Render();
        }

        /// <summary>
        /// Uses Position rather than Position2D, truncated to int before the offset is added:
        /// Position (10.7, 5) with Size (4, 4, 100, 50) gives the rectangle (14, 9, 100, 50).
        /// </summary>
        public override Rectangle GetSelectionZone()
        {
            return new Rectangle((int)Position.X + Size.X, (int)Position.Y + Size.Y, Size.Width, Size.Height);
        }
    }
}
