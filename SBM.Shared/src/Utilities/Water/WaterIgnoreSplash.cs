using UnityEngine;

namespace SBM.Shared.Utilities.Water
{
    /// <summary>
    /// Marks a collider, or every collider of a rigidbody, that makes no splash when it enters or
    /// leaves Water.
    /// </summary>
    public class WaterIgnoreSplash : MonoBehaviour
    {
        public static bool ColliderIgnoresSplashes(Collider col)
        {
            if (col.TryGetComponent<WaterIgnoreSplash>(out _))
            {
                return true;
            }

            var rb = col.attachedRigidbody;
            return rb != null && rb.TryGetComponent<WaterIgnoreSplash>(out _);
        }
    }
}
