using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using Microsoft.Xna.Framework;

namespace CalteRia.Graphics.Font
{
    /// <summary>
    /// IFontInfo backed by a GameFont content asset. Load must be called before any other member is
    /// useful.
    /// </summary>
    public class GameFontInfo : IFontInfo
    {
        #region Data Members

        private GameFont _gameFont;

        /// <summary>
        /// The font content in question.
        /// </summary>
        public GameFont Font
        {
            get { return _gameFont; }
        }

        /// <summary>
        /// The Y where the text will be placed in the text generation method.
        /// </summary>
        public int BaseLine
        {
            // Both BaseLine and HeightFromBaseLine report the font size.
            get { return _gameFont.FontSize; }
        }

        /// <summary>
        /// The maximum height of the loaded font.
        /// </summary>
        public int HeightFromBaseLine
        {
            get { return _gameFont.FontSize; }
        }

        /// <summary>
        /// The amount of pixels between two characters in the font.
        /// </summary>
        public int Spacing
        {
            get { return _gameFont.CharacterSpacing; }
        }

        #endregion Data Members

        #region Public Methods

        /// <summary>
        /// Loads the font content using the resource manager.
        /// </summary>
        /// <param name="filename">The content path to the font.</param>
        public void Load(string filename)
        {
            // Until Load runs, drawing and measuring do nothing and return empty sizes, but
            // ContainsChar dereferences _gameFont without a check.
            _gameFont = ContextManager.Singleton.LoadContent<GameFont>(filename);
            // The font is initialized right after loading, before any render or measure call
            // reaches it.
            _gameFont.Init();
        }

        /// <summary>
        /// Draws a text at the specified position and with the speceified color.
        /// </summary>
        /// <param name="pos">The position to draw the text at.</param>
        /// <param name="fontIndex">The font index being rendered.</param>
        /// <param name="controller">The controller of the object being rendered.</param>
        /// <param name="text">The text to render.</param>
        /// <param name="color">The color of the text.</param>
        /// <param name="outline">The outline color of the text.</param>
        /// <param name="gradient">The gradient color being applied on the text.</param>
        /// <param name="scale">The scale at wich to draw the text.</param>
        /// <param name="priority">The priority for rendering. Has no effects on Game Fonts.</param>
        /// <param name="maxLinesToRender">Only render this passed amount of lines.</param>
        /// <param name="firstLineToRender">The line to start rendering if scrolling off the first line.</param>
        public void DrawText(Vector2 pos, int fontIndex, BaseController controller, string text, Color color, Color outline, Color gradient, float scale, float priority,
                             int maxLinesToRender = int.MaxValue, int firstLineToRender = 0)
        {
            if (_gameFont != null && text != null)
            {
                // Draws the whole string from index 0 to its length. The reached position written
                // back through temp is discarded.
                int temp = 0;
                // pos is a by-value copy, so position updates from the render do not reach the
                // caller. The flag passed false here is true in DrawTextUntilFontSwap.
                _gameFont.Render(ref pos, fontIndex, controller, text, ref temp, text.Length, color, outline, gradient, scale, priority, false,
                                maxLinesToRender, firstLineToRender);
            }
        }

        /// <summary>
        /// Draws a text at the specified position and with the speceified color.
        /// Also allows to process an entire chunk at once until a font swap occurs,
        /// which requires to call DrawText again from the last point the GameFont has processed.
        /// </summary>
        /// <param name="pos">The position to draw the text at. Will get updated as to the last position the font has used to render.</param>
        /// <param name="fontIndex">The font index being rendered.</param>
        /// <param name="controller">The controller rendering the text.</param>
        /// <param name="text">The text to render.</param>
        /// <param name="textPosition">We want the text drawing to continue from where we stopped at a font swap.
        /// textPosition will be updated to reflect the last reached postion in the string text we have reached before
        /// a font swap occurs.</param>
        /// <param name="textEnd">How far until a string operation.</param>
        /// <param name="color">The color of the text.</param>
        /// <param name="outline">The outline color of the text.</param>
        /// <param name="gradient">The gradient color applied on the text.</param>
        /// <param name="scale">The scale at wich to draw the text.</param>
        /// <param name="priority">The priority for rendering. Has no effects on Game Fonts.</param>
        /// <param name="maxLinesToRender">Only render this passed amount of lines.</param>
        /// <param name="firstLineToRender">The line to start rendering if scrolling off the first line.</param>
        public void DrawTextUntilFontSwap(ref Vector2 pos, int fontIndex, BaseController controller, string text, ref int textPosition, int textEnd,
                                          Color color, Color outline, Color gradient, float scale, float priority,
                                          int maxLinesToRender = int.MaxValue, int firstLineToRender = 0)
        {
            if (_gameFont != null && text != null)
            {
                // pos and textPosition are written back, so a caller can resume from where this
                // chunk stopped.
                _gameFont.Render(ref pos, fontIndex, controller, text, ref textPosition, textEnd, color, outline, gradient, scale, priority, true,
                                 maxLinesToRender, firstLineToRender);
            }
        }

