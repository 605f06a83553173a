/*
 * Applies knockback to an owner actor from an impulse and a hit normal, and can bounce that
 * knockback back onto the attacker. InitializePushback stores the direction and impulse.
 * ApplyPushback then changes the owner's speed, overrides its deceleration for a short time and,
 * when the instigator is an IPushback that allows mirroring, arms a mirror check. Tick clears the
 * deceleration override once its timer expires. On the second tick after the push, Tick tests for
 * a collision against the push direction and, if there is one, pushes the instigator the other
 * way. Setup must come first, because every step reads the owner's body.
 */
using Microsoft.Xna.Framework;
using CalteRia.Damage;
using CalteRia.Data;
using System;

namespace CalteRia.Combat
{
    public class Pushback : IPushback
    {
        /// <summary>
        /// Pushback default impulse propagation. Because sometimes it's fun.
        /// </summary>
        protected const float MIRRORED_PUSHBACK_IMPULSE_FACTOR = 1.0f;
        
        /// <summary>
        /// True if the pushback was mirrored onto this object.
        /// </summary>
        public bool WasPushbackMirrored => _isMirrored;

        /// <summary>
        /// Duration in seconds of override deceleration destined to make the pushback more reactive, by reducing the effect of inertia.
        /// </summary>
        protected const float PUSHBACK_OVERRIDE_DECEL_DURATION = 0.15f;

        public bool CanBePushedBack { get; set; }

        public bool CanPushbackBeMirrored { get; set; }

        protected Actor2d _owner;

        /// <summary>
        /// Pushback normal. Vector3.Zero means no pushback is pending, and ApplyPushback then
        /// returns early.
        /// </summary>
        protected Vector3 _dir = Vector3.Zero;
        /// <summary>
        /// Owner speed captured right after the push. It is later handed to the instigator as the
        /// speed to mirror.
        /// </summary>
        protected Vector3 _initialSpeed = Vector3.Zero;
        protected Impulse _impulse;
        protected IPushback _instigator;
        protected Vector3 _lastPosition = Vector3.Zero;
        protected bool _isMirrored;
        protected bool _checkForMirror;
        protected bool _waitFrameForMirror;
        /// <summary>
        /// Counts down after a push or a mirror. The deceleration override is cleared on the tick
        /// it crosses zero.
        /// </summary>
        protected float _decelOverrideTimer;
        /// <summary>
        /// Scales only the impulse speed in ApplyPushback.
        /// </summary>
        protected float _speedFactor = 1f;

        public Pushback()
        {
            CanBePushedBack = true;
            CanPushbackBeMirrored = true;
        }

        public void Setup(Actor2d owner, float speedFactor = 1f)
        {
            _owner = owner;
            _speedFactor = speedFactor;
        }

        public void Reset()
        {
            _dir = Vector3.Zero;
            _initialSpeed = Vector3.Zero;
            _impulse = default(Impulse);
            _instigator = null;
            _lastPosition = Vector3.Zero;
            _isMirrored = false;
            _checkForMirror = false;
            _waitFrameForMirror = false;
            _decelOverrideTimer = 0f;
        }        

        /// <summary>
        /// The impulse comes from the attack's damage info and the direction from the hit normal.
        /// </summary>
        public virtual void InitializePushback(AttackResult result)
        {
            InitializePushback(result.DamageInfo.PushbackImpulse, result.Normal);
        }

        public virtual void InitializePushback(Impulse impulse, Vector3 normal)
        {
            _dir = normal;
            _impulse = impulse;

            // Re-initializing cancels any mirror check still pending from an earlier push.
            _checkForMirror = false;
            _waitFrameForMirror = false;
        }

