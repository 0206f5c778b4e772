/*
 * Copies the sibling collider's world-space bounds into serialized fields on each physics step so
 * they show in the inspector. It also draws those cached bounds as a red wire box in the scene
 * view.
 */
using UnityEngine;

namespace Torviza.Utilities
{
    public class GizmosDrawColliderBounds : MonoBehaviour
    {
        [Header("Debug Values")]
        [SerializeField]
        private Vector3 BoundsMin;

        [SerializeField]
        private Vector3 BoundsMax;

        [SerializeField]
        private Vector3 BoundsCenter;

        [SerializeField]
        private Vector3 BoundsSize;

        private Collider col;

        private void Awake()
        {
            this.col = this.GetComponent<Collider>();
        }

        private void FixedUpdate()
        {
            this.BoundsMin = col.bounds.min;
            this.BoundsMax = col.bounds.max;
            this.BoundsCenter = col.bounds.center;
            this.BoundsSize = col.bounds.size;
        }

        private void OnDrawGizmos()
        {
            // col is set only in Awake and is not serialized. Outside play mode, where this
            // component's Awake does not run, nothing is drawn.
            if (col != null)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireCube(BoundsCenter, BoundsSize);
            }
        }
    }
}
