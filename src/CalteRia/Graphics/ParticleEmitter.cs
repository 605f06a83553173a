using Microsoft.Xna.Framework;
using CalteRia.Helper;
using CalteRia.Types;
using CalteRia.Utilities;
using System.Collections.Generic;

namespace CalteRia.Graphics
{
    /// <summary>
    /// An intermediate thing that spawns actual particles.
    /// </summary>
    public class ParticleEmitter : IPoolable
    {
        /// <summary>
        /// Associated particle system to manage things
        /// </summary>
        public ParticleSystem System { get; set; }
        /// <summary>
        /// Associated pattern.
        /// </summary>
        public ParticleEmitterPattern Pattern { get; set; }
        /// <summary>
        /// Associated instance.
        /// </summary>
        public ParticleEmitterInstance Instance { get; set; }

        /// <summary>
        /// Initial position of the emitter.
        /// </summary>
        public Vector3 InitialPosition { get; set; }
        /// <summary>
        /// Initial offset of the emitter.
        /// </summary>
        public Vector3 InitialOffset { get; set; }

        /// <summary>
        /// Whether or not this emitter is active.
        /// </summary>
        public bool Active { get; set; }
        /// <summary>
        /// Whether or not to indicate that it should be released after all particles have emitted.
        /// </summary>
        public bool ShouldRelease { get; set; }

        /// <summary>
        /// Whether or not to stop adding any more particles.
        /// </summary>
        public bool Stopped { get; set; }

        /// <summary>
        /// The current position.
        /// </summary>
        public Vector3 Position { get; set; }
        /// <summary>
        /// The current spawn offset.
        /// </summary>
        public Vector3 Offset { get; set; }

        private float _timeAlive;

        // Runtime
        private List<ParticleInstanceEntry> _entries = new List<ParticleInstanceEntry>();

        /// <summary>
        /// Parent particle to follow.
        /// </summary>
        public Particle ParentParticle { get; set; }

        /// <summary>
        /// Resets the emitter. Full reset, including the entries.
        /// </summary>
        public void Reset()
        {
            // Pattern must be set before calling this, because ResetEntries reads its instance
            // list. Position is left unchanged here.
            Active = true;
            ShouldRelease = false;
            Stopped = false;
            Offset = InitialOffset;
            ParentParticle = null;
            ResetEntries();

            _timeAlive = 0;
        }

        /// <summary>
        /// Releases the emitter.
        /// </summary>
        public void Release()
        {
            ParentParticle = null;
            Active = false;
            ShouldRelease = false;

            System = null;
            Pattern = null;
            Instance = null;
            // Entries are dropped along with the pattern, so Reset rebuilds them from whichever
            // pattern is assigned next.
            _entries.Clear();
        }

        /// <summary>
        /// Resets the runtime instance entries.
        /// </summary>
        public void ResetEntries()
        {
            // Entries must match the pattern list one to one by index before each one is reset
            // from its source.
            RebalanceEntries();
            var list = Pattern.ParticleInstances;
            for (var i = 0; i < list.Count; i++)
            {
                ResetEntry(i);
            }
        }

        /// <summary>
        /// Resets the specific instance entry.
        /// </summary>
        /// <param name="i"></param>
        public void ResetEntry(int i)
        {
            var cur = _entries[i];
            var source = Pattern.ParticleInstances[i];
            cur.Reset(source);
        }

        /// <summary>
        /// Adds or removes any if imbalanced.
        /// </summary>
        public void RebalanceEntries()
        {
            var list = Pattern.ParticleInstances;
            while (_entries.Count < list.Count)
            {
                _entries.Add(new ParticleInstanceEntry());
                // A new entry is initialised from the pattern instance at the same index.
                ResetEntry(_entries.Count - 1);
            }
            // Trimming always removes from the end, so entries stay matched by position only.
            // Removing an instance from the middle of the pattern shifts runtime state onto its
            // neighbours.
            while (_entries.Count > list.Count)
            {
                _entries.RemoveAt(_entries.Count - 1);
            }
        }

