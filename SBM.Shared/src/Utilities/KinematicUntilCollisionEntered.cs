using Torviza.Utilities.RigidbodyHelper;
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Shared.Utilities
{
    /// <summary>
    /// Responsible for setting a rigidbody to kinematic when the world is reset, 
    /// it becomes non-kinematic again once a collision is entered
    /// </summary>
    public class KinematicUntilCollisionEntered : MonoBehaviour, IWorldResettable
    {
        private Rigidbody rb;
        private void Start()
        {
            rb = GetComponent<Rigidbody>();
        }

        #region IWorldResettable Methods
        void IWorldResettable.OnWorldReset()
        {
            rb.SetKinematic(true);
        }
        #endregion

        /// <summary>
        /// Unity reports collisions only when one body is non-kinematic, so a held body is freed
        /// when a moving body touches it.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {
            rb.SetKinematic(false);
        }
    }
}
