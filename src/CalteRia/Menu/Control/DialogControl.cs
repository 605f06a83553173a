using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using CalteRia.DialogSystem;
using CalteRia.Graphics.Font;
using CalteRia.Localisation;

namespace CalteRia.Menu.Control
{
    /// <summary>A menu control that shows a dialog box: its text appears letter by letter.</summary>
    [SyrirenSerializable]
    public class DialogControl : MenuObject
    {
        [Browsable(false)]
        public Dialog Dlg { get; } = new Dialog();

        /// <summary>The text played when the control resets; none when empty.</summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All), Category(CATEGORY_TEXT)]
        public LocID Text { get; set; } = new LocID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All), Category(CATEGORY_TEXT)]
        public FontID TextFont
        {
            get { return Dlg.TextFont; }
            set { Dlg.TextFont = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All), Category(CATEGORY_DISPLAY)]
        public Vector2 BoxSize
        {
            get { return Dlg.BoxSize; }
            set { Dlg.BoxSize = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All), Category(CATEGORY_DISPLAY)]
        public Vector2 TextOffset
        {
            get { return Dlg.TextOffset; }
            set { Dlg.TextOffset = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All), Category(CATEGORY_DISPLAY)]
        public Vector2 LineOffset
        {
            get { return Dlg.LineOffset; }
            set { Dlg.LineOffset = value; }
        }

        /// <summary>The dialog is drawn and measured where the control is.</summary>
        public override Vector3 Position
        {
            get { return base.Position; }
            set { base.Position = value; Dlg.Position = Position2D; }
        }

        public override void Init()
        {
            base.Init();
            Dlg.Init();
        }

        public override void Reset()
        {
            base.Reset();
            if (!Text.IsEmpty)
                Dlg.Play(Text.GetString(), 0f);
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            Dlg.Position = Position2D;
            Dlg.Tick(deltaTime);
        }

        public override void Render()
        {
            if (!Visible)
                return;
            base.Render();
            Dlg.Render();
        }

        /// <summary>The box's width and the height of the lines laid out in it (the box's own before any text).</summary>
        public override Rectangle GetSelectionZone()
        {
            int lines = System.Math.Min(Dlg.LineCount, Dlg.LinesPerBox);
            return new Rectangle((int)Position2D.X, (int)Position2D.Y, (int)BoxSize.X, lines > 0 ? lines * (int)LineOffset.Y : (int)BoxSize.Y);
        }
    }
}
