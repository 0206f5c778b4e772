/*
 * Locks the local position, rotation and scale to the values captured in OnEnable, but only in the
 * editor outside play mode. In play mode Update changes nothing.
 */
using UnityEngine;

namespace Torviza.Utilities
{
    [ExecuteInEditMode]
    public class FreezeLocalTransform : MonoBehaviour
    {
        private Vector3 startingLocalPosition;
        private Vector3 startingLocalEulerAngles;
        private Vector3 startinglocalScale;

        /// <summary>
        /// Disabling and re-enabling the component captures the current values as the new frozen
        /// pose.
        /// </summary>
        private void OnEnable()
        {
            startingLocalPosition = transform.localPosition;
            startingLocalEulerAngles = transform.localEulerAngles;
            startinglocalScale = transform.localScale;
        }

        private void Update()
        {
            if (Application.isEditor && !Application.isPlaying)
            {
                this.transform.localPosition = startingLocalPosition;
                this.transform.localEulerAngles = startingLocalEulerAngles;
                this.transform.localScale = startinglocalScale;
            }
        }
    }
}
