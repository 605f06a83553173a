using System.Linq;
using System.ComponentModel;
using CalteRia.Graphics;
using Microsoft.Xna.Framework;
using CalteRia.Graphics.Animations;
using CalteRia.Context;
using CalteRia.Attributes;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Helper;

namespace CalteRia.Menu.Control
{
    /// <summary>
    /// Control with a selectable string appearance that contains arrows that point
    /// to the left or up and to the right or down, depending on the IsHorizontal
    /// boolean. Similiar to <see cref="SelectionTextControl"/>.
    /// </summary>
    public class SelectionTextArrowsControl : MenuTextControl
    {
        /// <summary>
        /// Orientation for the arrows position. When true, the arrows are placed
        /// to the left and to the right of the text.
        /// </summary>
        [System.ComponentModel.Category("Instance")]
        [System.ComponentModel.Description("Orientation for the arrows position")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public bool IsHorizontal { get; set; } = true;


        string _arrowsAnimPath;

        /// <summary>
        /// Gets and sets animation set file's path.
        /// </summary>
        [System.ComponentModel.Category("Instance")]
        [System.ComponentModel.Description("Background animation path")]
        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public string ArrowsAnimPath
        {
            // In editor mode, assigning the path re-inits both animators and rebinds the animation
            // IDs so a changed path shows at once; at runtime the path is only stored and takes
            // effect on the next Init.
            get { return _arrowsAnimPath; }
            set
            {
                _arrowsAnimPath = value;
                if (ContextManager.Singleton.EditorMode)
                {
                    _arrowLeftUp.AnimationSetPath = _arrowsAnimPath;
                    _arrowRightDown.AnimationSetPath = _arrowsAnimPath;

                    _arrowLeftUp.Init();
                    _arrowRightDown.Init();

                    ArrowLeftUpAnim.Source = _arrowLeftUp;
                    ArrowRightDownAnim.Source = _arrowRightDown;
                }
            }
        }

        /// <summary>
        /// Animator object for the left or top arrow.
        /// </summary>
        private Animator2d _arrowLeftUp = new Animator2d();

        /// <summary>
        /// Animation ID for the left or up arrow, depending on <seealso cref="IsHorizontal"/>.
        /// </summary>
        [System.ComponentModel.Category("Instance")]
        [System.ComponentModel.Description("Animation ID for the left or up arrow, depending on IsHorizontal.")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public AnimationID ArrowLeftUpAnim { get; set; } =
            new AnimationID();

        /// <summary>
        /// Animator object for the right or down arrow.
        /// </summary>
        private Animator2d _arrowRightDown = new Animator2d();

        /// <summary>
        /// Animation ID for the right or down arrow, depending on <seealso cref="IsHorizontal"/>.
        /// </summary>
        [System.ComponentModel.Category("Instance")]
        [System.ComponentModel.Description("Animation ID for the right or down arrow, depending on IsHorizontal.")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public AnimationID ArrowRightDownAnim { get; set; } =
            new AnimationID();

        /// <summary>
        /// Position offset to the left or top arrow. Positive values offset
        /// to the right and/or down, depending on IsHorizontal. Negative values
        /// offset to the left and/or up.
        /// </summary>
        [System.ComponentModel.Category("Instance")]
        [System.ComponentModel.Description("Position offset to the left or top of the text, depending on IsHorizontal.")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public Vector2 ArrowLeftUpOffset { get; set; } = Vector2.Zero;

        /// <summary>
        /// Position offset to the right or bottom arrow. Positive values offset
        /// to the right and/or down, depending on IsHorizontal. Negative values
        /// offset to the left and/or up.
        /// </summary>
        [System.ComponentModel.Category("Instance")]
        [System.ComponentModel.Description("Position offset to the right or bottom of the text, depending on IsHorizontal.")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        public Vector2 ArrowRightDownOffset { get; set; } = Vector2.Zero;

        public SelectionTextArrowsControl() :
            base()
        {
        }

        public override void Init()
        {
            base.Init();
            // The animators must be inited from the path before the IDs take them as Source, so
            // the IDs resolve against the loaded animation set.
            _arrowLeftUp.AnimationSetPath = _arrowsAnimPath;
            _arrowRightDown.AnimationSetPath = _arrowsAnimPath;

            _arrowLeftUp.Init();
            _arrowRightDown.Init();

            ArrowLeftUpAnim.Source = _arrowLeftUp;
            ArrowRightDownAnim.Source = _arrowRightDown;
        }

        public override void Reset()
        {
            base.Reset();
            // An empty AnimationID leaves the animator on its current animation instead of
            // clearing it; Reset then restarts whichever animation is set.
            if (!ArrowLeftUpAnim.IsEmpty)
            {
                _arrowLeftUp.CurrentAnimationName = ArrowLeftUpAnim.ID;
            }
            if (!ArrowRightDownAnim.IsEmpty)
            {
                _arrowRightDown.CurrentAnimationName = ArrowRightDownAnim.ID;
            }
            _arrowLeftUp.Reset();
            _arrowRightDown.Reset();
        }

        public override void Uninit()
        {
            base.Uninit();
            _arrowLeftUp.Uninit();
            _arrowRightDown.Uninit();
        }

        public override void Tick(float deltaTime)
        {
            // Both arrows advance with the same delta as the text so their animations stay in step
            // with the control.
            base.Tick(deltaTime);
            _arrowLeftUp.Tick(deltaTime);
            _arrowRightDown.Tick(deltaTime);
        }

        public override Rectangle GetSelectionZone()
        {
            // The selection zone grows to cover both arrow frames as well as the text, so pointing
            // at an arrow also hits the control.
            return Rectangle.Union(
                Rectangle.Union(base.GetSelectionZone(),
                _arrowLeftUp.GetCurrentFrameRect(true)),
                _arrowRightDown.GetCurrentFrameRect(true));
        }

        public override void Render()
        {
            base.Render();
            Vector2 size = GetSize();
            // When IsHorizontal is false the arrows are not repositioned here and keep whatever
            // position they last had.
            if (IsHorizontal)
            {
                // The left arrow is placed half the text size up and to the left of Position2D,
                // rounded up; for a size of 41x20 that is (-21,-10) before ArrowLeftUpOffset is
                // added.
                _arrowLeftUp.SetPosition(Position2D - SyrirenMath.GetCeiling((size / 2.0f))
                    + ArrowLeftUpOffset);

                // InvertX flips the width sign, so the right arrow sits half the width to the
                // right and half the height up; for 41x20 that is (+20.5 rounded, -10) before
                // ArrowRightDownOffset.
                _arrowRightDown.SetPosition(Position2D - SyrirenMath.GetCeiling(SyrirenMath.InvertX(size) / 2.0f)
                    + ArrowRightDownOffset);
            }
            _arrowLeftUp.Render();
            _arrowRightDown.Render();
        }

        public override void RenderEditor()
        {
            base.RenderEditor();
            // Only switches animation when the chosen ID differs from the playing one, so the
            // editor preview is not restarted on every frame.
            if (!ArrowLeftUpAnim.IsEmpty &&
                _arrowLeftUp.CurrentAnimationName != ArrowLeftUpAnim.ID)
            {
                _arrowLeftUp.CurrentAnimationID = ArrowLeftUpAnim.GetAnimID();
            }
            if (!ArrowRightDownAnim.IsEmpty &&
                _arrowRightDown.CurrentAnimationName != ArrowRightDownAnim.ID)
            {
                _arrowRightDown.CurrentAnimationID = ArrowRightDownAnim.GetAnimID();
            }
        }
    }
}
