/*
 * Sizes a tank mesh and its water volume from a tank size, margins and insets; it runs once from
 * the inspector flag or from the context menu.
 */
using Torviza.Utilities;
using SBM.Shared.Utilities.Water;
using UnityEngine;

namespace SBM.Objects.World5
{
    public class WaterTank : MonoBehaviour
    {
        [SerializeField] MeshSliceAndStretch tank;
        [SerializeField] Water water;

        [Header("Config")]
        [SerializeField] Vector2 tankSize;
        [SerializeField] Vector2 tankMargins;
        [SerializeField] float waterEdgeInset;
        [SerializeField] float waterTopInset;

        const float TankZWidth = 1.15f;
        const float WaterZWidth = 1.05f;

        [Header("Regenerate")]
        [SerializeField] bool regenerateNow;


        void OnValidate()
        {
            if (!regenerateNow) return;

            regenerateNow = false;
            Regenerate();
        }


        [ContextMenu("Regenerate")]
        void Regenerate()
        {
            // Inner size is the outer size minus the margins, e.g. 4 × 3 with margins 0.4 × 0.2
            // gives 3.6 × 2.8.
            var innerSizeV = tankSize.x - tankMargins.x;
            var innerSizeH = tankSize.y - tankMargins.y;
            var tankCornerX = tankSize.x * 0.5f;
            var tankCornerY = tankSize.y * 0.5f;

            tank.Size = new Vector3(innerSizeV, innerSizeH, TankZWidth);
            // The tank is placed at half the outer size, (2, 1.5) in that example.
            tank.transform.localPosition = new Vector3(tankCornerX, tankCornerY, 0);

            // The collider gets the filter's shared mesh, the mesh the stretch step sizes.
            tank.GetComponent<MeshCollider>().sharedMesh = tank.GetComponent<MeshFilter>().sharedMesh;

            // The water narrows by the edge inset on both sides and rises by the top inset: an
            // inset of 0.1 gives width 3.4, placed at x = 0.3.
            water.Width = innerSizeV - 2 * waterEdgeInset;
            water.Height = innerSizeH + waterTopInset;

            water.transform.localPosition = new Vector3
                (0.5f * tankMargins.x + waterEdgeInset, 0.5f * tankMargins.y, 0);
            water.transform.localScale = new Vector3(1, 1, WaterZWidth);
        }
    }
}
