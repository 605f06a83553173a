/*
 * A collection ID whose value must name one of the texture filenames in the root animation data,
 * and which resolves to that filename's index in the list. The index is cached in a field. The
 * cache is cleared whenever the ID is set or the cache is invalidated, so the next lookup scans
 * the list again. The provider creates new IDs that inherit the source and source data of an
 * existing PaletteID, and it lists the filenames an ID can choose from.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using CalteRia.Localisation;

namespace CalteRia.Graphics.Animations
{
    public class PaletteID : BaseAnimationCollectionID
    {
        public PaletteID()
        {
        }

        public PaletteID(string id) : base(id)
        { }

        /// <summary>
        /// Cached index into TextureFilenames; -1 means the index has not been resolved yet.
        /// </summary>
        private int _paletteID = -1;

        public override string ID
        {
            get
            {
                return base.ID;
            }
            set
            {
                // The cache is cleared before the base ID changes, so an index found for the old
                // ID is never returned for the new one.
                InvalidateCache();
                base.ID = value;
            }
        }


        [XmlIgnore, Browsable(false)]
        public bool IsValid
        {
            get
            {
                if (!IsEmpty)
                {
                    AnimatedObject2dData data = GetRootAnimationData();
                    if (data != null && data.TextureFilenames.Contains(ID))
                        return true;
                }
                return false;
            }
        }

        public override void InvalidateCache()
        {
            base.InvalidateCache();
            _paletteID = -1;
        }

        /// <summary>
        /// Returns the cached index if there is one; otherwise it looks the ID up in the root
        /// data's filenames and caches the result. For example, filenames [a, b, c] with ID b give
        /// 1. An empty ID, missing data or an unlisted name returns 0 without caching, so the next
        /// call searches again.
        /// </summary>
        public int GetPaletteID()
        {
            if (!IsEmpty)
            {
                if (_paletteID == -1)
                {
                    AnimatedObject2dData data = GetRootAnimationData();
                    if (data != null && data.TextureFilenames.Contains(ID))
                    {
                        _paletteID = data.TextureFilenames.IndexOf(ID);
                        return _paletteID;
                    }
                }
                else
                    return _paletteID;
            }
            return 0;
        }

        public override List<string> GetValues()
        {
            AnimatedObject2dData data = GetRootAnimationData();
            if (data != null)
            {
                return data.TextureFilenames;
            }

            // Without root data, the list of choices is empty.
            return new List<string>(); ;
        }
    }

    internal class PaletteIDProvider : ICollectionIDProvider
    {
        public bool CacheList { get { return false; } }

        public global::System.Type IDType { get { return typeof(PaletteID); } }

        public CollectionID CreateID(CollectionID source, string id)
        {
            PaletteID newid = new PaletteID(id);

            // Only a PaletteID source passes on its source and source data; any other source
            // yields an ID with only its string set.
            if (source is PaletteID)
            {
                PaletteID bsource = (PaletteID)source;
                newid.Source = bsource.Source;
                newid.SourceData = bsource.SourceData;
            }
            return newid;
        }

        public IEnumerable<string> GetValues(CollectionID source)
        {
            // The cast assumes any non-null source is a PaletteID.
            if (source != null)
                return ((PaletteID)source).GetValues();
            return new List<string>();
        }
    }
}
