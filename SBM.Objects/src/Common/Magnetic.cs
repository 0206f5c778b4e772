/*
 * Holds a per-object magnetic force multiplier, defaulting to 1, for other code to read.
 */
using Torviza.Utilities.RigidbodyHelper;
using SBM.Shared;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities;
using UnityEngine;

namespace SBM.Objects.Common
{
    public class Magnetic : MonoBehaviour
    {
        public float MagneticForceMultiplier = 1f;
    }
}
