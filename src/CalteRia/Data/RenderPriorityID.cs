using CalteRia.Attributes;
using CalteRia.Graphics;

namespace CalteRia.Data
{
    /// <summary>The name of a render priority of Global\RenderPriorities.</summary>
    [SyrirenSerializable]
    public class RenderPriorityID : CollectionIDString
    {
        public RenderPriorityID()
        {
        }

        public RenderPriorityID(string id) : base(id)
        {
        }

        /// <summary>The priority's value (1 at the back, 0 in front); the default one when empty.</summary>
        public float GetRenderPriority()
        {
            RenderPriorityManager manager = Renderer.Singleton.PriorityManager;
            return IsEmpty ? manager.GetDefaultRenderPriority() : manager.GetRenderPriority(ID);
        }
    }
}
