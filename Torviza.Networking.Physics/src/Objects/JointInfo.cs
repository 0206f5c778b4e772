/*
 * Serializable record of a joint's instance id and connected rigidbody, whose setters only this
 * assembly can call.
 */
using UnityEngine;

namespace Torviza.Networking.Physics.Objects {
    [System.Serializable]
    public struct JointInfo {
        [SerializeField] int instanceId;
        [SerializeField] Rigidbody connectedBody;

        public int InstanceId { get => instanceId; internal set => instanceId = value; }
        public Rigidbody ConnectedBody { get => connectedBody; internal set => connectedBody = value; }
    }
}
