// Stand-in for SplineMesh's CurveSample: a point on a spline, in the spline's space.
using UnityEngine;

namespace SplineMesh
{
    public partial struct CurveSample
    {
        public Vector3 location;
        public Vector3 tangent;
        public Vector3 up;
        public Vector3 normal;
        public Vector2 scale;
        public float roll;
    }
}
