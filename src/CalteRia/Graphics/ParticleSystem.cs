/*
 * Keeps the live emitters and particles in two lists, taking objects from static pools shared by
 * every system and returning them on clear, stop or expiry. Reset moves the system to
 * InitialPosition and starts one emitter per usable emitter instance, and those emitters add
 * particles through SpawnParticle or SpawnRawParticle. Tick first moves attached emitters, then
 * ticks emitters and releases those that ask to be released, then ages, expires and moves
 * particles. Render draws only particles that have an animator, blending their colour over their
 * life.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Playfield;
using CalteRia.Helper;
using CalteRia.Types;

namespace CalteRia.Graphics
{
    /// <summary>
    /// Runs a ParticleSystemProject: one emitter per emitter instance spawns particles of its
    /// pattern's particle instances; particles move with their speed, gravity and the system's
    /// passive speed until their time limit. The system is its own sub-layer.
    /// </summary>
    public class ParticleSystem : ISubLayer
    {
        /// <summary>
        /// Shared by all systems, hence the locks; a pooled object keeps its old field values until
        /// the next user sets them.
        /// </summary>
        private static readonly Stack<ParticleEmitter> _emitterPool = new Stack<ParticleEmitter>();
        private static readonly Stack<Particle> _particlePool = new Stack<Particle>();

        private readonly List<ParticleEmitter> _emitters = new List<ParticleEmitter>();
        private readonly List<Particle> _particles = new List<Particle>();
        private bool _stopped;

        public ParticleSystemProject Project { get; set; }
        public int ForceShaderIndex { get; set; } = -1;
        public Vector3 Position { get; set; }
        public Vector3 InitialPosition { get; set; }
        public Vector3 PassiveSpeed { get; set; }
        public AnglePair AngleOffsetRadians { get; set; }
        public bool HorizontalFlipped { get; set; }
        public bool ShouldFinishWhenStopped { get; set; } = true;

        /// <summary>
        /// Needs Project to be set.
        /// </summary>
        public List<ParticleEmitterPattern> EmitterPatterns => Project.EmitterPatterns;

        /// <summary>Set once the emitters are stopped (or done) and every particle is gone.</summary>
        public bool Finished => (_stopped || _emitters.Count == 0) && _particles.Count == 0;

        public int ParticleCount => _particles.Count;

        /// <summary>
        /// Only empties the pools; emitters and particles held by live systems are unaffected.
        /// </summary>
        public static void ReleasePool()
        {
            lock (_emitterPool)
                _emitterPool.Clear();
            lock (_particlePool)
                _particlePool.Clear();
        }

        public void Init()
        {
        }

        public void Uninit(bool pooled)
        {
            Clear();
        }

        public void Reset()
        {
            Clear();
            Position = InitialPosition;
            StartEmitters();
        }

        /// <summary>
        /// Particles go back to the pool as they are; SpawnRawParticle sets each field it uses
        /// again.
        /// </summary>
        private void Clear()
        {
            foreach (ParticleEmitter emitter in _emitters)
                ReleaseEmitter(emitter);
            _emitters.Clear();
            lock (_particlePool)
            {
                foreach (Particle particle in _particles)
                    _particlePool.Push(particle);
            }
            _particles.Clear();
        }

        /// <summary>
        /// Adds to the current list without clearing it. Stopped instances and pattern ids outside
        /// the list are skipped.
        /// </summary>
        public void StartEmitters()
        {
            _stopped = false;
            foreach (ParticleEmitterInstance instance in Project.EmitterInstances)
            {
                if (instance.Stopped || instance.PatternID < 0 || instance.PatternID >= Project.EmitterPatterns.Count)
                    continue;
                ParticleEmitter emitter;
                lock (_emitterPool)
                    emitter = _emitterPool.Count > 0 ? _emitterPool.Pop() : new ParticleEmitter();
                emitter.System = this;
                emitter.Pattern = Project.EmitterPatterns[instance.PatternID];
                emitter.Instance = instance;
                emitter.InitialOffset = instance.Offset;
                emitter.InitialPosition = InitialPosition;
                emitter.Position = Position;
                // Reset runs only after the emitter has its system, pattern, instance and
                // positions.
                emitter.Reset();
                _emitters.Add(emitter);
            }
        }

        public void StopEmitters()
        {
            _stopped = true;
            foreach (ParticleEmitter emitter in _emitters)
                ReleaseEmitter(emitter);
            _emitters.Clear();
            // With ShouldFinishWhenStopped off, stopping restarts the emitters at once; existing
            // particles are kept either way.
            if (!ShouldFinishWhenStopped)
                StartEmitters();
        }

        private static void ReleaseEmitter(ParticleEmitter emitter)
        {
            emitter.Release();
            lock (_emitterPool)
                _emitterPool.Push(emitter);
        }

        /// <summary>Spawns one particle of item at the angle and offset the item's ranges pick.</summary>
        public Particle SpawnParticle(ParticleInstance item, ParticleEmitter emitter, Vector3 offset, ParticleInstanceEntry entry)
        {
            // The angle is the item's angle plus a random spread. When the entry remembers a last
            // angle and scatter is non-zero, that angle plus or minus the scatter is used instead.
            // Example: last direction 90 and scatter 10 give a direction between 80 and 100.
            // Angles here are degrees, converted to radians below.
            AnglePair angle = item.Angle + SyrirenMath.GetRandom(item.AngleSpreadMin, item.AngleSpreadMax);
            if (entry.LastAngle != null && item.AngleScatter != AnglePair.Zero)
                angle = entry.LastAngle.Value + SyrirenMath.GetRandom(new AnglePair(-item.AngleScatter.Direction, -item.AngleScatter.Tilt), item.AngleScatter);
            // Item offset, plus the entry's current offset, plus a random value in each axis's
            // spawn range.
            Vector3 spawnOffset = item.Offset + entry.CurrentOffset + new Vector3(
                SyrirenMath.GetRandom(item.SpawnRangeMin.X, item.SpawnRangeMax.X),
                SyrirenMath.GetRandom(item.SpawnRangeMin.Y, item.SpawnRangeMax.Y),
                SyrirenMath.GetRandom(item.SpawnRangeMin.Z, item.SpawnRangeMax.Z));
            Particle particle = SpawnRawParticle(item, emitter, offset, SyrirenMath.DegreeToRadian(angle), spawnOffset);
            if (particle != null)
                particle.InitialOffset = spawnOffset;
            return particle;
        }

        /// <summary>Spawns one particle of item at exactly that angle (in radians) and offset.</summary>
        public Particle SpawnRawParticle(ParticleInstance item, ParticleEmitter emitter, Vector3 offset, AnglePair angleRadians, Vector3 rawSpawnOffset)
        {
            // Returns null for a pattern id outside the list, before any particle is taken from
            // the pool.
            if (item.PatternID < 0 || item.PatternID >= Project.ParticlePatterns.Count)
                return null;
            ParticlePattern pattern = Project.ParticlePatterns[item.PatternID];
            Particle particle;
            lock (_particlePool)
                particle = _particlePool.Count > 0 ? _particlePool.Pop() : new Particle();
            // The system's own angle offset is added after conversion, so it is in radians.
            AnglePair angle = angleRadians + AngleOffsetRadians;
            Vector3 direction = SyrirenMath.Vector3FromAnglePair(angle);
            Vector3 position = offset + rawSpawnOffset;
            // Flipping mirrors the direction and the spawn position relative to the emitter.
            // Example: (5, 0, 0) becomes (-5, 0, 0), while the emitter's own position is left
            // alone.
            if (HorizontalFlipped)
            {
                direction.X = -direction.X;
                position.X = -position.X;
            }
            particle.Active = true;
            particle.Instance = item;
            particle.Pattern = pattern;
            particle.InitialAngle = angleRadians;
            particle.InitialRawSpawnOffset = rawSpawnOffset;
            particle.InitialOffset = rawSpawnOffset;
            particle.Position = emitter.Position + position;
            // Example: pattern speed 60 with a picked ratio of 0.5 gives 30 pixels per second
            // along the direction.
            particle.Speed = direction * pattern.Speed * SyrirenMath.GetRandom(item.SpeedRatioMin, item.SpeedRatioMax);
            particle.TimeAlive = 0;
            particle.TimeLimit = item.TimeLimitOverrideEnabled ? SyrirenMath.GetRandom(item.TimeLimitOverrideMin, item.TimeLimitOverrideMax) : pattern.TimeLimit;
            particle.Animator = null;
            if (!string.IsNullOrEmpty(pattern.AnimationPath))
            {
                // Animators are made new on every spawn rather than taken from the pool.
                particle.Animator = new Animator2d();
                particle.Animator.Init();
                particle.Animator.AnimationSetPath = pattern.AnimationPath;
                // XOR: the animation is flipped when exactly one of the item and the system is
                // flipped.
                particle.Animator.HorizontalFlipped = item.HorizontalFlipped ^ HorizontalFlipped;
                particle.Animator.VerticalFlipped = item.VerticalFlipped;
            }
            _particles.Add(particle);
            return particle;
        }

        public void Tick(float deltaTime)
        {
            // Attached emitters take the system's position before any emitter ticks.
            foreach (ParticleEmitter emitter in _emitters)
            {
                if (emitter.Instance.AttachToSystem)
                    emitter.Position = Position;
            }
            for (int i = 0; i < _emitters.Count; i++)
            {
                _emitters[i].Tick(deltaTime);
                if (_emitters[i].ShouldRelease)
                {
                    ReleaseEmitter(_emitters[i]);
                    // The decrement keeps the index on the item that moved into this slot.
                    _emitters.RemoveAt(i--);
                }
            }
            for (int i = 0; i < _particles.Count; i++)
            {
                Particle particle = _particles[i];
                particle.TimeAlive += deltaTime;
                // Expired particles are removed before they move this tick, and a TimeLimit of
                // zero or less never expires.
                if (particle.TimeLimit > 0 && particle.TimeAlive >= particle.TimeLimit)
                {
                    particle.Active = false;
                    lock (_particlePool)
                        _particlePool.Push(particle);
                    _particles.RemoveAt(i--);
                    continue;
                }
                // Gravity updates the speed first; PassiveSpeed is added to the move but never
                // stored in the speed. Example: zero speed, gravity (0, 100, 0) and a tick of 0.1
                // give speed (0, 10, 0) and a move of (0, 1, 0) plus a tenth of PassiveSpeed.
                particle.Speed += particle.Pattern.Gravity * deltaTime;
                particle.Position += (particle.Speed + PassiveSpeed) * deltaTime;
                if (particle.Animator != null)
                {
                    particle.Animator.Tick(deltaTime);
                    particle.Animator.SetPosition(particle.Position);
                }
            }
        }

        public IEnumerable<ISubLayer> SubLayers
        {
            // The whole system is one sub-layer.
            get { yield return this; }
        }

        public bool CanRenderFlat => false;

        public float GetRenderPriority()
        {
            // The first particle's instance decides the priority for all particles; an empty
            // system returns 0.
            return _particles.Count > 0 ? _particles[0].Instance.Priority.GetRenderPriority() : 0f;
        }

        public float GetRenderFlatPriority()
        {
            return GetRenderPriority();
        }

        public void Render()
        {
            foreach (Particle particle in _particles)
            {
                // Hidden instances are still simulated, only not drawn.
                if (particle.Animator == null || particle.Instance.Hidden)
                    continue;
                // Example: a quarter of the way through its life, a particle is 25% of the way
                // toward EndColor; with no time limit it stays at StartColor.
                float ratio = particle.TimeLimit > 0 ? particle.TimeAlive / particle.TimeLimit : 0;
                particle.Animator.AnimColor = Color.Lerp(particle.Pattern.StartColor, particle.Pattern.EndColor, ratio);
                particle.Animator.Render(particle.Instance.Priority.GetRenderPriority());
            }
        }

        public void RenderFlat()
        {
        }

        public void RenderShadow()
        {
        }
    }
}
