/*
 * Optionally replaces the Rigidbody's center of mass with a local-space value at Start, and
 * applies it again when the inspector changes during play. With DebugDrawCOM on and the object
 * selected, it draws a blue sphere. In play mode the sphere sits at the live world center of mass.
 * Otherwise it sits at the override point transformed to world space.
 */
using UnityEngine;

namespace Torviza.Utilities
{
    public class CenterOfMassUtility : MonoBehaviour
    {
        [Header("Override Center of Mass")]
        [SerializeField] private bool OverrideCOM;
        [SerializeField] private Vector3 OverridingCOM;
        [SerializeField] private bool DebugDrawCOM;

        private Rigidbody rb;

        private void OnDrawGizmosSelected()
        {
            if (DebugDrawCOM)
            {
                Gizmos.color = Color.blue;

                if (Application.isPlaying)
                {
                    // Fetches the Rigidbody lazily in case Start has not cached it yet.
                    if (rb == null) rb = GetComponent<Rigidbody>();
                    Gizmos.DrawWireSphere(rb.worldCenterOfMass, 0.1f);
                }
                else
                {
                    Gizmos.DrawWireSphere(transform.TransformPoint(OverridingCOM), 0.1f);
                }
            }
        }

        //when a change is made in the inspector:
        private void OnValidate()
        {
            // Acts only in play mode, and turning OverrideCOM off here does not restore the
            // earlier center of mass.
            if (Application.isPlaying)
            {
                Rigidbody rb = GetComponent<Rigidbody>();
                if (OverrideCOM)
                {
                    rb.centerOfMass = OverridingCOM;
                }
            }
        }

        private void Start()
        {
            rb = GetComponent<Rigidbody>();

            if (OverrideCOM)
            {
                rb.centerOfMass = OverridingCOM;
            }
        }
    }
}
