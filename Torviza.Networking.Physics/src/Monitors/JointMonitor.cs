/*
 * Tracks the ConfigurableJoint components on a rigidbody's GameObject and reports changes to each
 * joint's anchor, connected anchor and connected body. It uses the base class's default fetch, so
 * the base Refresh finds added and removed joints. The hooks keep one property monitor per joint,
 * keyed by instance id. PostRefresh polls the three properties of every joint and raises a
 * separate event for each one that changed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Torviza.Networking.Physics.Monitors {
    /// <summary>
    /// Tracks changes to properties of joints component attached to a gameobject.
    /// </summary>
    internal class JointMonitor : ComponentMonitor<ConfigurableJoint> {
        /// <summary>
        /// Keyed by joint instance id; OnComponentAdded and OnComponentRemoved keep it in step with
        /// the base snapshot.
        /// </summary>
        Dictionary<int, JointPropertyMonitor> properties;


        public event OnPropertyModified<ConfigurableJoint, Vector3> OnJointAnchorModified;
        public event OnPropertyModified<ConfigurableJoint, Vector3> OnJointConnectedAnchorModified;
        public event OnPropertyModified<ConfigurableJoint, Rigidbody> OnJointConnectedBodyModified;

        public JointMonitor(Rigidbody rb) : base(rb.gameObject) {
            properties = new Dictionary<int, JointPropertyMonitor>();
            // Reads the joints with GetComponents on the rigidbody's own GameObject, the same
            // object the base default fetch limits itself to.
            var configurableJoints = rb.GetComponents<ConfigurableJoint>();
            foreach (var configJoint in configurableJoints) {
                CreatePropertyMonitor(configJoint);
            }
        }

        void CreatePropertyMonitor(ConfigurableJoint joint) {
            // Dictionary.Add throws if a monitor for this instance id already exists.
            properties.Add(joint.GetInstanceID(), new JointPropertyMonitor(joint));
        }

        protected override void OnComponentAdded(ConfigurableJoint added) {
            CreatePropertyMonitor(added);
        }

        protected override void OnComponentRemoved(int instanceId) {
            properties.Remove(instanceId);
        }

        protected override bool PostRefresh() {
            bool modified = false;
            // The three checks are independent ifs with no early exit, so every property's
            // Previous value moves forward on each pass, and one joint can raise up to three
            // events in a single refresh.
            foreach (var joint in properties.Values) {
                if (joint.Anchor.Refresh()) {
                    OnJointAnchorModified?.Invoke(joint.Joint, joint.Anchor.Previous, joint.Anchor.Current);

                    modified = true;
                }
                if (joint.ConnectedAnchor.Refresh()) {
                    OnJointConnectedAnchorModified?.Invoke(joint.Joint, joint.ConnectedAnchor.Previous, joint.ConnectedAnchor.Current);

                    modified = true;
                }
                if (joint.ConnectedBody.Refresh()) {
                    OnJointConnectedBodyModified?.Invoke(joint.Joint, joint.ConnectedBody.Previous, joint.ConnectedBody.Current);

                    modified = true;
                }
            }
            return modified;
        }

        class JointPropertyMonitor {
            public ConfigurableJoint Joint { get; }
            public PropertyMonitor<ConfigurableJoint, Vector3> Anchor { get; }
            public PropertyMonitor<ConfigurableJoint, Vector3> ConnectedAnchor { get; }
            public PropertyMonitor<ConfigurableJoint, Rigidbody> ConnectedBody { get; }

            public JointPropertyMonitor(ConfigurableJoint configJoint) {
                Joint = configJoint;
                // Each lambda reads the joint's live value, so every Refresh samples the current
                // anchor, connected anchor and connected body.
                Anchor = new PropertyMonitor<ConfigurableJoint, Vector3>(Joint, () => Joint.anchor);
                ConnectedAnchor = new PropertyMonitor<ConfigurableJoint, Vector3>(Joint, () => Joint.connectedAnchor);
                ConnectedBody = new PropertyMonitor<ConfigurableJoint, Rigidbody>(Joint, () => Joint.connectedBody);
            }
        }
    }
}
