using Microsoft.Xna.Framework;

namespace CalteRia.Graphics.Playfield
{
    /// <summary>One entry of a RenderList: what to draw of a sub-layer, at which priority.</summary>
    public class RenderItem
    {
        public RenderItem(RenderItemCategory type, ISubLayer subLayer, float priority, Color? forcedTint)
        {
            Type = type;
            SubLayer = subLayer;
            Priority = priority;
            ForcedTint = forcedTint;
        }

        public RenderItemCategory Type { get; }
        public ISubLayer SubLayer { get; }
        public float Priority { get; }
        public Color? ForcedTint { get; }

        /// <summary>The position the item was added at, which orders items of equal priority.</summary>
        public int Index { get; set; }
    }
}
