/*
 * Each physics step, casts a ray down from an offset point on the parent to find a rail whose main
 * mesh collider lies within a distance band and angle, then holds this body to that rail with a
 * ConfigurableJoint. On a hit, the joint's Y motion is locked. Its anchor moves to the nearest
 * rail point, lifted by heightOffset, and its axis follows the rail tangent. Both wheels spin from
 * the local X velocity. Wheel colliders ignore the current rail's colliders, and collisions are
 * restored once the cart leaves that rail. LateUpdate flattens the body onto z = 0 with Z-only
 * rotation. OnWorldReset restores collisions and frees the joint.
 */
using Torviza.Utilities;
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Objects.World3.Minecart
{
    public class MinecartRailJoint : MonoBehaviour, IWorldResettable
    {
        [SerializeField] float heightOffset;

        [SerializeField] float railCheckDistanceMin;
        [SerializeField] float railCheckDistanceMax;
        [SerializeField] float railCheckAngleRange;
        [SerializeField] Vector3 railCheckOffset;

        [Header("Wheels")]
        [SerializeField] MinecartWheel wheel_L;
        [SerializeField] MinecartWheel wheel_R;
        [SerializeField] float wheelAngSpeedFactor;

        /// <summary>
        /// Cache so we're not allocating for each raycast
        /// </summary>
        readonly RaycastHit[] railCheckHits = new RaycastHit[16];

        Rigidbody rb;
        ConfigurableJoint railJoint;
        MinecartRail rail;
        MinecartRail railPrevious;
        MinecartRailPoint closestRailPoint;

        /// <summary>
        /// The offset is applied along the parent's own axes, so the check point turns with the
        /// parent.
        /// </summary>
        Vector3 RailCheckPos => transform.parent.position + transform.parent.right * railCheckOffset.x + transform.parent.up * railCheckOffset.y + transform.parent.forward * railCheckOffset.z;

        public bool IsConnectedToRail => rail != null;

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, 0.05f);

            if (Application.isPlaying && rail != null)
            {
                Gizmos.DrawLine(transform.position, closestRailPoint.Position);
                Gizmos.DrawWireSphere(closestRailPoint.Position, 0.025f);
            }

            var railCheckDirection = transform.parent.up;

            // Visualize check distance
            if (!Application.isPlaying)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawLine(RailCheckPos - railCheckDirection * railCheckDistanceMin, RailCheckPos - railCheckDirection * railCheckDistanceMax);
            }

            // Draw direction cone
            if (railJoint != null)
            {
                Gizmos.color = Color.cyan;
                var leftPos = Quaternion.AngleAxis(-railCheckAngleRange, Vector3.forward) * -railCheckDirection;
                var rightPos = Quaternion.AngleAxis(railCheckAngleRange, Vector3.forward) * -railCheckDirection;
                Gizmos.DrawLine(RailCheckPos, RailCheckPos + leftPos * railCheckDistanceMax);
                Gizmos.DrawLine(RailCheckPos, RailCheckPos + rightPos * railCheckDistanceMax);
            }
        }

        private void Awake()
        {
            // This uses the first ConfigurableJoint on the object. Automatic anchor setup is
            // turned off so that the anchor written each step is kept.
            railJoint = GetComponents<ConfigurableJoint>()[0];
            railJoint.autoConfigureConnectedAnchor = false;
            rb = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            // Cleared each step, so rail holds only a rail accepted in this step.
            rail = null;

            // Raycast for tracks
            var n = Physics.RaycastNonAlloc(RailCheckPos, -transform.parent.up, railCheckHits, railCheckDistanceMax, (int)Torviza.Utilities.LayerHelper.LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                var _rail = railCheckHits[i].collider.GetComponent<MinecartRail>();

                // Ignore hits on other colliders or within specified distance
                if (_rail == null || railCheckHits[i].collider != _rail.Collider || railCheckHits[i].distance < railCheckDistanceMin)
                    continue;

                // Example: a flat rail top with normal (0,1,0) flips to (0,-1,0), which is 0° from
                // the cast direction when the parent is upright, so it passes.
                var flippedNormal = Quaternion.AngleAxis(180, Vector3.forward) * railCheckHits[i].normal;
                var angle = Vector3.Angle(flippedNormal, -transform.parent.up);

                // Check hit normal against wheel normal
                if (angle > railCheckAngleRange)
                {
                    Debug.DrawRay(RailCheckPos, -transform.parent.up * railCheckDistanceMax, Color.red);
                }
                else
                {
                    Debug.DrawRay(RailCheckPos, -transform.parent.up * railCheckDistanceMax, Color.green);
                    rail = _rail;
                    break;
                }
            }

            // Enable/Disable axis on raycast hit
            if (rail == null)
            {
                // Freeing Y lets the body leave the track when no rail is found.
                railJoint.yMotion = ConfigurableJointMotion.Free;
            }
            else
            {
                railJoint.yMotion = ConfigurableJointMotion.Locked;

                // Set new joint anchor
                closestRailPoint = rail.GetClosestRailPoint(rb.position);
                // The anchor sits on the nearest rail point, raised along that point's normal by
                // heightOffset.
                railJoint.connectedAnchor = closestRailPoint.Position + closestRailPoint.Normal * heightOffset;
                railJoint.axis = closestRailPoint.Tangent;

                // Rotate wheels
                var wheelAngSpeed = wheelAngSpeedFactor * transform.InverseTransformVector(rb.velocity).x;
                wheel_L.transform.localEulerAngles -= new Vector3(0, 0, wheelAngSpeed) * Time.fixedDeltaTime;
                wheel_R.transform.localEulerAngles -= new Vector3(0, 0, wheelAngSpeed) * Time.fixedDeltaTime;
            }

            // Detect/Ignore rail collisions
            if (rail != null && railPrevious != rail)
            {
                IgnoreRailColliders(rail, wheel_L, true);
                IgnoreRailColliders(rail, wheel_R, true);
            }
            if (railPrevious != null && railPrevious != rail)
            {
                IgnoreRailColliders(railPrevious, wheel_L, false);
                IgnoreRailColliders(railPrevious, wheel_R, false);
            }

            // Cache previous rail
            railPrevious = rail;
        }

        private void LateUpdate()
        {
            // Lock the docking sled to our rail system in Z axis
            rb.position = new Vector3(rb.position.x, rb.position.y, 0);
            rb.rotation = Quaternion.Euler(0, 0, rb.rotation.eulerAngles.z);
        }

        void IgnoreRailColliders(MinecartRail rail, MinecartWheel wheel, bool ignore)
        {
            // Every pairing of a rail collider and a wheel collider is toggled.
            foreach (var ra in rail.AllColliders)
            {
                foreach (var wi in wheel.Colliders)
                {
                    Physics.IgnoreCollision(wi, ra, ignore);
                }
            }
        }

        void IWorldResettable.OnWorldReset()
        {
            if (railPrevious != null)
            {
                IgnoreRailColliders(railPrevious, wheel_L, false);
                IgnoreRailColliders(railPrevious, wheel_R, false);
            }
            rail = null;
            railPrevious = null;
            // Freeing Y keeps the body from being held at the last anchor after a reset.
            railJoint.yMotion = ConfigurableJointMotion.Free;
        }
    }
}
