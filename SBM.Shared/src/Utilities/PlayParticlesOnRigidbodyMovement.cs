/*
 * Plays a set of particle systems once, on the first physics step at which the rigidbody's speed
 * reaches thresholdSpeed, and records current and peak speed in serialized fields for inspection.
 * A world reset stops the systems, rearms the trigger and zeroes the recorded speeds.
 */
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Shared.Utilities
{
    public class PlayParticlesOnRigidbodyMovement : MonoBehaviour, IWorldResettable
    {
        [SerializeField] private Rigidbody rb;
        [SerializeField] private float thresholdSpeed;
        [SerializeField] private ParticleSystem[] particleSystems;

        /// <summary>
        /// Latch so that Play runs once per reset even while the speed stays above the threshold.
        /// </summary>
        private bool triggered;

        [Header("Debug")]
        [SerializeField] private float currentSpeed;
        [SerializeField] private float maxSpeedReached;

        private void FixedUpdate()
        {
            if (!triggered)
            {
                // The comparison is >=, so a threshold of 0 fires on the first FixedUpdate even at
                // rest.
                if (rb.velocity.magnitude >= thresholdSpeed)
                {
                    foreach (var ps in particleSystems)
                    {
                        ps.Play();
                    }

                    triggered = true;
                }
            }

            currentSpeed = rb.velocity.magnitude;
            if (currentSpeed > maxSpeedReached)
            {
                maxSpeedReached = currentSpeed;
            }
        }

        void IWorldResettable.OnWorldReset()
        {
            triggered = false;

            foreach (var ps in particleSystems)
            {
                ps.Stop();
            }

            currentSpeed = 0;
            maxSpeedReached = 0;
        }
    }
}
