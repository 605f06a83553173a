/*
 * A base hit event that by default ignores every hit and does nothing on Tick.
 */
namespace CalteRia.Combat
{
    public class HitEvent
    {
        public static readonly HitEvent Default = new HitEvent();

        public virtual bool IgnoreHit => true;

        public virtual void Tick(float deltaTime)
        {
        }
    }
}
