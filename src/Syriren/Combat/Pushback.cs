using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Damage;
using CalteRia.Game.Data;
using System;

namespace Syriren.Combat
{
    public class Pushback : IPushback
    {
        /// <summary>
        /// At 1.0 the attacker gets the victim's full starting X speed back, reversed.
        /// </summary>
        protected const float MIRRORED_PUSHBACK_IMPULSE_FACTOR = 1.0f; // The Pushback-Clash calculation does not take in account the pushback force inversion.
        protected const float PUSHBACK_OVERRIDE_DECEL_DURATION = 0.15f; // we override the deceleration for a short time after adding the impulse to alleviate the stiff feeling

        protected Vector3 _dir = Vector3.Zero;
        protected Vector3 _initialSpeed = Vector3.Zero;
        protected Impulse _impulse = new Impulse();
        protected IPushback _instigator;
        protected Actor2d _owner;
        protected Vector3 _lastPosition = Vector3.Zero;
        protected bool _isMirrored;
        protected bool _checkForMirror;
        protected bool _waitFrameForMirror;

        protected float _decelOverrideTimer;

        protected float _speedFactor = 1f;

        public bool WasPushbackMirrored
        {
            get { return _isMirrored; }
        }

        public bool CanBePushedBack { get; set; }

        public bool CanPushbackBeMirrored { get; set; }

        public Pushback()
        {
            CanBePushedBack = true;
            CanPushbackBeMirrored = true;
        }

        public void Setup(Actor2d owner, float speedFactor = 1)
        {
            _owner = owner;
            _speedFactor = speedFactor;
        }

        public void Reset()
        {
            _dir = Vector3.Zero;
            _initialSpeed = Vector3.Zero;
            _impulse = new Impulse();
            _instigator = null;
            _lastPosition = Vector3.Zero;
            _isMirrored = false;
            _checkForMirror = false;
            _waitFrameForMirror = false;
            _decelOverrideTimer = 0f;
        }

        /// <summary>
        ///  Initializes the pushback with the knockback parameters of the AttackResult.
        /// </summary>
        /// <param name="result"></param>
        public virtual void InitializePushback(AttackResult result) {
            // The AttackResult's normal sets the direction, and its DamageInfo sets the impulse.
            InitializePushback(result.DamageInfo.PushbackImpulse, result.Normal);
        }

        /// <summary>
        /// Initializes the pushback. You must call <see cref="ApplyPushback"/> to move
        /// the character.
        /// </summary>
        /// <param name="impulse">Contains the speed (force) and decelerator of the impulse.</param>
        /// <param name="normal">The direction.</param>
        public virtual void InitializePushback(Impulse impulse, Vector3 normal)
        {           
            _dir = normal;
            _impulse = impulse;
            _checkForMirror = false;
            _waitFrameForMirror = false;
        }

        /// <summary>
        /// Applies the pushback to the character using the initialization values in
	///  <see cref="InitializePushback"/>. The instigator should not be null, otherwise
        /// there won't be any check for mirrored pushback.
        /// </summary>
        public void ApplyPushback(GameObject2d instigator)
        {
            // A zero direction means no pushback was set up, or Reset cleared it.
            if (!CanBePushedBack || _dir == Vector3.Zero)
                return;

            Vector3 owner = _owner.BodyComponent.Displacement.Speed;
            Vector3 pushback = _dir * _impulse.Speed * _speedFactor;

            // We do allow the resulting speed to go away from the pusback instead of limiting to null
            Vector3 resultingSpeed = Vector3.Clamp(owner + pushback, Vector3.Min(owner, pushback), Vector3.Max(owner, pushback));

            _owner.BodyComponent.Displacement.Speed = resultingSpeed;

            // The impulse deceleration replaces the body's normal deceleration until Tick clears
            // it when the timer runs out.
            _owner.BodyComponent.Displacement.OverrideDeceleration = _impulse.Deceleration * Vector3.One;
            _decelOverrideTimer = PUSHBACK_OVERRIDE_DECEL_DURATION;
            _instigator = null;

            if (instigator != null)
            {
                _initialSpeed = _owner.BodyComponent.Displacement.Speed;
                // Attackers that don't implement IPushback can't be bounced back, so no mirror
                // check is set up.
                _instigator = instigator is IPushback ? instigator as IPushback : null;
                _lastPosition = _owner.Position;
                _checkForMirror = _instigator != null && _instigator.CanPushbackBeMirrored;
                _waitFrameForMirror = true; // This test is not optimal, since a child owner can call InitializePushback 
                                           // More than once on the same frame. The IPushBack.ForceMirroredPushback might be more accurate.
            }
        }

