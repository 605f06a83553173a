using CalteRia.Attributes;

namespace CalteRia.Menu.Control
{
    /// <summary>A control that only holds other controls: they move, show and hide with it.</summary>
    [SyrirenSerializable]
    public class GroupControl : MenuObject
    {
        public override void Render()
        {
            if (Visible)
                base.Render();
        }
    }
}
