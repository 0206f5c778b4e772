/*
 * Samples a value through a delegate and remembers the last two readings; Refresh reports and
 * raises OnModified when they differ under the default equality comparer. The non-generic base
 * class lets monitors of different value types be held by one type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Torviza.Networking.Physics.Monitors {
    public abstract class PropertyMonitor {
        protected PropertyMonitor() {
        }
    }

    public class PropertyMonitor<T1, T2> : PropertyMonitor {
        System.Func<T2> property;
        T1 target;

        public T2 Current { get; private set; }
        public T2 Previous { get; private set; }

        public event OnPropertyModified<T1, T2> OnModified;

        public PropertyMonitor(T1 target, System.Func<T2> propertyFunc) {
            this.target = target;
            property = propertyFunc;
            Current = propertyFunc();
            // Previous starts equal to Current, so the first Refresh reports only changes made
            // after construction.
            Previous = Current;
        }

        public bool Refresh() {
            Previous = Current;
            Current = property();
            // Uses EqualityComparer<T2>.Default; for Vector3 that is Vector3.Equals, which
            // compares components exactly.
            bool differs = !EqualityComparer<T2>.Default.Equals(Previous, Current);
            if (differs)
                OnModified?.Invoke(target, Previous, Current);
            return differs;
        }
    }
}
