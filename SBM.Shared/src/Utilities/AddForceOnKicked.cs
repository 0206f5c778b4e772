using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Shared.Utilities
{
    /// <summary>
    /// A kick pushes a rigidbody (this object's own unless set) away from the kicker's feet.
    /// </summary>
    public class AddForceOnKicked : MonoBehaviour, IKickable
    {
        public Rigidbody AddForceTo;
        public float Force = 1f;

        private void Awake()
        {
            if (AddForceTo == null) AddForceTo = GetComponentInParent<Rigidbody>();
        }

        void IKickable.OnKicked(GameObject kicker, Vector3 point, Vector3 direction, Vector3 normal, float strength)
        {
            AddForceTo.AddForceAtPosition(-kicker.transform.up * (Force * strength), point, ForceMode.Impulse);
        }
    }
}
