using System;
using System.Collections.Generic;

namespace CalteRia.Utilities
{
    /// <summary>
    /// Represents an object pool that allows for the quick re-use of allocated memory.
    /// </summary>
    public class AllocationPool<T> where T : class, IPoolable, new()
    {
        /// <summary>
        /// Represents the minimum pool size.
        /// </summary>
        const Int32 POOL_MIN_SIZE = 8;

        /// <summary>
        /// The list of pooled objects that are able to be re-used.
        /// </summary>
        private List<T> _pooledObjects;

        /// <summary>
        /// Constructor for AllocationPool.
        /// </summary>
        public AllocationPool()
        {
            _pooledObjects = new List<T>();
            // Fills the list with POOL_MIN_SIZE new objects up front, so the first CreateObject
            // never has to grow the pool.
            ResizePool(POOL_MIN_SIZE);
        }

        /// <summary>
        /// Explicit constructor for AllocationPool.
        /// </summary>
        /// <param name="capacity">the initial size of the pool.</param>
        public AllocationPool(Int32 capacity)
        {
            _pooledObjects = new List<T>(capacity);
            ResizePool(capacity);
        }

        /// <summary>
        /// Gets or sets the object to lock on in order to ensure thread safety.
        /// </summary>
        public Object Lock
        {
            get;
            set;
        }

        /// <summary>
        /// Find an object that is inactive in the pool to initialize and return to the user.
        /// </summary>
        private T FindInactiveObject()
        {
            // Linear scan that returns the first inactive object, so a lookup costs O(n) in the
            // pool size.
            foreach (T pooledObject in _pooledObjects)
            {
                if (pooledObject.Active == false)
                {
                    return pooledObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Release all objects in the pool that are being used.
        /// </summary>
        public void ReleasePool()
        {
            if (Lock != null)
            {
                lock (Lock)
                {
                    ReleasePoolInternal();
                }
            }
            else
            {
                ReleasePoolInternal();
            }
        }

        /// <summary>
        /// Perform the actual object release. This is a thread-safe process.
        /// </summary>
        public void ReleasePoolInternal()
        {
            foreach (T pooledObject in _pooledObjects)
            {
                // Only objects still in use get Release called.
                if (pooledObject.Active)
                {
                    pooledObject.Release();
                }
            }
        }

        /// <summary>
        /// Resize the pool to the given capacity. No objects will be lost if the list is shrunk, but the re-usability of objects 
        /// into the list may be reduced.
        /// </summary>
        public void ResizePool(Int32 capacity)
        {
            // Any request below the minimum, including zero or a negative value, is raised to 8.
            if (capacity < POOL_MIN_SIZE)
            {
                capacity = POOL_MIN_SIZE;
            }

            // Locking only happens when a Lock object has been set. With no lock, callers on
            // several threads could be handed the same object.
            if (Lock != null)
            {
                lock (Lock)
                {
                    ResizePoolInternal(capacity);
                }
            }
            else
            {
                ResizePoolInternal(capacity);
            }
        }

        /// <summary>
        /// Perform the actual resizing of the object pool. This is a thread-safe process.
        /// </summary>
        private void ResizePoolInternal(Int32 capacity)
        {
            _pooledObjects.Capacity = capacity;

            // Only adds objects and never removes them, so anything already handed out stays
            // tracked.
            while (_pooledObjects.Count < capacity)
            {
                _pooledObjects.Add(new T());
            }
        }

        /// <summary>
        /// Create a new object from the pool.
        /// </summary>
        public T CreateObject()
        {
            T createdObject = null;

            if (Lock != null)
            {
                lock (Lock)
                {
                    createdObject = CreateObjectInternal();
                }
            }
            else
            {
                return CreateObjectInternal();
            }

            return createdObject;
        }

        /// <summary>
        /// Perform the actual re-usage of objects. This is a thread-safe process.
        /// </summary>
        private T CreateObjectInternal()
        {
            T pooledObject = FindInactiveObject();

            // Regrow the pool in the event we cannot find a free object to reuse.
            if (pooledObject == null)
            {
                // Grows by half again, so a full pool of 8 becomes 12 and one of 12 becomes 18.
                // New entries start inactive, so the second search finds one. Calling ResizePool
                // while the lock is held is fine because Monitor locks are re-entrant on the same
                // thread.
                ResizePool(_pooledObjects.Count * 3 / 2);
                pooledObject = FindInactiveObject();
            }

            // Marking the object active is what stops FindInactiveObject from returning it again
            // until it is released.
            pooledObject.Active = true;

            return pooledObject;
        }
    }
}
