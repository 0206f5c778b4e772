// Stand-in for SplineMesh's SplineNode: a node's position, direction handle, up, scale and roll, in the spline's space.
using UnityEngine;

namespace SplineMesh
{
    public partial class SplineNode
    {
        public Vector3 Position { get; set; }
        public Vector3 Direction { get; set; }
        public Vector3 Up { get; set; } = Vector3.up;
        public Vector2 Scale { get; set; } = Vector2.one;
        public float Roll { get; set; }

        public SplineNode(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }
    }
}
