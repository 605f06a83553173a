/*
 * Two menu controls that cover an area of the screen. AnimatedObjectControl wraps an Animator2d:
 * Init gives it the animation set path and inits it, and Reset re-applies the start animation,
 * colour, scale and flip. Tick advances it, and Render places it at the control's position before
 * drawing it. ColoredBoxControl fills a rectangle offset from its position, using OverrideColor in
 * place of Color whenever one is set. Both pass Init, Reset, Tick and Render through to
 * MenuObject, and each reports its drawn area as its selection zone.
 */
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using CalteRia.Graphics.Animations;

namespace CalteRia.Menu.Control
{
    /// <summary>A menu control that plays an animation.</summary>
    [SyrirenSerializable]
    public class AnimatedObjectControl : MenuObject
    {
        /// <summary>
        /// Browsable(false) keeps the animator out of the property grid; only the start values
        /// below are edited.
        /// </summary>
        [Browsable(false)]
        public Animator2d Animator { get; } = new Animator2d();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All), Attributes.AnimationPath]
        public string AnimationPath { get; set; } = "";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public int StartAnimation { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All), Category(CATEGORY_COLOR)]
        public Color StartAnimColor { get; set; } = Color.White;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public float Scale { get; set; } = 1f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public bool StartHorizontalFlipped { get; set; }

        public override void Init()
        {
            base.Init();
            // The set is loaded first, so that the animator's Init inits its data.
            Animator.AnimationSetPath = AnimationPath;
            Animator.Init();
        }

        public override void Reset()
        {
            base.Reset();
            // The animator is reset first, so the start values set after it are what remain once
            // the reset is done.
            Animator.Reset();
            // The start animation is applied only when the set is loaded and the index lies in [0,
            // AnimationCount). With 3 animations, a StartAnimation of 3 or -1 leaves whatever
            // animation the reset selected.
            if (Animator.Ready && StartAnimation >= 0 && StartAnimation < Animator.AnimationCount)
                Animator.CurrentAnimationID = StartAnimation;
            Animator.AnimColor = StartAnimColor;
            Animator.Scale = Scale;
            Animator.HorizontalFlipped = StartHorizontalFlipped;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            Animator.Tick(deltaTime);
        }

        public override void Render()
        {
            if (!Visible)
                return;
            // The position is pushed to the animator at draw time, so a control moved since its
            // last tick is drawn where it is now.
            Animator.SetPosition(Position2D);
            Animator.Render(GetRenderPriority());
            base.Render();
        }

        public override Rectangle GetSelectionZone()
        {
            // Until the animation set is ready there is no frame to measure, so the base zone is
            // used.
            return Animator.Ready ? Animator.GetCurrentFrameRect() : base.GetSelectionZone();
        }
    }

    /// <summary>A menu control that fills a rectangle with a colour.</summary>
    [SyrirenSerializable]
    public class ColoredBoxControl : MenuObject
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All), Category(CATEGORY_COLOR)]
        public Color Color { get; set; } = Color.Black;

        /// <summary>The box, from the control's position.</summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All), Category(CATEGORY_DISPLAY)]
        public Rectangle Dimensions { get; set; } = new Rectangle(0, 0, 32, 32);

        /// <summary>Drawn instead of Color when set (a fade).</summary>
        [Browsable(false)]
        public Color? OverrideColor { get; set; }

        public override void Render()
        {
            if (!Visible)
                return;
            // A null OverrideColor falls back to Color.
            Graphics.Renderer.Singleton.DrawBox(GetSelectionZone(), OverrideColor ?? Color, GetRenderPriority());
            base.Render();
        }

        public override Rectangle GetSelectionZone()
        {
            // Dimensions is relative to the control's position, which is truncated to whole
            // pixels. For example, position (100.7, 50) with Dimensions (-16, -16, 32, 32) gives
            // the box (84, 34, 32, 32).
            return new Rectangle((int)Position2D.X + Dimensions.X, (int)Position2D.Y + Dimensions.Y, Dimensions.Width, Dimensions.Height);
        }
    }
}
