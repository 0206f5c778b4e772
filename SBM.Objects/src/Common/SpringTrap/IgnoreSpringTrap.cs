/*
 * Marker: SpringTrap ignores collisions from a collider that carries this component.
 */
using UnityEngine;

namespace SBM.Objects.Common.SpringTrap
{
    public class IgnoreSpringTrap : MonoBehaviour
    {
    }
}
