using CalteRia.Attributes;
using CalteRia.Input;

namespace CalteRia.Menu.Control
{
    /// <summary>An input action chosen in the editor, as a property of a control.</summary>
    [SyrirenSerializable]
    public class ActionIDProperty
    {
        public InputActionID Action { get; set; } = new InputActionID();
    }
}
