using UnityEngine;

namespace Torviza.Utilities
{
    public class CancelRotation : MonoBehaviour
    {
        public bool CancelXRot, CancelYRot, CancelZRot;

        /// <summary>
        /// Runs in LateUpdate to undo rotation applied earlier in the frame; uses world angles, so
        /// parent rotation is cancelled too.
        /// </summary>
        private void LateUpdate()
        {
            //get current rot
            Vector3 rot = transform.eulerAngles;

            //set to 0 for any rotation you wish to cancel
            rot.x *= CancelXRot ? 0 : 1;
            rot.y *= CancelYRot ? 0 : 1;
            rot.z *= CancelZRot ? 0 : 1;

            //apply new rot
            transform.eulerAngles = rot;
        }
    }
}
