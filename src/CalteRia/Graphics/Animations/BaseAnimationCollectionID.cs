/*
 * Holds a string ID that names an entry within animation data, together with where that data comes
 * from: either a live Animator2d or a detached Animator2dData. Changing the ID or either source
 * calls InvalidateCache, and so does the animator's AnimationDataChanged event, so derived types
 * can drop values resolved from the old data. Equality and hashing use only the ID and ignore
 * case.
 */
namespace CalteRia.Graphics.Animations
{
    using Microsoft.Xna.Framework;
    using CalteRia.Attributes;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Base for IDs which reference an entry within the animation data of an animator.
    /// </summary>
    [SyrirenSerializable]
    public class BaseAnimationCollectionID : CollectionIDString, ICloneable
    {
        /// <summary>
        /// While this is set, its AnimationData takes precedence over _sourceData in
        /// GetRootAnimationData, and this object stays subscribed to its AnimationDataChanged
        /// event.
        /// </summary>
        protected Animator2d _source;
        protected Animator2dData _sourceData;

        public BaseAnimationCollectionID() { }
        public BaseAnimationCollectionID(string id) : base(id)
        {
        }

        #region Properties
        [XmlIgnore]
        [Browsable(false)]
        public Animator2d Source
        {
            get { return _source; }
            set
            {
                // Unsubscribing from the previous animator first stops it from holding a reference
                // to this ID and invalidating it after the switch.
                if (_source != null)
                    _source.AnimationDataChanged -= SourceAnimationDataChanged;
                _source = value;
                RaisePropertyChanged("Source");
                if (_source != null)
                    _source.AnimationDataChanged += SourceAnimationDataChanged;
                // Keeps a copy of the animator's data reference at assignment time.
                // GetRootAnimationData still reads Source.AnimationData directly while Source is
                // set.
                _sourceData = value?.AnimationData;
                InvalidateCache();
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public Animator2dData SourceData
        {
            get { return _sourceData; }
            set
            {
                _sourceData = value;
                RaisePropertyChanged("SourceData");
                // Setting the data directly detaches any animator and its event subscription, so
                // updates from it no longer reach this ID.
                if (_source != null)
                    _source.AnimationDataChanged -= SourceAnimationDataChanged;
                _source = null;
                InvalidateCache();
            }
        }

        public override string ID
        {
            get { return base.ID; }
            set
            {
                // Derived caches are dropped before the new ID is stored, and the change is then
                // raised for listeners.
                InvalidateCache();
                base.ID = value;
                RaisePropertyChanged("ID");
            }
        }
        #endregion // Properties


        #region Methods

        private void SourceAnimationDataChanged(object sender, EventArgs e)
        {
            InvalidateCache();
        }

        public virtual void InvalidateCache()
        {
            TriggerUpdateListEvent();
        }

        public void CopySources(Animator2d source, Animator2dData sourceData)
        {
            if (_source != null)
                _source.AnimationDataChanged -= SourceAnimationDataChanged;
            _source = source;
            if (_source != null)
                _source.AnimationDataChanged += SourceAnimationDataChanged;
            _sourceData = sourceData;
            InvalidateCache();
        }

        public Animator2dData GetRootAnimationData()
        {
            // Reads the animator's current data on every call, so a replaced AnimationData is
            // picked up even though _sourceData still holds the earlier one.
            if (Source != null)
                return Source.AnimationData;
            if (SourceData != null)
                return SourceData;
            return null;
        }

        public virtual List<string> GetValues()
        {
            // The base class returns null; AnimationTextureID overrides this to return the texture
            // names.
            return null;
        }

        public override bool Equals(object obj)
        {
            var other = obj as BaseAnimationCollectionID;
            // Compares the ID only, ignoring case and ignoring the sources, so two IDs naming the
            // same entry under different animators are equal.
            return other != null && string.Equals(ID, other.ID, StringComparison.InvariantCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            if (ID == null)
                return 0;
            return StringComparer.OrdinalIgnoreCase.GetHashCode(ID);
        }

        object ICloneable.Clone()
        {
            // MemberwiseClone copies the source references but not this object's event
            // subscription, so CopySources subscribes the clone itself. Its unsubscribe step does
            // nothing there because the clone was never subscribed.
            var clone = (BaseAnimationCollectionID)MemberwiseClone();
            clone.CopySources(Source, SourceData);
            return clone;
        }
        #endregion // Methods
    }
}
