/*
 * Simulates the kart's wheels as spinning visuals driven by what they touch. Each physics step
 * FixedUpdate clears every wheel's grounded flag, then OnCollisionStay marks the touching wheel
 * grounded and sets its angular speed from the contact's relative velocity plus any conveyor belt
 * velocity; LateUpdate turns the wheel models by that speed and slows ungrounded wheels to a stop.
 * Separately, a contact-modification callback gives wheel contacts on conveyor belts a set dynamic
 * friction, and the bun side colliders can be told to ignore a given collider.
 */
using UnityEngine;
using Torviza.Utilities;

namespace SBM.Objects.World5.HotdogKart
{
    public class HotdogKart : MonoBehaviour
    {
        [Header("Wheels")]
        [SerializeField]
        private Wheel[] wheels;

        /// <summary>
        /// Degrees per second lost each second by a wheel that is not touching anything.
        /// </summary>
        [SerializeField]
        private float ungroundedWheelSlowRate;
        /// <summary>
        /// Dynamic friction forced onto every contact between a wheel collider and a conveyor belt
        /// collider.
        /// </summary>
        [SerializeField]
        private float wheelFrictionOnConveyorBelt;

        [Header("Colliders")]
        [SerializeField]
        private MeshCollider[] bunSideColliders;

        [Header("Debug")]
        [SerializeField]
        private bool debugDraw;

        private void OnDrawGizmos()
        {
            // Initializes wheels that Awake has not reached yet, so wheel data is set up in the
            // editor before play.
            for (int i = 0; i < wheels.Length; i++)
            {
                Wheel wheel = wheels[i];
                if (!wheel.Initialized)
                    wheel.Initialize();
                Transform wheelTransform = wheel.Collider.transform;
            }
        }

        private void Awake()
        {
            for (int i = 0; i < wheels.Length; i++)
                wheels[i].Initialize();

            // Physics.ContactModifyEvent is static, so the handler is removed in OnDestroy or it
            // would keep calling into a destroyed kart.
            Physics.ContactModifyEvent += OnPhysicsContactModifyEvent;
        }

        private void OnDestroy()
        {
            Physics.ContactModifyEvent -= OnPhysicsContactModifyEvent;

        }

        /// <summary>
        /// Unity reports only pairs where a collider has hasModifiableContacts set, which
        /// Wheel.Initialize enables for the wheels; pairs can come from any such collider in the
        /// scene, so both the conveyor check and the wheel lookup are needed.
        /// </summary>
        private void OnPhysicsContactModifyEvent(PhysicsScene physicsScene, Unity.Collections.NativeArray<ModifiableContactPair> contactPairs)
        {
            for (int i = 0; i < contactPairs.Length; i++)
            {
                ModifiableContactPair pair = contactPairs[i];
                // The pair carries only instance IDs, so wheels and belts are matched by ID rather
                // than by collider object.
                bool colliderIsOnConveyor = ConveyorBelt.InstanceIDBelongsToConveyorBelt(pair.colliderInstanceID);
                bool otherColliderIsOnConveyor = ConveyorBelt.InstanceIDBelongsToConveyorBelt(pair.otherColliderInstanceID);
                if (colliderIsOnConveyor || otherColliderIsOnConveyor)
                {
                    Wheel colliderWheel = null;
                    for (int j = 0; j < wheels.Length; j++)
                    {
                        Wheel wheel = wheels[j];
                        if (pair.colliderInstanceID == wheel.ColliderID || pair.otherColliderInstanceID == wheel.ColliderID)
                        {
                            colliderWheel = wheel;
                            break;
                        }
                    }

                    if (colliderWheel != null)
                    {
                        // Every contact point of a wheel-on-belt pair gets the same friction.
                        for (int j = 0; j < pair.contactCount; j++)
                        {
                            pair.SetDynamicFriction(j, wheelFrictionOnConveyorBelt);
                        }
                    }
                }
            }
        }

        private void FixedUpdate()
        {
            for (int i = 0; i < wheels.Length; i++)
            {
                // Cleared before the step's collision callbacks, which set it again for wheels
                // still touching something.
                wheels[i].IsGrounded = false;
            }
        }

        private void LateUpdate()
        {
            for (int i = 0; i < wheels.Length; i++)
            {
                Wheel wheel = wheels[i];
                // The z angle drops by AngularSpeed degrees per second, so a positive (clockwise)
                // speed turns the model towards negative z.
                wheel.Model.transform.localEulerAngles += new Vector3(0f, 0f, -wheel.AngularSpeed * Time.deltaTime);
                if (!wheel.IsGrounded)
                {
                    float deceleration = ungroundedWheelSlowRate * Time.deltaTime;
                    // Moves the speed towards zero without crossing it, e.g. 10 with a rate of 100
                    // and a 0.02 s frame becomes 8, while 1 becomes 0.
                    if (wheel.AngularSpeed > 0f)
                    {
                        wheel.AngularSpeed = Mathf.Clamp(wheel.AngularSpeed - deceleration, 0f, float.PositiveInfinity);
                    }
                    else
                    {
                        wheel.AngularSpeed = Mathf.Clamp(wheel.AngularSpeed + deceleration, float.NegativeInfinity, 0f);
                    }
                }
            }
        }