        /// <summary>
        /// Ticks the emitter.
        /// </summary>
        public void Tick(float deltaTime)
        {
            // Stopped emitters get released.
            if (Instance.Stopped || Pattern.Stopped)
            {
                // An instance or pattern flagged Stopped ends the emitter on the next tick without
                // spawning anything more.
                ShouldRelease = true;
                return;
            }

            // Follow the parent.
            if (ParentParticle != null)
            {
                // An emitter whose parent particle has gone inactive is released rather than left
                // at its last position.
                if (!ParentParticle.Active)
                {
                    ShouldRelease = true;
                    return;
                }

                Position = ParentParticle.Position;
            }

            _timeAlive += deltaTime;

            var list = Pattern.ParticleInstances;
            // Rebalancing every tick lets edits to the pattern's instance list apply to emitters
            // that are already running.
            RebalanceEntries();

            // Time keeps accruing during the delay. The pattern and instance delays add, so 0.5
            // and 0.25 hold spawning until 0.75.
            if (_timeAlive >= Pattern.EmitterClassDelay + Instance.EmitterInstanceDelay)
            {
                // Tick the instance entries to go through and spawn any particles that are due.
                for (var i = 0; i < list.Count; i++)
                {
                    var item = list[i];
                    var entry = _entries[i];

                    // Disabled entries skip the countdown, so their timer freezes until they are
                    // enabled again.
                    if (entry.HasEnded || item.Disabled)
                    {
                        continue;
                    }

                    entry.Timer -= deltaTime;
                    if (entry.Timer <= 0)
                    {
                        // Spawn time!
                        var doSpawn = true;
                        // A chance of 1 or more always spawns, with no random roll.
                        if (item.SpawnChance < 1)
                        {
                            if (SyrirenMath.GetRandom() > item.SpawnChance)
                            {
                                doSpawn = false;
                            }
                        }

                        if (doSpawn)
                        {
                            var main = System.SpawnParticle(item, this, Offset, entry);
                            if (main != null)
                            {
                                for (var extras = 0; extras < item.SpawnExtraParticlesPerEmit; extras++)
                                {
                                    var angleSpread = SyrirenMath.DegreeToRadian(item.AngleSpreadPerExtraParticle);
                                    // Integer division pairs the extras at growing spread. Extras
                                    // 0..3 at loop count 0 land at -1, +1, -2, +2 times the
                                    // spread, and an odd loop count flips every sign.
                                    System.SpawnRawParticle(item, this, Offset, main.InitialAngle + (float)(((extras / 2) + 1) * (((entry.SpawnLoopCount + extras) % 2 == 0) ? -1 : 1)) * angleSpread, main.InitialRawSpawnOffset);
                                }

                                // LastAngle is only recorded when scatter is configured.
                                if (main.Instance.AngleScatter != AnglePair.Zero)
                                {
                                    entry.LastAngle = main.InitialAngle;
                                }
                                entry.LastSpawnOffset = main.InitialOffset;
                            }
                        }

                        // The offset step and loop count advance even when the chance roll skipped
                        // the spawn, so SpawnMaxLoops counts attempts, not particles.
                        entry.CurrentOffset += item.OffsetStep;
                        entry.SpawnLoopCount++;

                        // A SpawnMaxLoops of zero or less means no loop limit.
                        if (item.SpawnMaxLoops > 0 && entry.SpawnLoopCount >= item.SpawnMaxLoops)
                        {
                            entry.HasEnded = true;
                        }

                        if (Pattern.Looping)
                        {
                            // Adding to the timer rather than assigning it carries any overshoot
                            // forward. A timer at -0.02 with a 0.5 interval becomes 0.48.
                            entry.Timer += SyrirenMath.GetRandom(item.SpawnIntervalMin, item.SpawnIntervalMax);
                        }
                        else
                        {
                            // Without looping, each entry fires exactly once.
                            entry.HasEnded = true;
                        }
                    }
                }

                // An empty instance list, or one where every entry has ended or is disabled,
                // releases the emitter once the start delay has passed.
                var hasActiveInstance = false;
                for (var i = 0; i < _entries.Count; i++)
                {
                    if (!_entries[i].HasEnded && !list[i].Disabled)
                    {
                        hasActiveInstance = true;
                    }
                }

                if (!hasActiveInstance)
                {
                    ShouldRelease = true;
                    return;
                }
            }
        }
    }
}
