/*
 * Plays a typewriter-style text box. ParseText word-wraps text into pixel-measured lines that fit
 * the box, and the lines are shown in blocks of LinesPerBox, one letter at a time. Play parses the
 * text and resets the cursor formed by _currentBlock, _currentLine and _currentLetter. Tick runs
 * every frame: it moves that cursor, and at each block end it waits for an accept press, a
 * per-block timer or a fixed duration. Render draws what the cursor has reached. An optional
 * choice row appears on the last block, Stop passes the selected index to the callback, and Init
 * should follow property setup.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Audio;
using CalteRia.Controller;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Helper;
using CalteRia.Input;
using CalteRia.Localisation;
using CalteRia.Menu;
using System;
using System.Collections.Generic;
using System.Text;

namespace CalteRia.DialogSystem
{
    /// <summary>
    /// This class is base class of each dialog box.
    /// Takes a block of text. Prepares, and renders it accordingly.
    /// Supports fonts, texture backgrounds, sounds, and more!
    /// </summary>
    public class Dialog
    {
        /// <summary>
        /// Empty means no background texture; BoxTexture loads one only for a non-empty path.
        /// </summary>
        private string _path = "";
        private Animator2d _moreArrowAnim = new Animator2d();
        private Texture2D _boxText;
        private Vector2 _boxPos;

        /// <summary>
        /// True once the current block is fully typed and Tick is waiting to advance instead of
        /// revealing letters; Render then draws every line of the block whole, plus the more arrow
        /// or the choices.
        /// </summary>
        private bool _waitForNext;
        /// <summary>
        /// Seconds each block waits before advancing on its own. Only Play(text, duration) sets it;
        /// otherwise it is zero, and Tick then uses input or the auto-advance timers.
        /// </summary>
        private float _waitForNextDuration;
        private float _waitForNextTimer;
        /// <summary>
        /// Together these form the typing cursor: the line being typed is _dialog[_currentBlock *
        /// _linesPerBox + _currentLine], with _currentLine counted inside the block and
        /// _currentLetter the index of the last revealed character.
        /// </summary>
        private int _currentLine;
        private int _currentLetter;
        private int _currentBlock;
        /// <summary>
        /// Countdown in seconds until the next letter appears; a space leaves it at or below zero,
        /// so the space shows without a pause.
        /// </summary>
        private float _delayLetter;

        /// <summary>
        /// List of all processed dialog lines
        /// </summary>
        private List<string> _dialog = new List<string>();

        /// <summary>
        /// Ending text color of each processed dialog line
        /// </summary>
        private List<Color?> _endLineColor = new List<Color?>();

        /// <summary>
        /// The typeface used to write every character.
        /// </summary>
        public FontID TextFont { get; set; } = new FontID();

        /// <summary>
        /// Font outline color used to write every character.
        /// </summary>
        public Color OutlineColor { get; set; } = Color.Transparent;

        /// <summary>
        /// Sound to play while the characters are showing.
        /// </summary>
        public SoundID TextSound { get; set; } = new SoundID();

        /// <summary>
        /// Choice labels for the last block; null when the dialog has no choices, in which case the
        /// last block waits like any other.
        /// </summary>
        private List<string> _choiceList;
        /// <summary>
        /// Set together with the choices and invoked by Stop; every Play clears it, so a plain
        /// dialog has none.
        /// </summary>
        private DialogChoiceCallback _callback;
        /// <summary>
        /// Index into _choiceList, wrapped at both ends by MenuLeft and MenuRight.
        /// </summary>
        private int _selectedChoice;
        /// <summary>
        /// Source of accept, left/right and mouse input; when null, accept-driven advancing and
        /// skipping do not happen.
        /// </summary>
        private MenuController _controller;

        /// <summary>
        /// Pixel width available for a line: the box width minus the horizontal padding on both
        /// sides. ParseText wraps against it.
        /// </summary>
        private float _textWidth;
        /// <summary>
        /// Rounded-down number of LineOffset.Y rows that fit in the padded box height, or 1 when
        /// LineOffset.Y is not positive.
        /// </summary>
        private int _linesPerBox;

        /// <summary>
        /// Default seconds per letter, given to TextSpeed in the constructor.
        /// </summary>
        private const float DIALOG_TEXT_SPEED = 0.015f;

        /// <summary>
        /// How many seconds per every letter character to wait before playing the next letter
        /// </summary>
        public float TextSpeed { get; set; }



        /// <summary>
        /// Default vertical spacing between lines, used as LineOffset.Y.
        /// </summary>
        private const float DIALOG_CHOICE_OFFSET = 16f;
        /// <summary>
        /// Horizontal gap in pixels left between two neighbouring choice labels.
        /// </summary>
        private const float DIALOG_CHOICE_CHOICE_OFFSET = 14f;


        /// <summary>
        /// The extra offset from the original position
        /// </summary>
        public Vector2 Offset { get; set; }


        /// <summary>
        /// The color of the text every text character.
        /// </summary>
        public Color TextColor { get; set; }
        /// <summary>
        /// Play sets this so the next Tick only clears it, reading no input and revealing no
        /// letters. It starts true, so the first Tick after construction is skipped the same way.
        /// </summary>
        private bool _initialized = true;
        /// <summary>
        /// Seconds to wait at a finished block before advancing without input, used when no
        /// per-block entry covers the block. Zero means waiting for accept, and only at zero can
        /// accept skip the typing of a block.
        /// </summary>
        public float AutoAdvanceTimer { get; set; }
        /// <summary>
        /// Countdown for the block that just finished typing, loaded from GetAutoAdvanceTimer; zero
        /// leaves Tick waiting for accept.
        /// </summary>
        private float _autoAdvanceDelay;
        /// <summary>
        /// Per-block durations built by SetAutoAdvancePerBlock and indexed by _currentBlock; each
        /// Play resets it to null.
        /// </summary>
        private List<float> _autoAdvanceTimer;

        /// <summary>
        /// Cached by Init. A looping text sound is played on every Tick while letters are typing; a
        /// non-looping one is played once per revealed letter.
        /// </summary>
        private bool _isTextSoundLoop;
        /// <summary>
        /// Lets Render keep the more arrow on the final block; each Play resets it to false.
        /// </summary>
        public bool WillHaveMoreToAdd { get; set; } = false;

        /// <summary>
        /// When set, advancing past the last block restarts at block 0 instead of calling Stop.
        /// </summary>
        public bool LoopOnLastLine { get; set; }

        public bool OnLastLineOfDialog
        {
            get { return _currentBlock * _linesPerBox + _currentLine + 1 >= _dialog.Count; }
        }
        /// <summary>
        /// True on the last row of a block. It ignores how many lines the dialog has, so a short
        /// final block reaches OnLastLineOfDialog instead.
        /// </summary>
        private bool OnLastBlockLine
        {
            get { return _currentLine + 1 >= _linesPerBox; }
        }


        /// <summary>
        /// The rendering position of the box and the text following.
        /// </summary>
        public Vector2 Position
        {
            get { return _position; }
            set
            {
                _position = value;
            }
        }
        private Vector2 _position = Vector2.Zero;
        private Vector2 _size = Vector2.Zero;

        public Color DropShadowColor { get; set; }

        public Vector2 DropShadowOffset { get; set; }

        /// <summary>
        /// The size of the entire box
        /// </summary>
        public Vector2 BoxSize
        {
            get { return _size; }
            // Changing the size recomputes the text width and lines per box at once.
            set
            {
                _size = value;
                UpdateTextWidth();
            }
        }

        /// <summary>
        /// The texture of the box background
        /// </summary>
        public string BoxTexture
        {
            // A non-empty path loads the texture through ContextManager and resizes the box to the
            // texture, overwriting any earlier BoxSize; set BoxSize afterwards to get a different
            // size.
            get { return _path; }
            set
            {
                _path = value;
                if (_path != "")
                {
                    _boxText = ContextManager.Singleton.LoadContent<Texture2D>(_path);
                    BoxSize = new Vector2(_boxText.Width, _boxText.Height);
                }
                else
                    _boxText = null;
            }
        }

        public bool CenterTextHorizontal { get; set; }

        public bool CenterTextVertical { get; set; }

        /// <summary>
        /// Reports _waitForNext, which turns true at the end of a block rather than at the end of
        /// each line.
        /// </summary>
        public bool OnEndOfLine
        {
            get { return _waitForNext; }
        }

        /// <summary>
        /// When true, Stop empties the lines. When false, the final line ends playback as soon as
        /// it is typed, without waiting or calling the callback, and Render keeps drawing the text.
        /// </summary>
        public bool ClearOnDone { get; set; }

        private Vector2 _textOffset = Vector2.Zero;

        /// <summary>
        /// The rendering padding of the text from the outer edges.
        /// </summary>
        public Vector2 TextOffset
        {
            get { return _textOffset; }
            set
            {
                _textOffset = value;
                UpdateTextWidth();
            }
        }

        /// <summary>
        /// Pen position for the next line. Render moves it down line by line, so after a Render it
        /// sits one line spacing below the last line drawn.
        /// </summary>
        private Vector2 _renderPosition = Vector2.Zero;

        public Vector2 RenderPosition
        {
            get { return _renderPosition; }
            private set { _renderPosition = value; }
        }

        /// <summary>
        /// Bounds of the whole text area, recomputed by UpdateRenderPositions whenever Play,
        /// GoToEndOfBlock or RenderEditor runs.
        /// </summary>
        private Vector2 _renderStartPosition = Vector2.Zero;
        private Vector2 _renderEndPosition = Vector2.Zero;
        public Vector2 RenderStartPosition { get { return _renderStartPosition; } }
        public Vector2 RenderEndPosition { get { return _renderEndPosition; } }

        /// <summary>
        /// The pixel count for each line of the dialog
        /// </summary>
        public Vector2 LineOffset { get; set; }

        /// <summary>
        /// Animation set shared by the more arrow (animation 0) and the choice cursor (animation
        /// 1); an empty path hides both.
        /// </summary>
        public string MoreArrowPath { get { return _moreArrowAnim.AnimationSetPath; } set { _moreArrowAnim.AnimationSetPath = value; } }

        private Vector2 _arrowPos = Vector2.Zero;

        /// <summary>
        /// The pixel position of the more dialog arrow relative to the bottom
        /// of the last dialog line.
        /// </summary>
        public Vector2 MoreArrowPos { get { return _arrowPos; } set { _arrowPos = value; } }

        /// <summary>
        /// Choice labels are laid out right to left so that the last one ends at this X; Offset is
        /// added when they are drawn.
        /// </summary>
        private static readonly Vector2 DIALOG_CHOICE_BASE_POS = new Vector2(286f, 194f);
        /// <summary>
        /// Subtracted from a choice's position to place the cursor left of its label and slightly
        /// lower.
        /// </summary>
        private static readonly Vector2 DIALOG_CHOICE_ARROW_OFFSET = new Vector2(11f, -2f);
        /// <summary>
        /// Top-left pen position of each choice label, in the same order as _choiceList.
        /// </summary>
        private List<Vector2> _choicePos = new List<Vector2>();

        /// <summary>
        /// Returns the internal list itself, so changes made through it affect playback.
        /// </summary>
        public List<string> Lines { get { return _dialog; } }

        public int LineCount { get { return _dialog.Count; } }

        /// <summary>
        /// The # of lines that would fit into the box + textoffset
        /// </summary>
        public int LinesPerBox
        {
            get
            {
                return _linesPerBox;
            }
        }

        /// <summary>
        /// Pixel width of the widest line produced by the last ParseText.
        /// </summary>
        private int _widestLine;
        public int WidestLineSize { get { return _widestLine; } }

        /// <summary>
        /// End of the text drawn on the last line in the latest Render; Play resets it to zero.
        /// </summary>
        public Vector2 CursorPosition { get; private set; }

        public bool IsPlaying
        {
            get { return !_done; }
        }


        public float RenderPriority { get; set; }

        public bool IsInteractive { get; set; }

        /// <summary>
        /// Starts true, so a new dialog neither advances nor counts as playing until Play is given
        /// non-empty text.
        /// </summary>
        private bool _done = true;
        public TextCase Case { get; set; }

        public bool TextSoundEnabled { get; set; }

        /// <summary>
        /// When set, each action code gets a line of its own, and lines taller than LineOffset.Y
        /// are spaced by their own height plus two pixels.
        /// </summary>
        public bool AutoPadButtonLinesEnable { get; set; }

        /// <summary>
        /// Extra downward shift that Render applies to a centred line starting with an action code.
        /// </summary>
        public float AutoPadButtonLinesExtraOffsetY { get; set; } = 11f;

        /// <summary>
        /// Extra height counted for such a line, which pushes the lines after it down.
        /// </summary>
        public float AutoPadButtonLinesExtraSizeY { get; set; } = 24f;

        /// <summary>
        /// Horizontal shift that Render applies to the first line of each block.
        /// </summary>
        public float FirstLineOffsetX { get; set; }

        /// <summary>
        /// Defaults: white text with a black shadow colour, and a zero shadow offset, so no shadow
        /// is drawn. The dialog is also interactive and clears its lines on Stop.
        /// </summary>
        public Dialog()
        {
            TextSound.Clear();

            TextSpeed = DIALOG_TEXT_SPEED;

            TextColor = Color.White;
            DropShadowColor = Color.Black;

            ClearOnDone = true;
            LineOffset = new Vector2(0, DIALOG_CHOICE_OFFSET);

            IsInteractive = true;

            Case = TextCase.Normal;
        }

        /// <summary>
        /// Call after the font, sound and spacing properties are set. It recalculates the layout,
        /// which changing LineOffset alone does not do, and caches whether TextSound loops.
        /// </summary>
        public void Init()
        {
            // Overwrites any RenderPriority set earlier, so a custom priority must be set after
            // Init.
            RenderPriority = 1f;
            _moreArrowAnim.AlignScreen = true;

            UpdateTextWidth();

            _isTextSoundLoop = AudioManagerBase.Singleton.IsSoundLooped(TextSound);
        }

        /// <summary>
        /// Cleanup.
        /// </summary>
        public void Uninit()
        {
            _callback = null;
            ClearOnDone = true;

            Stop();
        }

        /// <summary>
        /// Example: a 300x80 box with TextOffset (10,8) and LineOffset.Y 16 gives a text width of
        /// 280 and a grid height of 64, so 4 lines per box.
        /// </summary>
        private void UpdateTextWidth()
        {
            _textWidth = _size.X - _textOffset.X * 2f;

            _linesPerBox = 1;
            if (LineOffset.Y > 0)
            {
                float gridHeight = _size.Y - _textOffset.Y * 2f;
                _linesPerBox = (int)(gridHeight / LineOffset.Y);
            }

            // If the box changes while a block is waiting, the cursor moves to the last line of
            // that block under the new lines per box, so indexing stays inside the block.
            if (IsPlaying && _waitForNext)
                _currentLine = Math.Min(_linesPerBox, _dialog.Count - _currentBlock * _linesPerBox) - 1;
        }

        /// <summary>
        /// Timed playback with no controller: each block waits the duration divided by the number
        /// of blocks, then advances by itself. Example: 6 lines, 2 per box and a duration of 9 give
        /// 3 blocks of 3 seconds each. Each wait starts only once its block is fully typed.
        /// </summary>
        public void Play(string text, float duration)
        {
            Play(text, (MenuController)null);
            float timePerLine = duration / ((float)_dialog.Count / (float)_linesPerBox);
            _waitForNextDuration = timePerLine;
            _waitForNextTimer = timePerLine;
            _autoAdvanceTimer = null;
        }

        /// <summary>
        /// Null or empty text leaves the playing state and the lines as they were; it only resets
        /// the timers, the cursor position and the render bounds.
        /// </summary>
        public void Play(string text, MenuController controller)
        {
            _waitForNextDuration = 0f;
            _autoAdvanceTimer = null;

            CursorPosition = Vector2.Zero;

            if (!string.IsNullOrEmpty(text))
            {
                _done = false;

                // A plain Play drops the choices of an earlier call; the choice overload sets them
                // again after this returns.
                _choiceList = null;
                _callback = null;

                // The first letter waits one full TextSpeed.
                _delayLetter = TextSpeed;

                _currentLetter = 0;
                _currentLine = 0;
                _currentBlock = 0;
                _controller = controller;

                _initialized = true;
                _waitForNext = false;

                WillHaveMoreToAdd = false;

                // Runs after the controller is stored, because ParseText hands that controller to
                // the button renderer before measuring.
                ParseText(text);
            }

            UpdateRenderPositions();
        }

        /// <summary>
        /// Shows choices once the last block is typed. Positions are built right to left: labels 30
        /// and 20 pixels wide put the second at 286-20 = 266 and the first at 266-14-30 = 222, both
        /// at Y 194. Choice navigation in Tick reads the controller directly, so pass a non-null
        /// one.
        /// </summary>
        public void Play(string text, MenuController controller, List<string> choiceList, DialogChoiceCallback callback)
        {
            CalteRia.Graphics.Renderer renderer = CalteRia.Graphics.Renderer.Singleton;
            Play(text, controller);
            _choiceList = choiceList;
            _callback = callback;

            // Every choice dialog starts with the first label selected.
            _selectedChoice = 0;

            _choicePos.Clear();

            if (choiceList != null)
            {
                Vector2 pen = DIALOG_CHOICE_BASE_POS;
                for (int i = choiceList.Count - 1; i >= 0; i--)
                {
                    Vector2 stringSize = renderer.MeasureString(TextFont.GetFontIndex(), choiceList[i]);
                    pen.X -= stringSize.X;
                    _choicePos.Insert(0, pen);
                    pen.X -= DIALOG_CHOICE_CHOICE_OFFSET;
                }
            }
        }

        /// <summary>
        /// Receives the index in the choice list that was selected when Stop ran.
        /// </summary>
        public delegate void DialogChoiceCallback(int choiceSelected);

        /// <summary>
        /// Does most of the heavy lifting when it comes to breaking up text into manageable lines.
        /// </summary>
        /// <param name="text">The text with optional special game codes.</param>
        private void ParseText(string text)
        {
            Renderer renderer = Renderer.Singleton;

            // With no fonts loaded nothing is parsed, and the previous lines stay as they were.
            if (renderer.FontManager.FontCount == 0)
                return;

            // Set before any measuring below, since action codes are measured as part of the text.
            renderer.ButtonRender.CurrentController = _controller;

            _dialog.Clear();
            _widestLine = 0;
            _endLineColor.Clear();

            // This is where we'll build each line of text. A builder is used for re-usability  :)
            StringBuilder currentString = new StringBuilder();
            currentString.Capacity = text.Length;

            // Case conversion runs before wrapping, so widths are measured on the text as it will
            // be drawn; special codes keep their case.
            switch (Case)
            {
                case TextCase.Lowercase: text = GameFont.ToLowerPreserveSpecialCode(text); break;
                case TextCase.Uppercase: text = GameFont.ToUpperPreserveSpecialCode(text); break;
            }

            // The index in text that i rewinds to after a line is emitted; parsing resumes at the
            // character after it.
            int lastSpace = 0;
            // The builder length just before the last space, which is where the last whole word
            // ends; zero means the line has no earlier word to break at.
            int lastCommaOffset = 0;
            // forceBreak emits the builder as a line on the next pass.
            bool forceBreak = false;
            // Makes the break after a padded action code resume right after that code.
            bool forceSkipLine = false;
            // Stops an action code that already caused a break from causing another one.
            bool newBlockNext = false;
            // Once any Japanese character is seen, a line may break at whatever character
            // overflows, instead of only at spaces.
            bool hasJapanese = false;
            // Parse all characters in text
            for (int i = 0; i < text.Length; ++i)
            {
                char c = text[i];
                // Width of the line built so far, not counting c; it is measured again for every
                // character.
                int width = (int)renderer.MeasureString(TextFont.GetFontIndex(), currentString.ToString()).X;
                // If space or the currentString is too long then break line.
                if ((c == ' ' || (hasJapanese && width > _textWidth)) || forceBreak)
                {
                    // A line is emitted only when the built text overflows or a break is forced;
                    // otherwise a space just marks a break point.
                    if (width > _textWidth || forceBreak)
                    {
                        // After an action code that stands on its own line, i rewinds to the end
                        // of the code, so the current character is parsed again on the next line.
                        if (forceSkipLine)
                        {
                            forceSkipLine = false;
                        }
                        else if(width > _textWidth)
                        {
                            //Text doesn't fit, so go back to last space
                            if (lastCommaOffset > 0)
                            {
                                // Cuts the last word and its leading space. Example with room for
                                // 'the quick' only: at the space after 'brown', i is 15, lastSpace
                                // 9 and the builder 'the quick brown' 15 long, so 6 characters go
                                // from offset 9, leaving 'the quick'. i then rewinds to 9, so
                                // 'brown' starts the next line. When text and builder offsets
                                // differ, Min keeps the removal inside the builder.
                                currentString.Remove(lastCommaOffset, Math.Min(i - lastSpace, currentString.Length - lastCommaOffset));
                            }
                            else if (!forceBreak)
                            {
                                // No earlier word on this line, such as a Japanese run or one long
                                // word: the last character is dropped, and rewinding to i-2 makes
                                // that character begin the next line.
                                if (currentString.Length > 0)
                                    currentString.Remove(currentString.Length - 1, 1);

                                lastSpace = i - 2;
                            }
                            else
                            {
                                // Forced break with no earlier word on the line: the builder is
                                // kept whole and parsing resumes at the current character.
                                lastSpace = i - 1;
                            }
                        }
                        else
                        {
                            // A forced break that fits resumes at the current character, which the
                            // break has not consumed.
                            lastSpace = i - 1;
                        }

                        // Add the string, minus the last word.
                        string addString = currentString.ToString();
                        // The widest line is tracked in measured pixels for WidestLineSize.
                        _widestLine = Math.Max(_widestLine, (int)renderer.MeasureString(TextFont.GetFontIndex(), addString).X);
                        _dialog.Add(addString);
                        currentString.Clear();

                        // Reset the parser location.
                        i = lastSpace;
                        // The new line starts with no word boundary yet.
                        lastCommaOffset = 0;
                        forceBreak = false;
                    }
                    else
                    {
                        // A space that fits becomes the break point. It is appended only to a
                        // non-empty builder, so a space never opens a line.
                        lastSpace = i;

                        // Could be a comma, so remember it.
                        if (!hasJapanese)
                            lastCommaOffset = currentString.Length;

                        if (currentString.Length > 0)
                            currentString.Append(' ');
                    }
                }
                // Force a break at newline...
                else if (c == '\n')
                {
                    // The newline itself is not stored. The break happens on the next character,
                    // which is then parsed again on the new line.
                    forceBreak = true;
                }
                // Check if we have a code coming up...
                else if (c == '[')
                {
                    // Null when the bracket does not start a recognised code.
                    GameFont.SpecialCodeInfo? info = GameFont.GetSpecialCodeInfo(i, text);

                    if (info != null)
                    {
                        // If this code is an action, we'll swap out the code and insert the platform specific
                        // icon name.
                        if (info.Value.Type == GameFont.SpecialCodeType.Action)
                        {
                            // The whole code is measured and kept together, so it is never split
                            // across lines.
                            string action = text.Substring(i, info.Value.Length);
                            int actionWidth = (int)renderer.MeasureString(TextFont.GetFontIndex(), action).X;
                            if (!newBlockNext)
                            {
                                // If the code would overflow, or padding is on and the line
                                // already has text, the line breaks first. i-- makes the loop
                                // revisit this bracket after the break, and newBlockNext lets it
                                // through the second time.
                                if (width + actionWidth > _textWidth || (width > 0 && AutoPadButtonLinesEnable))
                                {
                                    newBlockNext = true;
                                    forceBreak = true;
                                    i--;
                                    continue;
                                }
                            }
                            currentString.Append(action);
                            i += info.Value.Length - 1;
                            newBlockNext = false;
                            // With padding on, a break is forced right after the code so it stands
                            // alone; lastSpace makes parsing resume at the character after it.
                            if (AutoPadButtonLinesEnable)
                            {
                                forceBreak = true;
                                forceSkipLine = true;
                                lastSpace = i;
                            }
                        }
                        // ...if not, just append it as the game font class will parse it during
                        // the rendering phase.
                        else
                        {
                            // Copied whole and skipped past, so none of its characters counts as a
                            // space or a break point.
                            currentString.Append(text.Substring(i, info.Value.Length));
                            i += info.Value.Length - 1;
                        }
                    }
                    // Not really a code...
                    else if (i + 1 < text.Length)
                    {
                        // '[[' yields one literal '['; a lone '[' that starts no code adds
                        // nothing.
                        if (text[i + 1] == '[')
                        {
                            currentString.Append('[');
                            i++;
                        }
                    }
                }
                else
                {
                    // The check stops once one Japanese character has been found.
                    if(!hasJapanese)
                        hasJapanese = LocManager.IsJapaneseCharacter(c);

                    currentString.Append(c);
                }
            }

            // Check if we still have more room.
            if ((int)renderer.MeasureString(TextFont.GetFontIndex(), currentString.ToString()).X > _textWidth && lastCommaOffset != 0)
            {
                // Words are checked only at the next space, so a final overflowing remainder is
                // split here at its last space. The Remove below drops that space together with
                // the first part.
                _dialog.Add(currentString.ToString().Substring(0, lastCommaOffset));
                _widestLine = Math.Max(_widestLine, (int)renderer.MeasureString(TextFont.GetFontIndex(),
                    _dialog[_dialog.Count - 1]).X);
                currentString.Remove(0, lastCommaOffset + 1);
            }

            // Anything left?
            if (currentString.Length > 0)
            {
                _dialog.Add(currentString.ToString());
                _widestLine = Math.Max(_widestLine, (int)renderer.MeasureString(TextFont.GetFontIndex(),
                    _dialog[_dialog.Count - 1]).X);
            }

            //Process lines for end line color
            for (int i = 0; i < _dialog.Count; ++i)
            {
                // A line with no end colour inherits the previous line's entry. Render starts each
                // line in the colour recorded for the line before it, so a colour carries across
                // wrapped lines.
                Color? color = GameFont.EndLineColor(_dialog[i]);
                if (color == null && i > 0)
                {
                    //If there was no end line color for this line, use the ending color of the last line
                    color = _endLineColor[_endLineColor.Count - 1];
                }
                _endLineColor.Add(color);
            }
        }

        /// <summary>
        /// Reached from Advance and Uninit. The callback, if one is set, receives the current
        /// selection even when it was never changed.
        /// </summary>
        public void Stop()
        {
            if (ClearOnDone)
                _dialog.Clear();
            _done = true;

            _callback?.Invoke(_selectedChoice);
        }

        /// <summary>
        /// Splits totalduration over the blocks in proportion to their text width; call it after
        /// Play, which resets the list. Example: widths 100, 80 and 120 at 2 lines per box give
        /// blocks of 180 and 120 pixels, so 10 seconds becomes 6 and 4.
        /// </summary>
        public void SetAutoAdvancePerBlock(float totalduration)
        {
            // Math.Round rounds halves to even, so 5 lines at 2 per box count as 2 blocks. Blocks
            // without an entry fall back to AutoAdvanceTimer.
            double numBlocks = Math.Round(_dialog.Count / (float)_linesPerBox);

            _autoAdvanceTimer = new List<float>();

            float total = 0f;
            CalteRia.Graphics.Renderer renderer = CalteRia.Graphics.Renderer.Singleton;
            foreach (string s in _dialog)
                total += renderer.MeasureString(TextFont.GetFontIndex(), s).X;

            for (int b = 0; b < numBlocks; ++b)
            {
                float t = 0f;
                for (int i = b * _linesPerBox; i < _dialog.Count && i < (b + 1) * _linesPerBox; ++i)
                    t += renderer.MeasureString(TextFont.GetFontIndex(), _dialog[i]).X;

                _autoAdvanceTimer.Add((float)(t / total) * totalduration);
            }

            // Loads the delay for the block currently shown.
            _autoAdvanceDelay = GetAutoAdvanceTimer();
        }

        /// <summary>
        /// Returns the per-block duration when the list covers _currentBlock, and the shared
        /// AutoAdvanceTimer otherwise.
        /// </summary>
        private float GetAutoAdvanceTimer()
        {
            if (_autoAdvanceTimer != null && _currentBlock < _autoAdvanceTimer.Count)
                return _autoAdvanceTimer[_currentBlock];
            else
                return AutoAdvanceTimer;
        }

        /// <summary>
        /// Call once per frame after Play. While a finished block is waiting it applies the advance
        /// rules; otherwise it reveals letters.
        /// </summary>
        public void Tick(float deltaTime)
        {
            if (IsPlaying)
            {
                if (!_initialized)
                {
                    if (_waitForNext)
                    {
                        // Timed mode from Play(text, duration): the timer counts down, and on
                        // advancing it reloads the same wait for the next block.
                        if (_waitForNextDuration > 0f)
                        {
                            _waitForNextTimer -= deltaTime;
                            if (_waitForNextTimer <= 0f)
                            {
                                _waitForNextTimer = _waitForNextDuration;
                                Advance();
                            }
                        }
                        else
                        {
                            bool onLastLineOfDialog = OnLastLineOfDialog;
                            // The more arrow animates on every block except a last block that
                            // offers choices; there the cursor is steered instead.
                            if (!onLastLineOfDialog || _choiceList == null)
                            {
                                _moreArrowAnim.Tick(deltaTime);
                            }
                            else if (onLastLineOfDialog && _choiceList != null)
                            {
                                // Selection wraps: with 3 choices, right from index 2 goes to 0,
                                // and left from 0 goes to 2.
                                if (_controller.IsJustTriggered(_controller.MenuRight))
                                {
                                    ++_selectedChoice;
                                    if (_selectedChoice >= _choiceList.Count)
                                    {
                                        _selectedChoice = 0;
                                    }
                                }
                                else if (_controller.IsJustTriggered(_controller.MenuLeft))
                                {
                                    --_selectedChoice;
                                    if (_selectedChoice < 0)
                                    {
                                        _selectedChoice = _choiceList.Count - 1;
                                    }
                                }
                                else if (!Renderer.Singleton.HasNoMouse && EngineSettings.Singleton.MenuAllowMouse)
                                {
                                    // The mouse picks a choice only after moving more than half a
                                    // pixel, so a resting pointer does not override the keyboard.
                                    // With no controller the delta stays zero and hovering is
                                    // ignored.
                                    Vector2 mousePos = InputManagerBase.Singleton.GetMousePosition();
                                    float mouseDelta = 0f;
                                    if (_controller != null)
                                    {
                                        mouseDelta = InputManagerBase.Singleton.GetMouseDeltaPosition((int)_controller.GetControllerType()).Length();
                                    }
                                    if (mouseDelta > 0.5f)
                                    {
                                        for (int i = 0; i < _choiceList.Count; ++i)
                                        {
                                            Vector2 stringSize = CalteRia.Graphics.Renderer.Singleton.MeasureString(0, _choiceList[i]);
                                            // The hit box spans each label's measured size from
                                            // its stored position; the first label containing the
                                            // pointer is selected.
                                            Rectangle rect = new Rectangle((int)_choicePos[i].X, (int)_choicePos[i].Y, (int)stringSize.X, (int)stringSize.Y);
                                            if (rect.Contains((int)mousePos.X, (int)mousePos.Y))
                                            {
                                                _selectedChoice = i;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // The cursor follows the selection every frame.
                                _moreArrowAnim.SetPosition(_choicePos[_selectedChoice] - DIALOG_CHOICE_ARROW_OFFSET + Offset);
                                _moreArrowAnim.Tick(deltaTime);
                            }
                            // A zero delay means manual advance, by accept on an interactive
                            // dialog with a controller; otherwise the block's countdown advances
                            // it.
                            if (_autoAdvanceDelay == 0f)
                            {
                                if (IsInteractive && _controller != null && (_controller.IsJustTriggered(_controller.MenuAccept) || _controller.PressedMouseAccept()))
                                    Advance();
                            }
                            else
                            {
                                _autoAdvanceDelay -= deltaTime;
                                if (_autoAdvanceDelay <= 0f)
                                    Advance();
                            }
                        }
                    }

                    // Advance may have just stopped the dialog, so playing is checked again.
                    if (IsPlaying)
                    {
                        if (!_waitForNext)
                        {
                            // Letters per frame. Example: deltaTime 0.05 and TextSpeed 0.015 give
                            // 3 passes; each pass subtracts the whole deltaTime, so the delay runs
                            // out every pass and 3 letters show. A non-positive TextSpeed gives
                            // one pass.
                            int numLetterCounts = 1;
                            if (TextSpeed > 0)
                            {
                                // Count the # of letters we should be using, hopefully not less than 1
                                // meaning wait longer than a delta seconds before xdisplaying the next letter
                                numLetterCounts = (int)Math.Max(deltaTime / TextSpeed, 1);
                            }

                            // Run the next letter AS MANY TIMES IN FALL IN THIS DELTA SECONDS
                            // basically GameMaker
                            while (numLetterCounts > 0)
                            {
                                // Check letter timer
                                if (_delayLetter > 0f)
                                    _delayLetter -= deltaTime;

                                // Display the next letter when it's time...
                                if (_delayLetter <= 0f)
                                {
                                    // Reached end of line?
                                    if (_currentLetter >= _dialog[_currentBlock * _linesPerBox + _currentLine].Length - 1)
                                    {
                                        // If end of linesperbox, or end of dialog...
                                        if (OnLastLineOfDialog || OnLastBlockLine)
                                        {
                                            // On last line of the entire dialog:
                                            if (OnLastLineOfDialog && !ClearOnDone)
                                            {
                                                // A kept final line is shown whole, and playback
                                                // ends here without a wait, Stop or the callback.
                                                _currentLetter = _dialog[_currentBlock * _linesPerBox + _currentLine].Length;
                                                _done = true;
                                            }
                                            else
                                            {
                                                // Block end: the arrow is placed, this block's
                                                // auto-advance delay is loaded and the wait starts.
                                                SetArrowAnimation();
                                                _autoAdvanceDelay = GetAutoAdvanceTimer();
                                                _waitForNext = true;
                                            }
                                        }
                                        else
                                        {
                                            // The block has more lines, so typing moves to the
                                            // start of the next one.
                                            _currentLine++;
                                            _currentLetter = 0;
                                        }
                                    }
                                    else
                                    {
                                        // Play next letter and start letter timer
                                        if (TextSoundEnabled && !_isTextSoundLoop)
                                            AudioManagerBase.Singleton.PlaySound(TextSound);
                                        // _currentLetter is the index of the last visible
                                        // character; Render draws up to and including it.
                                        _currentLetter++;

                                        // A special code at the new letter is skipped in one step,
                                        // so it never shows half-typed. When the first step lands
                                        // on index 1 the check is made at 0, which catches a code
                                        // that opens the line. The jump is clamped to the last
                                        // character.
                                        GameFont.SpecialCodeInfo? letterKey = GameFont.GetSpecialCodeInfo(_currentLetter == 1 ? 0 : _currentLetter, _dialog[_currentBlock * _linesPerBox + _currentLine]);
                                        if (letterKey != null)
                                        {
                                            _currentLetter = Math.Min(_dialog[_currentBlock * _linesPerBox + _currentLine].Length - 1, _currentLetter + letterKey.Value.Length);
                                        }
                                    }

                                    // The next letter waits TextSpeed unless it is a space, which
                                    // comes out on the next pass.
                                    if (!_done && _currentLetter < _dialog[_currentBlock * _linesPerBox + _currentLine].Length)
                                    {
                                        if (_dialog[_currentBlock * _linesPerBox + _currentLine][_currentLetter] != ' ')
                                            _delayLetter = TextSpeed;
                                    }
                                }

                                if (IsInteractive)
                                {
                                    // Accept skips the rest of the block only before the block's
                                    // last row and only when AutoAdvanceTimer is zero; it is
                                    // checked on every pass of the loop.
                                    if (!OnLastBlockLine && _controller != null)
                                    {
                                        if (_controller.IsJustTriggered(_controller.MenuAccept) || _controller.PressedMouseAccept())
                                        {
                                            if (AutoAdvanceTimer == 0f)
                                            {
                                                //Skip to end of block
                                                GoToEndOfBlock();
                                            }
                                        }
                                    }
                                }

                                numLetterCounts--;
                            }
                        }

                        // We're technically already playing the sound while it's printing chars
                        if (TextSoundEnabled && _isTextSoundLoop && !_waitForNext && _dialog.Count > 0)
                            AudioManagerBase.Singleton.PlaySound(TextSound);
                    }
                }
            }

            // Cleared on every Tick, playing or not, so only the first Tick after Play is skipped.
            _initialized = false;
        }


        /// <summary>
        /// Jumps to the last line of the current block. Example: 5 lines, 2 per box, block 2 gives
        /// min(2, 5-4) - 1 = 0. If that is the final line and lines are kept, playback ends there;
        /// otherwise the block waits with every line drawn whole.
        /// </summary>
        public void GoToEndOfBlock()
        {
            _currentLine = Math.Min(_linesPerBox, _dialog.Count - _currentBlock * _linesPerBox) - 1;
            if (OnLastLineOfDialog && !ClearOnDone && _dialog.Count > 0)
            {
                _currentLetter = _dialog[_currentBlock * _linesPerBox + _currentLine].Length;
                _done = true;
            }
            else
            {
                _waitForNext = true;
            }
            SetArrowAnimation();
            // Refreshes the text bounds for the block being shown.
            UpdateRenderPositions();
        }

        /// <summary>
        /// Moves to the next block, loops back to block 0, or stops. With TextSpeed at zero or
        /// below, the new block's first line shows whole at once. The auto-advance delay is loaded
        /// later, when the new block finishes typing.
        /// </summary>
        public void Advance()
        {
            if (OnLastLineOfDialog)
            {
                if (LoopOnLastLine)
                {
                    _currentBlock = 0;
                    _currentLine = 0;
                    if (TextSpeed <= 0f)
                        _currentLetter = _dialog[_currentBlock * _linesPerBox + _currentLine].Length;
                    else
                        _currentLetter = 0;
                }
                else
                {
                    Stop();
                }
            }
            else
            {
                _currentBlock++;
                _currentLine = 0;
                if (TextSpeed <= 0f)
                    _currentLetter = _dialog[_currentBlock * _linesPerBox + _currentLine].Length;
                else
                    _currentLetter = 0;
            }

            // Clearing the wait hands Tick back to letter typing.
            _waitForNext = false;
        }

        /// <summary>
        /// Animation 1 is the choice cursor beside the selected label, used on the last line when
        /// choices exist; animation 0 is the more arrow at MoreArrowPos.
        /// </summary>
        private void SetArrowAnimation()
        {
            if (_currentBlock * _linesPerBox + _currentLine >= _dialog.Count - 1 && _choiceList != null)
            {
                _moreArrowAnim.CurrentAnimationID = 1;
                _moreArrowAnim.SetPosition(_choicePos[_selectedChoice] - DIALOG_CHOICE_ARROW_OFFSET + Offset);
            }
            else
            {
                _moreArrowAnim.CurrentAnimationID = 0;
                _moreArrowAnim.SetPosition(_arrowPos + Offset);
            }
        }

        private void UpdateRenderPositions()
        {
            Renderer renderer = Renderer.Singleton;
            _renderStartPosition = _position + Offset + _textOffset;

            if (CenterTextVertical)
            {
                int numLinesToDraw = Math.Min(_linesPerBox, _dialog.Count - _linesPerBox * _currentBlock);
                // Vertical centring: half the box height minus half the height of this block's
                // rows, counting LineOffset.Y per row.
                _renderStartPosition.Y += (int)(BoxSize.Y / 2f - LineOffset.Y * numLinesToDraw / 2f);
            }

            int startLine = _linesPerBox * _currentBlock;

            if (startLine < _dialog.Count)
            {
                Vector2 stringSize = renderer.MeasureString(TextFont.GetFontIndex(), _dialog[startLine], true);
                _renderStartPosition.Y -= stringSize.Y;
            }

            _renderEndPosition = SyrirenMath.WithX(_renderStartPosition, _renderStartPosition.X + BoxSize.X);
            for (int index = 0; index < Lines.Count; ++index)
            {
                Vector2 stringSize = renderer.MeasureString(TextFont.GetFontIndex(), _dialog[index], true);
                Vector2 lineOffset = LineOffset;
                float sizeY = stringSize.Y + 2f;
                // Under padding, a line taller than LineOffset.Y adds its own height plus two
                // pixels on top of LineOffset here.
                if (AutoPadButtonLinesEnable && sizeY >= LineOffset.Y)
                {
                    lineOffset += sizeY * Vector2.UnitY;
                }
                if (index < Lines.Count - 1)
                    _renderEndPosition += lineOffset;
                else
                    _renderEndPosition.Y += stringSize.Y;
            }
        }

        /// <summary>
        /// Draws the current block up to the typing cursor, then the background. While a block is
        /// waiting it also draws either the choices or the more arrow. It still draws when
        /// ClearOnDone is off and lines remain, and in editor mode.
        /// </summary>
        public void Render()
        {
            if (IsPlaying || ((!ClearOnDone && _dialog.Count > 0) || ContextManager.Singleton.EditorMode))
            {
                Renderer renderer = Renderer.Singleton;

                // The pen is reset every frame and moves down as lines are drawn.
                _renderPosition = _position + Offset + _textOffset;
                float previousEndXPos = 0f;
                if (_dialog.Count > 0)
                {

                    if (CenterTextVertical)
                    {
                        int numLinesToDraw = Math.Min(_linesPerBox, _dialog.Count - _linesPerBox * _currentBlock);
                        _renderPosition.Y += BoxSize.Y / 2f - LineOffset.Y * numLinesToDraw / 2f;
                    }

                    // Let's render each line. Technically updating and rendering can be made separate
                    // but managing the offsets can become difficult to figure out especially when it comes
                    // to drop shadows and letter counting.
                    for (int i = 0; i < _linesPerBox && i <= _currentLine; ++i)
                    {
                        // With horizontal centring, the pen X is reset to the middle of the text
                        // width for each line.
                        if (CenterTextHorizontal)
                            _renderPosition.X = _position.X + Offset.X + _textOffset.X + (int)Math.Ceiling(_textWidth / 2f);

                        int I = _linesPerBox * _currentBlock + i;

                        Color currentLineColor = I == 0 ? TextColor
                            : _endLineColor[I-1] != null ? (Color)_endLineColor[I-1] : TextColor;

                        // Default is the whole text, otherwise get a substring (to only show some of the text :D)
                        string drawString = "";
                        // Only the line being typed is cut: it shows characters 0 through
                        // _currentLetter, and nothing while _currentLetter is 0. While waiting,
                        // every line is drawn whole.
                        if (i == _currentLine && !_waitForNext)
                        {
                            if (_currentLetter > 0)
                                drawString = _dialog[I].Substring(0, Math.Min(_currentLetter + 1, _dialog[I].Length));
                        }
                        else
                        {
                            if (I < _dialog.Count)
                                drawString = _dialog[I];
                        }

                        // Text align center support
                        Vector2 stringSize = renderer.MeasureString(TextFont.GetFontIndex(), _dialog[I], false);
                        // Centring uses the full line's width, so a line being typed stays
                        // anchored and grows to the right instead of shifting.
                        Vector2 drawTextOffset = Vector2.Zero;
                        if (CenterTextHorizontal)
                            drawTextOffset.X -= (float)Math.Floor(stringSize.X / 2f);

                        Vector2 autoPadOffset = Vector2.Zero;

                        // i counts within the block, so FirstLineOffsetX moves the top line of
                        // every block.
                        if(i == 0)
                        {
                            autoPadOffset += Vector2.UnitX * FirstLineOffsetX;
                        }
                        
                        if (AutoPadButtonLinesEnable)
                        {
                            //Button lines will always be center aligned
                            GameFont.SpecialCodeInfo? specialCodeInfo = GameFont.GetSpecialCodeInfo(0, _dialog[I]);
                            // A centred line that starts with an action code is drawn lower and
                            // counted taller.
                            if (specialCodeInfo != null && specialCodeInfo.Value.Type == GameFont.SpecialCodeType.Action
                                && CenterTextHorizontal)
                            {
                                autoPadOffset += Vector2.UnitY * AutoPadButtonLinesExtraOffsetY;
                                stringSize += Vector2.UnitY * AutoPadButtonLinesExtraSizeY;
                            }
                        }

                        // When a drop shadow is drawn, DrawText also sets _renderPosition to this
                        // pen plus drawTextOffset. The cursor and next-line steps below then start
                        // from that value.
                        DrawText(_renderPosition, drawTextOffset + autoPadOffset, drawString, currentLineColor);

                        Vector2 textEndSize = renderer.MeasureString(TextFont.GetFontIndex(), drawString, false);

                        //Cursor position is the end of the drawn text
                        CursorPosition = _renderPosition + drawTextOffset + new Vector2(textEndSize.X, 0);

                        // Under padding, a line taller than LineOffset.Y advances by its height
                        // plus two pixels instead of by LineOffset.
                        float sizeY = stringSize.Y + 2f;
                        if (AutoPadButtonLinesEnable && sizeY >= LineOffset.Y)
                        {
                            _renderPosition += sizeY * Vector2.UnitY;
                        }
                        else
                        {
                            _renderPosition += LineOffset;
                        }
                        // Width of the last drawn line, used to put the more arrow after it.
                        previousEndXPos = stringSize.X;
                    }
                }

                // The background is drawn at the box position with BoxSize, at the same priority
                // as the text.
                if(_boxText != null)
                    renderer.DrawTexture(_boxText, Vector2.Zero, Vector2.Zero, _position, BoxSize, 0f, Vector2.Zero, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, Color.White, RenderPriority);


                if (_waitForNext)
                {
                    // Equivalent to OnLastLineOfDialog.
                    bool onLastLineOfDialog = _currentBlock * _linesPerBox + _currentLine >= _dialog.Count - 1;
                    if (onLastLineOfDialog && _choiceList != null)
                    {
                        // Render the choice cursor at the selected choice.
                        if (_moreArrowAnim.AnimationSetPath != "")
                        {
                            // The cursor is placed again at draw time, so it follows a selection
                            // made this frame.
                            _moreArrowAnim.SetPosition(_choicePos[_selectedChoice] - DIALOG_CHOICE_ARROW_OFFSET + Offset);
                            _moreArrowAnim.Render(RenderPriority);
                        }

                        for (int i = 0; i < _choiceList.Count; ++i)
                        {
                            renderer.DrawText(TextFont.GetFontIndex(), _choicePos[i] + Offset, _choiceList[i], TextColor, Color.Transparent, Color.Transparent, 1f, RenderPriority);
                            // A shadow copy is drawn only with a non-zero DropShadowOffset.
                            if (DropShadowOffset != Vector2.Zero)
                                renderer.DrawText(TextFont.GetFontIndex(), _choicePos[i] + Offset + DropShadowOffset, _choiceList[i], DropShadowColor, Color.Transparent, Color.Transparent, 1f, RenderPriority);
                        }
                    }
                    else if(!onLastLineOfDialog || WillHaveMoreToAdd)
                    {
                        // Render the flashing dialog more arrow.
                        if (_moreArrowAnim.AnimationSetPath != "")
                        {
                            // The pen sits one LineOffset below the last line, so subtracting it
                            // returns to that line. The arrow then goes past the line's width,
                            // shifted by MoreArrowPos and Offset.
                            _moreArrowAnim.SetPosition(_renderPosition - LineOffset + _arrowPos + previousEndXPos * Vector2.UnitX + Offset);
                            _moreArrowAnim.Render(RenderPriority);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws one line: first an optional drop shadow, then the text in its colour with
        /// OutlineColor.
        /// </summary>
        private void DrawText(Vector2 textPos, Vector2 drawTextOffset, string lineText, Color color)
        {
            Renderer renderer = Renderer.Singleton;

            if (DropShadowOffset != Vector2.Zero)
            {
                _renderPosition = textPos + drawTextOffset;
                // The shadow is drawn with ForcedTextColor set to DropShadowColor unless a colour
                // was already forced; the previous value is restored afterwards.
                Color? prevForcedColor = renderer.ForcedTextColor;
                if (renderer.ForcedTextColor == null)
                {
                    renderer.ForcedTextColor = DropShadowColor;
                }
                renderer.DrawText(TextFont.GetFontIndex(), textPos + drawTextOffset + DropShadowOffset,
                    lineText, DropShadowColor, Color.Transparent, Color.Transparent, 1f, RenderPriority);
                renderer.ForcedTextColor = prevForcedColor;
            }

            renderer.DrawText(TextFont.GetFontIndex(), textPos + drawTextOffset,
                lineText, color, OutlineColor, Color.Transparent, 1f, RenderPriority);
        }

        /// <summary>
        /// Editor preview. It refreshes the bounds and fills an empty dialog with numbered
        /// placeholder lines for every row of the box. It then places the more arrow after the last
        /// row and outlines the text area when selected.
        /// </summary>
        public void RenderEditor(bool selected)
        {
            Renderer renderer = Renderer.Singleton;

            UpdateRenderPositions();
            Vector2 position = _position + TextOffset + Offset;
            if (CenterTextHorizontal)
                position.X += (int)Math.Ceiling(_textWidth / 2f);
            // Centring counts all LinesPerBox rows, matching the number of placeholders.
            if (CenterTextVertical)
                position.Y += BoxSize.Y / 2f - LineOffset.Y * _linesPerBox / 2f;

            Vector2 stringSize = Vector2.Zero;
            float explicitStringSizeX = 0f;
            for (int i = 0; i < _linesPerBox; ++i)
            {
                Vector2 offset = Vector2.Zero;

                string s = "Dialog Line " + (i + 1).ToString();
                switch (Case)
                {
                    case TextCase.Lowercase: s = GameFont.ToLowerPreserveSpecialCode(s); break;
                    case TextCase.Uppercase: s = GameFont.ToUpperPreserveSpecialCode(s); break;
                }

                stringSize = renderer.MeasureString(TextFont.GetFontIndex(), s, false);
                if (_dialog.Count == 0)
                {
                    if (CenterTextHorizontal)
                        offset.X += -(int)Math.Ceiling(stringSize.X / 2f);

                    DrawText(position, offset, s, TextColor);

                    position += LineOffset;
                }
                // The width kept from the last row places the arrow after it.
                explicitStringSizeX = stringSize.X;
            }

            if (_moreArrowAnim.AnimationSetPath != "")
            {
                _moreArrowAnim.SetPosition(position - LineOffset + _arrowPos + explicitStringSizeX * Vector2.UnitX + Offset);
                _moreArrowAnim.Render(1f);
            }

            if (selected)
            {
                // The outline spans the padded text width and height. Its top is raised by the
                // measured placeholder height, like the start of the text bounds.
                Renderer.Singleton.
                    DrawRectangle(new Rectangle((int)(Position.X + Offset.X + TextOffset.X), (int)(Position.Y + Offset.Y + TextOffset.Y - stringSize.Y),
                        (int)(_textWidth), (int)(BoxSize.Y - TextOffset.Y * 2)), Color.Blue);
            }
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. The clone shares the line lists, colour list,
        /// choices, choice positions, animator and texture with this dialog, so Play on one clears
        /// the other's lines too.
        /// </summary>
        public Dialog Clone()
        {
            return (Dialog)this.MemberwiseClone();
        }
    }
}
