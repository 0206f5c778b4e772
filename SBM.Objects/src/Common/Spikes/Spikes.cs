/*
 * Impales non-trigger rigidbodies that enter the spikes' trigger. On entry it keeps only velocity
 * along the spike axis, makes the impaled collider ignore the spikes' mesh colliders, plays
 * effects, and records the collider. FixedUpdate then damps every recorded body each physics step
 * until it leaves the trigger or the world resets; both of these restore collisions. Body parts
 * bleed, and a critical part of a Player kills that player.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using SBM.Shared;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities;

namespace SBM.Objects.Common.Spikes
{
    public class Spikes : MonoBehaviour, IWorldResettable
    {
        /// <summary>
        /// Holds the colliders currently impaled. Entries are added on entry and removed on exit or
        /// reset, and the list is rebuilt to drop duplicates and nulls.
        /// </summary>
        [Header("Collision")]
        [SerializeField] private List<Collider> ImpaledColliders = new List<Collider>();

        [Header("Stab Sound Effect")]
        [SerializeField] private AudioClip SE_Stab;
        [SerializeField] private AnimationCurve ImpactSpeedVsStabSoundVolume;
        [SerializeField] private AnimationCurve ImpactSpeedVsStabSoundPitch;

        private AudioSource audioSource;
        /// <summary>
        /// Time since the last stab sound, advanced in Update. It starts at 0, so a stab within the
        /// first second after loading plays no sound.
        /// </summary>
        private float soundDelayElapsed;
        private const float MinSoundReplayDelay = 1f;

        [Header("Bleed Effect")]
        [SerializeField] private AnimationCurve ImpactSpeedVsBleedCount;
        [SerializeField] private AnimationCurve ImpactSpeedVsBloodSpeed;

        private MeshCollider[] meshColliders;

        private void Awake()
        {
            audioSource = GetComponent<AudioSource>();
            meshColliders = GetComponentsInChildren<MeshCollider>();
        }

        private void Update()
        {
            soundDelayElapsed += Time.deltaTime;
        }

        private void FixedUpdate()
        {
            // Re-applies the cancel every physics step, so velocity gained off the spike axis
            // since the last step is removed again.
            foreach (var col in ImpaledColliders)
            {
                if (col == null || col.attachedRigidbody == null)
                    continue;

                CancelRBVelocityRelativeToSpikes(col.attachedRigidbody);
            }
        }

        private void OnTriggerEnter(Collider col)
        {
            if (col.isTrigger)
                return;

            if (col.attachedRigidbody == null)
                return;

            Vector3 spikeUp = transform.up;

            Rigidbody impaledRB = col.attachedRigidbody;
            Collider impaledCollider = col;

            // Read before the cancel below, so bleeding and sound scale with the speed at impact.
            var impactSpeed = impaledRB.velocity.magnitude;

            // ResistSpikes on either the collider or its rigidbody's object exempts it entirely.
            if (impaledCollider.TryGetComponent<ResistSpikes>(out var _) || impaledRB.TryGetComponent<ResistSpikes>(out var _))
                return;

            CancelRBVelocityRelativeToSpikes(impaledRB);

            if (impaledCollider.TryGetComponent<BodyPart>(out var bodyPart))
            {
                // The cast truncates, so a curve value of 3.8 bleeds 3 times.
                int bleedCount = (int)ImpactSpeedVsBleedCount.Evaluate(impactSpeed);
                float bloodSpeed = ImpactSpeedVsBloodSpeed.Evaluate(impactSpeed);

                bodyPart.Body.Bleed(impaledCollider.bounds.center, spikeUp, bleedCount, bloodSpeed);

                if (bodyPart.Body is Player player)
                {
                    if (bodyPart.IsCritical)
                    {
                        player.Kill(DeathType.Impalement);
                        // After the kill, the ragdoll's collider for the same part is used for the
                        // ignore and the list, instead of the collider that entered.
                        impaledCollider = player.Ragdoll.GetBodyPartCollider(bodyPart.PartType);
                        player.VibrateController(0.2f, 0.6f);
                    }
                    else
                    {
                        player.VibrateController(0.7f, 0.2f);
                    }
                }
            }

            // Disabling collision for each pair lets the body pass through the spike meshes
            // instead of colliding with them.
            foreach (var mc in meshColliders)
            {
                Physics.IgnoreCollision(impaledCollider, mc, true);
            }
            ImpaledColliders.Add(impaledCollider);

            //Filter List for nulls and duplicates
            ImpaledColliders = ImpaledColliders.Distinct().ToList();
            // Distinct leaves at most one null, so a single Remove clears it.
            ImpaledColliders.Remove(null);

            PlayStabSound(impactSpeed);
        }

        private void OnTriggerExit(Collider col)
        {
            // Only tracked colliders get their collisions restored; any other collider leaving
            // just triggers the cleanup.
            if (ImpaledColliders.Contains(col))
            {
                foreach (var mc in meshColliders)
                {
                    Physics.IgnoreCollision(col, mc, false);
                }
                ImpaledColliders.Remove(col);
            }

            //Filter List for nulls and duplicates
            ImpaledColliders = ImpaledColliders.Distinct().ToList();
            ImpaledColliders.Remove(null);
        }

        private void CancelRBVelocityRelativeToSpikes(Rigidbody impaledRB)
        {
            Vector3 spikeUp = transform.up;

            // Kinematic bodies are left alone.
            if (impaledRB.isKinematic)
                return;

            // Scales each world-axis component by the absolute value of the matching spikeUp
            // component, rather than projecting onto it. Upright spikes turn (3, -5, 2) into (0,
            // -5, 0); spikes at 45° in the X-Y plane scale both X and Y by about 0.71.
            impaledRB.velocity = new Vector3(impaledRB.velocity.x * Mathf.Abs(spikeUp.x), impaledRB.velocity.y * Mathf.Abs(spikeUp.y), impaledRB.velocity.z * Mathf.Abs(spikeUp.z));
            impaledRB.angularVelocity = Vector3.zero;
        }

        private void PlayStabSound(float impactSpeed)
        {
            if (soundDelayElapsed >= MinSoundReplayDelay)
            {
                soundDelayElapsed = 0;

                // The pitch is set on the AudioSource itself, so it remains on the source after
                // this shot.
                audioSource.pitch = ImpactSpeedVsStabSoundPitch.Evaluate(impactSpeed);
                audioSource.PlayOneShot(SE_Stab, ImpactSpeedVsStabSoundVolume.Evaluate(impactSpeed));
            }
        }

        void IWorldResettable.OnWorldReset()
        {
            // Destroyed colliders are dropped first, so IgnoreCollision is only called on live
            // ones.
            ImpaledColliders.RemoveAll((c) => c == null);

            foreach (var col in ImpaledColliders)
            {
                foreach (var mc in meshColliders)
                {
                    Physics.IgnoreCollision(col, mc, false);
                }
            }
            ImpaledColliders.Clear();
        }
    }
}
