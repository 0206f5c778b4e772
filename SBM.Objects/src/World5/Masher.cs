/*
 * Drives a crushing masher. Each physics step it samples a looping animation curve to get a
 * normalized extension and feeds it to a ConfigurableJoint as a spring target. It plays a launch
 * sound once per cycle and tests an overlap box for player body parts, breaking legs or killing
 * the player. In the editor, OnValidate sizes the shaft and can measure the mashing length by
 * raycast, while OnWorldReset rewinds the cycle and the joint. MasherCanCrush gates both the crush
 * test and the gizmo colour, and it writes masherSpeed as a side effect.
 */
using Torviza.Utilities;
using Torviza.Utilities.LayerHelper;
using SBM.Objects.Common.Spikes;
using SBM.Shared;
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Objects.World5
{
    public class Masher : MonoBehaviour, IWorldResettable
    {
        [Header("Masher Parts")]
        [SerializeField] GameObject Box;

        [SerializeField] Rigidbody MasherEnd;
        [SerializeField] GameObject MasherShaft;
        [SerializeField] ConfigurableJoint MasherJoint;
        [SerializeField] bool HasSpikes;
        /// <summary>
        /// Subtracted from half the mashing length to place the joint anchor in
        /// SetMasherNormalizedLength.
        /// </summary>
        const float MasherVerticalOffset = 0.47f;

        [SerializeField] bool RaycastCalculateMashingLength;
        [SerializeField] AnimationCurve NormalizedLengthVsTime;
        [SerializeField] float NormalizedStartTime;
        /// <summary>
        /// Time into the current curve cycle: advanced in FixedUpdate, wrapped when it overflows,
        /// and reseeded in OnWorldReset.
        /// </summary>
        float elapsed;
        const float RaycastCalculationOffset = 0.135f;

        [Header("Audio")]
        [SerializeField] AudioSource masherAudioSource;
        [SerializeField] float masherLaunchSoundStartTime;
        /// <summary>
        /// Cleared whenever the cycle wraps or the world resets, so the launch sound plays at most
        /// once per cycle.
        /// </summary>
        bool masherLaunchSoundPlayed = false;

        [SerializeField] Transform squishBoundsTransform;
        [SerializeField] Vector3 squishBoundsSize;

        [SerializeField] float masherKillSpeed;
        [SerializeField] float legBreakCrushForce;
        [SerializeField] float neckBreakCrushForce;      
        [SerializeField] float backBreakCrushForce;

        [Header("Runtime")]
        [SerializeField] float normalizedLength;
        [SerializeField] float masherSpeed;

        [Header("Regenerate")]
        [SerializeField] bool regenerateNow;


        void OnDrawGizmosSelected()
        {
            // Only in edit mode: snaps the end and the box back to their rest positions while the
            // object is selected.
            if (Application.isPlaying) return;

            MasherEnd.transform.localPosition = new Vector3(0, -0.14f, 0);
            Box.transform.localPosition = Vector3.zero;
        }


        void OnDrawGizmos()
        {
            DebugExtension.DrawLocalCube(squishBoundsTransform, squishBoundsSize, MasherCanCrush() ? Color.red : Color.cyan);
        }


        void OnValidate()
        {
            // Works as an inspector button: the work runs only when the flag is ticked, and the
            // flag is cleared first so it runs once per tick.
            if (!regenerateNow) return;

            regenerateNow = false;

            GetComponentInChildren<Spikes>(true).gameObject.SetActive(HasSpikes);

            // Also one-shot. It casts straight down up to 100 units against the default mask,
            // ignoring triggers; a hit at 3.0 gives a mashing length of 2.865.
            if (RaycastCalculateMashingLength)
            {
                RaycastCalculateMashingLength = false;

                if (Physics.Raycast(transform.position, -transform.up, out var hit, 100, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore) && hit.distance < 100)
                    MashingLength = hit.distance - RaycastCalculationOffset;
            }

            // The shaft is always 0.5 longer than the mashing length, e.g. 2.5 for the default of
            // 2.
            MasherShaft.transform.localScale = new Vector3(1, MashingLength + 0.5f, 1);
        }


        void Awake()
        {
            GetComponentInChildren<Spikes>(true).gameObject.SetActive(HasSpikes);
        }


        [Header("Player crushing")]
        [SerializeField] bool enablePlayerCrushing = true;

        /// <summary>
        /// Reused buffer for the overlap query; at most 32 colliders are examined per step.
        /// </summary>
        readonly Collider[] squishedColliders = new Collider[32];

        void FixedUpdate()
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the cycle advances in
            // physics time.
            elapsed += Time.deltaTime;
            
            var duration = NormalizedLengthVsTime.Duration();
            
            if (elapsed > duration)
            {
                // The modulo keeps the overshoot, e.g. 2.05 in a 2-second cycle becomes 0.05, so
                // the phase does not drift.
                elapsed %= duration;
                masherLaunchSoundPlayed = false;
            }

            // Clamping keeps curve values outside 0..1 from pushing the joint target past its
            // limit.
            normalizedLength = Mathf.Clamp01(NormalizedLengthVsTime.Evaluate(elapsed));

            SetMasherNormalizedLength(normalizedLength);

            if (elapsed > masherLaunchSoundStartTime && !masherLaunchSoundPlayed)
            {
                masherAudioSource.Play();
                masherLaunchSoundPlayed = true;
            }

            CheckForCrushing();
        }


        bool MasherCanCrush()
        {
            if (!enablePlayerCrushing) return false;

            // Speed of the masher end in its down direction.
            masherSpeed = -MasherEnd.transform.InverseTransformVector(MasherEnd.velocity).y;

            // Crushing counts only while the end moves down (speed of 0 or more) no faster than
            // masherKillSpeed, and while the masher is at least 10% extended.
            if (masherSpeed < 0 || masherSpeed > masherKillSpeed) return false;

            return normalizedLength >= 0.1f;
        }


        void CheckForCrushing()
        {
            if (!MasherCanCrush()) return;

            // Half of squishBoundsSize is passed because OverlapBox takes half extents; the box
            // follows squishBoundsTransform's position and rotation.
            var nColliders = Physics.OverlapBoxNonAlloc(squishBoundsTransform.position, squishBoundsSize / 2, squishedColliders, 
                squishBoundsTransform.rotation, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);

            for (var i = 0; i < nColliders; i++)
            {
                // See if the collider belongs to a body part of a player
                if (!squishedColliders[i].TryGetComponent<BodyPart>(out var bodyPart)) continue;
                if (bodyPart.Body is not Player player) continue;

                 // A hit on either segment of a leg tests both segments, so a thigh hit still
                 // breaks the leg when only the shin carries enough force. Head and chest use
                 // their own thresholds and kill with DeathType.Crushed.
                 switch (bodyPart.PartType)
                {
                    case BodyPartType.ShinL:
                    case BodyPartType.ThighL:
                        if (player.GetBodyPartForce(BodyPartType.ShinL) >= legBreakCrushForce ||
                            player.GetBodyPartForce(BodyPartType.ThighL) >= legBreakCrushForce)
                                player.Legs.BreakLeftLeg();

                        break;
                    case BodyPartType.ShinR:
                    case BodyPartType.ThighR:
                        if (player.GetBodyPartForce(BodyPartType.ShinR) >= legBreakCrushForce ||
                            player.GetBodyPartForce(BodyPartType.ThighR) >= legBreakCrushForce)
                                player.Legs.BreakRightLeg();

                        break;
                    case BodyPartType.Head:
                        if (player.GetBodyPartForce(BodyPartType.Head) >= neckBreakCrushForce)
                            player.Kill(DeathType.Crushed);

                        break;
                    case BodyPartType.Chest:
                        if (player.GetBodyPartForce(BodyPartType.Chest) >= backBreakCrushForce)
                            player.Kill(DeathType.Crushed);

                        break;
                }
             }
        }


        [Header("Properties")]
        [SerializeField] float MashingLength = 2f;
        [SerializeField] float MasherSpring = 5e3f;
        [SerializeField] float MasherDamper = 10f;
        
        void SetMasherNormalizedLength(float normLength)
        {
            // Travel is limited to half the length on each side of the anchor, and the anchor is
            // offset by half the length minus MasherVerticalOffset.
            MasherJoint.linearLimit = new SoftJointLimit { limit = MashingLength / 2 };
            MasherJoint.anchor = new Vector3(0, MashingLength / 2 - MasherVerticalOffset, 0);

            MasherJoint.yDrive = new JointDrive
            {
                positionSpring = MasherSpring,
                positionDamper = MasherDamper,
                maximumForce = float.MaxValue
            };
            
            // Maps 0..1 onto -L/2..+L/2. With MashingLength 2 and normLength 0.75, the target is y
            // = 0.5, the anchor y = 0.53 and the limit 1.
            MasherJoint.targetPosition = new Vector3(0, (normLength - 0.5f) * MashingLength, 0);
        }
        
        
        void IWorldResettable.OnWorldReset()
        {
            // NormalizedStartTime is used here as seconds and wrapped into the cycle: 3 with a
            // 2-second curve starts at 1.
            elapsed = NormalizedStartTime % NormalizedLengthVsTime.Duration();

            var length = NormalizedLengthVsTime.Evaluate(elapsed);

            // Moves the end straight to the sampled position as well as setting the joint target.
            MasherEnd.transform.localPosition = new Vector3(0, -length, 0);
            
            SetMasherNormalizedLength(length);

            // Stopping the audio and clearing the flag let the launch sound play again in the new
            // cycle.
            masherAudioSource.Stop();
            masherLaunchSoundPlayed = false;
        }
    }
}
