/*
 * Multiplier that SpringTrap applies to its launch impulse for this collider; a value of 2 doubles
 * it.
 */
using UnityEngine;

namespace SBM.Objects.Common.SpringTrap
{
    [RequireComponent(typeof(Collider))]
    public class SpringTrapForceModifier : MonoBehaviour
    {
        public float Modifier = 1f;
    }
}
