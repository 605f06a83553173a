/*
 * Keeps a grid of cell colors that the player edits with a cursor, and draws it as scaled cells
 * with optional grid lines. Init allocates the row-major Colors array, fills it with
 * ClearCellColor and centres the cursor, so it must run before any input or Render. Direction
 * presses move the cursor with wrap-around and then, through MovedCursor, paint or erase the new
 * cell if the controller reports the matching button as triggered, so strokes can follow the
 * cursor. Every paint or erase writes Colors and reports the cell to OnPaint.
 */
using CalteRia.Attributes;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Graphics;
using Microsoft.Xna.Framework;
using System.ComponentModel;
using static CalteRia.Attributes.GameObjectAttributes;

namespace CalteRia.Menu.Control
{
    public class PaintCanvasControl : MenuObject
    {
        /// <summary>
        /// Receives the cell coordinates of the change, not pixel positions, and the color written;
        /// an erase passes Color.Transparent.
        /// </summary>
        public delegate void PaintCallback(Vector2 pos, Color color);
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Drawing width in pixels of the canvas.")]
        public int CanvasWidth { get; set; } = 10;
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Drawing Height in pixels of the canvas.")]
        public int CanvasHeight { get; set; } = 10;
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Pixel size of the canvas.")]
        public int CanvasPixelScale { get; set; } = 1;
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Grid line size.")]
        public int GridLineSize { get; set; } = 1;
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Drawing Height in pixels of the canvas.")]
        public Color GridColor { get; set; } = Color.Transparent;
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Drawing Height in pixels of the canvas.")]
        public Color ClearCellColor { get => _clearColor; set => _clearColor = value; }
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Selection cursor color.")]
        public Color CursorColor { get; set; } = Color.Red;
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Sound to play when moving the cursor.")]
        public SoundID MoveSound { get; set; } = new SoundID();
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Sound to play when painting.")]
        public SoundID PaintSound { get; set; } = new SoundID();
        [GameObjectAttributes(PropertyScope.Instance), Category("Instance"), Description("Sound to play when erasing.")]
        public SoundID EraseSound { get; set; } = new SoundID();
      
        public bool DisableDraw { get; set; }
        /// <summary>
        /// Row-major cell colors at index X + Y * CanvasWidth. The array is sized only in Init, so
        /// CanvasWidth and CanvasHeight must be set before Init.
        /// </summary>
        public Color[] Colors { get; private set; }
        private Vector2 _cursorPos = Vector2.Zero;
        /// <summary>
        /// Cell coordinates, kept within 0..CanvasWidth-1 and 0..CanvasHeight-1 by the press
        /// handlers. The setter stores the value as given, and Paint and Erase index Colors with
        /// it.
        /// </summary>
        public Vector2 CursorPos { get => _cursorPos; set => _cursorPos = value; }
        private Color _clearColor = Color.Transparent;
        public Color PaintColor { get; set; } = Color.Red;
        public PaintCallback OnPaint { get; set; }

        public override void PressedDown()
        {
            base.PressedDown();
            // Moving down past the last row wraps to row 0: Y 9 on a height of 10 becomes 10, then
            // 0.
            _cursorPos.Y++;
            if (_cursorPos.Y >= CanvasHeight)
            {
                _cursorPos.Y -= CanvasHeight;
            }
            MovedCursor();
        }

        public override void PressedUp()
        {
            base.PressedUp();
            _cursorPos.Y--;
            if (_cursorPos.Y < 0)
            {
                _cursorPos.Y += CanvasHeight;
            }
            MovedCursor();
        }

        public override void PressedLeft()
        {
            base.PressedLeft();
            // Moving left of column 0 wraps to the last column: X -1 plus a width of 10 gives 9.
            _cursorPos.X--;
            if (_cursorPos.X < 0)
            {
                _cursorPos.X += CanvasWidth;
            }
            MovedCursor();
        }

        public override void PressedRight()
        {
            base.PressedRight();
            _cursorPos.X++;
            if (_cursorPos.X >= CanvasWidth)
            {
                _cursorPos.X -= CanvasWidth;
            }
            MovedCursor();
        }

        /// <summary>
        /// Shared tail of all four direction presses. It plays the move sound, then paints the new
        /// cell when MenuAccept is triggered, or else erases it when MenuActionX is; accept wins if
        /// both are. With no Controller, only the sound plays.
        /// </summary>
        private void MovedCursor()
        {
            AudioManagerBase.Singleton.PlaySound(MoveSound);
            if (Controller != null)
            {
                if (Controller.IsTriggered(Controller.MenuAccept))
                {
                    Paint();
                }
                else if (Controller.IsTriggered(Controller.MenuActionX))
                {
                    Erase();
                }
            }
        }

