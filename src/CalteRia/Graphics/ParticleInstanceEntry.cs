/*
 * Holds the playback state of one particle instance: whether it has ended, a timer, a spawn loop
 * count, the current offset and the last spawn offset and angle. Reset reloads these from a
 * ParticleInstance.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.Types;

namespace CalteRia.Graphics
{
    public class ParticleInstanceEntry
    {
        public bool HasEnded = false;
        public float Timer = 0;
        public int SpawnLoopCount = 0;
        public Vector3 CurrentOffset = new Vector3();
        public Vector3? LastSpawnOffset = null;
        public AnglePair? LastAngle = null;


        public ParticleInstanceEntry()
        {
        }

        public void Reset(ParticleInstance instance)
        {
            HasEnded = false;
            // The timer starts from the instance's delay rather than zero.
            Timer = instance.ParticleInstanceDelay;
            CurrentOffset = instance.Offset;
            SpawnLoopCount = 0;
            // LastAngle is cleared here, so a reset entry behaves like a fresh one.
            LastAngle = null;
            LastSpawnOffset = null;
        }
    }
}