        /// <summary>
        /// Returns the size of the char string specified from start to end if
        /// the text is to be drawn at the said scale.
        /// </summary>
        /// <param name="fontIndex">The font index being called to the FontManager.</param>
        /// <param name="controller">The controller owning the text.</param>
        /// <param name="text">The text to measure the size of.</param>
        /// <param name="start">The point to start rendering text.</param>
        /// <param name="end">How far from the beginning of the text to process.</param>
        /// <param name="heightFromBaseline">Whether we want the text's height to be its height
        /// from the baseline or the entire text's height.</param>
        /// <returns></returns>
        public Vector2 MeasureString(int fontIndex, BaseController controller, string text, int start, int end, bool heightFromBaseline)
        {
            if (_gameFont != null && text != null)
            {
                // start is a local copy, so the advanced position from the ref parameter is lost.
                // Use MeasureStringUntilFontSwap to resume.
                return _gameFont.MeasureString(fontIndex, controller, text, ref start, end, false, heightFromBaseline);
            }
            return new Vector2();
        }

        /// <summary>
        /// Returns the size of the char string specified if
        /// the text is to be drawn at the said scale.
        /// </summary>
        /// <param name="fontIndex">The font index being called to the FontManager.</param>
        /// <param name="controller">The controller owning the text.</param>
        /// <param name="text">The text to measure the size of.</param>
        /// <param name="heightFromBaseline">Whether we want the text's height to be its height
        /// from the baseline or the entire text's height.</param>
        /// <returns>The char string specified if
        ///the text is to be drawn at the said scale.</returns>
        public Vector2 MeasureString(int fontIndex, BaseController controller, string text, bool heightFromBaseline)
        {
            // text must not be null, because Length is read before the null check in the called
            // overload.
            return MeasureString(fontIndex, controller, text, 0, text.Length, heightFromBaseline);
        }

        /// <summary>
        /// Returns the size of the text until a font change appears,
        /// at wich case it call DrawText again with the last color and
        /// the text's current position to continue to draw the text where
        /// we left off at the font change.
        /// </summary>
        /// <param name="fontIndex">The font index being called to the FontManager.</param>
        /// <param name="controller">The controller owning the text.</param>
        /// <param name="text">The text to measure the size of.</param>
        /// <param name="textPosition">We want the text drawing to continue from where we stopped at a font swap.
        /// textPosition will be updated to reflect the last reached postion in the string text we have reached before
        /// a font swap occurs.</param>
        /// <param name="textEnd">How far until a string operation.</param>
        /// <param name="heightFromBaseline">Whether we want the text's height to be its height
        /// from the baseline or the entire text's height.</param>
        /// <returns>The size of the text until a font change appears.</returns>
        public Vector2 MeasureStringUntilFontSwap(int fontIndex, BaseController controller, string text, ref int textPosition, int textEnd, bool heightFromBaseline)
        {
            if (_gameFont != null && text != null)
            {
                // textPosition is advanced through the ref so the next chunk can be measured from
                // there.
                return _gameFont.MeasureString(fontIndex, controller, text, ref textPosition, textEnd, true, heightFromBaseline);
            }
            return new Vector2();
        }

        /// <summary>
        /// Checks if the font contains the specified character.
        /// </summary>
        /// <param name="c">The character to search in the font.</param>
        /// <returns>If the font contains the specified character.</returns>
        public bool ContainsChar(char c)
        {
            // Requires Load to have run first.
            return _gameFont.Glyphs.ContainsKey(c);
        }

        #endregion Public Methods
    }
}
