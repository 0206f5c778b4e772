// Stand-in for Unity's Physics: settings, the host's fixed step moving rigidbodies (Simulate), and queries that test
// enabled colliders' world bounds (spheres as spheres) with layer masks and QueryTriggerInteraction. No contact solving.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;
        static readonly HashSet<(int, int)> s_IgnoredPairs = new HashSet<(int, int)>();
        static readonly bool[] s_IgnoredLayers = new bool[32 * 32];

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool autoSimulation { get; set; } = true;
        public static int defaultSolverIterations { get; set; } = 6;
        public static int defaultSolverVelocityIterations { get; set; } = 1;
        public static float sleepThreshold { get; set; } = 0.005f;

        internal static void ResetPhysics()
        {
            gravity = new Vector3(0f, -9.81f, 0f);
            queriesHitTriggers = true; autoSimulation = true;
            defaultSolverIterations = 6; defaultSolverVelocityIterations = 1;
            s_IgnoredPairs.Clear(); Array.Clear(s_IgnoredLayers, 0, s_IgnoredLayers.Length);
            ContactModifyEvent = null;
        }

        static (int, int) Pair(Collider a, Collider b) { int x = a.GetInstanceID(), y = b.GetInstanceID(); return x < y ? (x, y) : (y, x); }
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            if (ignore) s_IgnoredPairs.Add(Pair(collider1, collider2)); else s_IgnoredPairs.Remove(Pair(collider1, collider2));
        }
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => collider1 != null && collider2 != null && s_IgnoredPairs.Contains(Pair(collider1, collider2));
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { s_IgnoredLayers[layer1 * 32 + layer2] = ignore; s_IgnoredLayers[layer2 * 32 + layer1] = ignore; }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => s_IgnoredLayers[layer1 * 32 + layer2];

        // The host's fixed step: all bodies step from their current poses, then the poses are applied parents first.
        public static void Simulate(float step)
        {
            var moves = new List<(Rigidbody rb, Vector3 pos, Quaternion rot, int depth)>();
            foreach (var c in EngineHost.s_Components.ToArray())
                if (c is Rigidbody rb && rb.IsLive && rb.Step(step) is var (pos, rot))
                {
                    int depth = 0;
                    for (var t = rb.transform.parent; t != null; t = t.parent) depth++;
                    moves.Add((rb, pos, rot, depth));
                }
            foreach (var m in moves.OrderBy(m => m.depth))
            {
                m.rb.transform.position = m.pos;
                m.rb.transform.rotation = m.rot;
            }
        }

        internal static Bounds? BoundsOf(Rigidbody rb)
        {
            Bounds? b = null;
            foreach (var c in rb.GetComponentsInChildren<Collider>())
                if (c.attachedRigidbody == rb) { if (b == null) b = c.bounds; else { var x = b.Value; x.Encapsulate(c.bounds); b = x; } }
            return b;
        }

        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            foreach (var c in EngineHost.s_Components.ToArray())
                if (c is Collider col && col.Live && (layerMask & (1 << col.gameObject.layer)) != 0 && (triggers || !col.isTrigger))
                    yield return col;
        }

        static int Fill<T>(IEnumerable<T> items, T[] results)
        {
            int n = 0;
            foreach (var i in items) { if (n >= results.Length) break; results[n++] = i; }
            return n;
        }

        // Raycasts
        static IEnumerable<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            ray = new Ray(ray.origin, ray.direction.normalized);
            foreach (var c in Colliders(layerMask, q))
                if (c.Intersect(ray, maxDistance, out var hit)) yield return hit;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool any = false;
            foreach (var h in Cast(ray, maxDistance, layerMask, queryTriggerInteraction))
                if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
            return any;
        }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(Cast(ray, maxDistance, layerMask, queryTriggerInteraction), results);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastNonAlloc(new Ray(origin, direction), results, maxDistance, layerMask, queryTriggerInteraction);

        // Sweeps: a ray against each bounds grown by the swept shape's half-size.
        static IEnumerable<RaycastHit> Sweep(Vector3 origin, Vector3 halfExtents, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var ray = new Ray(origin, direction.normalized);
            foreach (var c in Colliders(layerMask, q))
            {
                // Unlike Unity's sphere sweep, the sphere is widened to a box, with each bounds
                // extent grown by the radius: extents (1,1,1) and radius 0.5 become (1.5,1.5,1.5),
                // so a path near a corner can hit here and not in Unity.
                var b = c.bounds; b.extents += halfExtents;
                // A sweep that starts inside the grown box is a hit at distance 0 whose point is
                // the origin. Unity's SphereCast skips such colliders, and SphereCastAll reports
                // them with a zero point.
                if (b.Contains(origin)) { yield return new RaycastHit(c, origin, -ray.direction, 0f); continue; }
                if (b.IntersectRay(ray, out float d) && d <= maxDistance)
                    yield return new RaycastHit(c, c.ClosestPoint(ray.GetPoint(d)), -ray.direction, d);
            }
        }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(Sweep(origin, Vector3.one * radius, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Sweep(origin, Vector3.one * radius, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(Sweep(origin, Vector3.one * radius, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCastNonAlloc(ray.origin, radius, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);
        static bool Nearest(IEnumerable<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = default; bool any = false;
            foreach (var h in hits) if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
            return any;
        }
        static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        static Vector3 RotatedExtents(Vector3 e, Quaternion q)
        {
            // An all-zero quaternion, which is this method's default, is read as no rotation,
            // matching Unity's identity default.
            if (q.x == 0 && q.y == 0 && q.z == 0 && q.w == 0) return e;
            // These are the axis-aligned extents enclosing the rotated box: extents (1,1,0) turned
            // 45° about z give about (1.41,1.41,0), so the test box can be larger than the real
            // one.
            return Abs(q * new Vector3(e.x, 0, 0)) + Abs(q * new Vector3(0, e.y, 0)) + Abs(q * new Vector3(0, 0, e.z));
        }

        // Overlaps
        static IEnumerable<Collider> OverlapSphereAll(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q)
        {
            foreach (var c in Colliders(layerMask, q))
                if ((c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) yield return c;
        }
        static IEnumerable<Collider> OverlapBoxAll(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction q)
        {
            var box = new Bounds(center, RotatedExtents(halfExtents, orientation) * 2f);
            foreach (var c in Colliders(layerMask, q))
                if (c.bounds.Intersects(box)) yield return c;
        }
        static IEnumerable<Collider> OverlapCapsuleAll(Vector3 point0, Vector3 point1, float radius, int layerMask, QueryTriggerInteraction q)
        {
            foreach (var c in Colliders(layerMask, q))
            {
                var seg = point1 - point0; float len2 = seg.sqrMagnitude;
                var cp = c.bounds.center;
                // Only one segment point is tested: the projection of the bounds centre, clamped
                // to the segment. Point0 (0,0,0), point1 (0,2,0) and centre (3,1,0) give t 0.5 and
                // the point (0,1,0). Unity tests the whole capsule.
                float t = len2 > 0f ? Mathf.Clamp01(Vector3.Dot(cp - point0, seg) / len2) : 0f;
                var onSeg = point0 + seg * t;
                if ((c.ClosestPoint(onSeg) - onSeg).sqrMagnitude <= radius * radius) yield return c;
            }
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapSphereAll(position, radius, layerMask, queryTriggerInteraction).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapSphereAll(position, radius, layerMask, queryTriggerInteraction), results);
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapSphereAll(position, radius, layerMask, queryTriggerInteraction).Any();
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapBoxAll(center, halfExtents, orientation, layerMask, queryTriggerInteraction).ToArray();
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation = default, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapBoxAll(center, halfExtents, orientation, mask, queryTriggerInteraction), results);
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapCapsuleAll(point0, point1, radius, layerMask, queryTriggerInteraction).ToArray();
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapCapsuleAll(point0, point1, radius, layerMask, queryTriggerInteraction), results);

        /// <summary>
        /// The position and rotation are ignored, so the point is taken against the collider where
        /// it stands now, while Unity places the collider at the given pose.
        /// </summary>
        public static Vector3 ClosestPoint(Vector3 point, Collider collider, Vector3 position, Quaternion rotation) => collider.ClosestPoint(point);
    }
}

namespace UnityEngine
{
    public static partial class Physics
    {
        public static event System.Action<PhysicsScene, Unity.Collections.NativeArray<ModifiableContactPair>> ContactModifyEvent;

        internal static void RaiseContactModify(ModifiableContactPair[] pairs)
        {
            var array = new Unity.Collections.NativeArray<ModifiableContactPair>(pairs, Unity.Collections.Allocator.Temp);
            // The scene is always a default PhysicsScene. The pairs are copied by value, but each
            // copy shares its contact objects with the run.
            ContactModifyEvent?.Invoke(default, array);
        }
    }
}
