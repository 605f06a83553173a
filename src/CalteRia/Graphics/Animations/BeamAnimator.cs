/*
 * Groups three Animator2d instances for the start, repeated middle and end pieces of a beam.
 * Lifecycle calls, the animation path, colour, replay and ticking are forwarded to all three in
 * start, middle, end order. Positions, spacing, axis, priority and rotation flags are only stored
 * here, to be read by whatever code draws the beam.
 */
namespace CalteRia.Graphics.Animations
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using CalteRia.Helper;
    using CalteRia.Scene;

    /// <summary>
    /// A beam is the set of animation frames drawn between two endpoints in the level
    /// The start animation then the body animation is repeated until we reached the end point to do the end animation
    /// </summary>
    public class BeamAnimator
    {
        /// <summary>
        /// Created along with the beam and never replaced; the read-only properties below expose
        /// these same instances.
        /// </summary>
        private Animator2d _startAnimator = new Animator2d();
        private Animator2d _midAnimator = new Animator2d();
        private Animator2d _endAnimator = new Animator2d();

        #region Properties

        public Animator2d StartAnimator => _startAnimator;
        public Animator2d MidAnimator => _midAnimator;
        public Animator2d EndAnimator => _endAnimator;
        public bool Visible { get; set; }
        public Vector2 StartPosition { get; set; }
        public Vector2 EndPosition { get ; set; }
        public float StartSpacing { get ; set; }
        public float MidSpacing { get ; set; }
        public float EndSpacing { get ; set; }

        public Axis RepeatedAxis { get; set; }
        public float Priority { get; set; }
        public bool ClipFromStart { get; set; }
        public bool SwapEnds { get; set; }
        public bool NoRotation { get; set; }
        public bool NoStartRotation { get; set; }
        public bool NoMiddleRotation { get; set; }
        public bool NoEndRotation { get; set; }
        #endregion // Properties

        public enum Axis
        {
            X,
            Y
        }

        public void Init()
        {
            // Initialises each piece's animator; Uninit undoes this for all three.
            _startAnimator.Init();
            _midAnimator.Init();
            _endAnimator.Init();
        }

        public void Uninit()
        {
            _startAnimator.Uninit();
            _midAnimator.Uninit();
            _endAnimator.Uninit();
        }

        public void Reset()
        {
            _startAnimator.Reset();
            _midAnimator.Reset();
            _endAnimator.Reset();

            // The pieces start hidden while the beam itself is marked visible, so each piece stays
            // hidden until other code shows it.
            _startAnimator.Visible = false;
            _midAnimator.Visible = false;
            _endAnimator.Visible = false;

            Visible = true;
            StartPosition = EndPosition = Vector2.Zero;
            // StartSpacing, EndSpacing, SwapEnds and the rotation flags are not reset here and
            // keep their previous values.
            MidSpacing = 0.0f;
            RepeatedAxis = Axis.X;
            Priority = 0.0f;
            ClipFromStart = false;
        }

        public void SetAnimationPaths(string path)
        {
            // All three pieces read from the same animation set path.
            _startAnimator.AnimationSetPath = path;
            _midAnimator.AnimationSetPath = path;
            _endAnimator.AnimationSetPath = path;
        }

        public void Replay()
        {
            StartAnimator.Replay(false);
            MidAnimator.Replay(false);
            EndAnimator.Replay(false);
        }

        public void SetAnimColor(Color color)
        {
            _startAnimator.AnimColor = color;
            _midAnimator.AnimColor = color;
            _endAnimator.AnimColor = color;
        }

        public void Tick(float deltaTime)
        {
            // All three advance by the same deltaTime on every tick.
            _startAnimator.Tick(deltaTime);
            _midAnimator.Tick(deltaTime);
            _endAnimator.Tick(deltaTime);
        }        
    }
}