        public void ApplyPushback(GameObject2d instigator)
        {
            // Not pushback direction, no need.
            if (!CanBePushedBack || _dir == Vector3.Zero)
            {
                return;
            }

            var speed = _owner.BodyComponent.Displacement.Speed;
            var newSpeed = _dir * _impulse.Speed * _speedFactor;
            //*** CLAMPING
            // We used clamping to prevent the pushback to override the speed.
            // Unexpected/Unwanted behavior is some crazy accumulated speed going on.
            var clampedSpeed = Vector3.Clamp(
                speed + newSpeed,
                Vector3.Min(speed, newSpeed),
                Vector3.Max(speed, newSpeed));

            // On each axis the sum is held between the two speeds. A current speed of 3 and a push
            // of 5 give 5, not 8. A current speed of -2 and a push of 5 give 3.
            _owner.BodyComponent.Displacement.Speed = clampedSpeed;
            // The impulse deceleration is applied equally on all three axes until Tick removes it.
            _owner.BodyComponent.Displacement.OverrideDeceleration = _impulse.Deceleration * Vector3.One;

            _decelOverrideTimer = PUSHBACK_OVERRIDE_DECEL_DURATION;

            // Instigator not null.
            // Check for Mirror
            _instigator = null;
            if (instigator != null)
            {
                _initialSpeed = _owner.BodyComponent.Displacement.Speed;
                // An instigator that is not an IPushback leaves _instigator null, so no mirror
                // check runs.
                _instigator = instigator is IPushback ? instigator as IPushback : null;
                _lastPosition = _owner.Position;
                _checkForMirror = _instigator != null && _instigator.CanPushbackBeMirrored;
                // Makes the next Tick return before testing collisions, so the test runs on the
                // second Tick after the push.
                _waitFrameForMirror = true;
            }
        }
        
        public void Tick(float deltaTime)
        {
            // Keeping the old value detects the crossing into zero, so the override is cleared on
            // that single tick only, even though the timer keeps falling afterward.
            var oldDecelOverrideTime = _decelOverrideTimer;
            _decelOverrideTimer -= deltaTime;
            if (oldDecelOverrideTime > 0f && _decelOverrideTimer <= 0f)
            {
                // Reset cancel override.
                _owner.BodyComponent.Displacement.OverrideDeceleration = null;
            }

            if (_checkForMirror && _instigator != null && CanBePushedBack)
            {
                if (_waitFrameForMirror)
                {
                    _waitFrameForMirror = false;
                    return;
                }

                // Fires when the push direction and a collision have different signs. This is
                // tested on X or Y against the playfield, on X against the camera, and on Z
                // against the playfield in a 3D scene. For example, _dir.X 1 with
                // PlayfieldCollision.X -1 fires.
                if ((_dir.X != 0f && _owner.BodyComponent.PlayfieldCollision.X != 0f && Math.Sign(_dir.X) != Math.Sign(_owner.BodyComponent.PlayfieldCollision.X))
                    || (_dir.Y != 0f && _owner.BodyComponent.PlayfieldCollision.Y != 0f && Math.Sign(_dir.Y) != Math.Sign(_owner.BodyComponent.PlayfieldCollision.Y))
                    || (_dir.X != 0f && _owner.BodyComponent.CameraCollision.X != 0f && Math.Sign(_dir.X) != Math.Sign(_owner.BodyComponent.CameraCollision.X))
                    || (_owner.Scene != null && _owner.Scene.Is3D && _dir.Z != 0f && _owner.BodyComponent.PlayfieldCollision.Z != 0f && Math.Sign(_dir.Z) != Math.Sign(_owner.BodyComponent.PlayfieldCollision.Z)))
                {
                    // Only the owner's X speed is zeroed. Y and Z are kept, and its deceleration
                    // override is dropped.
                    _owner.BodyComponent.Displacement.Speed = new Vector3(0f, _owner.BodyComponent.Displacement.Speed.Y, _owner.BodyComponent.Displacement.Speed.Z);
                    _owner.BodyComponent.Displacement.OverrideDeceleration = null;

                    // The instigator first receives the same impulse with the direction reversed,
                    // so its ApplyMirroredPushback uses this impulse's deceleration.
                    _instigator.InitializePushback(_impulse, -_dir);
                    _instigator.ApplyMirroredPushback(_initialSpeed);
                }
                // The check runs once per push, whether or not it fired.
                _checkForMirror = false;
            }
        }

        // This is called on the instigator of the pushback.
        public void ApplyMirroredPushback(Vector3 initialSpeed)
        {
            _isMirrored = true;
            // Only X is replaced, with the captured X speed negated and scaled by a factor of 1:
            // an initial X of 4 gives -4.
            _owner.BodyComponent.Displacement.Speed = new Vector3(-initialSpeed.X * MIRRORED_PUSHBACK_IMPULSE_FACTOR, _owner.BodyComponent.Displacement.Speed.Y, _owner.BodyComponent.Displacement.Speed.Z);
            _owner.BodyComponent.Displacement.OverrideDeceleration = _impulse.Deceleration * Vector3.One;
            _decelOverrideTimer = PUSHBACK_OVERRIDE_DECEL_DURATION;
        }

        public void ResetMirroredPushback()
        {
            // The timer is not reset, so Tick may still clear the override again when the timer
            // crosses zero.
            _isMirrored = false;
            _owner.BodyComponent.Displacement.OverrideDeceleration = null;
        }
    }
}
