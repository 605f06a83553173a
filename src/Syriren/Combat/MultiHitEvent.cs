/*
 * A hit event that lets an attack hit again. IgnoreHit is true while MultiHitTimer is still above
 * 0, or when hits are finite and MultiHitQuantity is 0 or less. Tick only counts the timer down;
 * nothing here decreases the quantity or restarts the timer.
 */
namespace Syriren.Combat
{
    /// <summary>
    /// A HitEvent that can be used to enable
    /// multi-hitting by some attacks.
    /// </summary>
    public class MultiHitEvent : HitEvent
    {
        public bool MultiHitInfinite { get; set; }

        public int MultiHitQuantity { get; set; }

        public float MultiHitTimer { get; set; }

        public override bool IgnoreHit
        {
            get
            {
                // With finite hits and a quantity of 2, a timer of 0 lets the hit through, while a
                // timer of 0.1 ignores it.
                return MultiHitTimer > 0 || (!MultiHitInfinite && !(MultiHitQuantity > 0));
            }
        }

        public MultiHitEvent(bool multiHitInfinite, int multiHitCount, float multiHitDelay)
        {
            MultiHitInfinite = multiHitInfinite;
            MultiHitQuantity = multiHitCount;
            MultiHitTimer = multiHitDelay;
        }

        public override void Tick(float deltaTime)
        {
            if (MultiHitTimer > 0)
            {
                MultiHitTimer -= deltaTime;
            }
        }
    }
}
