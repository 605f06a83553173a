using Microsoft.Xna.Framework;
using CalteRia.Data;
using CalteRia.GameObject;
using CalteRia.Physic;

namespace Syriren.Combat
{
    public class Freezable : IFreezable
    {        
        protected static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        public bool DebugMode = false;

        /// <summary>
        /// With a 0.1s freeze, other non-forced freezes are refused for 0.2s, which covers the 0.1s
        /// after the freeze ends.
        /// </summary>
        const float FREEZE_IGNORE_DURATION_FACTOR = 2.0f; // factors the freeze duration to 'ignore' other freeze requests while frozen. This is to ensure attacks that
        // Hit multiple times within the same frame. This can fail if the object is moving faster than the attack box or has very short
        // hitstop but hopefully that is rare

        private float _freezeTimer = 0f;        
        private float _ignoreTimer = 0f;
        private AnimatedGameObject _owner;        
        private RigidBody _ownerBody;
        private bool _waitingForFreezableFrame = false;

        /// <summary>
        /// Used by the replication system to determine if the object
        /// should be update (and sent to the replicate).
        /// </summary>
        public bool WantsReplication        
        { 
            get;
            private set;
        }

        public bool IsFrozen
        {
            get { return _freezeTimer > 0f; }
        }

        public void Setup(AnimatedGameObject owner, RigidBody ownerBody)
        {
            _owner = owner;
            _ownerBody = ownerBody;          
        }

        public void Reset()
        {          
            StopFreeze();
            _ignoreTimer = 0f;
        }
               
        public bool StartFreeze(float duration, bool forced = false)
        {
            if (DebugMode) _log.Debug($"[FREEZE] {_owner.Name} - StartFreeze: {duration} forced={forced} (ignoreTimer={_ignoreTimer})");

            // The HitFreeze cheat scales the duration before the ignore window is set, so the
            // window scales too.
            switch (CheatManager.Singleton.GetValue(Cheat.HitFreeze))
            {
                case 1:
                    duration *= 2.0f;
                    break;
                case 2:
                    duration *= 3.0f;
                    break;
                case 3:
                    duration *= 5.0f;
                    break;
                case 4:
                    duration *= 10.0f;
                    break;
                case 0:
                default:
                    break;
            }


            // The cheat multiplier is already applied even when the request is refused here.
            if (_ignoreTimer > 0f && !forced)
            {
                if (DebugMode) _log.Debug("[FREEZE]  Ignored");
                return false;
            }

            _freezeTimer = duration;
            _ignoreTimer = duration * FREEZE_IGNORE_DURATION_FACTOR;
            // When the current frame can't freeze, the timer still runs, so the wait eats into the
            // freeze time; if it runs out first, StopFreeze cancels the wait.
            if (_owner.Animator.FreezeOnAllowedFrames && !_owner.Animator.CurrentFrame.Freezable)
                _waitingForFreezableFrame = true;     // will start the freeze when we reach the next freezable frame (animation will naturally keep playing)
            else            
                _owner.Paused = true;                        

            // Movement stops at once, even while the animation waits for a freezable frame.
            if(_ownerBody != null)
                _ownerBody.Displacement.Enabled = false;

            return true;
        }

        public void Tick(float deltaTime)
        {
            if(DebugMode) _log.Debug($"[FREEZE] {_owner.Name} - Tick IsFrozen={IsFrozen} (_freezeTimer={_freezeTimer} ignoreTimer={_ignoreTimer} _waitingForFreezableFrame={_waitingForFreezableFrame} AnimationPaused={_owner.Paused})");
            if (IsFrozen)
            {                
                _freezeTimer -= deltaTime;
                if(_freezeTimer <= 0f)
                {
                    StopFreeze();
                }
            }

            if (_ignoreTimer > 0f)
            {
                _ignoreTimer -= deltaTime;
            }

            // This check comes after the timer update, so a wait cancelled by StopFreeze this tick
            // never pauses the owner.
            if (_waitingForFreezableFrame)
            {
                if (_owner.Animator.CurrentFrame.Freezable || !_owner.Animator.FreezeOnAllowedFrames)
                {
                    _owner.Paused = true;
                    _waitingForFreezableFrame = false;
                }
            }
        }

        public void StopFreeze()
        {
            if(DebugMode) _log.Debug($"[FREEZE] {_owner.Name} - StopFreeze (ignoreTimer={_ignoreTimer})");
            _freezeTimer = 0f;
            _waitingForFreezableFrame = false;
            _owner.Paused = false;

            if (_ownerBody != null)
                _ownerBody.Displacement.Enabled = true;
            
            // Flags the owner for replication only when a freeze ends, and only if the owner can
            // replicate.
            WantsReplication = _owner.CanReplicate;
        }

        public void OnReplicationDone()
        {
            WantsReplication = false;
        }
    }
}
