using System.Collections.Generic;

namespace CalteRia.Effects
{
    /// <summary>The images an object left behind, oldest first, which a motion trail filter draws.</summary>
    public class MotionTrail
    {
        public List<MotionTrailItem> Items { get; } = new List<MotionTrailItem>();
    }
}
