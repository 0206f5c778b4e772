/*
 * Overwrites the transform's Euler angles with Rotation in the one Unity callback selected by
 * UpdateType. TransformType picks whether they are applied as local or as world angles.
 */
using UnityEngine;

namespace Torviza.Utilities
{
    public class ForceRotation : MonoBehaviour
    {
        public Vector3 Rotation;
        public TransformType TransformType;
        public UpdateType UpdateType;

        private void Update()
        {
            if (UpdateType == UpdateType.Update)
            {
                DoForceRotation();
            }
        }

        private void FixedUpdate()
        {
            if (UpdateType == UpdateType.FixedUpdate)
            {
                DoForceRotation();
            }
        }

        /// <summary>
        /// LateUpdate runs after every Update, so choosing it overrides rotations that other
        /// scripts set earlier in the same frame.
        /// </summary>
        private void LateUpdate()
        {
            if (UpdateType == UpdateType.LateUpdate)
            {
                DoForceRotation();
            }
        }

        /// <summary>
        /// The angles are reapplied on each tick, so rotation from physics or other scripts is
        /// undone at the chosen point of the frame.
        /// </summary>
        private void DoForceRotation()
        {
            if (TransformType == TransformType.Local)
            {
                transform.localEulerAngles = Rotation;
            }
            if (TransformType == TransformType.World)
            {
                transform.eulerAngles = Rotation;
            }
        }
    }
}
