using UnityEngine;

namespace SBM.Shared
{
    /// <summary>
    /// Disables the Player jump controller that is applied to the Rigidbody of the player Ragdoll when an interractable component is grabbed.
    /// </summary>
    public class SuppressPlayerJumpForce : MonoBehaviour
    {
        public bool SuppressJumpForce = true;
    }
}
