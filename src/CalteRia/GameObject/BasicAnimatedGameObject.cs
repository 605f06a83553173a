/*
 * Owns a private animator that sends no animation messages and plays it as scenery. Init loads the
 * set, Reset applies the placed animation, start frame, flips and rotation, Tick advances it, and
 * Render places it at the screen position before drawing it.
 */
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using CalteRia.Graphics.Animations;
using CalteRia.Helper;

namespace CalteRia.GameObject
{
    /// <summary>Scenery that plays one animation of a set, from a set or random frame, flipped and turned as placed.</summary>
    [SyrirenSerializable]
    public class BasicAnimatedGameObject : GameObject2d
    {
        private readonly Animator2d _animator = new Animator2d();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All), AnimationPath]
        public string AnimationSet { get; set; } = "";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public int CurrentAnimation { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public int InitialFrame { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public bool UseRandomFrame { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public bool HorizontalFlip { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public bool VerticalFlip { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        public float Rotation { get; set; }

        public override void Init()
        {
            base.Init();
            // Nothing here handles animation messages, so they are switched off.
            _animator.EnableAnimationMessages = false;
            // The set is loaded first, so that the animator's Init inits its data (the name index).
            _animator.AnimationSetPath = AnimationSet;
            _animator.Init();
        }

        public override void Reset()
        {
            base.Reset();
            _animator.Reset();
            // When the animator is not ready, it keeps its Reset state and none of the placed
            // values below are applied.
            if (!_animator.Ready)
                return;
            _animator.CurrentAnimationID = CurrentAnimation;
            int frames = _animator.CurrentAnimationFrameCount;
            // A zero-frame animation keeps the animator's frame. The modulo keeps a random draw
            // below frames; a set frame is clamped, so InitialFrame 9 of 6 frames gives frame 5
            // and -2 gives 0.
            if (frames > 0)
                _animator.CurrentFrameID = UseRandomFrame ? (int)SyrirenMath.GetRandom(0, frames) % frames : MathHelper.Clamp(InitialFrame, 0, frames - 1);
            _animator.HorizontalFlipped = HorizontalFlip;
            _animator.VerticalFlipped = VerticalFlip;
            _animator.Rotation = Rotation;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            // Advanced every tick; this object has no pause.
            _animator.Tick(deltaTime);
        }

        public override void Render()
        {
            base.Render();
            // Placed only here, at Position2D with the height already taken off, so the drawing
            // follows moves made since the last frame.
            _animator.SetPosition(Position2D);
            _animator.Render(GetRenderPriority());
        }
    }
}
