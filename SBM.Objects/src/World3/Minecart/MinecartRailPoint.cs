/*
 * Serializable rail sample that holds a position with its tangent and normal vectors.
 */
using System;
using UnityEngine;

namespace SBM.Objects.World3.Minecart
{
    [Serializable]
    public struct MinecartRailPoint
    {
        public Vector3 Position;

        public Vector3 Tangent;

        public Vector3 Normal;
    }
}
