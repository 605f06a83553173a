using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace CalteRia.Graphics.Font
{
    /// <summary>
    /// Manages the registry of bitmap fonts telling each of them to render themselves
    /// into textures. Also manages the registry of textures used as icon for the font list.
    /// Loads fonts from disk if the specified file exists to avoid the redundant loading of
    /// content or if FontManager.Singleton.LoadFonts is not called before requesting a font
    /// by its index.
    /// </summary>
    public class FontManager
    {
        #region Data Members

        /// <summary>
        /// A font's index is its position in _fonts. Entries are only appended, so indexes stay
        /// stable, and _fontIndexesByName holds those same positions.
        /// </summary>
        private List<IFontInfo> _fonts = new List<IFontInfo>();
        private Dictionary<string, int> _fontIndexesByName = new Dictionary<string, int>();
        
        /// <summary>
        /// Icons used for the users when selecting which font to use.
        /// These icons are one texture each, they are not meant to be referenced to upon
        /// glyph rendering or anything besides a thumbnail for the font list.
        /// </summary>
        private Dictionary<string, Texture2D> _icons = new Dictionary<string, Texture2D>();

        #endregion Data Members

        #region Public Methods

        /// <summary>
        /// The amount of font the FontManager has registered.
        /// </summary>
        public int FontCount
        {
            get
            {
                return _fonts.Count;
            }
        }

        public IEnumerable<string> FontNames
        {
            get
            {
                // Names are file names after "Settings" trimming, one per font added through
                // AddFont.
                return _fontIndexesByName.Keys;
            }
        }

        /// <summary>
        /// Loads a list of fonts from a JSON file into the font manager.
        /// </summary>
        /// <param name="filename">The file to open from the disk.</param>
        public void LoadFonts(string filename)
        {
            // The list's item order becomes the font index order.
            List<string> fontFilenames = ContextManager.Singleton.LoadContent<FontList>(filename, true, false).Items.Select(x => x.Path).ToList();
            LoadFonts(fontFilenames);
        }

        /// <summary>
        /// Gets an icon from the registry of icons for the font list.
        /// </summary>
        /// <param name="path">The disk path to the icon.</param>
        /// <returns>The texture2D associated with the passed path for any font item. Null if the file was not found.</returns>
        public Texture2D GetIcon(string path)
        {
            string IconName = path;
            // Each icon is loaded once per path and then served from the cache.
            if (!_icons.ContainsKey(path))
            {
                Texture2D icon = ContextManager.Singleton.LoadContent<Texture2D>(path, true, false);
                _icons.Add(IconName, icon);
            }

            return _icons[path];
        }

        /// <summary>
        /// Loads fonts out of a text file with the fonts to be loaded on each line
        /// and registers the fonts in the font manager.
        /// </summary>
        /// <param name="fontFilenames">The file to open pointing to all the fonts to load and their type.</param>
        public void LoadFonts(IEnumerable<string> fontFilenames)
        {
            foreach (string fontFilename in fontFilenames)
            {
                IFontInfo newFont;

                // The comparison ignores case. Only ".spritefont" gets SpriteFontInfo. Everything
                // else, including JSON or no extension, gets GameFontInfo.
                if (Path.GetExtension(fontFilename).ToLower() == ".spritefont")
                {
                    newFont = new SpriteFontInfo();
                }
                else
                {
                    newFont = new GameFontInfo();
                }

                // The extension is removed before loading, so Load receives the content path
                // without it.
                AddFont(newFont, Helper.PathManager.RemoveFileExtension(fontFilename));
            }
        }

        /// <summary>
        /// Loads the font and adds it to the registry of fonts.
        /// </summary>
        /// <param name="font">The font object to add.</param>
        /// <param name="path">The content path to the font.</param>
        /// <returns>The font's index in the registry.</returns>
        private int AddFont(IFontInfo font, string path)
        {
            // If Load throws, nothing is registered. Loading happens before any list or dictionary
            // change.
            font.Load(path);
            _fonts.Add(font);

            string filename = Helper.PathManager.GetFilename(path, true);
            // Same trimming as FontListItem.ItemLabel, so "TitleSettings" registers as "Title".
            int index = filename.LastIndexOf("Settings");
            if (index >= 0)
            { filename = filename.Remove(index); }

            // Two fonts whose names trim to the same key make Dictionary.Add throw, and by then
            // the font is already in _fonts.
            _fontIndexesByName.Add(filename, _fonts.Count - 1);
            return _fonts.Count - 1;
        }

        /// <summary>
        /// Loads a font generated from a the texture packer and adds it to the registry of fonts.
        /// </summary>
        /// <param name="path">The content path to the font.</param>
        /// <returns>The font's index in the registry.</returns>
        public int AddSpriteFont(string path)
        {
            // Always a SpriteFontInfo, whatever the extension. The path is used as given, with no
            // extension removal.
            return AddFont(new SpriteFontInfo(), path);
        }

        /// <summary>
        /// Loads a font generated from a the texture packer and adds it to the registry of fonts.
        /// </summary>
        /// <param name="path">The content path to the font.</param>
        /// <returns>The font's index in the registry.</returns>
        public int AddGameFont(string path)
        {
            // Always a GameFontInfo. The path is used as given, with no extension removal.
            return AddFont(new GameFontInfo(), path);
        }

        /// <summary>
        /// Draws a text at the specified position and with the speceified color.
        /// </summary>
        /// <param name="pos">The position to draw the text at.</param>
        /// <param name="fontIndex">The font index being rendered.</param>
        /// <param name="controller">The controller owning the text.</param>
        /// <param name="text">The text to render.</param>
        /// <param name="color">The color of the text.</param>
        /// <param name="outline">The outline color of the text.</param>
        /// <param name="gradient">The gradient color being applied on the text.</param>
        /// <param name="scale">The scale at wich to draw the text.</param>
        /// <param name="priority">The priority for rendering.</param>
        /// <param name="maxLinesToRender">Only render this passed amount of lines.</param>
        /// <param name="firstLineToRender">The line to start rendering if scrolling off the first line.</param>
        public void DrawText(Vector2 pos, int fontIndex, 
                             BaseController controller,
                             string text, Color color,
                             Color outline, Color gradient,
                             float scale, float priority, int maxLinesToRender = int.MaxValue, int firstLineToRender = 0)
        {
            // Null or empty text returns before the font index is checked.
            if (!string.IsNullOrEmpty(text))
            {
                GetFontInfo(fontIndex).DrawText(pos, fontIndex, controller, text,
                                                color, outline, gradient,
                                                scale, priority,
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
        /// <param name="priority">The priority for rendering.</param>
        public void DrawTextUntilFontSwap(ref Vector2 pos, int fontIndex,
                                            BaseController controller,
                                            string text, ref int textPosition, int textEnd, Color color,
                                            Color outline, Color gradient,
                                            float scale, float priority)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // All lines are drawn, starting at the first.
                GetFontInfo(fontIndex).DrawTextUntilFontSwap(ref pos, fontIndex, controller, text, ref textPosition, textEnd,
                                                             color, outline, gradient,
                                                             scale, priority,
                                                             int.MaxValue, 0);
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
            // Null or empty text gives a zero size without checking the font index.
            if (string.IsNullOrEmpty(text))
            {
                return new Vector2();
            }

            return GetFontInfo(fontIndex).MeasureString(fontIndex, controller, text, start, end, heightFromBaseline);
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
            if (string.IsNullOrEmpty(text))
            {
                return new Vector2();
            }

            return GetFontInfo(fontIndex).MeasureString(fontIndex, controller, text, heightFromBaseline);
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
            if (string.IsNullOrEmpty(text))
            {
                return new Vector2();
            }

            return GetFontInfo(fontIndex).MeasureStringUntilFontSwap(fontIndex,
                                                                     controller,
                                                                     text,
                                                                     ref textPosition, textEnd,
                                                                     heightFromBaseline);
        }

        /// <summary>
        /// Gets the font info for the specified index.
        /// </summary>
        /// <param name="fontIndex">The font to grab.</param>
        /// <returns>The fonts info.</returns>
        public IFontInfo GetFontInfo(int fontIndex)
        {
            // Only the upper bound is checked here. A negative index reaches the list indexer,
            // which throws ArgumentOutOfRangeException.
            Assert.Throw(fontIndex < _fonts.Count, "Invalid font");
            return _fonts[fontIndex];
        }

        /// <summary>
        /// Gets the index of the font with the specified name.
        /// </summary>
        /// <param name="fontName">The name of the font to find the index of.</param>
        /// <returns>The font index. 0 if not found.</returns>
        public int GetFontIndex(string fontName)
        {
            // A null name throws ArgumentNullException from the dictionary.
            if (_fontIndexesByName.TryGetValue(fontName, out int index))
            {
                return index;
            }

            // An unknown name falls back to font 0, indistinguishable from a real match on the
            // first font.
            return 0;
        }

        /// <summary>
        /// Determines if the font contains the character specified by c.
        /// </summary>
        /// <param name="fontIndex">The font index used to render text.</param>
        /// <param name="c">The character to search in the font.</param>
        /// <returns>If the font contains the specified character.</returns>
        public bool FontContainsChar(int fontIndex, char c)
        {
            return GetFontInfo(fontIndex).ContainsChar(c);
        }
        #endregion Public Methods
    }
}
