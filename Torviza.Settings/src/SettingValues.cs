/*
 * Holds a sequence of values behind a provider function, fixed at construction or recomputed on
 * every access; Count, the indexer, IndexOfValue and Contains all read through that provider.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Torviza.Settings
{
    public class SettingValues<T>
    {
        private Func<T[]> f;
        
        /// <summary>
        /// Invokes the provider on every read, and a null provider yields null, which Count turns
        /// into zero.
        /// </summary>
        private T[] values => f?.Invoke();
        
        public SettingValues(T[] values)
        {
            f = () => values;
        }

        public SettingValues(Func<T[]> f_values)
        {
            f = f_values;
        }

        public int Count => values?.Length ?? 0;

        public int IndexOfValue(T value)
        {
            var tempValues = values;
            for (int i = 0; i < Count; i++)
                if (tempValues[i].Equals(value)) return i;

            throw new ArgumentOutOfRangeException(nameof(value), value, "Specified value was not found in Setting config.values!");
        }

        public T this[int index] => values[index];

        public bool Contains(T value)
        {
            return Count != 0 && values.Contains(value);
        }
    }
}
