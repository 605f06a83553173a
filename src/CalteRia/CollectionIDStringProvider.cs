using System;
using System.Collections.Generic;

namespace CalteRia
{
    /// <summary>
    /// Provide string id values to this instance. Abstract to allow sub-classes to use 
    /// </summary>
    public abstract class CollectionIDStringProvider : ICollectionIDStringProvider
    {
        /// <summary>
        /// Create a CollectionIDString object, using the implementing type, for two sides of a networking packet. 
        /// </summary>
        /// <param name="source">The dynamic source, Serializer or Deserializer</param>
        /// <param name="id">The id string returned by GetKeys</param>
        /// <returns>A new type for populating, specific to this provider</returns>
        public abstract CollectionIDString CreateID(CollectionIDString source, string id);

        /// <summary>
        /// Return an enumerble collection of strings which are valid ids for collected reference objects.
        /// For example a collection of all references in a LevelReferenceContainer
        /// </summary>
        /// <returns>An enumerable collection of valid string ids</returns>
        public abstract IEnumerable<string> GetValues(CollectionIDString source);

        /// <summary>
        /// Whether this provider sssists in the serialized type? Used to allow a nonspecific instance
        /// to try and find such a provider to help it acquire appropriate ids
        /// </summary>
        /// <param name="type">The serializable type, e.g. a level scene</param>
        /// <returns>True if this provider maps to the type</returns>
        public abstract bool IsIDTypeSupported(Type type);

        /// <summary>
        /// Sometimes a reference to a source will be dynamic, or typed as just a game object. This gives it a chance
        /// to identity type of who refers to it if a generic type
        /// </summary>
        /// <param name="type">The type of the object</param>
        /// <param name="resultType">The type to use for identification</param>
        /// <returns>True if we want to override the type</returns>
        public virtual bool TryGetGenericID(Type type, out Type resultType)
        {
            // By default the type is never overridden and resultType is null; subclasses override
            // this to map generic referrers to a concrete type.
            resultType = null;
            return false;
        }

        /// <summary>
        /// Subscribers are told when the set of valid ids may have changed; the args are always
        /// null.
        /// </summary>
        public event EventHandler UpdatedList;

        protected void TriggerUpdateListEvent()
        {
            UpdatedList?.Invoke(this, null);
        }
    }
}
