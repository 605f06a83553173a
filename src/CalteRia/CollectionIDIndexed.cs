/*
 * Adds a cached index to Guid and string identifiers. Every assignment to ID resets the protected
 * _index to -1 before the base setter stores the value, so a cached position never outlives the ID
 * it was found for. The Guid variant's ToString combines the subclass's GetString text, the index
 * and the ID.
 */
using System;
using System.Xml.Serialization;
using CalteRia.Attributes;

namespace CalteRia
{
    [SyrirenSerializable]
    public abstract class CollectionIDGuidIndexed : CollectionIDGuid
    {
        public CollectionIDGuidIndexed() : base()
        {
        }

        public CollectionIDGuidIndexed(Guid id)
            : base(id)
        {
        }

        public override Guid ID
        {
            get
            {
                return base.ID;
            }
            set
            {
                _index = -1;
                base.ID = value;
                // base.ID has already raised ID and IsEmpty, so ID is raised a second time here.
                RaisePropertyChanged("ID");
            }
        }

        protected int _index = -1;

        public abstract string GetString();

        public override string ToString()
        {
            // A newly created instance reports index=-1 until a subclass stores a position in
            // _index.
            return string.Format("{0} index={1} ID={2}", GetString(), _index, ID);
        }
    }

    [SyrirenSerializable]
    public abstract class CollectionIDStringIndexed : CollectionIDString
    {
        public CollectionIDStringIndexed() : base()
        {
        }

        public CollectionIDStringIndexed(string id)
            : base(id)
        {
        }

        public override string ID
        {
            get
            {
                return base.ID;
            }
            set
            {
                _index = -1;
                // Assigning null runs the CollectionIDString override, which sets ID back to ""
                // through this same setter, so _index is reset again and the stored value ends up
                // as "".
                base.ID = value;
                RaisePropertyChanged("ID");
            }
        }

        protected int _index = -1;
    }
}
