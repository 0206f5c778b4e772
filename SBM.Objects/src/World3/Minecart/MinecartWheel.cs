/*
 * Collects its child colliders and its first child mesh renderer on Awake, so MinecartRailJoint
 * can toggle wheel collisions against rails.
 */
using Torviza.Utilities;
using UnityEngine;

namespace SBM.Objects.World3.Minecart
{
    public class MinecartWheel : MonoBehaviour
    {
        [HideInInspector] public Collider[] Colliders;
        [HideInInspector] public MeshRenderer Model;

        void Awake()
        {
            Colliders = GetComponentsInChildren<Collider>();
            Model = GetComponentInChildren<MeshRenderer>();
        }
    }
}
