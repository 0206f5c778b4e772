/*
 * Plays a set of particle systems once when a collider with an attached rigidbody enters this
 * trigger at ThresholdSpeed or faster; a world reset stops the systems and rearms the trigger.
 */
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Shared.Utilities
{
    public class PlayParticlesOnTriggerEnter : MonoBehaviour, IWorldResettable
    {
        [SerializeField] private float ThresholdSpeed;
        [SerializeField] private ParticleSystem[] particleSystems;

        private bool triggered;

        private void OnTriggerEnter(Collider other)
        {
            // A collider without a rigidbody has no velocity to test and is ignored.
            if (other.attachedRigidbody == null)
            {
                return;
            }

            if (other.attachedRigidbody.velocity.magnitude < ThresholdSpeed)
            {
                return;
            }

            // Only the first qualifying entry since the last reset plays the systems.
            if (triggered)
            {
                return;
            }

            foreach (var ps in particleSystems)
            {
                ps.Play();
            }

            triggered = true;
        }

        void IWorldResettable.OnWorldReset()
        {
            triggered = false;

            foreach (var ps in particleSystems)
            {
                ps.Stop();
            }
        }
    }
}
