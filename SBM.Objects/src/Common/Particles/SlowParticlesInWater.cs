/*
 * Caps particle speed inside water. After each frame's simulation it reads the live particles,
 * clamps the velocity of those whose position lies in a Water volume, and writes them back.
 * Nothing runs while the scene has no Water.
 */
using SBM.Shared.Utilities.Water;
using UnityEngine;

namespace SBM.Objects.Common.Particles
{
    public class SlowParticlesInWater : MonoBehaviour
    {
        [SerializeField]
        private float maxParticleSpeed_water = 0.5f;

        private ParticleSystem ps;
        /// <summary>
        /// Static buffer shared by all instances of this class. It grows to the largest
        /// maxParticles seen and is filled and flushed within each LateUpdate.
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
            if (Water.CountInScene <= 0)
                return;

            int particleCount = ps.GetParticles(particles);
            for (int i = 0; i < particleCount; i++)
            {
                Water water = Water.GetWaterAtPoint(particles[i].position);
                if (water != null)
                {
                    var velocity = particles[i].velocity;
                    // Each axis is clamped on its own, so velocity (2, -0.1, 0) with a cap of 0.5
                    // becomes (0.5, -0.1, 0). The overall speed can therefore reach about 1.73
                    // times the cap.
                    velocity.x = Mathf.Clamp(velocity.x, -maxParticleSpeed_water, maxParticleSpeed_water);
                    velocity.y = Mathf.Clamp(velocity.y, -maxParticleSpeed_water, maxParticleSpeed_water);
                    velocity.z = Mathf.Clamp(velocity.z, -maxParticleSpeed_water, maxParticleSpeed_water);

                    particles[i].velocity = velocity;
                }
            }
            ps.SetParticles(particles, particleCount);
        }
    }
}
