// Stand-in for Unity's Collider: a shape whose world bounds the physics queries test; no contact solving.
using System;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        internal bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        public bool hasModifiableContacts { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        PhysicMaterial m_Material;
        public PhysicMaterial material
        {
            get
            {
                if (m_Material == null) { m_Material = sharedMaterial != null ? Instantiate(sharedMaterial) : new PhysicMaterial(); sharedMaterial = m_Material; }
                return m_Material;
            }
            set { m_Material = value; sharedMaterial = value; }
        }
        public Rigidbody attachedRigidbody => m_GameObject?.GetComponentInParent<Rigidbody>(true);
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        internal bool Live => !m_Destroyed && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && !m_GameObject.m_IsAsset;

        // Closest point on the world bounds (the shape for spheres); the point itself when inside.
        public virtual Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!Live) return false;
            return Intersect(ray, maxDistance, out hitInfo);
        }

        internal virtual bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            // Unity tests the collider's shape, but here the test uses the world bounds box. The
            // normal is the axis of the face nearest the hit: a hit at (1,0.2,0) from the centre
            // with extents (1,1,1) gives (1,0,0).
            var b = bounds;
            if (b.Contains(ray.origin)) return false;
            if (!b.IntersectRay(ray, out float d) || d > maxDistance || d < 0f) return false;
            var p = ray.GetPoint(d);
            var local = p - b.center; var e = b.extents;
            Vector3 n;
            float ax = Math.Abs(Math.Abs(local.x) - e.x), ay = Math.Abs(Math.Abs(local.y) - e.y), az = Math.Abs(Math.Abs(local.z) - e.z);
            if (ax <= ay && ax <= az) n = new Vector3(Math.Sign(local.x), 0, 0);
            else if (ay <= az) n = new Vector3(0, Math.Sign(local.y), 0);
            else n = new Vector3(0, 0, Math.Sign(local.z));
            hit = new RaycastHit(this, p, n, d);
            return true;
        }

        // World box of a local box through the transform.
        internal Bounds WorldBox(Vector3 center, Vector3 size)
        {
            var t = transform;
            var e = size * 0.5f;
            var min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity); var max = -min;
            for (int i = 0; i < 8; i++)
            {
                var p = t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                min = Vector3.Min(min, p); max = Vector3.Max(max, p);
            }
            var b = new Bounds(); b.SetMinMax(min, max);
            return b;
        }
    }
}
