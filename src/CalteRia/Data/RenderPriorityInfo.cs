/*
 * Describes one named render layer edited in a list. Its name doubles as ID and label, and
 * PriorityValue, excluded from XML, is filled by RenderPriorityManager.Init from the entry's list
 * position.
 */
using CalteRia.Attributes;
using PropertyChanged;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CalteRia.Data
{
    [SyrirenSerializable]
    [AddINotifyPropertyChangedInterface]
    public class RenderPriorityInfo : IEditorListItem
    {
        string _name = "";
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }
        public string Description
        {
            get; set;
        }
        public bool IsBackground
        {
            get; set;
        } = false;
        [Browsable(false)]
        public string ID
        {
            // Derived from _name, so renaming an entry changes its ID and breaks lookups keyed by
            // the old name.
            get => _name;
        }
        [Browsable(false)]
        [XmlIgnore]
        public string ItemLabel 
        {
            get => _name;
        }
        [Browsable(false)]
        [XmlIgnore]
        public float PriorityValue
        {
            get; set;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            // A fallback label for entries whose name is null or empty.
            if (string.IsNullOrEmpty(Name))
            {
                return "New Render Priority";
            }
            return Name;
        }
    }
}
