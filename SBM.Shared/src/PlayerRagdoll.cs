/*
 * Ragdoll body that records each limb's starting local pose, caps limb spin and starts frozen.
 * Despawning runs a coroutine that freezes it, blocks grabbing, detaches the mouth particles and
 * spawns despawn particles. It then shrinks the body along a curve, hides it and strips its
 * wearables. Respawning stops that coroutine and re-enables collisions and grabbing.
 */
using System.Collections;
using System.Collections.Generic;
using Torviza.Utilities;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities;
using UnityEngine;

namespace SBM.Shared
{
    public class PlayerRagdoll : PlayerBody
    {
        [Header("Despawn Smoke Effect")]
        [SerializeField] private AnimationCurve Despawn_ScaleVsTime;
        
        private Coroutine cDespawn;
        /// <summary>
        /// Default poses keyed by rigidbody. RestoreLimbDefaultTransforms looks each body up here,
        /// so Rigidbodies must hold the same bodies it held in Awake or the dictionary indexer
        /// throws.
        /// </summary>
        private Dictionary<Rigidbody, Vector3> limbDefaultLocalPositions;
        private Dictionary<Rigidbody, Quaternion> limbDefaultLocalRotations;
        private const float MaxLimbAngularVelocity = 500f;
        
        protected override void Awake()
        {
            base.Awake();

            limbDefaultLocalPositions = new Dictionary<Rigidbody, Vector3>();
            limbDefaultLocalRotations = new Dictionary<Rigidbody, Quaternion>();
            foreach (var rb in Rigidbodies)
            {
                limbDefaultLocalPositions.Add(rb, rb.transform.localPosition);
                limbDefaultLocalRotations.Add(rb, rb.transform.localRotation);
            }

            foreach (Rigidbody rb in Rigidbodies)
            {
                rb.maxAngularVelocity = MaxLimbAngularVelocity;
            }

            SetFrozen(true);
        }

        public void Despawn()
        {
            // Restarts the sequence rather than running two at once.
            if (cDespawn != null) StopCoroutine(cDespawn);
            cDespawn = StartCoroutine(IE_Despawn());
        }

        public void OnPlayerRespawn()
        {
            if (cDespawn != null) StopCoroutine(cDespawn);
            SetCollisionEnabled(true);
            PreventGrabbing(false);
        }

        private IEnumerator IE_Despawn()
        {
            Vector3 scale = transform.localScale;
            
            SetFrozen(true);
            PreventGrabbing(true);
            Mouth.GetComponentInChildren<ParticleSystem>()
                .DetachFromParent(true, ParticleSystemStopAction.Destroy);
            PlayerDespawnParticles.Create(Number, transform.position);

            float t = 0;
            float curveDuration = Despawn_ScaleVsTime.Duration();
            
            while (t < curveDuration)
            {
                t += Time.deltaTime;
                // Curve values are clamped to 0..1 and applied uniformly, so the body never grows
                // past unit scale while shrinking.
                float scaleFactor = Mathf.Clamp01(Despawn_ScaleVsTime.Evaluate(t));
                transform.localScale = Vector3.one * scaleFactor;
                
                yield return new WaitForEndOfFrame();
            }

            SetVisible(false);
            // The scale captured at the start is put back after hiding, so a later respawn appears
            // at its normal size.
            transform.localScale = scale;
            
            var wearables = GetComponentsInChildren<IWearable>();
            foreach (var wearable in wearables)
            {
                wearable.RemoveFromWearer();
            }
            
            Debug.Log($"{name} despawned");
        }

        public void RestoreLimbDefaultTransforms()
        {
            foreach (Rigidbody rb in Rigidbodies)
            {
                Transform t = rb.transform;
                t.localPosition = limbDefaultLocalPositions[rb];
                t.localRotation = limbDefaultLocalRotations[rb];
            }
        }

        public void SetLegBroken(PlayerLegs.LegSide legSide, bool broken)
        {
            var shin = (legSide == PlayerLegs.LegSide.Left) ? joint_shin_L : joint_shin_R;
            var configurable = (ConfigurableJoint) shin;
            var limits = configurable.lowAngularXLimit;

            // The shin's lowest X-axis angle becomes -90 when broken and 0 when intact, letting a
            // broken shin bend 90 degrees further.
            limits.limit = broken ? -90 : 0;
            configurable.lowAngularXLimit = limits;
        }
    }
}
