/*
 * Serializable wheel contact record: the contact point, the tangent direction and the collider
 * that was touched.
 */
using System;
using UnityEngine;

namespace SBM.Objects.World5.DirtBike
{
    [Serializable]
    public struct DirtBikeWheelContact
    {
        public Vector3 Point;

        public Vector3 TangentDir;

        public Collider ContactedCollider;
    }
}