        private void Paint()
        {
            // Row-major index: cell (3, 2) on a width of 10 gives 3 + 2 * 10 = 23.
            int arrayPos = (int)(_cursorPos.X + _cursorPos.Y * CanvasWidth);
            // The sound is not restarted while it is still playing, so a continuous stroke across
            // many cells does not retrigger it on each cell.
            if (!AudioManagerBase.Singleton.IsSoundPlaying(PaintSound))
            {
                AudioManagerBase.Singleton.PlaySound(PaintSound);
            }
            Colors[arrayPos] = PaintColor;
            if (OnPaint != null)
                OnPaint((Vector2)CursorPos, PaintColor);
        }

        /// <summary>
        /// Public, unlike Paint. It writes Transparent rather than ClearCellColor, and plays
        /// EraseSound only when the cell held something other than Transparent.
        /// </summary>
        public void Erase()
        {
            int arrayPos = (int)(_cursorPos.X + _cursorPos.Y * CanvasWidth);
            if (!AudioManagerBase.Singleton.IsSoundPlaying(EraseSound) && Colors[arrayPos] != Color.Transparent)
                AudioManagerBase.Singleton.PlaySound(EraseSound);
            Colors[arrayPos] = Color.Transparent;
            if (OnPaint != null)
                OnPaint((Vector2)CursorPos, Color.Transparent);
        }

        /// <summary>
        /// Pressing accept paints the cell under the cursor without moving it.
        /// </summary>
        public override void Accept()
        {
            base.Accept();
            Paint();
        }

        public override Rectangle GetSelectionZone() => new Rectangle((int)Position.X, (int)Position.Y, CanvasWidth * CanvasPixelScale + (CanvasWidth + 1) * GridLineSize, CanvasHeight * CanvasPixelScale + (CanvasHeight + 1) * GridLineSize);

        public override void Init()
        {
            base.Init();
            Colors = new Color[CanvasHeight * CanvasWidth];
            Clear();
            // Centres the cursor, truncating odd sizes: a width of 5 gives column 2.
            CursorPos = new Vector2((int)(CanvasWidth * 0.5f), (int)(CanvasHeight * 0.5f));
        }

        public void Clear()
        {
            for (int i = 0; i < CanvasHeight * CanvasWidth; i++)
            {
                Colors[i] = ClearCellColor;
            }
        }

        public override void Render()
        {
            Renderer renderer = Renderer.Singleton;

            for (int y = 0; y < CanvasHeight; y++)
            {
                for (int x = 0; x < CanvasWidth; x++)
                {
                    int arrayPos = x + y * CanvasWidth;
                    Color color = Colors[arrayPos];
                    // Erased cells hold Transparent and are shown in the clear color instead.
                    if (color == Color.Transparent)
                        color = ClearCellColor;

                    Rectangle rect = new Rectangle((int)Position.X + GridLineSize + x * (GridLineSize + CanvasPixelScale), (int)Position.Y + GridLineSize + y * (GridLineSize + CanvasPixelScale), CanvasPixelScale, CanvasPixelScale);
                    renderer.DrawBox(rect, color);
                }
            }

            // Draws CanvasWidth + 1 vertical and CanvasHeight + 1 horizontal lines at multiples of
            // scale plus line, so each cell sits between two lines on every axis.
            if (GridColor.A > 0)
            {
                Vector2 pos = Position2D;
                for (int i = 0; i < CanvasWidth + 1; i++)
                {
                    Vector2 offset = new Vector2((CanvasPixelScale + GridLineSize) * i, 0);
                    renderer.DrawBresenhamLine(pos + offset, pos + offset + new Vector2(0, (CanvasPixelScale + GridLineSize) * CanvasHeight), GridLineSize, GridColor);
                }
                for (int i = 0; i < CanvasHeight + 1; i++)
                {
                    Vector2 offset = new Vector2(0, (CanvasPixelScale + GridLineSize) * i);
                    renderer.DrawBresenhamLine(pos + offset, pos + offset + new Vector2((CanvasPixelScale + GridLineSize) * CanvasWidth, 0), GridLineSize, GridColor);
                }
            }

            if (IsMenuFocus || ContextManager.Singleton.EditorMode)
            {
                // The cursor box starts at the cell's top-left grid line and spans one cell plus
                // one line, outlining that cell. It is drawn only while focused or in editor mode.
                renderer.DrawRectangle(new Rectangle((int)(Position.X + CursorPos.X * (CanvasPixelScale + GridLineSize)), (int)(Position.Y + CursorPos.Y * (CanvasPixelScale + GridLineSize)), CanvasPixelScale + GridLineSize, CanvasPixelScale + GridLineSize), CursorColor, thick:true);
            }
            base.Render();
        }
    }
}
