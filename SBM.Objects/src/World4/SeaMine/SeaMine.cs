/*
 * Runs a tethered sea mine whose head rigid body hangs from a chain through a ConfigurableJoint. A
 * collision on the head calls Detonate, which moves the detonation effects to the head and plays
 * the "Detonate" animation; that animation's events then call ActivateExplosionPhysicsModel,
 * ApplyExplosionForce and EjectSpikes in the order the animation sets. World reset restores every
 * recorded local pose, hides the fragments and spikes, and rebuilds the joint if it was removed.
 * For one second after a reset, and after the scene loads, a cooldown blocks detonation and all
 * three animation steps.
 */
using Torviza.Utilities;
using Torviza.Utilities.LayerHelper;
using SBM.Shared;
using SBM.Shared.Audio;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities.Water;
using System.Linq;
using UnityEngine;

namespace SBM.Objects.World4.SeaMine
{
    /// <summary>
    /// Controls sea mine's behaviour.
    /// </summary>
    public class SeaMine : MonoBehaviour, IWorldResettable
    {
        [Header("Components")]
        [SerializeField] Rigidbody seaMineHead;
        [SerializeField] Rigidbody[] chainLinks;
        [SerializeField] Rigidbody[] seaMineSpikes;
        [SerializeField] Rigidbody[] fractureCells;
        [SerializeField] GameObject detonationEffects;

        WaterSubmersionChecker seaMineHeadSubChecker;
        Animator animator;
        Rigidbody[] allRBs;
        Vector3[] allRBsLocalPos;
        Quaternion[] allRBsLocalRot;

        [Header("Explosion Properties")]
        [SerializeField] bool explosionEnabled = true;
        [SerializeField] float explosionForce;
        [SerializeField] float explosionRadius;
        [SerializeField] float maxForcePerRBMass;
        [SerializeField] AnimationCurve depthVsSplashWaveVelocity;
        [SerializeField] AnimationCurve playerDistanceVsControllerVibrationStrength;
        [SerializeField] float controllerVibrationDuration;
        /// <summary>
        /// Reused overlap buffer; OverlapSphereNonAlloc fills at most its 100 entries, and
        /// colliders beyond that are not pushed.
        /// </summary>
        Collider[] explosionRangeColliders;

        [Header("Water Properties")]
        [SerializeField] float floatAssistForce;

        [Header("Audio")]
        [SerializeField] AudioSource audioSource_explosion;
        /// <summary>
        /// Explosion sound goes to the underwater mixer only when the head is submersed and its
        /// Depth is below -1.
        /// </summary>
        const float AudioSubmergedDepth = -1;

        [Header("State")]
        [SerializeField] bool detonated;
        bool detonatedPrev;

        /// <summary>
        /// Starts at 0, so the cooldown also runs for the first second after load.
        /// </summary>
        float worldResetCooldownElapsed;
        const float WorldResetCooldown = 1;

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(seaMineHead.position, explosionRadius);
        }

        private void Awake()
        {
            explosionRangeColliders = new Collider[100];

            animator = GetComponent<Animator>();
            seaMineHeadSubChecker = seaMineHead.GetComponent<WaterSubmersionChecker>();
            // The head carries its own rigid body, so its collisions reach this OnCollisionEnter
            // through the redirector's event.
            seaMineHead.GetComponent<CollisionEventRedirector>().d_OnCollisionEnter += OnCollisionEnter;

            // Inactive children are included so the spikes and fracture cells, hidden until an
            // explosion, get their poses recorded too.
            allRBs = GetComponentsInChildren<Rigidbody>(true);
            allRBsLocalPos = new Vector3[allRBs.Length];
            allRBsLocalRot = new Quaternion[allRBs.Length];
            // Poses are stored by the same index as allRBs, which OnWorldReset relies on to
            // restore each body.
            for (int i = 0; i < allRBs.Count(); i++)
            {
                allRBsLocalPos[i] = allRBs[i].transform.localPosition;
                allRBsLocalRot[i] = allRBs[i].transform.localRotation;
            }
        }