        private void OnCollisionStay(Collision collision)
        {
            //Get the touching contact point on the collider's surface
            ContactPoint collContactPoint = collision.GetContact(0);
            //Find out which of our wheels is the one that is colliding
            Wheel wheel = null;
            // Only the first contact's own collider identifies the wheel; if it is not a wheel the
            // whole collision is ignored.
            for (int i = 0; i < wheels.Length; i++)
            {
                Wheel w = wheels[i];
                if (w.Collider == collContactPoint.thisCollider)
                {
                    wheel = w;
                    //Mark this wheel as grounded
                    wheel.IsGrounded = true;
                    break;
                }
            }
            if (wheel == null)
                return;
            //Iterate over all collision contact points
            for (int i = 0; i < collision.contactCount; i++)
            {
                // Each contact overwrites AngularSpeed, so the last contact in the collision sets
                // the final value.
                ContactPoint contactPoint = collision.GetContact(i);
                //Initial contact velocity
                Vector3 contactVelocity = collision.relativeVelocity;
                //Get the conveyor belt component of the other collider (if one exists)
                ConveyorBelt conveyorBelt = contactPoint.otherCollider.GetComponentInParent<ConveyorBelt>();
                //Add the belt velocity at the contact point (if a conveyor belt is involved)
                if (conveyorBelt != null)
                {
                    // Adds the belt's surface velocity at that point to the relative velocity, so
                    // a moving belt surface spins the wheel as well.
                    Vector3 beltVel = conveyorBelt.GetBeltVelocityAtPoint(contactPoint.point);
                    contactVelocity += beltVel;
                }
                //Get the speed of the "contact point" in reference to the wheel
                float wheelContactLinearSpeed = contactVelocity.magnitude / wheel.Circumference;
                //Determine the direction of rotation with a signed angle
                Vector3 toWheelCenter = contactPoint.point - wheel.Position;//The direction from the wheel center to the contact point
                Vector3 contactVelocityDirection = contactVelocity;//The direction the contact point is moving in
                // Speed over circumference gives turns per second and ×360 degrees per second,
                // e.g. 3.14 on a wheel of radius 0.5 gives 360. The sign comes from the angle
                // between the centre-to-contact vector and the velocity around the wheel's forward
                // axis: negative counts as clockwise and gives a positive speed.
                bool isClockwise = Vector3.SignedAngle(toWheelCenter, contactVelocityDirection, wheel.Forward) < 0f;
                //Apply the clockwise (+) or counter-clockwise (-) wheel angular speed to the wheel
                wheel.AngularSpeed = wheelContactLinearSpeed * 360f * (isClockwise ? 1f : -1f);
                //Debug
                if (debugDraw)
                {
                    DebugExtension.DebugArrow(wheel.Position, toWheelCenter, Color.green, 0.02f);
                    DebugExtension.DebugArrow(wheel.Position, contactVelocityDirection, Color.blue, 0.02f);
                    DebugExtension.DebugArrow(contactPoint.point, contactVelocity, isClockwise ? Color.yellow : Color.red, 0.02f);
                }
            }
        }

        /// <summary>
        /// Turns collisions on or off between every bun side collider and c; HotdogSausageSegment
        /// calls it to stop the buns hitting a sausage segment.
        /// </summary>
        public void IgnoreBunSideCollisionWith(Collider c, bool ignore)
        {
            for (int i = 0; i < bunSideColliders.Length; i++)
            {
                Physics.IgnoreCollision(bunSideColliders[i], c, ignore);
            }
        }

        /// <summary>
        /// Per-wheel data: collider and model from the inspector, runtime speed and grounded flag,
        /// and values cached by Initialize, which must run before ColliderID, Radius or
        /// Circumference are used.
        /// </summary>
        [System.Serializable]
        public class Wheel
        {
            [Header("Components")]
            public MeshCollider Collider;
            public MeshRenderer Model;

            [Header("Runtime")]
            public float AngularSpeed;
            public bool IsGrounded;

            private bool initialized;
            private int colliderID;
            private float radius;
            private float circumference;
            public bool Initialized => initialized;
            public int ColliderID => colliderID;
            public float Radius => radius;
            public float Circumference => circumference;
            public Vector3 Position => Collider.transform.position;
            public Vector3 Forward => Collider.transform.forward;

            public void Initialize()
            {
                AngularSpeed = 0f;
                // Collider.bounds is a world-space box, so the radius is half the width along
                // world x at the moment Initialize runs.
                radius = Collider.bounds.extents.x;
                circumference = 2f * Mathf.PI * radius;
                colliderID = Collider.GetInstanceID();
                // Enables contact modification for this collider so its pairs reach
                // OnPhysicsContactModifyEvent.
                Collider.hasModifiableContacts = true;
                initialized = true;
            }
        }
    }
}
