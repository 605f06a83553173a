namespace Syriren.Combat
{
    /// <summary>
    /// This class can be inherited from to add custom behavior on a 
    /// per character basis when a hit hits them.
    /// </summary>
    public class HitEvent
    {       
        /// <summary>
        /// Shared instance; with IgnoreHit always true, a target holding it ignores repeat hits.
        /// </summary>
        public static readonly HitEvent Default = new HitEvent(); 

        /// <summary>
        /// A property that can be overridden to determine if this
        /// hit should be ignores or not. Return false if if you
        /// want the hit to be processed and true if you want the
        /// hit to be ignored.
        /// </summary>
        public virtual bool IgnoreHit
        {
            // Returns true by default so repeat hits are ignored unless a subclass allows them.
            get { return true; }
        }

        public virtual void Tick(float deltaTime)
        {

        }
    }
}
