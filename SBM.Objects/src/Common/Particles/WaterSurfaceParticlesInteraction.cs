/*
 * Keeps the particles of a particle system on one side of a water surface. After each frame's
 * simulation it reads the live particles and looks for water at each particle's top or bottom
 * edge. When the guarded edge has crossed the surface, it shifts the particle back, reflects and
 * damps its velocity, and shortens its life. With BelowWater, particles touching no water are
 * killed. In the editor it also records per-particle data, which OnDrawGizmos draws from the last
 * frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SBM.Objects.Common.Particles
{
    [RequireComponent(typeof(ParticleSystem))]
    public class WaterSurfaceParticlesInteraction : MonoBehaviour
    {
        [SerializeField]
        private Surface keepParticles = Surface.AboveWater;

        /// <summary>
        /// Scales the particle's current 3D size before its half height is used to place the top
        /// and bottom test points.
        /// </summary>
        [SerializeField]
        private float particleSizeFactor = 1f;

        [Header("Damping on surface contact:")]
        [SerializeField]
        private Vector3 velocityDampingFactor;
        /// <summary>
        /// Seconds taken from the remaining lifetime per second of contact. A value of 1 makes a
        /// touching particle age at double speed.
        /// </summary>
        [SerializeField]
        private float lifetimeDampingFactor = 0f;

        [Header("Debug")]
        [SerializeField]
        private bool debugDraw;

        /// <summary>
        /// Static buffer shared by all instances of this class. It only grows and is filled and
        /// flushed within each LateUpdate, while particleCount is kept per instance.
        /// </summary>
        static private ParticleSystem.Particle[] particles;
        private ParticleSystem ps;
        private int particleCount;
        #region Debug
        /// <summary>
        /// Editor-only data with one slot per possible particle, indexed like the particle buffer.
        /// </summary>
        List<Vector3> pPositions;
        List<Vector3> pSizes;
        List<Vector3> pTops;
        List<Vector3> pBottoms;
        List<float> pDepths;
        #endregion

        private void OnValidate()
        {
            velocityDampingFactor = new(
                Mathf.Clamp01(velocityDampingFactor.x),
                Mathf.Clamp01(velocityDampingFactor.y),
                Mathf.Clamp01(velocityDampingFactor.z));
        }

        private void OnDrawGizmos()
        {
            // Draws from the lists filled during the last LateUpdate that ran with debugDraw on,
            // looping up to that frame's particleCount.
            if (debugDraw)
            {
                for (int i = 0; i < particleCount; i++)
                {
                    Vector3 particleTop = pTops[i];
                    Vector3 particleBottom = particleTop - pDepths[i] * Vector3.up;

                    Gizmos.color = Color.red;
                    Gizmos.DrawWireCube(pPositions[i], pSizes[i]);
                    Gizmos.DrawWireSphere(particleTop, 0.0015f);

                    Gizmos.color = Color.magenta;
                    Gizmos.DrawWireSphere(particleBottom, 0.002f);
                    Gizmos.DrawLine(particleTop, particleBottom);
                }
            }
        }

        private void Awake()
        {
            ps = GetComponent<ParticleSystem>();

            // Allocate Particles
            int maxPaticleCount = ps.main.maxParticles;
            if (particles == null || particles.Length < maxPaticleCount)
            {
                particles = new ParticleSystem.Particle[maxPaticleCount];
            }

            #region Debug
            // The lists are pre-filled to maxParticles so LateUpdate can assign by index without
            // adding.
            if (Application.isEditor)
            {
                pPositions = new List<Vector3>();
                pSizes = new List<Vector3>();
                pTops = new List<Vector3>();
                pBottoms = new List<Vector3>();
                pDepths = new List<float>();
                for (int i = 0; i < maxPaticleCount; i++)
                {
                    pPositions.Add(new());
                    pSizes.Add(new());
                    pTops.Add(new());
                    pBottoms.Add(new());
                    pDepths.Add(0);
                }
            }
            #endregion
        }

        private void LateUpdate()
        {
            if (Shared.Utilities.Water.Water.CountInScene <= 0)
                return;

            bool keepAboveWater = keepParticles == Surface.AboveWater;
            particleCount = ps.GetParticles(particles);

            for (int i = 0; i < particleCount; i++)
            {
                ParticleSystem.Particle particle = particles[i];
                Vector3 particlePosition = particle.position;
                Vector3 particleSize = particle.GetCurrentSize3D(ps) * particleSizeFactor;
                float particleHalfHeight = particleSize.y / 2;
                Vector3 particleTop = particlePosition + new Vector3(0, particleHalfHeight, 0);
                Vector3 particleBottom = particlePosition - new Vector3(0, particleHalfHeight, 0);

                float depth = 0f;
                // Water is looked up at the top first and at the bottom as a fallback, so a
                // particle straddling the surface still finds it.
                var water = Shared.Utilities.Water.Water.GetWaterAtPoint(particleTop) ?? Shared.Utilities.Water.Water.GetWaterAtPoint(particleBottom);
                if (water != null)
                {
                    // AboveWater measures depth at the bottom edge and BelowWater at the top edge,
                    // which is the edge that must not cross the surface.
                    depth = water.GetDepthAtPoint(keepAboveWater ? particleBottom : particleTop);
                    if ((keepAboveWater && depth < 0) || (!keepAboveWater && depth > 0))
                    {
                        // Shifts y by minus the depth. In AboveWater, a depth of -0.2 raises the
                        // particle by 0.2; in BelowWater, a depth of 0.2 lowers it by 0.2.
                        particlePosition -= new Vector3(0, depth, 0);
                        particle.velocity = new Vector3(particle.velocity.x * (1 - velocityDampingFactor.x), -particle.velocity.y * (1 - velocityDampingFactor.y), particle.velocity.z * (1 - velocityDampingFactor.z));
                        particle.remainingLifetime -= lifetimeDampingFactor * Time.deltaTime;
                    }
                }
                else if(!keepAboveWater)
                {
                    // Zero remaining lifetime makes the system drop the particle, so BelowWater
                    // removes anything not touching water. AboveWater leaves such particles alone.
                    particle.remainingLifetime = 0;
                }
                particle.position = particlePosition;
                // Particle is a struct, so the edited copy must be stored back, or the changes are
                // lost.
                particles[i] = particle;

                if(Application.isEditor && debugDraw)
                {
                    pPositions[i] = particle.position;
                    pSizes[i] = particleSize;
                    pTops[i] = particlePosition + new Vector3(0, particleHalfHeight, 0);
                    pBottoms[i] = particlePosition - new Vector3(0, particleHalfHeight, 0);
                    pDepths[i] = depth;
                }
            }
            // Writes back the same count that was read.
            ps.SetParticles(particles, particleCount);
        }

        [Serializable]
        public enum Surface
        {
            AboveWater,
            BelowWater
        }
    }
}