        private void LateUpdate()
        {
            if (seaMineHeadSubChecker.IsSubmersed)
            {
                if (seaMineHeadSubChecker.Depth < AudioSubmergedDepth)
                {
                    audioSource_explosion.outputAudioMixerGroup = AudioSystem.UnderwaterSoundMixer;
                }
                else
                {
                    audioSource_explosion.outputAudioMixerGroup = AudioSystem.DefaultSoundMixer;
                }
            }
            else
            {
                audioSource_explosion.outputAudioMixerGroup = AudioSystem.DefaultSoundMixer;
            }
        }

        private void FixedUpdate()
        {
            if (worldResetCooldownElapsed < WorldResetCooldown)
            {
                worldResetCooldownElapsed += Time.fixedDeltaTime;
                // During the cooldown the animator is forced back to "Idle" every step, overriding
                // any state the animation may have entered.
                animator.Play("Idle");
            }

            if (seaMineHeadSubChecker.IsSubmersed)
            {
                if (seaMineHead.gameObject.activeSelf)
                {
                    // Constant upward push each fixed step while the head is submersed; once the
                    // head is deactivated by the explosion it gets no push.
                    seaMineHead.AddForce(0, floatAssistForce, 0);
                }
            }

            //Allow triggering a detonation from the inspector in the editor
            if (Application.isEditor)
            {
                // Edge check: setting detonated in the inspector triggers one Detonate, and
                // tracking the previous value stops it repeating.
                if (detonated && !detonatedPrev)
                {
                    Detonate();
                }
                detonatedPrev = detonated;
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (!explosionEnabled) return;

            foreach (ContactPoint cp in collision.contacts)
            {
                // Only contacts made by a collider of the head's rigid body count; hits on the
                // chain links do not detonate.
                if (cp.thisCollider.attachedRigidbody == seaMineHead)
                {
                    Detonate();
                    return;
                }
            }
        }

        void IWorldResettable.OnWorldReset()
        {
            // Restarting the cooldown blocks Detonate and the animation-event steps for the next
            // second.
            worldResetCooldownElapsed = 0;

            //Reset animation
            animator.Play("Idle");

            //Reset physics model
            foreach (Rigidbody rb in fractureCells)
            {
                // Fragments and spikes are hidden before poses are restored; deactivating the
                // spikes also runs SeaMineSpike.OnDisable, which clears their ejected state.
                rb.gameObject.SetActive(false);
            }
            foreach (Rigidbody rb in seaMineSpikes)
            {
                rb.gameObject.SetActive(false);
            }
            for (int i = 0; i < allRBs.Count(); i++)
            {
                Rigidbody rb = allRBs[i];
                Transform t = rb.transform;
                t.localPosition = allRBsLocalPos[i];
                t.localRotation = allRBsLocalRot[i];

                //Perform this check so we don't attempt to modify anything read only
                if (!rb.isKinematic)
                {
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
            }
            // The head is reactivated before the joint check, since the explosion step deactivates
            // it.
            seaMineHead.gameObject.SetActive(true);
            // The joint is rebuilt only when missing: it ties a point 0.54 below the head's origin
            // to a point 0.18 above the last chain link's origin, locks all movement and leaves
            // rotation free only about Z.
            if (!seaMineHead.TryGetComponent<ConfigurableJoint>(out ConfigurableJoint configurableJoint))
            {
                configurableJoint = seaMineHead.gameObject.AddComponent<ConfigurableJoint>();
                configurableJoint.autoConfigureConnectedAnchor = false;
                configurableJoint.connectedBody = chainLinks.Last();
                configurableJoint.anchor = new Vector3(0, -0.54f, 0);
                configurableJoint.connectedAnchor = new Vector3(0, 0.18f, 0);

                configurableJoint.xMotion = ConfigurableJointMotion.Locked;
                configurableJoint.yMotion = ConfigurableJointMotion.Locked;
                configurableJoint.zMotion = ConfigurableJointMotion.Locked;
                configurableJoint.angularXMotion = ConfigurableJointMotion.Locked;
                configurableJoint.angularYMotion = ConfigurableJointMotion.Locked;
                configurableJoint.angularZMotion = ConfigurableJointMotion.Free;
                configurableJoint.enablePreprocessing = false;
            }

            // Both flags are cleared together so the editor edge check does not fire on the next
            // step.
            detonated = false;
            detonatedPrev = false;
        }

        /// <summary>
        /// Skips to the end of the animation where explosion physics are active.
        /// </summary>
        void Detonate()
        {
            //Ignore detonations shortly after a world reset - it may interfere with the detonation effect instantiation
            if (worldResetCooldownElapsed < WorldResetCooldown)
            {
                return;
            }

            // Setting detonated here also keeps the editor edge check from calling Detonate a
            // second time.
            detonated = true;
            // Effects take the head's pose at the moment of detonation.
            detonationEffects.transform.position = seaMineHead.position;
            detonationEffects.transform.rotation = seaMineHead.rotation;
            animator.Play("Detonate");
        }

        /// <summary>
        /// Called by a seamine animation event.
        /// </summary>
        public void ActivateExplosionPhysicsModel()
        {
            //Ignore detonations shortly after a world reset - it may interfere with the detonation effect instantiation
            if (worldResetCooldownElapsed < WorldResetCooldown)
            {
                return;
            }

            //Get rid of the configurable joint, making the head an unconnected part of the explosion physics model.
            if (seaMineHead.TryGetComponent<ConfigurableJoint>(out ConfigurableJoint configurableJoint))
            {
                // Destroy takes effect later, so the head is also deactivated to drop it from the
                // simulation at once; if the joint is already gone, the head is left as it is.
                Destroy(configurableJoint);
                seaMineHead.gameObject.SetActive(false);
            }

            //Activates the GameObjects in charge of providing an exploded apperance to the seamine
            foreach (Rigidbody rb in fractureCells)
            {
                rb.gameObject.SetActive(true);
            }
            foreach (Rigidbody rb in seaMineSpikes)
            {
                rb.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Called by a seamine animation event.
        /// </summary>
        public void ApplyExplosionForce()
        {
            //Ignore detonations shortly after a world reset - it may interfere with the detonation effect instantiation
            if (worldResetCooldownElapsed < WorldResetCooldown)
            {
                return;
            }

            Vector3 position = seaMineHead.transform.position;
            // The returned count is at most the buffer length.
            int numColliders = Physics.OverlapSphereNonAlloc(position, explosionRadius, explosionRangeColliders, LayerHelper.DefaultMask);
            for (int i = 0; i < numColliders; i++)
            {
                Rigidbody rb = explosionRangeColliders[i].attachedRigidbody;
                if (rb == null) continue;
                //Each rigidbody is propelled only once, even with several colliders
                if (explosionRangeColliders.Take(i).Any(c => c.attachedRigidbody == rb)) continue;
                //Spikes cannot propel one another
                if (seaMineSpikes.Contains(rb)) continue;

                Vector3 wCOM = rb.worldCenterOfMass;
                // A body whose centre of mass sits at the blast point gets a zero direction and no
                // push.
                Vector3 dirNorm = (wCOM - position).normalized;
                float distanceFromCentre = Vector3.Distance(wCOM, position);

                // Linear falloff, worked through: radius 4 and distance 1 give scale 0.75, so
                // force 100 becomes 75; with maxForcePerRBMass 20 and mass 2 the cap is 40, so an
                // impulse of 40 changes velocity by 20.
                float forceScale = Mathf.Clamp01(1 - distanceFromCentre / explosionRadius);
                float explosionForceToApply = explosionForce * forceScale;
                float forcePerRBMassClamp = maxForcePerRBMass * rb.mass;
                float finalForce = Mathf.Min(explosionForceToApply, forcePerRBMassClamp);

                rb.AddForce(finalForce * dirNorm, ForceMode.Impulse);

                if (rb.TryGetComponent(out PlayerBody playerBody))
                {
                    // Rumble strength comes from the distance of the player's chest, not of the
                    // body pushed.
                    float playerFinalDistance = Vector3.Distance(playerBody.Chest.Position, position);
                    float controllerVibrationStrength = playerDistanceVsControllerVibrationStrength.Evaluate(playerFinalDistance);
                    playerBody.VibrateController(controllerVibrationStrength, controllerVibrationDuration);
                }
            }
        }

        /// <summary>
        /// Called by a seamine animation event.
        /// </summary>
        public void EjectSpikes()
        {
            //Ignore ejections shortly after a world reset
            if (worldResetCooldownElapsed < WorldResetCooldown)
            {
                return;
            }

            foreach (Rigidbody rb in seaMineSpikes)
            {
                // Spikes without a SeaMineSpike component are skipped.
                if (rb.TryGetComponent(out SeaMineSpike spike))
                {
                    spike.Eject();
                }
            }
        }
    }
}
