/*
 * Identifies one texture in an animator's animation data by name and resolves it to an index and a
 * Texture2D. A name matches either a full texture filename or the part of a filename left after
 * cutting off the length of the first filename. The resolved index is cached until the base class
 * invalidates it.
 */
namespace CalteRia.Graphics.Animations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using CalteRia.Attributes;
    using CalteRia.Helper;
    using CalteRia.Scene;

    public class AnimationTextureID : BaseAnimationCollectionID
    {
        /// <summary>
        /// Cached index into TextureFilenames, where -1 means not yet resolved. InvalidateCache
        /// resets it whenever the base class sees the ID or a source change.
        /// </summary>
        private int _textureID = -1;

        public AnimationTextureID() { }
        public AnimationTextureID(string id) : base(id)
        {
        }

        #region Properties
        [XmlIgnore]
        [Browsable(false)]
        public bool IsValid
        {
            get
            {
                if (!IsEmpty)
                {
                    var data = GetRootAnimationData();
                    if (data != null)
                    {
                        var prefix = data.TextureFilenames.FirstOrDefault();
                        // With the filenames "Tex" and "Tex_Hit", the prefix length is 3, so both
                        // "_Hit" and "Tex_Hit" match the second entry. An empty list finds no
                        // match without ever using the null prefix.
                        return data.TextureFilenames.Any(name => name == ID || (name.Length >= prefix.Length && name.Substring(prefix.Length) == ID));
                    }
                }
                return false;
            }
        }
        #endregion // Properties


        #region Methods

        public override void InvalidateCache()
        {
            base.InvalidateCache();
            _textureID = -1;
        }

        public Texture2D GetTexture()
        {
            var data = GetRootAnimationData();
            if (data == null)
                return null;
            var id = GetTextureID();
            // The bounds check rejects the -1 returned when there is no root data, and any index
            // past the end of a Textures list shorter than TextureFilenames.
            if (id >= 0 && id < data.Textures.Count)
                return data.Textures[id];
            return null;
        }

        public int GetTextureID()
        {
            if (!IsEmpty)
            {
                if (_textureID == -1)
                {
                    var data = GetRootAnimationData();
                    if (data != null)
                    {
                        // Starts at 0, so an unmatched ID resolves to the first texture. The loop
                        // does not stop on a match, so the last matching filename wins.
                        _textureID = 0;
                        var prefix = data.TextureFilenames.FirstOrDefault();
                        for (int i = 0; i < data.TextureFilenames.Count; ++i)
                        {
                            var name = data.TextureFilenames[i];
                            if (name == ID || (name.Length >= prefix.Length && name.Substring(prefix.Length) == ID))
                                _textureID = i;
                        }
                    }
                }
                // Stays -1 when no root data is available, so the next call tries again.
                return _textureID;
            }
            // An empty ID maps to index 0 and is not cached.
            return 0;
        }

        public override List<string> GetValues()
        {
            var result = new List<string>();
            var data = GetRootAnimationData();
            if (data != null)
            {
                var prefix = data.TextureFilenames.FirstOrDefault();
                foreach (var name in data.TextureFilenames)
                {
                    // Names shorter than the first filename are listed whole. The rest are listed
                    // by the part after the prefix length, which is the same form the ID match
                    // accepts.
                    var value = name.Length >= prefix.Length ? name.Substring(prefix.Length) : name;
                    result.Add(value);
                }
            }
            return result;
        }
        #endregion // Methods
    }
}
