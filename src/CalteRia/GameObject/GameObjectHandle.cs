/*
 * Refers to a scene object by Guid instead of by reference. The handle keeps only ID and resolves
 * Object through the active scene's registry on each access, so Object is null when no scene is
 * active or the ID is not found. Equality, ordering and hashing all go through ID.
 * GameObjectHandleProvider lets editors pick handles by object name: it maps names to handles with
 * CreateID, maps Guids back to names with GetName, and lists candidate names from the active
 * scene.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Attributes;
using CalteRia.Helper;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.TypeConverters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CalteRia.GameObject
{
    [TypeConverter(typeof(GameObjectHandleTypeConverter))]
    [Serializable]
    public class GameObjectHandle : CollectionIDGuidIndexed
    {
        /// <summary>
        /// Shared handle with an empty Guid, which IsValid reports as invalid.
        /// </summary>
        public static GameObjectHandle Invalid = new GameObjectHandle();

        public GameObjectHandle()
        {
            ID = Guid.Empty;
        }

        public GameObjectHandle(GameObject2d obj)
        {
            ID = obj.Id;
        }

        public GameObjectHandle(Guid id)
        {
            ID = id;
        }

        public T To<T>() where T: GameObject2d
        {
            return Object as T;
        }

        public static explicit operator GameObject2d(GameObjectHandle h)
        {
            return h.Object;
        }

        public override string ToString()
        {
            return ID.ToString();
        }

        public override int GetHashCode()
        {
            // The hash comes from the ID's string form, so handles that Equals treats as equal
            // also hash the same.
            return SyrirenMath.GetDeterministicHashCode(ID.ToString());
        }

        public override bool Equals(object obj)
        {
            // Check for null values and compare run-time types.
            if (obj == null || GetType() != obj.GetType())
                return false;

            GameObjectHandle gameObject = (GameObjectHandle)obj;
            return ID.Equals(gameObject.ID);
        }

        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            // Comparing against an object of another type throws ArgumentException instead of
            // returning an order.
            if (GetType() != obj.GetType()) throw new ArgumentException();
            return ID.CompareTo((obj as GameObjectHandle).ID);
        }

        public override string GetString()
        {
            if (IsValid)
                return Object.Name;

            return "";
        }

        public GameObject2d Object => Scene2d.Active?.Registry.Resolve(ID);
        /// <summary>
        /// IsValid needs both a non-empty ID and a successful registry lookup. A handle whose
        /// object the registry no longer resolves becomes invalid while its ID stays the same.
        /// </summary>
        public bool IsValid => ID != Guid.Empty && Object != null;
    }

    [Serializable]
    public class GameObjectHandleListWrapper
    {
        public GameObjectHandle Handle { get; set; } = new GameObjectHandle();

        public override string ToString()
        {
            return Handle.ToString();
        }
    }

    public class GameObjectHandleProvider : CollectionIDGuidProvider
    {
        /// <summary>
        /// The name list is not cached, so GetValues runs against the active scene each time.
        /// </summary>
        public override bool CacheList => false;

        public override CollectionIDGuid CreateID(CollectionIDGuid source, string id)
        {
            var go = Scene2d.Active.GetGameObject2dByName(id);
            if (go != null)
                return new GameObjectHandle(go);
            // An unknown name yields a handle with an empty ID, not null.
            return new GameObjectHandle(Guid.Empty);
        }

        public override IEnumerable<string> GetValues(CollectionIDGuid source, PropertyDescriptor property = null)
        {
            Type supportedType = null;
            if (property != null)
            {
                // A FilterAttribute on the property narrows the list to objects whose type is
                // assignable to its SupportedType; without one, every object's name is listed.
                var filterAttrib = property.Attributes.OfType<FilterAttribute>().FirstOrDefault();
                if (filterAttrib != null)
                    supportedType = filterAttrib.SupportedType;
            }

            foreach (var objData in Scene2d.Active.GameObject2dList)
            {
                if (supportedType == null || supportedType.IsAssignableFrom(objData.GameObject.GetType()))
                    yield return objData.GameObject.Name;
            }
        }

        public override string GetName(CollectionIDGuid source, Guid id)
        {
            var go = Scene2d.Active.Registry.Resolve(id);
            if (go != null)
                return go.Name;
            return null;
        }

        public override bool IsIDTypeSupported(Type type)
        {
            return typeof(GameObjectHandle).IsAssignableFrom(type);
        }
    }
}
