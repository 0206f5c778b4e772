/*
 * Drives a two-part bumper arm whose lower shaft hangs on a ConfigurableJoint. Each physics step
 * advances two looping timers and, unless the free flags are set, turns curve values into the
 * joint's target rotation about z and target y position, held by spring drives. The upper shaft is
 * only re-aimed at the lower shaft, every frame and in the editor while gizmos draw. On a world
 * reset, and in the editor when debugInitialState is set, ApplyInitialTargets places the lower
 * shaft directly at the pose the curves give at their start offsets. Awake must run before
 * FixedUpdate or a reset, since both use the cached joint and rigidbody.
 */
using Torviza.Networking.Physics;
using Torviza.Utilities;
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Objects.World5.Bumper
{
    [ExecuteInEditMode]
    public class BumperBar : MonoBehaviour, IWorldResettable
    {
        /// <summary>
        /// Length range that ApplyInitialTargets maps an extension curve value of 0 to 1 onto;
        /// MaxShaftLength is also the default lower-shaft height set in OnValidate.
        /// </summary>
        private const float MinShaftLength = 3f;
        private const float MaxShaftLength = 5f;

        [Header("Shafts")]
        [SerializeField]
        private GameObject ShaftUpper;
        [SerializeField]
        private GameObject ShaftLower;
        /// <summary>
        /// Read from ShaftLower in Awake; its angularYZDrive and yDrive are rewritten every
        /// FixedUpdate.
        /// </summary>
        private ConfigurableJoint shaftJoint;
        private Rigidbody shaftLowerRb;

        [Header("Rotation")]
        [SerializeField]
        private float RotPositionSpring = 400;
        [SerializeField]
        private float RotPositionDamper = 20;
        [SerializeField]
        private bool Freespinning = true;
        [SerializeField]
        private AnimationCurve TargetAngleVsTime;
        [SerializeField]
        private float TimeOffsetRotation = 0f;
        /// <summary>
        /// JointDrive is a struct, so it is edited here and then assigned back to the joint whole;
        /// setting a field on the joint's property would only change a copy.
        /// </summary>
        private JointDrive jointDriveRotation;

        [Header("Extension")]
        [SerializeField]
        private float ExtPositionSpring = 400;
        [SerializeField]
        private float ExtPositionDamper = 20;
        [SerializeField]
        private bool FreeExtending = true;
        [SerializeField]
        private AnimationCurve ExtensionVsTime;
        [SerializeField]
        private float ExtensionOffsetTime = 0f;
        [SerializeField]
        private bool NormalizedOffsetTime;
        private JointDrive jointDriveExtension;

        [Header("Debug")]
        [SerializeField]
        private bool SyncTimersNow;
        /// <summary>
        /// Seconds into each curve, kept within the curve's duration by the wrap in FixedUpdate and
        /// set to the start offsets in OnWorldReset.
        /// </summary>
        private float rotTimer = 0f;
        private float extTimer = 0f;
        [SerializeField]
        private bool debugInitialState;

        private void OnValidate()
        {
            // Only edits the scene pose outside play mode, so inspector changes during play never
            // move the physics-driven shaft.
            if (Application.isPlaying)
                return;
            
            if(debugInitialState)
            {
                ApplyInitialTargets();
            }
            else
            {
                // Default pose: lower shaft turned 180 degrees about z at full length straight up,
                // which matches ApplyInitialTargets in x, y and rotation for an angle of 0 and a
                // curve value of 1.
                ShaftLower.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
                ShaftLower.transform.localPosition = new Vector3(0f, MaxShaftLength, 1f);
                ShaftUpper.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
            }
        }

        private void OnDrawGizmos()
        {
            if (!Application.isPlaying)
                UpdateLowerShaftRot();
        }

        private void Awake()
        {
            shaftLowerRb = ShaftLower.GetComponent<Rigidbody>();
            shaftJoint = ShaftLower.GetComponent<ConfigurableJoint>();
        }

        private void FixedUpdate()
        {
            if (Application.isEditor)
            {
                // One-shot editor switch: ticking it restarts both curves from 0 on the next
                // physics step and clears itself.
                if (SyncTimersNow)
                {
                    SyncTimersNow = false;
                    rotTimer = 0f;
                    extTimer = 0f;
                }
            }
            rotTimer += Time.fixedDeltaTime;
            extTimer += Time.fixedDeltaTime;
            //wrap values to 0  <-->  AC.Duration()
            if (rotTimer > TargetAngleVsTime.Duration())
            {
                // Modulo keeps the phase, e.g. with a 2 second curve a timer of 2.03 becomes 0.03
                // rather than snapping to 0.
                rotTimer %= TargetAngleVsTime.Duration();
            }
            if (extTimer > ExtensionVsTime.Duration())
            {
                extTimer %= ExtensionVsTime.Duration();
            }

            if (Freespinning)
            {
                
                // With spring, damper and maximum force at zero the angular drive applies no
                // torque, so the shaft turns only as other forces move it.
                jointDriveRotation.positionSpring = 0f;
                jointDriveRotation.positionDamper = 0f;
                jointDriveRotation.maximumForce = 0f;
                shaftJoint.angularYZDrive = jointDriveRotation;
            }
            else
            {
                // The curve value is used as degrees about the joint's z axis.
                float targetAngle = TargetAngleVsTime.Evaluate(rotTimer);
                shaftJoint.targetRotation = Quaternion.Euler(0f, 0f, targetAngle);
                jointDriveRotation.positionSpring = RotPositionSpring;
                jointDriveRotation.positionDamper = RotPositionDamper;
                // Unlimited force cap, so the spring and damper alone set how hard the shaft is
                // pulled to the target.
                jointDriveRotation.maximumForce = float.MaxValue;
                shaftJoint.angularYZDrive = jointDriveRotation;
            }

            if (FreeExtending)
            {
                // Spring and damper of zero leave the extension unpowered whatever the force cap.
                jointDriveExtension.positionSpring = 0f;
                jointDriveExtension.positionDamper = 0f;
                jointDriveExtension.maximumForce = float.MaxValue;
                shaftJoint.yDrive = jointDriveExtension;
            }
            else
            {
                // Maps a curve value from 0..1 onto a target of -1..1 along the joint's y axis,
                // e.g. 0.75 gives 0.5.
                float newExtAmt = ExtensionVsTime.Evaluate(extTimer) * 2f - 1f;
                shaftJoint.targetPosition = new Vector3(0f, newExtAmt, 0f);
                jointDriveExtension.positionSpring = ExtPositionSpring;
                jointDriveExtension.positionDamper = ExtPositionDamper;
                jointDriveExtension.maximumForce = float.MaxValue;
                shaftJoint.yDrive = jointDriveExtension;
            }
        }

        private void LateUpdate()
        {
            // LateUpdate runs after the physics step has moved the lower shaft, so the upper shaft
            // is aimed at its final position for the frame.
            UpdateLowerShaftRot();
        }

        /// <summary>
        /// Restarts both curves at their configured offsets, stops the lower shaft and snaps it to
        /// the matching start pose so it does not spring back from wherever it was.
        /// </summary>
        void IWorldResettable.OnWorldReset()
        {
            //Reset timers
            rotTimer = TimeOffsetRotation % TargetAngleVsTime.Duration();
            extTimer = GetExtensionAnimStartTime();

            //Reset rotation
            shaftLowerRb.velocity = Vector3.zero;
            shaftLowerRb.angularVelocity = Vector3.zero;

            //Reset extension
            ApplyInitialTargets();
        }

        /// <summary>
        /// With NormalizedOffsetTime the offset is a fraction of the duration, e.g. 1.25 on a 4
        /// second curve gives 0.25 × 4 = 1; otherwise it is seconds wrapped by the duration, so 5
        /// on the same curve also gives 1.
        /// </summary>
        private float GetExtensionAnimStartTime()
        {
            float animDuration = ExtensionVsTime.Duration();
            if (NormalizedOffsetTime)
                return (ExtensionOffsetTime % 1f) * animDuration;
            else
                return ExtensionOffsetTime % animDuration;
        }

        private void ApplyInitialTargets()
        {
            // Returns when either curve has no length, so the modulo below never runs with a zero
            // duration.
            if (TargetAngleVsTime.Duration() <= 0 || ExtensionVsTime.Duration() <= 0)
                return;
            float targetAngle = TargetAngleVsTime.Evaluate(TimeOffsetRotation % TargetAngleVsTime.Duration());
            // Mathf.Lerp clamps its factor, so the length stays between 3 and 5 even for curve
            // values outside 0..1.
            float currentLength = Mathf.Lerp(MinShaftLength, MaxShaftLength, ExtensionVsTime.Evaluate(GetExtensionAnimStartTime()));
            // Places the shaft on a circle of that length; the formula reduces to (L·sin a, L·cos
            // a), so an angle of 0 points straight up along local y and 90 points along +x, e.g. a
            // length of 4 at 90 degrees gives (4, 0). The z position is kept.
            ShaftLower.transform.localPosition = new Vector3(
                -currentLength * Mathf.Cos((targetAngle + 90f) * Mathf.Deg2Rad),
                currentLength * Mathf.Sin((targetAngle + 90f) * Mathf.Deg2Rad),
                ShaftLower.transform.localPosition.z);
            // Rotation that goes with that position; at an angle of 0 it equals the 180 degree
            // default pose from OnValidate.
            ShaftLower.transform.localEulerAngles = new Vector3(0f, 0f, -(targetAngle + 180f));
        }

        /// <summary>
        /// Turns ShaftUpper so its up axis points from the lower shaft towards the upper one, then
        /// zeroes its local x and y angles so only the z turn remains.
        /// </summary>
        private void UpdateLowerShaftRot()
        {
            ShaftUpper.transform.up = -(ShaftLower.transform.position - ShaftUpper.transform.position).normalized;
            ShaftUpper.transform.localEulerAngles = new Vector3(0f, 0f, ShaftUpper.transform.localEulerAngles.z);
        }
    }
}
