using UnityEngine;

namespace SBM.Shared.Utilities.Water
{
    /// <summary>
    /// Marks a collider that Water leaves out of its buoyancy and drag.
    /// </summary>
    public class WaterIgnoreBuoyancy : MonoBehaviour
    {
    }
}
