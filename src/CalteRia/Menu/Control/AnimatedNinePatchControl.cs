/*
 * Groups nine Animator2d instances, one for each cell of a three-by-three grid (top, middle and
 * bottom rows by left, center and right columns), into one menu control and keeps them in step
 * with the control's lifecycle. Setting AnimationSetPath pushes the same path into every cell
 * animator. Init, Reset and Tick each call the base class first and then forward to the nine
 * animators in row order. Size is read as an offset and extent relative to Position, which is how
 * GetSelectionZone builds the selectable area.
 */
using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;

using System.ComponentModel;

namespace CalteRia.Menu.Control
{
    /// <summary>
    /// Each grid cell owns its own animator, so the cells can play different animations from one
    /// shared animation set.
    /// </summary>
    public class AnimatedNinePatchControl : MenuObject
    {
        /// <summary>
        /// These fields are public and created at construction, so they are not null unless
        /// replaced from outside; a replaced animator does not get the current set path until
        /// AnimationSetPath is assigned again.
        /// </summary>
        public Animator2d _animTopLeft = new Animator2d();
        public Animator2d _animTopCenter = new Animator2d();
        public Animator2d _animTopRight = new Animator2d();

        public Animator2d _animMiddleLeft = new Animator2d();
        public Animator2d _animMidCenter = new Animator2d();
        public Animator2d _animMidRight = new Animator2d();

        public Animator2d _animBottomLeft = new Animator2d();
        public Animator2d _animBottomCenter = new Animator2d();
        public Animator2d _animBottomRight = new Animator2d();

        /// <summary>
        /// Backing store for AnimationSetPath; starts empty, and the getter returns this cached
        /// value rather than reading it back from any animator.
        /// </summary>
        private string _animationSetPath = "";

        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Animation set path")]
        public string AnimationSetPath
        {
            get
            {
                return _animationSetPath;
            }

            set
            {
                // The path is stored and then copied into all nine animators, so they load from
                // the same set; it is forwarded as is, even when empty or unchanged.
                _animationSetPath = value;
                _animTopLeft.AnimationSetPath = value;
                _animTopCenter.AnimationSetPath = value;
                _animTopRight.AnimationSetPath = value;
                _animMiddleLeft.AnimationSetPath = value;
                _animMidCenter.AnimationSetPath = value;
                _animMidRight.AnimationSetPath = value;
                _animBottomLeft.AnimationSetPath = value;
                _animBottomCenter.AnimationSetPath = value;
                _animBottomRight.AnimationSetPath = value;
            }
        }

        /// <summary>
        /// Each per-cell AnimationID starts as a fresh instance, so reading it does not yield null
        /// unless null is assigned.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("")]
        public AnimationID AnimTopLeft { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("")]
        public AnimationID AnimTopCenter { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("")]
        public AnimationID AnimTopRight { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("")]
        public AnimationID AnimMiddleLeft { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("")]
        public AnimationID AnimMidCenter { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("")]
        public AnimationID AnimMidRight { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("")]
        public AnimationID AnimBottomLeft { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("")]
        public AnimationID AnimBottomCenter { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("")]
        public AnimationID AnimBottomRight { get; set; } = new AnimationID();

        /// <summary>
        /// Margins are unsigned, so values below zero cannot be stored.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Patch margin left")]
        public uint MarginLeft { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Patch margin right")]
        public uint MarginRight { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Patch margin top")]
        public uint MarginTop { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Patch margin bottom")]
        public uint MarginBottom { get; set; }

        /// <summary>
        /// X and Y act as an offset from Position, and Width and Height as the extent; see
        /// GetSelectionZone.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Size of the box")]
        public Rectangle Size { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Stretch middle of tile")]
        public bool StretchMiddle { get; set; } = true;

        /// <summary>
        /// Unlike the other properties it carries no editor attributes, and Reset puts it back to
        /// White.
        /// </summary>
        public Color TintColor { get; set; } = Color.White;

        public override void Init()
        {
            base.Init();
            _animTopLeft.Init();
            _animTopCenter.Init();
            _animTopRight.Init();

            _animMiddleLeft.Init();
            _animMidCenter.Init();
            _animMidRight.Init();

            _animBottomLeft.Init();
            _animBottomCenter.Init();
            _animBottomRight.Init();
        }

        /// <summary>
        /// TintColor is restored after base.Reset and the animator resets, so it ends as White
        /// whatever the earlier calls did.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _animTopLeft.Reset();
            _animTopCenter.Reset();
            _animTopRight.Reset();

            _animMiddleLeft.Reset();
            _animMidCenter.Reset();
            _animMidRight.Reset();

            _animBottomLeft.Reset();
            _animBottomCenter.Reset();
            _animBottomRight.Reset();

            TintColor = Color.White;
        }

        /// <summary>
        /// Every cell receives the same deltaTime in the same call, so all nine animations advance
        /// by equal amounts each frame.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // Begin ticking
            _animTopLeft.Tick(deltaTime);
            _animTopCenter.Tick(deltaTime);
            _animTopRight.Tick(deltaTime);

            _animMiddleLeft.Tick(deltaTime);
            _animMidCenter.Tick(deltaTime);
            _animMidRight.Tick(deltaTime);

            _animBottomLeft.Tick(deltaTime);
            _animBottomCenter.Tick(deltaTime);
            _animBottomRight.Tick(deltaTime);
        }

        /// <summary>
        /// The drawing inside the Visible check is skipped while hidden, but base.Render is called
        /// in both cases.
        /// </summary>
        public override void Render()
        {
            if (Visible)
            {
                Renderer renderer = Renderer.Singleton;
                float renderPriority = GetRenderPriority();

                renderer.DrawText(0, Position2D, "WIP. DO NOT USE YET.", Color.White, Color.Black);
            }

            // Base
            base.Render();
        }

        /// <summary>
        /// Shifts Size by the control position, truncating Position to int: Position (100.7, 50)
        /// with Size (4, 6, 80, 20) gives Rectangle(104, 56, 80, 20); Width and Height pass through
        /// unchanged.
        /// </summary>
        public override Rectangle GetSelectionZone()
        {
            return new Rectangle((int)Position.X + Size.X, (int)Position.Y + Size.Y, Size.Width, Size.Height);
        }
    }
}
