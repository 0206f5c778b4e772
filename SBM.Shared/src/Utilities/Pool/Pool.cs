using System.Collections.Generic;

namespace SBM.Shared.Utilities.Pool
{
    /// <summary>
    /// Reuses instances: GetNew takes a returned one if any, else makes one.
    /// </summary>
    public class Pool<T> where T : class, IPoolable, new()
    {
        private readonly List<T> pool = new List<T>();

        public T GetNew()
        {
            if (pool.Count == 0) return new T();

            var t = pool[0];
            pool.RemoveAt(0);
            return t;
        }

        public void ReturnToPool(T poolable)
        {
            if (!pool.Contains(poolable)) pool.Add(poolable);
        }
    }
}
