using System;
using System.Collections.Generic;

namespace CalteRia.Scene
{
    /// <summary>
    /// The objects of a scene by id, so that handles, network messages and recordings can name an
    /// object by its Guid.
    /// </summary>
    public class GameObjectRegistry
    {
        readonly Dictionary<Guid, GameObject2d> _objects = new Dictionary<Guid, GameObject2d>();
        readonly object _lock = new object();

        /// <summary>Registers the object under its id; an object already there under that id is replaced.</summary>
        public void Register(GameObject2d gameObject)
        {
            lock (_lock)
            {
                _objects[gameObject.Id] = gameObject;
            }
        }

        /// <summary>Takes the object out, if it is the one registered under its id.</summary>
        public void Unregister(GameObject2d gameObject)
        {
            lock (_lock)
            {
                if (_objects.TryGetValue(gameObject.Id, out GameObject2d registered) && registered == gameObject)
                {
                    _objects.Remove(gameObject.Id);
                }
            }
        }

        /// <summary>The object registered under the id, or null.</summary>
        public GameObject2d Resolve(Guid id)
        {
            lock (_lock)
            {
                return _objects.TryGetValue(id, out GameObject2d gameObject) ? gameObject : null;
            }
        }

        public void ClearAll()
        {
            lock (_lock)
            {
                _objects.Clear();
            }
        }
    }
}
