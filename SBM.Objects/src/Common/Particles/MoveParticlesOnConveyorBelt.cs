/*
 * Carries the particles of this object's particle system along conveyor belts. After each frame's
 * simulation it reads the live particles into a buffer, moves those whose box overlaps a belt by a
 * share of that belt's velocity, and writes them back.
 */
using SBM.Objects.World5;
using UnityEngine;

namespace SBM.Objects.Common.Particles
{
    public class MoveParticlesOnConveyorBelt : MonoBehaviour
    {
        [SerializeField]
        private float beltVelocityFactor = 0.5f;

        private ParticleSystem ps;
        /// <summary>
        /// Static, so one buffer serves every instance of this component, and it only grows to the
        /// largest maxParticles seen. Each LateUpdate fills and flushes it within one call, so
        /// instances never see each other's data mid-use.
        /// </summary>
        static private ParticleSystem.Particle[] particles;

        private void Awake()
        {
            ps = GetComponent<ParticleSystem>();

            int maxPaticleCount = ps.main.maxParticles;
            if (particles == null || particles.Length < maxPaticleCount)
            {
                particles = new ParticleSystem.Particle[maxPaticleCount];
            }
        }

        private void LateUpdate()
        {
            if (ConveyorBelt.CountInScene <= 0)
                return;

            var particleSizeFactor = ps.collision.radiusScale;
            int particleCount = ps.GetParticles(particles);
            for (int i = 0; i < particleCount; i++)
            {
                // The test box is centred on the particle, with each side 2 times the collision
                // module's radiusScale. A radiusScale of 0.05 gives a cube 0.1 across.
                if (ConveyorBelt.ExistsWithinBounds(new Bounds(particles[i].position, 2 * particleSizeFactor * Vector3.one), out ConveyorBelt conveyorBelt))
                {
                    Vector3 beltVelocity = conveyorBelt.GetBeltVelocityAtPoint(particles[i].position);

                    Vector3 targetParticlePosition = particles[i].position;
                    // Only the position changes; velocity is untouched. With a factor of 0.5 and a
                    // belt speed of 2, a particle drifts 1 extra unit per second.
                    targetParticlePosition += (beltVelocity * (beltVelocityFactor * Time.deltaTime));

                    particles[i].position = targetParticlePosition;
                }
            }
            ps.SetParticles(particles, particleCount);
        }
    }
}
