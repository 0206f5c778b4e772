using System.Collections.Generic;
using UnityEngine;

namespace Torviza.Utilities
{
    /// <summary>
    /// Records the local pose of every rigidbody under this object when it wakes, and puts a body
    /// back in that pose at rest.
    /// </summary>
    public class RestPoseRecorder : MonoBehaviour
    {
        private readonly Dictionary<Rigidbody, (Vector3 position, Quaternion rotation)> restPoses =
            new Dictionary<Rigidbody, (Vector3, Quaternion)>();

        private void Awake()
        {
            foreach (var rb in GetComponentsInChildren<Rigidbody>(true))
            {
                restPoses[rb] = (rb.transform.localPosition, rb.transform.localRotation);
            }
        }

        /// <summary>
        /// A body that was not under this object when it woke is left as it is.
        /// </summary>
        public void Restore(Rigidbody rb)
        {
            if (rb == null || !restPoses.TryGetValue(rb, out var pose))
            {
                return;
            }
            rb.transform.localPosition = pose.position;
            rb.transform.localRotation = pose.rotation;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        public void RestoreAll()
        {
            foreach (var rb in restPoses.Keys)
            {
                Restore(rb);
            }
        }
    }
}
