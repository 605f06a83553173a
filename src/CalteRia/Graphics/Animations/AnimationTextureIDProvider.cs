/*
 * Plugs AnimationTextureID into the CollectionIDString provider mechanism. It builds replacement
 * IDs that keep the source animator and data of the ID they replace, and lists the texture names
 * available to choose from.
 */
namespace CalteRia.Graphics.Animations
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    class AnimationTextureIDProvider : CollectionIDStringProvider
    {
        #region Methods
        public override CollectionIDString CreateID(CollectionIDString source, string id)
        {
            var key = new AnimationTextureID(id);
            // Copying the sources keeps the new ID resolving against the same animation data as
            // the one it replaces. A source of any other type leaves the new ID with no sources.
            if (source is AnimationTextureID originalID)
                key.CopySources(originalID.Source, originalID.SourceData);
            return key;
        }

        public override IEnumerable<string> GetValues(CollectionIDString source)
        {
            // The direct cast throws InvalidCastException for a source that is not an
            // AnimationTextureID. A null source gets an empty list.
            if (source != null)
                return ((AnimationTextureID)source).GetValues();
            return new List<string>();
        }

        public override bool IsIDTypeSupported(Type type)
        {
            // Accepts AnimationTextureID and any type derived from it.
            return (typeof(AnimationTextureID).IsAssignableFrom(type));
        }
        #endregion // Methods
    }
}
