/*
 * Makes a rideable dirt bike: grabbing it adds the player to a driver list and starts the engine,
 * releasing removes them and stops the engine once no driver is left. While the engine runs,
 * FixedUpdate powers the rear wheel from the ground contacts DirtBikeRearWheel gathers, either
 * spinning the wheel with torque or pushing the swing arm and whatever the wheel touches.
 * Collision handling turns off collisions between bike parts and the players or objects that hit
 * it, and camera tracking is enabled on grab and disabled on release, reset and going out of
 * bounds.
 */
using System;
using SBM.Shared;
using SBM.Shared.Cameras;
using SBM.Shared.Interfaces;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using System.Linq;

namespace SBM.Objects.World5.DirtBike
{
    public class DirtBike : MonoBehaviour, IGrabbable, IWorldResettable, IOutOfBoundsResponse
    {
        [Header("Colliders")]
        [SerializeField] private Collider seatCollider;
        [SerializeField] private Collider tankCollider;
        /// <summary>
        /// Colliders that stop colliding with any non-rider object that touches the bike.
        /// </summary>
        [SerializeField] private Collider[] riderColliders;
        [HideInInspector]
        public List<Collider> Colliders;

        [Header("Parts")]
        [SerializeField] private Rigidbody swingArm;

        [Header("Wheels")]
        [SerializeField] private Rigidbody wheelFront;
        [SerializeField] private DirtBikeRearWheel wheelRear;
        [SerializeField] private bool engineOn;
        [Header("Engine")]
        [SerializeField] private float engineTorque = 5f;
        [SerializeField] private float rearWheelTorqueWhenGrabbed = 1f;
        [SerializeField] private float rearWheelFreeSpinTorque = 1f;
        [SerializeField] private float rearWheelKickBackForceVsRotSpeed = 5f;

        [Header("Debug")]
        [SerializeField] private List<Player> drivers = new List<Player>();
        [SerializeField] private List<Player> riders = new List<Player>();

        private Rigidbody rb;
        private CameraTarget camTarget;

        private void Awake()
        {
            Colliders = GetComponentsInChildren<Collider>().ToList();
            rb = GetComponent<Rigidbody>();
            camTarget = GetComponentInChildren<CameraTarget>();
        }

        private void FixedUpdate()
        {
            //WHEEL PHYSICS
            if (engineOn)
            {
                // Magnitude of the wheel's angular velocity in radians per second, so it is never
                // negative and ignores spin direction.
                float wheelRotSpeed = wheelRear.Rb.angularVelocity.magnitude;
                // Three cases in order: a grabbed wheel gets a fixed torque, a grounded wheel
                // drives through its contacts, an airborne wheel gets the free-spin torque.
                if (wheelRear.grabMod.GrabbingPlayers.Count > 0)
                {
                    wheelRear.Rb.AddTorque(0f, 0f, -rearWheelTorqueWhenGrabbed);
                }
                else if (wheelRear.IsGrounded)
                {
                    foreach (var contact in wheelRear.WheelContacts)
                    {
                        //Apply reactive wheel force to the bike body
                        float reactionForce = -engineTorque / wheelRear.Radius;
                        // The reaction is applied once per ray hit, so it grows with the number of
                        // contacts, e.g. engineTorque 5 and Radius 1 give -5 along the tangent for
                        // each of three hits, 15 in total.
                        swingArm.AddForceAtPosition(
                            contact.TangentDir * reactionForce,
                            wheelRear.transform.position);
                        //Apply force to contacted rigidbody
                        if (contact.ContactedCollider.attachedRigidbody != null)
                        {
                            // Pushes the touched body along the same tangent with a force
                            // proportional to wheel spin, e.g. a setting of 5 at 2 rad/s gives 10;
                            // Abs keeps the factor positive whatever the sign of the setting.
                            contact.ContactedCollider.attachedRigidbody.AddForceAtPosition(
                                contact.TangentDir * Mathf.Abs(rearWheelKickBackForceVsRotSpeed * wheelRotSpeed),
                                contact.Point);
                        }
                    }
                }
                else
                {
                    wheelRear.Rb.AddTorque(0f, 0f, -rearWheelFreeSpinTorque);
                }
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            //Check if it's a player that has collided
            bool ignoreColliders = false;
            BodyPart bodyPart = collision.collider.GetComponent<BodyPart>();
            if (bodyPart != null)
            {
                // Only a chest, hips or thigh hit counts as a player getting on; for that player
                // the seat and tank stop colliding with hips, thighs and shins.
                if (bodyPart.PartType == BodyPartType.Chest || bodyPart.PartType == BodyPartType.Hips
                || bodyPart.PartType == BodyPartType.ThighR || bodyPart.PartType == BodyPartType.ThighL)
                {
                    PlayerBody body = bodyPart.Body;
                    IgnoreLowerBodyCollisions(body, seatCollider);
                    IgnoreLowerBodyCollisions(body, tankCollider);
                    ignoreColliders = true;
                }
            }
            // Any other collider, including other player body parts, is ignored by every rider
            // collider; nothing here turns that back on.
            if (!ignoreColliders)
            {
                //Ignore collisions between the rider colliders and the colliding object
                foreach (Collider riderCollider in riderColliders)
                {
                    Physics.IgnoreCollision(riderCollider, collision.collider, true);
                }
            }
        }

        /// <summary>
        /// IgnoreCollision stays in effect for the pair until it is called again with false.
        /// </summary>
        private void IgnoreLowerBodyCollisions(PlayerBody playerBody, Collider col)
        {
            Physics.IgnoreCollision(col, playerBody.Hips.Collider, true);
            Physics.IgnoreCollision(col, playerBody.ThighR.Collider, true);
            Physics.IgnoreCollision(col, playerBody.ThighL.Collider, true);
            Physics.IgnoreCollision(col, playerBody.ShinR.Collider, true);
            Physics.IgnoreCollision(col, playerBody.ShinL.Collider, true);
        }

        /// <summary>
        /// The Contains check keeps a player from being listed twice; after it the list is
        /// non-empty, so the engine starts and the camera tracks the bike.
        /// </summary>
        void IGrabbable.OnGrabbed(GameObject grabbedBy)
        {
            Player player = grabbedBy.GetComponent<Player>();
            //Check if the player is already considered for driving
            if (!drivers.Contains(player))
            {
                //If not, add it
                drivers.Add(player);
            }
            if (drivers.Count > 0)
            {
                engineOn = true;
                camTarget.TrackingEnabled = true;
            }
        }

        void IGrabbable.OnGrabReleased(GameObject releasedBy)
        {
            Player player = releasedBy.GetComponent<Player>();
            //Remove the player from the drivers list
            drivers.Remove(player);
            // Remove drops only one entry, and Distinct then collapses any remaining duplicates.
            drivers = drivers.Distinct().ToList();
            if (drivers.Count == 0)
            {
                //No more drivers, turning off engine
                engineOn = false;
                // Tracking is not cut at once; false and a 1.5 delay are passed to the camera
                // target.
                camTarget.SetTrackingEnabledAfterTime(false, 1.5f);
            }
        }

        /// <summary>
        /// Only camera tracking changes; drivers and engine state are left as they are.
        /// </summary>
        public void OnWorldReset()
        {
            //After a reset, let go of the camera target
            camTarget.TrackingEnabled = false;
        }

        public void OutOfBoundsResponse()
        {
            //When the bike is out of bounds, let go of the camera target
            camTarget.TrackingEnabled = false;

        }
    }
}
