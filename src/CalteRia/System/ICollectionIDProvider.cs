/*
 * Contract for a source of CollectionID values: given a source ID it lists the allowed string
 * values, builds a new ID from one of them, and reports the ID type and whether the list is
 * cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Xna.Framework;
using CalteRia.Serializer;

namespace CalteRia
{
    public interface ICollectionIDProvider
    {
        bool CacheList { get; }

        Type IDType { get; }

        CollectionID CreateID(CollectionID source, string id);

        IEnumerable<string> GetValues(CollectionID source);
    }
}
