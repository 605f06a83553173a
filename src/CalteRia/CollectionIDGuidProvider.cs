/*
 * Abstract base for ICollectionIDGuidProvider implementations: subclasses supply ID creation,
 * value listing, name lookup and type support, while the generic-ID lookup defaults to reporting
 * no match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CalteRia
{
    public abstract class CollectionIDGuidProvider : ICollectionIDGuidProvider
    {
        public abstract bool CacheList { get; }
        public abstract CollectionIDGuid CreateID(CollectionIDGuid source, string id);
        public abstract IEnumerable<string> GetValues(CollectionIDGuid source, PropertyDescriptor property = null);

        public abstract string GetName(CollectionIDGuid source, Guid id);
        public abstract bool IsIDTypeSupported(Type type);

        /// <summary>
        /// Unless overridden, this reports no generic ID type by setting resultType to null and
        /// returning false.
        /// </summary>
        public virtual bool TryGetGenericID(Type type, out Type resultType)
        {
            resultType = null;
            return false;
        }
    }
}
