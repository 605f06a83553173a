using System;
using CalteRia.Attributes;

namespace CalteRia
{
    [SyrirenSerializable]
    public abstract class CollectionIDString : CollectionID<string>
    {
        [System.Xml.Serialization.XmlIgnore]
        [System.ComponentModel.Browsable(false)]
        public override string DefaultValue
        {
            get
            {
                return "";
            }
        }

        public CollectionIDString() : base()
        {
        }
        public CollectionIDString(string id) : base(id)
        {
        }

        /// <summary>
        /// Raised by subclasses through TriggerUpdateListEvent with null event args.
        /// </summary>
        public event EventHandler UpdatedList;

        /// <summary>
        /// Ensure that the ID field is updated, even if it's a null value
        /// </summary>
        /// <param name="propertyName">The property that has changed</param>
        public override void RaisePropertyChanged(string propertyName)
        {
            // Replaces a null ID with an empty string before listeners are told, so they never see
            // a null ID.
            if (propertyName == "ID" && ID == null)
            {
                ID = "";
            }
            base.RaisePropertyChanged(propertyName);
        }

        protected void TriggerUpdateListEvent()
        {
            UpdatedList?.Invoke(this, null);
        }
    }
}
