using System;
using UnityEngine;

namespace SBM.Shared.Utilities.Water
{
    /// <summary>
    /// One spring of the water's surface. A class, because Water moves the points it holds in
    /// place and tells them apart by reference.
    /// </summary>
    [Serializable]
    public class WaterPoint
    {
        public Vector3 Position;
        public float Velocity;
        public float LeftDelta;
        public float RightDelta;
    }
}
