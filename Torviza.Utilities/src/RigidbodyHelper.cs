using UnityEngine;

namespace Torviza.Utilities.RigidbodyHelper
{
    public static class RigidbodyHelper
    {
        /// <summary>
        /// A body made kinematic loses its velocities first, so it does not carry them on when
        /// released.
        /// </summary>
        public static void SetKinematic(this Rigidbody rb, bool kinematic)
        {
            if (kinematic && !rb.isKinematic)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
            rb.isKinematic = kinematic;
        }
    }
}
