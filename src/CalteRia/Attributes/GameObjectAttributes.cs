using System;

namespace CalteRia.Attributes
{
    /// <summary>
    /// Marks a property as one of an object's editable, serialised properties. Scope says whether
    /// the value lives on the template, on each instance, or on both; CopyPastePolicy says whether
    /// copy and paste in the editor carries it over.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class GameObjectAttributes : Attribute
    {
        [Flags]
        public enum PropertyScope
        {
            Template = 1,
            Instance = 2,
            All = Template | Instance
        }

        public enum CopyPastePolicies
        {
            Included,
            Excluded
        }

        public PropertyScope Scope { get; set; } = PropertyScope.All;

        public CopyPastePolicies CopyPastePolicy { get; set; } = CopyPastePolicies.Included;

        public GameObjectAttributes()
        {
        }

        public GameObjectAttributes(PropertyScope scope)
        {
            Scope = scope;
        }
    }
}
