using System;
using System.Collections.Generic;

namespace CalteRia.System.Utilities
{
    /// <summary>
    /// This pool is used only for C# memory allocations. It is useful when working with old C++ code that holds a reference to a C# object.
    /// Since it is important that this reference stays valid, we will not delete the object from C#'s memory, instead we'll just ignore it. 
    /// If we want to dispose of the object, we simply mark it as inactive, which will cause it to be reused later instead of allocating a new
    /// instance. The pool starts at an initial size defined in the class declaration. It is useful to avoid creating a lot of unnecessary
    /// C# objects and avoiding GC calls. The pool will resize itself accordingly.
    /// </summary>
    public class AllocationPool<T> where T : class, IPoolable, new()
    {
        private List<T> _pooledObjects;
        /// <summary>
        /// Lower bound for every resize, including a capacity passed to the constructor. A capacity
        /// of 3 still creates 8 objects.
        /// </summary>
        private const int POOL_MIN_SIZE = 8;

        /// <summary>
        /// This object represents a C# object whose purpose is thread locking
        /// If this is set, the pool is considered to be thread-safe
        /// </summary>
        public object Lock { get; set; }

        public AllocationPool()
        {
            _pooledObjects = new List<T>();

            ResizePool(POOL_MIN_SIZE);
        }

        public AllocationPool(int capacity)
        {
            _pooledObjects = new List<T>(capacity);

            ResizePool(capacity);
        }

        /// <summary>
        /// Looks for a deactivated object that can be reused and returns it
        /// </summary>
        private T FindInactiveObject()
        {
            // A linear scan that returns the first inactive object in list order, or null when all
            // are active.
            foreach (var item in _pooledObjects)
            {
                if (!item.Active)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Frees all the objects in the pool
        /// </summary>
        public void ReleasePool()
        {
            // thread safety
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
        /// Takes no lock itself, and ReleasePool wraps it in the lock.
        /// </summary>
        public void ReleasePoolInternal()
        {
            foreach (var item in _pooledObjects)
            {
                if (item.Active)
                {
                    item.Release();
                }
            }
        }

        /// <summary>
        /// Changes the pool capacity to a new value
        /// </summary>
        public void ResizePool(int capacity)
        {
            // Never let the pool go below its minimum size
            if (capacity < POOL_MIN_SIZE)
                capacity = POOL_MIN_SIZE;

            // thread safety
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

        private void ResizePoolInternal(int capacity)
        {
            // List<T>.Capacity throws ArgumentOutOfRangeException when set below Count, so a
            // capacity smaller than the current pool size is rejected.
            _pooledObjects.Capacity = capacity;

            // add new objects if necessary
            while (_pooledObjects.Count < capacity)
            {
                _pooledObjects.Add(new T());
            }
        }

        /// <summary>
        /// Returns an inactive object or allocates a new one and resizes the pool accordingly
        /// </summary>
        public T CreateObject()
        {
            // thread safety
            if (Lock != null)
            {
                T t;
                // Monitor locks are re-entrant, so the nested lock that ResizePool takes on the
                // same thread doesn't deadlock.
                lock (Lock)
                {
                    t = CreateObjectInternal();
                }
                return t;
            }
            else
            {
                return CreateObjectInternal();
            }
        }

        private T CreateObjectInternal()
        {
            // Get the first available object. If there are none, resize the pool.
            T t = FindInactiveObject();
            // resize the pool and try again
            if (t == null)
            {
                // Integer growth of one half, for example 8 to 12 to 18. Count is at least 8, so
                // the pool always grows here.
                ResizePool(_pooledObjects.Count * 3 / 2); // increase every time by 50% of the current size
                t = FindInactiveObject();
            }
            // Relies on new T() reporting Active false. Otherwise the search after growing finds
            // nothing and t is null here.
            t.Active = true;
            return t;
        }
    }
}
