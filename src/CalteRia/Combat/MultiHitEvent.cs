/*
 * A hit event that lets hits through only once its delay timer has run out, and only while hits
 * remain or are unlimited.
 */
using Microsoft.Xna.Framework;

namespace CalteRia.Combat
{
    public class MultiHitEvent : HitEvent
    {
        public bool MultiHitInfinite { get; set; }

        public int MultiHitQuantity { get; set; }

        public float MultiHitTimer { get; set; }

        /// <summary>
        /// With timer 0 and not infinite, quantity 0 gives true (ignored) and quantity 2 gives
        /// false.
        /// </summary>
        public override bool IgnoreHit => MultiHitTimer > 0f || (!MultiHitInfinite && !(MultiHitQuantity > 0));

        public MultiHitEvent(bool multiHitInfinite, int multiHitCount, float multiHitDelay)
        {
            MultiHitInfinite = multiHitInfinite;
            MultiHitQuantity = multiHitCount;
            MultiHitTimer = multiHitDelay;
        }

        public override void Tick(float deltaTime)
        {
            // The timer can end below zero on its last tick, which is harmless because IgnoreHit
            // only tests for > 0.
            if (MultiHitTimer > 0f)
            {
                MultiHitTimer -= deltaTime;
            }
        }
    }
}
