/*
 * Logs, in the editor only and only when debug reporting is on, which colliders the wheel
 * colliders hit.
 */
using System.Linq;
using UnityEngine;
using Torviza.Utilities;

namespace SBM.Objects.World3.Minecart
{
    public class Minecart : MonoBehaviour
    {
        [Header("Wheels")]
        [SerializeField] MeshCollider[] wheelColliders;
        [SerializeField] bool DebugReportWheelCollisions;

        private void OnCollisionEnter(Collision collision)
        {
            // In builds this returns at once, so the contact loop never runs.
            if (!Application.isEditor)
                return;

            foreach (var contact in collision.contacts)
            {
                // A contact counts as self impact when a wheel collider touches a collider that
                // has no rigidbody; such contacts are not logged.
                bool selfImpact = contact.otherCollider.attachedRigidbody == null
                    && wheelColliders.Contains<Collider>(contact.thisCollider);

                if (DebugReportWheelCollisions && !selfImpact)
                {
                    if (Application.isEditor && wheelColliders.Contains<Collider>(contact.thisCollider))
                    {
                        Debug.Log($"Minecart: {contact.thisCollider.name} collided with {contact.otherCollider}");
                    }
                }
            }
        }
    }
}
