/*
 * Samples its spline at Start into a list of world-space points with tangent and normal, then
 * answers nearest-point queries over that list. It also caches its child colliders, which
 * MinecartRailJoint uses to tell its rail mesh apart from other hits and to toggle wheel
 * collisions.
 */
using SplineMesh;
using System.Collections.Generic;
using UnityEngine;

namespace SBM.Objects.World3.Minecart
{
    [ExecuteInEditMode]
    public class MinecartRail : MonoBehaviour
    {
        /// <summary>
        /// Spacing of the samples in spline distance; a spline of length 1 gives 50 points (0,
        /// 0.02, … 0.98).
        /// </summary>
        const float RailPointResolution = 0.02f;

        [Header("Rail mesh generation")]
        [SerializeField] Mesh railMeshTile;

        [Header("Sleeper generation")]
        [SerializeField] GameObject sleeperPrefab;
        [SerializeField] AnimationCurve sleeperDamageFactorVsRailLength;

        [Header("Manual regeneration")]
        [SerializeField] bool regenerateNow;

        [HideInInspector] public MeshCollider Collider;
        [HideInInspector] public Collider[] AllColliders;

        Spline spline;

        // Cache so we're not calculating it each FixedUpdate
        List<MinecartRailPoint> railPoints = new List<MinecartRailPoint>();

        void Start()
        {
            spline = GetComponent<Spline>();
            Collider = GetComponentInChildren<MeshCollider>();
            AllColliders = GetComponentsInChildren<Collider>();

            // Positions are moved to world space with TransformPoint, but tangent and normal are
            // stored as the spline returns them.
            for (float d = 0; d < spline.Length; d += RailPointResolution)
            {
                var location = spline.GetSampleAtDistance(d);
                MinecartRailPoint point = new MinecartRailPoint
                {
                    Position = transform.TransformPoint(location.location),
                    Tangent = location.tangent,
                    Normal = location.normal
                };

                railPoints.Add(point);
            }
        }

        /// <summary>
        /// This is a linear scan over every cached point, and a tie keeps the earlier point. It
        /// needs at least one cached point, which Start adds for any spline with positive length.
        /// </summary>
        public MinecartRailPoint GetClosestRailPoint(Vector3 point)
        {
            MinecartRailPoint closestPoint = railPoints[0];
            float closestDistance = float.MaxValue;

            for (int i = 0; i < railPoints.Count; i++)
            {
                var distance = Vector3.Distance(point, railPoints[i].Position);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestPoint = railPoints[i];
                }
            }

            return closestPoint;
        }
    }
}
