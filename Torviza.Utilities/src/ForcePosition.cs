/*
 * Overwrites the transform's position with Position in the one Unity callback selected by
 * UpdateType. TransformType picks whether the value is written as localPosition or as world
 * position.
 */
using UnityEngine;

namespace Torviza.Utilities
{
    public class ForcePosition : MonoBehaviour
    {
        public Vector3 Position;
        public TransformType TransformType;
        public UpdateType UpdateType;

        private void Update()
        {
            if (UpdateType == UpdateType.Update)
            {
                DoForcePosition();
            }
        }

        private void FixedUpdate()
        {
            if (UpdateType == UpdateType.FixedUpdate)
            {
                DoForcePosition();
            }
        }

        /// <summary>
        /// LateUpdate runs after every Update, so choosing it overrides positions that other
        /// scripts set earlier in the same frame.
        /// </summary>
        private void LateUpdate()
        {
            if (UpdateType == UpdateType.LateUpdate)
            {
                DoForcePosition();
            }
        }

        /// <summary>
        /// Written every tick, so movement from physics or other scripts in between is undone at
        /// the chosen point of the frame.
        /// </summary>
        private void DoForcePosition()
        {
            if (TransformType == TransformType.Local)
            {
                transform.localPosition = Position;
            }
            if (TransformType == TransformType.World)
            {
                transform.position = Position;
            }
        }
    }
}
