/*
 * Serializable editor list of RenderPriorityInfo entries; entries earlier in Items get higher
 * priority values.
 */
using CalteRia.Attributes;
using PropertyChanged;
using System.Collections.Generic;

namespace CalteRia.Data
{
    [SyrirenSerializable]
    [AddINotifyPropertyChangedInterface]
    public class RenderPriorityList : EditorList<RenderPriorityInfo>
    {
        public override List<RenderPriorityInfo> Items { get; set; }
    }
}
