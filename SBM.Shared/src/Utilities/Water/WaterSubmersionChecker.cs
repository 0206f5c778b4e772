using UnityEngine;

namespace SBM.Shared.Utilities.Water
{
    /// <summary>
    /// Tells whether this object's position is under the surface of a Water, and how deep.
    /// </summary>
    public class WaterSubmersionChecker : MonoBehaviour
    {
        /// <summary>
        /// The height of the position above the surface of the Water it is in: negative under
        /// water, 0 outside any Water.
        /// </summary>
        public float Depth
        {
            get
            {
                var position = transform.position;
                var water = Water.GetWaterAtPoint(position);
                return water != null ? water.GetDepthAtPoint(position) : 0;
            }
        }

        public bool IsSubmersed => Depth < 0;
    }
}
