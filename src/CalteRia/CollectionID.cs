/*
 * Holds a comparable identifier that counts as empty when it is null or equal to the default a
 * subclass supplies. Every assignment goes through the ID setter, which stores the value and then
 * calls RaisePropertyChanged for both ID and IsEmpty, so subclasses that override
 * RaisePropertyChanged or ID see each change. The parameterless constructor clears to DefaultValue
 * through that same setter. Clones are shallow member-wise copies.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CalteRia
{
    public abstract class CollectionID<T> : INotifyPropertyChanged, ICloneable where T : IComparable
    {
        private T _id;

        [XmlIgnore, Browsable(false)]
        public abstract T DefaultValue { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual T ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;

                RaisePropertyChanged("ID");
                RaisePropertyChanged("IsEmpty");
            }
        }

        [XmlIgnore, Browsable(false)]
        public bool IsEmpty
        {
            get
            {
                // For CollectionIDString, whose DefaultValue is "", both null and "" count as
                // empty while "a" does not.
                return (_id == null || _id.CompareTo(DefaultValue) == 0);
            }
        }

        public static Type CollectionType
        {
            get { return typeof(T); }
        }

        public CollectionID()
        {
            // This runs from the base constructor, so a subclass's DefaultValue getter is called
            // before that subclass's constructor body has run.
            Clear();
        }

        public CollectionID(T id)
        {
            ID = id;
        }

        public void Clear()
        {
            ID = DefaultValue;
        }

        public override string ToString()
        {
            return ID.ToString();
        }

        public virtual CollectionID<T> Clone()
        {
            return (CollectionID<T>)MemberwiseClone();
        }

        public virtual void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
        }

        object ICloneable.Clone()
        {
            return MemberwiseClone();
        }


    }
}
