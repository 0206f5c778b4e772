/*
 * Keeps a snapshot of components of type T and, on each Refresh, reports which ones appeared or
 * disappeared since the last call. Components come from a fetch delegate, or by default from the
 * given GameObject itself, inactive ones included. Refresh refetches, compares instance ids with
 * the previous snapshot and calls the protected hook and then the public event for each add or
 * removal. It then runs PostRefresh so subclasses can check per-component properties, and raises
 * OnModified once if anything changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Torviza.Networking.Physics.Monitors {
    internal abstract class ComponentMonitor<T> : IEnumerable<T> where T : Component {
        List<T> components;
        List<int> currentIds;
        List<int> previousIds;
        FetchComponents<T> fetchComponents;

        public event Action<T> OnAdded;
        public event Action<int> OnRemoved;
        public event Action OnModified;

        /// <summary>
        /// Drops entries Unity reports as destroyed (== null) before returning, so the indexer,
        /// Count and enumeration never yield them; this edits the stored list in place.
        /// </summary>
        protected List<T> Components {
            get {
                for (int i = components.Count - 1; i >= 0; i--) {
                    if (components[i] == null)
                        components.RemoveAt(i);
                }
                return components;
            }
        }
        public T this[int i] => Components[i];
        public int Count => Components.Count;
        
        protected ComponentMonitor(GameObject g, FetchComponents<T> fetchComps = null) {
            components = new List<T>();
            previousIds = new List<int>();
            currentIds = new List<int>();

            // Default fetch: GetComponentsInChildren with includeInactive true, then removes every
            // result not on g itself, so only g's own components remain.
            fetchComponents = fetchComps ?? new FetchComponents<T>((List<T> output) => {
                output.Clear();
                g.GetComponentsInChildren<T>(true, output);
                for (int i = output.Count - 1; i >= 0; i--) {
                    if (output[i].gameObject != g)
                        output.RemoveAt(i);
                }
            });
            fetchComponents?.Invoke(components);
            foreach (var comp in components) {
                currentIds.Add(comp.GetInstanceID());
            }
            // Previous ids start equal to the current ones, so components present at construction
            // are not reported as added by the first Refresh.
            previousIds.AddRange(currentIds);
        }

        public bool Refresh() {
            bool modified = false;
            components.Clear();
            fetchComponents?.Invoke(components);
            currentIds.Clear();
            foreach (var comp in components) {
                currentIds.Add(comp.GetInstanceID());
            }

            for (int i = 0; i < components.Count; i++) {
                var comp = components[i];
                // List.Contains is a linear scan, so this diff costs roughly components times
                // previous ids.
                if (!previousIds.Contains(comp.GetInstanceID())) {
                    // The hook runs before the event, so a subclass has its per-component state in
                    // place before listeners see the addition.
                    OnComponentAdded(comp);
                    OnAdded?.Invoke(comp);
                    modified = true;
                }
            }

            foreach (var id in previousIds) {
                if (!currentIds.Contains(id)) {
                    // A removal is reported by id only, since the component itself may already be
                    // destroyed.
                    OnComponentRemoved(id);
                    OnRemoved?.Invoke(id);
                    modified = true;
                }
            }

            previousIds.Clear();
            previousIds.AddRange(currentIds);
            // PostRefresh runs after the id lists are updated and the hooks have run, so
            // subclasses poll an up-to-date set. Example: one collider added and nothing else
            // changed gives modified true, and OnModified fires once.
            modified |= PostRefresh();
            if (modified)
                OnModified?.Invoke();
            return modified;
        }

        protected virtual bool PostRefresh() => false;

        protected virtual void OnComponentAdded(T added) { }

        protected virtual void OnComponentRemoved(int instanceId) { }

        #region enumerator
        /// <summary>
        /// Reads Components on every step, so destroyed entries are pruned while enumerating.
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator() {
            for (int i = 0; i < Components.Count; i++) {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            for (int i = 0; i < Components.Count; i++) {
                yield return this[i];
            }
        }
        #endregion
    }
}
