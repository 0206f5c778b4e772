/*
 * Watches the colliders that the rigidbody's GetChildColliders delegate returns, and reports when
 * any collider's isTrigger flag flips. The base ComponentMonitor finds added and removed colliders
 * by instance id and calls the add and remove hooks here, which keep one property monitor per
 * collider in a dictionary. PostRefresh then polls every tracked isTrigger and raises
 * OnIsTriggerModified with the old and new value.
 */
using System.Collections.Generic;
using Torviza.Networking.Physics.Utilities;
using UnityEngine;

namespace Torviza.Networking.Physics.Monitors {
    internal class ColliderMonitor : ComponentMonitor<Collider> {
        Rigidbody rb;
        Dictionary<int, ColliderPropertyMonitor> properties;

        public event OnPropertyModified<Collider, bool> OnIsTriggerModified;

        public ColliderMonitor(Rigidbody rb) : base(rb.gameObject, rb.GetChildColliders) {
            this.rb = rb;
            properties = new Dictionary<int, ColliderPropertyMonitor>();
            foreach (var col in Components) {
                // The base constructor has already fetched the starting colliders and recorded
                // their ids, so these get monitors now and are not reported as added on the first
                // Refresh.
                CreateColliderPropertyMonitor(col);
            }
        }

        void CreateColliderPropertyMonitor(Collider col) {
            // Dictionary.Add throws if an entry with the same instance id already exists.
            properties.Add(col.GetInstanceID(), new ColliderPropertyMonitor(col));
        }

        protected override void OnComponentAdded(Collider added) {
            CreateColliderPropertyMonitor(added);
        }

        protected override void OnComponentRemoved(int instanceId) {
            properties.Remove(instanceId);
        }

        protected override bool PostRefresh() {
            bool modified = false;
            foreach (var property in properties.Values) {
                // Refresh moves Current into Previous before it reads again, so the event carries
                // the values from the last two polls.
                if (property.IsTrigger.Refresh()) {
                    OnIsTriggerModified?.Invoke(property.Collider, property.IsTrigger.Previous, property.IsTrigger.Current);

                    modified = true;
                }
            }
            return modified;
        }

        class ColliderPropertyMonitor {
            public Collider Collider { get; }
            public PropertyMonitor<Collider, bool> IsTrigger { get; }

            public ColliderPropertyMonitor(Collider col) {
                Collider = col;
                IsTrigger = new PropertyMonitor<Collider, bool>(Collider, () => col.isTrigger);
            }
        }
    }
}
