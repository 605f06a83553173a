/*
 * Draws each frame through one sprite batch whose settings come from the top entry of a stack of
 * render states. BeginFrame clears the stack and pushes the window state. Push and Pop nest
 * targets and shaders inside it, and the Begin overloads replace the top entry. Each of these
 * closes the open batch, sets target and viewport, and opens a new batch; EndFrame pops what is
 * left. All texture, shape and text helpers add Offset, pass colours through Tint and turn
 * priorities into batch depths with Depth.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Graphics.Shaders;

namespace CalteRia.Graphics
{
    /// <summary>
    /// Draws the game through one SpriteBatch. Callers draw in game pixels; the renderer keeps a
    /// stack of render states (target, viewport, offset, scale, shader) and reopens the batch on
    /// each change. A render priority is the sprite depth of a back-to-front batch: 1 is at the
    /// back, 0 in front.
    /// </summary>
    public class Renderer
    {
        public enum Alignment
        {
            Left,
            Right,
            Centered
        }

        /// <summary>Passed as a viewport to keep the one of the current target.</summary>
        public static readonly Viewport INVALID_VIEWPORT = new Viewport(0, 0, 0, 0);

        public static Renderer Singleton { get; set; }

        private readonly SpriteBatch _spriteBatch;
        /// <summary>
        /// Only the last entry drives drawing; the entries below it come back one at a time as Pop
        /// removes those above them.
        /// </summary>
        private readonly List<RenderState> _stack = new List<RenderState>();
        /// <summary>
        /// Records whether _spriteBatch.Begin was called without a matching End, so End may be
        /// called any number of times.
        /// </summary>
        private bool _batchOpen;
        /// <summary>
        /// A 1x1 white texture that the shape methods stretch, turn and tint into boxes and lines.
        /// </summary>
        private Texture2D _pixel;
        /// <summary>
        /// Stays null when the settings name no cursor, and RenderCursor then draws nothing.
        /// </summary>
        private Animator2d _cursor;

        public Renderer(GraphicsDeviceManager graphicsMgr)
        {
            // The most recently constructed renderer becomes the shared instance.
            Singleton = this;
            GraphicsMgr = graphicsMgr;
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            _pixel = new Texture2D(GraphicsDevice, 1, 1);
            _pixel.SetData(new[] { Color.White });
        }

        public GraphicsDeviceManager GraphicsMgr { get; }
        public GraphicsDevice GraphicsDevice => GraphicsMgr.GraphicsDevice;
        public FontManager FontManager { get; } = new FontManager();
        public ButtonRender ButtonRender { get; } = new ButtonRender();
        public RenderPriorityManager PriorityManager { get; } = new RenderPriorityManager();

        /// <summary>The font of the debug texts: the first font of the font list.</summary>
        public int DebugFontID { get; set; }

        /// <summary>The shader used when a scene names none.</summary>
        public IShader SimpleShader { get; set; } = new SimpleShader();

        public Vector2 ScreenSize => EngineSettings.Singleton.GameResolution;
        public Vector2 DeviceResolution => new Vector2(GraphicsDevice.PresentationParameters.BackBufferWidth, GraphicsDevice.PresentationParameters.BackBufferHeight);

        /// <summary>How many device pixels a game pixel takes, the same on both axes.</summary>
        public float GameScale => Math.Max(1f, Math.Min(DeviceResolution.X / ScreenSize.X, DeviceResolution.Y / ScreenSize.Y));

        public bool HasNoMouse { get; set; }
        public bool IsMouseVisible { get; set; }

        /// <summary>Added to every position drawn from now on (the camera shake).</summary>
        public Vector2 Offset { get; set; }
        public Color? ForcedTextColor { get; set; }
        public Color? ForcedTint { get; set; }
        public SamplerState ForcedSamplerState { get; set; }

        /// <summary>The extra height of a line break in texts, in pixels.</summary>
        public int LineBreakSize { get; set; }

        /// <summary>
        /// With an empty stack this is the default state, whose scale is 0 and target null;
        /// CurrentScale reports 1 in that case instead of 0.
        /// </summary>
        private RenderState Current => _stack.Count > 0 ? _stack[_stack.Count - 1] : default;
        public Vector2 CurrentPos => Current.Pos;
        public Viewport CurrentViewport => Current.Viewport;
        public float CurrentScale => _stack.Count > 0 ? Current.Scale : 1f;

        /// <summary>How much what is drawn now is scaled (positions in screen pixels divided by it land where they show).</summary>
        public float TotalScale => CurrentScale <= 0 ? 1f : CurrentScale;
        public bool CurrentDepthEnabled => Current.DepthEnabled;
        public RenderTarget2D CurrentRenderTarget => Current.RenderTarget;
        public Matrix? CurrentProjection => Current.Projection;
        public IShader IndexedShader => Current.Shader;

        public void Init()
        {
            PriorityManager.Init();
            FontManager.LoadFonts(EngineSettings.Singleton.GameFontList);
            ButtonRender.Init();
            // The cursor animation is built only when the settings name one; its animation set is
            // assigned after Init and the animator is then Reset.
            if (!string.IsNullOrEmpty(EngineSettings.Singleton.GameCursor))
            {
                _cursor = new Animator2d();
                _cursor.Init();
                _cursor.AnimationSetPath = EngineSettings.Singleton.GameCursor;
                _cursor.Reset();
            }
        }

        /// <summary>Starts a frame on the back buffer: game pixels scaled up and centred in the window.</summary>
        public void BeginFrame()
        {
            // The stack is dropped rather than popped, so no state from the last frame survives;
            // the Push below still ends any open batch first.
            _stack.Clear();
            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(Color.Black);
            // With a 1000x600 window and 480x270 game pixels the scale is min(2.083, 2.222) =
            // 2.083, the picture is 1000x562.5 and its corner is (0, 18.75), giving viewport (0,
            // 18, 1000, 562). A window smaller than the game keeps scale 1.
            float scale = GameScale;
            Vector2 size = ScreenSize * scale;
            Vector2 corner = (DeviceResolution - size) / 2;
            // Game position zero lands on the viewport corner, and the scale turns game pixels
            // into device pixels.
            Push(false, Vector2.Zero, new Viewport((int)corner.X, (int)corner.Y, (int)size.X, (int)size.Y), scale, false, null, null);
        }

        public void EndFrame()
        {
            // Each Pop ends the batch and the last one leaves it closed, so nothing can be drawn
            // until the next BeginFrame.
            while (_stack.Count > 0)
                Pop();
        }

        public void Push(bool clearStack, Vector2 pos, Viewport viewport, float scale, bool depthEnabled, RenderTarget2D renderTarget, Matrix? projection, IShader shader = null, IShaderData shaderData = null)
        {
            // The batch must end before target or viewport change, because a back-to-front batch
            // only sends its sorted draws to the device at End.
            End();
            _stack.Add(new RenderState { Pos = pos, Viewport = viewport, Scale = scale, DepthEnabled = depthEnabled, RenderTarget = renderTarget, Projection = projection, Shader = shader, ShaderData = shaderData, Effect = shader?.Effect });
            ApplyTarget();
            // Clearing comes after the target and viewport are applied, so it affects the new
            // target.
            if (clearStack)
                Clear();
            Begin();
        }

        public void Pop()
        {
            // The ended batch belonged to the removed state; the state beneath is re-applied and a
            // batch reopened only if one is left.
            End();
            _stack.RemoveAt(_stack.Count - 1);
            if (_stack.Count > 0)
            {
                ApplyTarget();
                Begin();
            }
        }

        /// <summary>Makes the target current for the next Begin, and the projection for its shader.</summary>
        public void SetRenderTarget(RenderTarget2D renderTarget, Matrix? projection)
        {
            // The batch stays closed afterwards; drawing needs a later Begin or Push to reopen it
            // with the new target.
            End();
            RenderState state = Current;
            state.RenderTarget = renderTarget;
            state.Projection = projection;
            SetCurrent(state);
            ApplyTarget();
        }

        /// <summary>
        /// Replaces the top state instead of pushing, so a later Pop does not restore what this
        /// overwrote.
        /// </summary>
        public void Begin(bool clear, Vector2 pos, Viewport viewport, float scale = 1f, bool depthEnabled = false, Effect effect = null)
        {
            RenderState state = Current;
            state.Pos = pos;
            state.Viewport = viewport;
            state.Scale = scale;
            state.DepthEnabled = depthEnabled;
            state.Effect = effect;
            // Clearing the shader means Begin passes only the given effect and applies no shader
            // data.
            state.Shader = null;
            state.ShaderData = null;
            BeginState(clear, state);
        }

        public void Begin(bool clear, Vector2 pos, Viewport viewport, float scale, bool depthEnabled, IShader shader, IShaderData shaderData = null)
        {
            RenderState state = Current;
            state.Pos = pos;
            state.Viewport = viewport;
            state.Scale = scale;
            state.DepthEnabled = depthEnabled;
            state.Shader = shader;
            state.ShaderData = shaderData;
            // The batch uses the shader's own effect, and Begin fills the shader data with the
            // transform before applying it.
            state.Effect = shader?.Effect;
            BeginState(clear, state);
        }

        public void Begin(bool clear, Vector2 pos)
        {
            // INVALID_VIEWPORT makes ApplyTarget keep the device's current viewport; scale is 1
            // and no effect is used.
            Begin(clear, pos, INVALID_VIEWPORT);
        }

        private void BeginState(bool clear, RenderState state)
        {
            End();
            SetCurrent(state);
            ApplyTarget();
            if (clear)
                Clear();
            Begin();
        }

        public void End(bool useShadow = false)
        {
            // Does nothing when no batch is open, which lets Push, Pop, SetRenderTarget and the
            // Begin overloads call it unconditionally.
            if (_batchOpen)
            {
                _spriteBatch.End();
                _batchOpen = false;
            }
        }

        /// <summary>The colour a cleared target takes.</summary>
        public Color ClearColor { get; set; } = Color.Transparent;

        /// <summary>Clears the current target (its viewport) to ClearColor.</summary>
        public void Clear()
        {
            GraphicsDevice.Clear(ClearColor);
        }

        private void SetCurrent(RenderState state)
        {
            // With an empty stack the state is added, so a Begin or SetRenderTarget before
            // BeginFrame still has an entry to work on.
            if (_stack.Count == 0)
                _stack.Add(state);
            else
                _stack[_stack.Count - 1] = state;
        }

        private void ApplyTarget()
        {
            RenderState state = Current;
            GraphicsDevice.SetRenderTarget(state.RenderTarget);
            // A viewport with zero width or height, as INVALID_VIEWPORT has, is not applied,
            // leaving the viewport the device took when the target was set.
            if (state.Viewport.Width > 0 && state.Viewport.Height > 0)
                GraphicsDevice.Viewport = state.Viewport;
        }

        private void Begin()
        {
            RenderState state = Current;
            // Translation comes before scale, so Pos is in game pixels: with Pos (10, 0) and scale
            // 2, a draw at x = 5 lands at device x = (5 + 10) * 2 = 30. A scale of 0 or less is
            // taken as 1.
            Matrix transform = Matrix.CreateTranslation(state.Pos.X, state.Pos.Y, 0) * Matrix.CreateScale(state.Scale <= 0 ? 1f : state.Scale, state.Scale <= 0 ? 1f : state.Scale, 1);
            // Shader data is applied only when both shader and data are present; its matrix is the
            // batch transform followed by the projection, or the transform alone without one.
            if (state.Shader != null && state.ShaderData != null)
            {
                state.ShaderData.WorldViewProjection = transform * (state.Projection ?? Matrix.Identity);
                state.Shader.ApplyData(this, state.ShaderData);
            }
            // The draw order restarts with every batch, so each batch has the full range of order
            // steps.
            _drawsInBatch = 0;
            // Point sampling keeps pixel art sharp unless ForcedSamplerState overrides it; depth
            // testing is on only for states that ask for it.
            _spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, ForcedSamplerState ?? SamplerState.PointClamp,
                state.DepthEnabled ? DepthStencilState.Default : DepthStencilState.None, RasterizerState.CullNone, state.Effect, transform);
            _batchOpen = true;
        }

        private Color Tint(Color color)
        {
            if (ForcedTint == null)
                return color;
            Color tint = ForcedTint.Value;
            // Each channel is multiplied by the tint's channel over 255 with integer division: red
            // 200 under a tint red of 128 gives 25600 / 255 = 100.
            return new Color(color.R * tint.R / 255, color.G * tint.G / 255, color.B * tint.B / 255, color.A * tint.A / 255);
        }

        /// <summary>
        /// Draws since the batch began. The batch sorts back to front but keeps no order among
        /// equal depths, so each draw is put a step nearer than the one before: at one priority
        /// the later draw is in front, as a text's shadow drawn first stays behind its text.
        /// </summary>
        private int _drawsInBatch;
        /// <summary>
        /// The order offset may grow to 0.1 of the depth range, one step of 2e-7 per draw, which is
        /// 500000 draws before it stops growing.
        /// </summary>
        private const float DRAW_ORDER_RANGE = 0.1f, DRAW_ORDER_STEP = 2e-7f;

        private float Depth(float priority)
        {
            // The pre-increment makes the first draw of a batch take one step, so no draw sits
            // exactly at its priority's far edge.
            float order = Math.Min(++_drawsInBatch * DRAW_ORDER_STEP, DRAW_ORDER_RANGE);
            // Priority p maps into 0.9p + 0.1 minus the order: priority 1, first draw, gives 1 -
            // 2e-7, the back; priority 0 gives just under 0.1. Priorities whose gap times 0.9 is
            // less than the order offset gathered can overlap, and then draw order decides.
            return MathHelper.Clamp(priority, 0f, 1f) * (1f - DRAW_ORDER_RANGE) + DRAW_ORDER_RANGE - order;
        }

        #region Textures

        /// <summary>
        /// Draws the part of the texture at srcPos of srcSize (all of it when srcSize is zero) at
        /// pos, stretched to destSize (its own size when zero).
        /// </summary>
        public void DrawTexture(Texture2D texture, Vector2 srcPos, Vector2 srcSize, Vector2 pos, Vector2 destSize, float rotation, Vector2 origin, SpriteEffects effects, Color color, float priority)
        {
            // A null texture draws nothing, and no order step is used.
            if (texture == null)
                return;
            // A 64x32 texture with srcPos (16, 0) and zero srcSize takes the 48x32 rest of the
            // texture.
            if (srcSize == Vector2.Zero)
                srcSize = new Vector2(texture.Width, texture.Height) - srcPos;
            if (destSize == Vector2.Zero)
                destSize = srcSize;
            Rectangle src = new Rectangle((int)srcPos.X, (int)srcPos.Y, (int)srcSize.X, (int)srcSize.Y);
            // A source side of 0 takes scale 1 there instead of dividing by zero.
            Vector2 scale = new Vector2(srcSize.X == 0 ? 1 : destSize.X / srcSize.X, srcSize.Y == 0 ? 1 : destSize.Y / srcSize.Y);
            _spriteBatch.Draw(texture, pos + Offset, src, Tint(color), rotation, origin, scale, effects, Depth(priority));
        }

        public void DrawTexture(Texture2D texture, Vector2 srcPos, Vector2 srcSize, Vector2 pos, Vector2 destSize, Color color, float priority = 0f)
        {
            DrawTexture(texture, srcPos, srcSize, pos, destSize, 0f, Vector2.Zero, SpriteEffects.None, color, priority);
        }

        public void DrawTexture(Texture2D texture, Vector2 srcPos, Vector2 srcSize, Vector2 pos, Vector2 destSize)
        {
            DrawTexture(texture, srcPos, srcSize, pos, destSize, Color.White, 0f);
        }

        /// <summary>Draws a frame of a texture at pos, around origin, turned and scaled.</summary>
        public void DrawTexture(Texture2D texture, Rectangle source, Vector2 pos, Vector2 origin, float rotation, Vector2 scale, SpriteEffects effects, Color color, float priority)
        {
            if (texture == null)
                return;
            _spriteBatch.Draw(texture, pos + Offset, source, Tint(color), rotation, origin, scale, effects, Depth(priority));
        }

        public void DrawTexture(Texture2D texture, Rectangle source, Vector2 pos, Vector2 origin, float rotation, float scale, SpriteEffects effects, Color color, float priority = 0f)
        {
            DrawTexture(texture, source, pos, origin, rotation, new Vector2(scale), effects, color, priority);
        }

        /// <summary>Fills dest with the source part of the texture repeated, not stretched.</summary>
        public void DrawTextureWrapped(Texture2D texture, Rectangle source, Rectangle dest, SpriteEffects effects, Color color, float priority)
        {
            // An empty source would never advance the loops below, so it returns first.
            if (texture == null || source.Width <= 0 || source.Height <= 0)
                return;
            // A 100-wide dest with a 32-wide source draws at x 0, 32, 64 and 96; the last piece is
            // cut to 4 pixels from the source's left edge. Each piece takes its own order step.
            for (int y = dest.Top; y < dest.Bottom; y += source.Height)
            {
                for (int x = dest.Left; x < dest.Right; x += source.Width)
                {
                    Rectangle part = new Rectangle(source.X, source.Y, Math.Min(source.Width, dest.Right - x), Math.Min(source.Height, dest.Bottom - y));
                    _spriteBatch.Draw(texture, new Vector2(x, y) + Offset, part, Tint(color), 0f, Vector2.Zero, Vector2.One, effects, Depth(priority));
                }
            }
        }

        #endregion

        #region Shapes

        public void DrawBox(Rectangle rect, Color color, float priority = 0f)
        {
            // The offset is truncated to whole pixels here, unlike the texture methods, which add
            // it as a float.
            _spriteBatch.Draw(_pixel, new Rectangle(rect.X + (int)Offset.X, rect.Y + (int)Offset.Y, rect.Width, rect.Height), null, Tint(color), 0f, Vector2.Zero, SpriteEffects.None, Depth(priority));
        }

        /// <summary>The outline of rect, one pixel wide, or two when thick.</summary>
        public void DrawRectangle(Rectangle rect, Color color, float priority = 0f, bool thick = false)
        {
            // Each edge lies inside rect, so the corners are drawn twice and a thick outline takes
            // two pixels from each side.
            int w = thick ? 2 : 1;
            DrawBox(new Rectangle(rect.Left, rect.Top, rect.Width, w), color, priority);
            DrawBox(new Rectangle(rect.Left, rect.Bottom - w, rect.Width, w), color, priority);
            DrawBox(new Rectangle(rect.Left, rect.Top, w, rect.Height), color, priority);
            DrawBox(new Rectangle(rect.Right - w, rect.Top, w, rect.Height), color, priority);
        }

        public void DrawRectangle(Rectangle rect, Color color, bool thick)
        {
            DrawRectangle(rect, color, 0f, thick);
        }

        public void DrawLine(Vector2 start, Vector2 end, Color color, float priority = 0f)
        {
            Vector2 delta = end - start;
            // The pixel is rotated by the line's angle and stretched to its length, one pixel
            // thick on one side of the line since the origin is its corner.
            _spriteBatch.Draw(_pixel, start + Offset, null, Tint(color), (float)Math.Atan2(delta.Y, delta.X), Vector2.Zero, new Vector2(delta.Length(), 1), SpriteEffects.None, Depth(priority));
        }

        /// <summary>A line of whole pixels of the given size, stepped as Bresenham's algorithm does.</summary>
        public void DrawBresenhamLine(Vector2 start, Vector2 end, int size, Color color, float priority = 0f)
        {
            int x0 = (int)start.X, y0 = (int)start.Y, x1 = (int)end.X, y1 = (int)end.Y;
            // dy is kept negative so the error term dx + dy decides each step: it moves along x, y
            // or both, and every visited point gets a size-by-size box with that point as its
            // top-left.
            int dx = Math.Abs(x1 - x0), dy = -Math.Abs(y1 - y0);
            int sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1;
            int error = dx + dy;
            while (true)
            {
                DrawBox(new Rectangle(x0, y0, size, size), color, priority);
                if (x0 == x1 && y0 == y1)
                    break;
                int e2 = 2 * error;
                if (e2 >= dy) { error += dy; x0 += sx; }
                if (e2 <= dx) { error += dx; y0 += sy; }
            }
        }

        #endregion

        #region Text

        public Vector2 MeasureString(int fontIndex, string text, bool heightFromBaseline = false)
        {
            // Measurement uses the current controller, so text with button images is sized with
            // the images that controller shows.
            return FontManager.MeasureString(fontIndex, ButtonRender.CurrentController, text, heightFromBaseline);
        }

        public void DrawText(int fontIndex, Vector2 pos, string text, Color color, Color outline, Color gradient = default, float scale = 1f, float priority = 0f, int maxLinesToRender = int.MaxValue, int firstLineToRender = 0)
        {
            // A set ForcedTextColor replaces the colour but not the outline or gradient.
            FontManager.DrawText(pos, fontIndex, ButtonRender.CurrentController, text, ForcedTextColor ?? color, outline, gradient, scale, priority, maxLinesToRender, firstLineToRender);
        }

        public void DrawTextAligned(int fontIndex, Vector2 pos, string text, Color color, Color outline, Color gradient, Alignment alignment, float scale = 1f, float renderPriority = 0f, bool heightFromBaseline = false, int maxLinesToRender = int.MaxValue)
        {
            if (string.IsNullOrEmpty(text))
                return;
            // The measured width is scaled like the drawn text. Right alignment moves left by the
            // full width; centring moves by half of it truncated, so a 45-pixel text starts 22
            // pixels to the left.
            float width = MeasureString(fontIndex, text, heightFromBaseline).X * scale;
            if (alignment == Alignment.Right)
                pos.X -= width;
            else if (alignment == Alignment.Centered)
                pos.X -= (int)(width / 2);
            DrawText(fontIndex, pos, text, color, outline, gradient, scale, renderPriority, maxLinesToRender);
        }

        public void DrawTextAligned(int fontIndex, Vector2 pos, string text, Color color, Color outline, Alignment alignment, float scale = 1f, float renderPriority = 0f, bool heightFromBaseline = false, int maxLinesToRender = int.MaxValue)
        {
            DrawTextAligned(fontIndex, pos, text, color, outline, Color.Transparent, alignment, scale, renderPriority, heightFromBaseline, maxLinesToRender);
        }

        /// <summary>
        /// Draws the text with its drop shadow (the text again in shadowColor at shadowOffset, behind
        /// it); keepInSafeFrame moves it across so that it stays on the screen.
        /// </summary>
        public void DrawTextAlignedDropShadow(int fontIndex, Vector2 pos, Vector2 shadowOffset, string text, Color color, Color outline, Color shadowColor, Color gradient, Alignment alignment,
                                              float scale = 1f, float renderPriority = 0f, bool keepInSafeFrame = false, int maxLinesToRender = int.MaxValue, int firstLineToRender = 0)
        {
            if (string.IsNullOrEmpty(text))
                return;
            // Measured without heightFromBaseline, which only changes the height and not the width
            // used here.
            float width = MeasureString(fontIndex, text).X * scale;
            if (alignment == Alignment.Right)
                pos.X -= width;
            else if (alignment == Alignment.Centered)
                pos.X -= (int)(width / 2);
            if (keepInSafeFrame)
                pos.X = MathHelper.Clamp(pos.X, 0, Math.Max(0, ScreenSize.X - width));
            // The shadow is drawn first at the same priority, so the draw order puts it behind the
            // text; its outline takes the shadow colour too.
            if (shadowOffset != Vector2.Zero && shadowColor.A > 0)
                DrawText(fontIndex, pos + shadowOffset, text, shadowColor, shadowColor, Color.Transparent, scale, renderPriority, maxLinesToRender, firstLineToRender);
            DrawText(fontIndex, pos, text, color, outline, gradient, scale, renderPriority, maxLinesToRender, firstLineToRender);
        }

        public void DrawTextAlignedDropShadow(int fontIndex, Vector2 pos, Vector2 shadowOffset, string text, Color color, Color outline, Color shadowColor, Alignment alignment,
                                              float scale = 1f, float renderPriority = 0f, bool keepInSafeFrame = false, int maxLinesToRender = int.MaxValue, int firstLineToRender = 0)
        {
            DrawTextAlignedDropShadow(fontIndex, pos, shadowOffset, text, color, outline, shadowColor, Color.Transparent, alignment, scale, renderPriority, keepInSafeFrame, maxLinesToRender, firstLineToRender);
        }

        public void DrawTextAligned(int fontIndex, Vector2 pos, string text, Color color, Color outline, Alignment alignment, int maxLinesToRender, float renderPriority = 0f)
        {
            DrawTextAligned(fontIndex, pos, text, color, outline, Color.Transparent, alignment, 1f, renderPriority, false, maxLinesToRender);
        }

        #endregion

        /// <summary>Draws the game's cursor at the mouse, when the mouse is shown.</summary>
        public void RenderCursor()
        {
            // Nothing is drawn without a cursor animation, while the mouse is hidden, or when the
            // game is set to have no mouse.
            if (_cursor == null || !IsMouseVisible || HasNoMouse)
                return;
            MouseState mouse = Mouse.GetState();
            Viewport viewport = CurrentViewport;
            float scale = CurrentScale <= 0 ? 1 : CurrentScale;
            // The mouse's window position becomes a game pixel by removing the viewport corner and
            // dividing by the scale: with corner (0, 18) and scale 2.083, a mouse at (500, 300)
            // maps to about (240, 135.4).
            _cursor.SetPosition(new Vector2((mouse.X - viewport.X) / scale, (mouse.Y - viewport.Y) / scale));
            _cursor.Render(0f);
        }
    }
}
