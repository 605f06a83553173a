/*
 * Supplies render-priority IDs to the CollectionIDString system: it wraps a chosen string in a
 * RenderPriorityID and lists valid choices from the renderer's priority manager.
 */
using CalteRia.Graphics;
using System;
using System.Collections.Generic;

namespace CalteRia.Data
{
    public class RenderPriorityIDProvider : CollectionIDStringProvider
    {
        public override CollectionIDString CreateID(CollectionIDString source, string id)
        {
            return new RenderPriorityID(id);
        }

        public override IEnumerable<string> GetValues(CollectionIDString source)
        {
            // Returns the manager's live dictionary keys, so the sequence is empty before
            // RenderPriorityManager.Init and after Uninit.
            return Renderer.Singleton.PriorityManager.GetPriorityIDs();
        }

        public override bool IsIDTypeSupported(Type type)
        {
            // IsAssignableFrom also accepts subclasses of RenderPriorityID.
            return typeof(RenderPriorityID).IsAssignableFrom(type);
        }
    }
}
