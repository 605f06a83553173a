/*
 * Init gives the animator its set path, inits it and subscribes to its string and custom message
 * events, which are passed on with this object and the sending animator; Uninit clears the
 * animator's handlers and uninits it before the base. Reset restores pause, blink, offset and
 * facing, then resets the animator and places it. Each tick advances the animator unless paused
 * and always moves it to Position plus AnimationOffset. Render skips drawing while blinking, and
 * the box counts stay zero until the animator is ready.
 */
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using CalteRia.Graphics.Animations;

namespace CalteRia.GameObject
{
    /// <summary>
    /// A game object drawn by an Animator2d: the animation follows the object, its messages go to
    /// the AnimationMessageSystem, and its attack and vulnerability boxes are the object's.
    /// </summary>
    [SyrirenSerializable]
    public class AnimatedGameObject : GameObject2d, IAnimatedGameObject
    {
        [Browsable(false)]
        public Animator2d Animator { get; private set; } = new Animator2d();

        /// <summary>
        /// Read only in Init, so a change takes effect at the next Init.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Template), AnimationPath]
        public string AnimationSet { get; set; } = "";

        /// <summary>
        /// Read on each Reset: true leaves the object unflipped, false flips it.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public bool FaceRightOnStart { get; set; } = true;

        /// <summary>
        /// Added to Position wherever the animator is placed and where the animation's spawned
        /// children appear; Reset sets it back to zero.
        /// </summary>
        [Browsable(false)]
        public Vector3 AnimationOffset { get; set; }

        [Browsable(false)]
        public bool VerticalFlipped { get; set; }

        /// <summary>
        /// Only stops the animator's Tick; the animator is still moved and drawn.
        /// </summary>
        [Browsable(false)]
        public bool Paused { get; set; }

        /// <summary>Set while a blink hides the object: it is then not drawn.</summary>
        [Browsable(false)]
        public bool InvisibleFromBlinking { get; set; }

        /// <summary>Whether the object's state is sent to the other players.</summary>
        [Browsable(false)]
        public virtual bool CanReplicate => IsNetworkObject;

        public override bool HorizontalFlipped
        {
            get { return base.HorizontalFlipped; }
            // Setting it also flips the animator, so the drawing always faces the way the object
            // does.
            set { base.HorizontalFlipped = value; Animator.HorizontalFlipped = value; }
        }

        public override void Init()
        {
            base.Init();
            // The set is loaded first, so that the animator's Init inits its data (the name index).
            Animator.AnimationSetPath = AnimationSet;
            Animator.Init();
            Animator.AnimationStringMessageTriggered += OnAnimationStringMessage;
            Animator.AnimationCustomMessageTriggered += OnAnimationCustomMessage;
        }

        public override void Uninit()
        {
            // The reverse of Init's order: the animator's handlers go first, then the animator,
            // then the base.
            Animator.ClearAnimMessageHandler();
            Animator.Uninit();
            base.Uninit();
        }

        public override void Reset()
        {
            base.Reset();
            Paused = false;
            InvisibleFromBlinking = false;
            AnimationOffset = Vector3.Zero;
            // Goes through the override above, so the animator gets the facing too.
            HorizontalFlipped = !FaceRightOnStart;
            Animator.Reset();
            // Places the animator at once, so a Render before the first Tick draws it at the reset
            // position.
            Animator.SetPosition(Position + AnimationOffset);
        }

        private void OnAnimationStringMessage(object sender, AnimationStringMessageEventArgs e)
        {
            // The handlers are subscribed only to Animator in Init, so the sender can be cast;
            // nothing happens without a message system.
            AnimationMessageSystem.Singleton?.HandleStringMessage(this, (Animator2d)sender, e.Message);
        }

        private void OnAnimationCustomMessage(object sender, AnimationCustomMessageEventArgs e)
        {
            AnimationMessageSystem.Singleton?.HandleCustomMessage(this, (Animator2d)sender, e.Message);
        }

        public void PlayAnimation(string name, bool keepFrame = false, float speed = 1f)
        {
            // The object's Name is passed along with the animation name.
            Animator.Play(name, keepFrame, speed, Name);
        }

        public void StopAnimation()
        {
            Animator.Stop();
        }

        public virtual Vector3 GetAnimatorSpawnMessagePosition(Animator2d childAnimator)
        {
            // Every child spawned by the animation starts at the point the animator is drawn at;
            // overrides can place it elsewhere.
            return Position + AnimationOffset;
        }

        public virtual int GetAnimatorSpawnMessageLinkType(Animator2d childAnimator)
        {
            return 0;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            if (!Paused)
                Animator.Tick(deltaTime);
            // Runs even while paused, so the drawing keeps up with a moving object.
            Animator.SetPosition(Position + AnimationOffset);
        }

        public override void Render()
        {
            base.Render();
            if (!InvisibleFromBlinking)
            {
                // The vertical flip is copied only when drawing, unlike the horizontal one, which
                // the setter passes at once.
                Animator.VerticalFlipped = VerticalFlipped;
                Animator.Render(GetRenderPriority());
            }
        }

        public override Rectangle GetSelectionZone()
        {
            // Before the animator is ready, the base 16-pixel square around the screen position is
            // used.
            return Animator.Ready ? Animator.GetCurrentFrameRect() : base.GetSelectionZone();
        }

        public override Rectangle GetVisibilityZone()
        {
            return Animator.Ready ? Animator.GetCurrentFrameRect() : Rectangle.Empty;
        }

        /// <summary>
        /// The counts are zero until the animator is ready, so a loop up to them never reaches the
        /// box getters, which pass straight to the animator.
        /// </summary>
        public override int GetAttackBoxCount() => Animator.Ready ? Animator.GetAttackBoxCount() : 0;
        public override Rectangle GetAttackBox(int index, bool global = true) => Animator.GetAttackBox(index, global);
        public override int GetVulnerabilityBoxCount() => Animator.Ready ? Animator.GetVulnerabilityBoxCount() : 0;
        public override Rectangle GetVulnerabilityBox(int index, bool global = true) => Animator.GetVulnerabilityBox(index, global);
    }
}
