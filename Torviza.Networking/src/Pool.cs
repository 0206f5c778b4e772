/*
 * Generic free list for reference types with a parameterless constructor: GetNew takes the first
 * pooled instance or constructs one, and Recycle adds an instance back.
 */
using System;
using System.Collections.Generic;
using System.Linq;



namespace Torviza.Networking {
    internal class Pool<T> where T : class, IResettable, new() {
        
        private List<T>  pool = new List<T>();



        public T      GetNew() {
                                T t;

                                if (0 < pool.Count) {   t = pool[0];    pool.RemoveAt(0);   }
                                else                {   t = new T();    }

                                return t;
                            }

        /// <summary>
        /// The Contains check is a linear scan that stops an instance from being pooled twice and
        /// then handed out to two callers.
        /// </summary>
        public void     Recycle(T poolable) { if (pool != null && !pool.Contains(poolable)) pool.Add(poolable); }
    }
}
