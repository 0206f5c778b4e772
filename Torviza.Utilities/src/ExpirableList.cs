using System;
using System.Collections.Generic;

namespace Torviza.Utilities
{
    /// <summary>
    /// Items that expire after a delay. Update counts the delays down and raises OnExpired for
    /// each item whose delay has run out, removing it first.
    /// </summary>
    public class ExpirableList<T>
    {
        public event Action<T> OnExpired;

        private readonly Dictionary<T, float> remaining = new Dictionary<T, float>();
        private readonly List<T> expired = new List<T>();

        public int Count => remaining.Count;

        /// <summary>
        /// Adds the item, or restarts its delay if it is already listed.
        /// </summary>
        public void Set(T item, float delay)
        {
            remaining[item] = delay;
        }

        public bool Remove(T item)
        {
            return remaining.Remove(item);
        }

        public void Clear()
        {
            remaining.Clear();
        }

        public void Update(float deltaTime)
        {
            expired.Clear();
            foreach (var item in new List<T>(remaining.Keys))
            {
                float left = remaining[item] - deltaTime;
                remaining[item] = left;
                if (left <= 0)
                {
                    expired.Add(item);
                }
            }
            // Removed before the handlers run, so a handler may set the item again.
            foreach (var item in expired)
            {
                remaining.Remove(item);
            }
            foreach (var item in expired)
            {
                OnExpired?.Invoke(item);
            }
        }
    }
}
