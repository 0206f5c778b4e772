/*
 * Builds and configures a seesaw. Regenerate, triggered once from the inspector, places the
 * platform, lays out a thin centre box collider with two side boxes, sizes a trigger, then applies
 * physics settings. ApplyPhysicsConfig derives mass from width and scales the joint's angular
 * centering spring, linear limit spring and optional motor from it. At runtime, Awake finds the
 * centre collider, collisions make the pivot and centre ignore static geometry, and world resets
 * restore the recorded pose.
 */
using System.Collections.Generic;
using System.Linq;
using Torviza.Utilities;
using Torviza.Utilities.LayerHelper;
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Objects.World5
{
    public class SeeSaw : MonoBehaviour, IWorldResettable
    {
        [Header("Components")]
        [SerializeField] GameObject platform;
        
        [SerializeField] GameObject pivot;
        [SerializeField] PhysicMaterial platformPhysMat;
        List<BoxCollider> platformColliders;
        BoxCollider platformCenterCol;
        Collider pivotCollider;

        RestPoseRecorder rpr;
        Rigidbody rb;
        ConfigurableJoint cj;

        [Header("Config")]
        [SerializeField] Vector3 platformSize;
        [SerializeField] float platformHorizontalPos;
        [SerializeField] float angularCenteringSpringFactor;
        [SerializeField] float linearCenteringSpringFactor;
        [SerializeField] float linearCenteringSpringLimit;
        const float PlatformCenterColWidth = 0.25f;
        /// <summary>
        /// Mass is width times this, so a platform 6 wide weighs 3.
        /// </summary>
        const float MassPerWidth = 0.5f;
        const float AngularCenteringSpringPerMass = 30;
        const float LinearCenteringSpringPerMass = 30;

        [SerializeField] bool useMotor = false;
        [SerializeField] float motorSpeed = 0;

        [Header("Regenerate")]
        [SerializeField] bool regenerateNow;


        void OnValidate()
        {
            if (!regenerateNow) return;
            else regenerateNow = false;

            Regenerate();
        }


        void Awake()
        {
            rb = GetComponent<Rigidbody>();
            cj = GetComponent<ConfigurableJoint>();
            pivotCollider = pivot.GetComponent<Collider>();
            // Sorting by x puts the centre collider at index 1, between the left and right boxes
            // that Regenerate lays out; at least two BoxColliders are needed.
            platformColliders = platform.GetComponents<BoxCollider>().OrderBy(c => c.center.x).ToList();
            platformCenterCol = platformColliders[1];

            rpr = GetComponent<RestPoseRecorder>();
            ApplyPhysicsConfig();
        }

        void OnCollisionEnter(Collision collision)
        {
            for (int i = 0; i < collision.contactCount; i++)
            {
                var c = collision.GetContact(i);

                // Only static objects touching the pivot or the centre collider are ignored, and
                // the pair stays ignored after the contact ends; the side colliders still collide
                // with them.
                if (c.otherCollider.gameObject.isStatic)
                {
                    if (c.thisCollider == pivotCollider || c.thisCollider == platformCenterCol)
                    {
                        Physics.IgnoreCollision(c.otherCollider, c.thisCollider, true);
                    }
                }
            }
                
        }


        void ApplyPhysicsConfig()
        {
            rb = GetComponent<Rigidbody>();
            rb.mass = MassPerWidth * platformSize.x;

            cj = GetComponent<ConfigurableJoint>();

            // See https://docs.unity3d.com/ScriptReference/ConfigurableJointMotion.html

            // Configure angular centering spring
            var drive = cj.angularYZDrive;
            // Springs scale with mass, e.g. mass 3 with factor 1 gives 3 × 30 = 90.
            drive.positionSpring = angularCenteringSpringFactor * rb.mass * AngularCenteringSpringPerMass;
            cj.angularYZDrive = drive;

            // Configure linear centering spring
            var limit = cj.linearLimit;
            // A limit of zero or less also locks y motion below.
            limit.limit = linearCenteringSpringLimit;
            cj.linearLimit = limit;          
            
            var spring = cj.linearLimitSpring;
            spring.spring = linearCenteringSpringFactor * rb.mass * LinearCenteringSpringPerMass;
            cj.linearLimitSpring = spring;

            // Disable linear motion if spring limit is zero
            cj.yMotion = linearCenteringSpringLimit > 0 ? 
                ConfigurableJointMotion.Limited : 
                ConfigurableJointMotion.Locked;

            // Configure angular motor
            var q = cj.targetAngularVelocity;
            // With the motor off, the target angular velocity on z is zero; otherwise it is the
            // negated motorSpeed.
            q.z = useMotor ? -motorSpeed : 0;
            cj.targetAngularVelocity = q;
        }


        void Regenerate()
        {
            {
                // Move the whole platform horizontally away from its own parent game object
                var t = platform.transform;
                var tmpPos = t.localPosition;
                tmpPos.x = platformHorizontalPos;
                t.localPosition = tmpPos;
            }

            // Size the platform dimensions
            platform.GetComponent<MeshSliceAndStretch>().Size = platformSize;
            platformColliders = platform.GetComponents<BoxCollider>().ToList();

            // GetComponents order is used here, not the x order Awake sorts by, and the first
            // collider becomes the centre.
            for (int i = platformColliders.Count; i < 3; i++)
            {
                // Add colliders until the platform has three
                platformColliders.Add(platform.AddComponent<BoxCollider>());
            }

            for (int i = 0; i < platformColliders.Count; i++)
            {
                // Set the platform surface material on all platform colliders
                platformColliders[i].material = platformPhysMat;
            }

            var centerCol = platformColliders[0];
            var sideLCol = platformColliders[1];
            var sideRCol = platformColliders[2];

            var platBounds = platform.GetComponent<MeshRenderer>().localBounds;

            // Size and position platform colliders
            centerCol.center = new Vector3(-platformHorizontalPos, 0, 0);
            // The centre box sits at -platformHorizontalPos, cancelling the platform's shift so it
            // lies at the seesaw's origin.
            centerCol.size = new Vector3(PlatformCenterColWidth, platBounds.size.y, platBounds.size.z);

            // The side widths split the rest of the platform around the centre. Width 4 with shift
            // 0.5 gives left 1.375 and right 2.375, with centres at -1.3125 and 0.8125, so the
            // three boxes span -2 to 2.
            sideLCol.size = new Vector3(
                0.5f * (platformSize.x - PlatformCenterColWidth) - platformHorizontalPos, 
                centerCol.size.y, centerCol.size.z);
            sideLCol.center = centerCol.center - new Vector3(0.5f * (sideLCol.size.x + PlatformCenterColWidth), 0, 0);

            sideRCol.size = new Vector3(
                0.5f * (platformSize.x - PlatformCenterColWidth) + platformHorizontalPos, 
                centerCol.size.y, centerCol.size.z);
            sideRCol.center = centerCol.center + new Vector3(0.5f * (sideRCol.size.x + PlatformCenterColWidth), 0, 0);

            // Takes the first trigger BoxCollider in the children, moves it to the platform and
            // pads its size by 0.5 on each axis.
            var triggerCol = GetComponentsInChildren<BoxCollider>().FirstOrDefault(c => c.isTrigger);
            triggerCol.transform.position = platform.transform.position;
            triggerCol.center = platBounds.center;
            triggerCol.size = platBounds.size + Vector3.one * 0.5f;

            // Run again so mass and springs follow the new width.
            ApplyPhysicsConfig();
        }
        

        void IWorldResettable.OnWorldReset()
        {
            // Resets rely on the RestPoseRecorder cached in Awake.
            rpr.RestoreAll();
        }
    }
}
