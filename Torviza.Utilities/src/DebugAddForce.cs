/*
 * Pushes the sibling Rigidbody once with the serialized force and ForceMode whenever applyNow is
 * ticked, and clears the flag in that FixedUpdate so each tick gives a single push.
 */
using UnityEngine;

namespace Torviza.Utilities
{
    public class DebugAddForce : MonoBehaviour
    {
        [SerializeField] private Vector3 force;
        [SerializeField] private ForceMode forceMode;
        [SerializeField] private bool applyNow;

        private Rigidbody rb;

        void Awake()
        {
            rb = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            if (applyNow)
            {
                applyNow = false;
                rb.AddForce(force, forceMode);
            }
        }
    }
}
