using Microsoft.Xna.Framework;
using NLog;
using CalteRia.GameObject;
using CalteRia.Menu;
using CalteRia.Physic;

namespace CalteRia.Combat
{
    /// <summary>
    /// Hit-stop for an animated owner: pauses its animation and movement, then blocks new freezes
    /// for a while.
    /// </summary>
    public class Freezable : IFreezable
    {
        /// <summary>
        /// Multiply the freeze duration by this value to get the time before the next StartFreeze can be instigated.
        /// </summary>
        private const float FREEZE_IGNORE_DURATION_FACTOR = 2f;

        /// <summary>
        /// True if component is frozen.
        /// </summary>
        public bool IsFrozen => _freezeTimer > 0;
        
        /// <summary>
        /// Tells if component was just frozen this tick.
        /// </summary>
        public bool JustStartedFreeze { get => _justStartedFreeze; }
        
        /// <summary>
        /// Tells that owner wants to have a frozen frame replicated.
        /// </summary>
        public bool WantsReplication { get; private set; }

        /// <summary>
        /// Freeze timer.
        /// </summary>
        private float _freezeTimer = 0f;

        /// <summary>
        /// Ignore timer.
        /// </summary>
        private float _ignoreTimer = 0f;

        /// <summary>
        /// Tells if the component was frozen this tick.
        /// </summary>
        private bool _justStartedFreeze = false;

        /// <summary>
        /// Owner
        /// </summary>
        private AnimatedGameObject _owner = null;

        /// <summary>
        /// Owner body.
        /// </summary>
        private RigidBody _ownerBody = null;
        
        /// <summary>
        /// True if waiting for freezable frame.
        /// </summary>
        private bool _waitingForFreezableFrame = false;

        public bool DebugMode;

        /// <summary>
        /// Setups internal references.
        /// </summary>
        /// <param name="owner"></param>
        public void Setup(AnimatedGameObject owner, RigidBody ownerBody)
        {
            _owner = owner;
            _ownerBody = ownerBody;
        }

        /// <summary>
        /// Resets the component.
        /// </summary>
        public void Reset()
        {
            StopFreeze();
            _ignoreTimer = 0f;
            _justStartedFreeze = false;
        }

        protected static Logger _log = LogManager.GetCurrentClassLogger();

        public bool StartFreeze(float duration, bool forced = false)
        {
            // Set before the ignore check, so even a refused freeze counts as started this tick.
            _justStartedFreeze = true;
            if (DebugMode)
            {
                _log.Debug($"[FREEZE] {_owner.Name} - StartFreeze: {duration} forced={forced} (ignoreTimer={_ignoreTimer})");
            }

            // Cheat Bolo
            switch (CheatManager.Singleton.GetValue(CheatManager.Cheat.Boloss))
            {
                // The cheat scales duration before the ignore timer is set, so the cooldown grows
                // by the same factor.
                case 1: duration *= 2; break;
                case 2: duration *= 3; break;
                case 3: duration *= 5; break;
                case 4: duration *= 10; break;
                default: break;
            }

            // A forced freeze bypasses the cooldown and restarts both timers.
            if (_ignoreTimer > 0 && !forced)
            {
                if (DebugMode)
                {
                    _log.Debug($"[FREEZE]  Ignored");
                }
                return false;
            }

            _freezeTimer = duration;
            // Example: a 0.1 s freeze blocks further unforced freezes for 0.2 s.
            _ignoreTimer = duration * FREEZE_IGNORE_DURATION_FACTOR;

            // If the current frame may not freeze, pausing waits until Tick reaches a freezable
            // frame while the timer already runs.
            if (_owner.Animator.FreezeOnAllowedFrames && !_owner.Animator.CurrentFrame.Freezable)
            {
                _waitingForFreezableFrame = true;
            }
            else
            {
                _owner.Paused = true;
            }

            if (_ownerBody != null)
            {
                // Movement stops at once even when the animation pause is deferred.
                _ownerBody.Displacement.Enabled = false;
            }
            return true;
        }

        /// <summary>
        /// Ticks the component
        /// </summary>
        /// <param name="deltaTime"></param>
        public void Tick(float deltaTime)
        {
            // Cleared at the start of each tick, so the flag is visible only until the next Tick.
            _justStartedFreeze = false;

            if (DebugMode)
            {
                _log.Debug($"[FREEZE] {_owner.Name} - Tick IsFrozen={IsFrozen} " +
                    $"(_freezeTimer={_freezeTimer} ignoreTimer={_ignoreTimer} " + 
                    $"_waitingForFreezableFrame={_waitingForFreezableFrame} AnimationPaused={_owner.Paused})");
            }


            // Freeze duration.
            if (IsFrozen)
            {
                _freezeTimer -= deltaTime;
                if (_freezeTimer <= 0f)
                {
                    // The freeze can end before a freezable frame arrives; StopFreeze then cancels
                    // the wait.
                    StopFreeze();
                }
            }

            // Ignore timer.
            if (_ignoreTimer > 0)
            {
                _ignoreTimer -= deltaTime;
            }

            // Wait freezable.
            if (_waitingForFreezableFrame)
            {
                // Also unblocks the wait if frame restriction was turned off meanwhile.
                if (_owner.Animator.CurrentFrame.Freezable || !_owner.Animator.FreezeOnAllowedFrames)
                {
                    _owner.Paused = true;
                    _waitingForFreezableFrame = false;
                }
            }
        }

        /// <summary>
        /// Stops the freeze.
        /// </summary>
        public void StopFreeze()
        {
            if (DebugMode)
            {
                _log.Debug($"[FREEZE] {_owner.Name} - StopFreeze (ignoreTimer={_ignoreTimer})");
            }

            _freezeTimer = 0f;
            _waitingForFreezableFrame = false;

            _owner.Paused = false;
            if (_ownerBody != null)
            {
                _ownerBody.Displacement.Enabled = true;
            }

            // Each finished freeze asks for replication if the owner allows it; OnReplicationDone
            // clears the request.
            WantsReplication = _owner.CanReplicate;
        }

        /// <summary>
        /// Service callback for replication.
        /// </summary>
        public void OnReplicationDone()
        {
            WantsReplication = false;
        }
    }
}
