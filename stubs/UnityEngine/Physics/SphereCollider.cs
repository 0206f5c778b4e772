// Stand-in for Unity's SphereCollider: a sphere scaled by the largest axis of the transform's scale.
using System;

namespace UnityEngine
{
    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius { get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius));
        public override Vector3 ClosestPoint(Vector3 position)
        {
            var c = WorldCenter; var d = position - c; float r = WorldRadius;
            return d.magnitude <= r ? position : c + d.normalized * r;
        }
        internal override bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var c = WorldCenter; float r = WorldRadius;
            var oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r;
            if (q <= 0f) return false;
            float disc = b * b - q;
            if (disc < 0f) return false;
            float d = -b - (float)Math.Sqrt(disc);
            if (d < 0f || d > maxDistance) return false;
            var p = ray.GetPoint(d);
            hit = new RaycastHit(this, p, (p - c).normalized, d);
            return true;
        }
    }
}