        public void Tick(float deltaTime)
        {
            // The old value is kept so the override is cleared only on the tick the timer crosses
            // zero, not on every tick after.
            float timer = _decelOverrideTimer;
            _decelOverrideTimer -= deltaTime;

            if(timer > 0 && _decelOverrideTimer <= 0)
            {
                _owner.BodyComponent.Displacement.OverrideDeceleration = null;   
            }
			
            if(_checkForMirror && _instigator != null && CanBePushedBack) 
            {
                if (_waitFrameForMirror)
                {
                    _waitFrameForMirror = false;
                    return; // Take a frame so the collisions of the target with the source can be calculated (moving could sometime invalidate this).
                }

				// The victim is blocked when a wall or the camera edge pushes against the pushback
				// direction. Z counts only in 3D scenes, and the camera only on X.
				if ((_dir.X != 0 && _owner.BodyComponent.PlayfieldCollision.X != 0 && Math.Sign(_dir.X) != Math.Sign(_owner.BodyComponent.PlayfieldCollision.X)) ||
					(_dir.Y != 0 && _owner.BodyComponent.PlayfieldCollision.Y != 0 && Math.Sign(_dir.Y) != Math.Sign(_owner.BodyComponent.PlayfieldCollision.Y))||
					(_dir.X != 0 && _owner.BodyComponent.CameraCollision.X != 0 && Math.Sign(_dir.X) != Math.Sign(_owner.BodyComponent.CameraCollision.X)) ||
					(_owner.Scene != null && _owner.Scene.Is3D && _dir.Z != 0 && _owner.BodyComponent.PlayfieldCollision.Z != 0 && Math.Sign(_dir.Z) != Math.Sign(_owner.BodyComponent.PlayfieldCollision.Z))
				) // Is there a collision with the playfield or the camera frustrum that prevent the pushback
                {
                    // to show the mirroring effect, cancel the speed and call the mirror
                    _owner.BodyComponent.Displacement.Speed = new Vector3(0, _owner.BodyComponent.Displacement.Speed.Y, _owner.BodyComponent.Displacement.Speed.Z); // Stop in the direction of the collision.
                    // Clearing the override keeps the impulse deceleration from working on the
                    // stopped speed.
                    _owner.BodyComponent.Displacement.OverrideDeceleration = null;
                    // The attacker gets the same impulse in the opposite direction, so
                    // ApplyMirroredPushback can set the matching deceleration.
                    _instigator.InitializePushback(_impulse, -_dir); // Calculate a pushbackdirection for the target
                    _instigator.ApplyMirroredPushback(_initialSpeed);
                }
            
                // The check runs only once per ApplyPushback, whether or not it mirrored.
                _checkForMirror = false;
            }
        }

        public void ApplyMirroredPushback(Vector3 initialSpeed)
        {
            _isMirrored = true;

            // Only X is reversed, from the victim's speed as stored when the pushback was applied;
            // Y and Z keep the attacker's current motion.
            _owner.BodyComponent.Displacement.Speed = new Vector3(-initialSpeed.X * MIRRORED_PUSHBACK_IMPULSE_FACTOR, _owner.BodyComponent.Displacement.Speed.Y, _owner.BodyComponent.Displacement.Speed.Z);
            _owner.BodyComponent.Displacement.OverrideDeceleration = _impulse.Deceleration * Vector3.One;
            _decelOverrideTimer = PUSHBACK_OVERRIDE_DECEL_DURATION;
        }

        public void ResetMirroredPushback()
        {
            _isMirrored = false;
            _owner.BodyComponent.Displacement.OverrideDeceleration = null;
        }
    }             
}
