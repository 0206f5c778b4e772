/*
 * Each physics step, when particles exist and the scene has fires or wettable materials, this
 * copies the live particles into a buffer and builds a bounding box around them. That box selects
 * candidate fires and wettable materials. Each particle is then tested against each active fire,
 * where it rolls a chance to put it out, and against each wettable collider, where it adds
 * wetness. The static lists are shared by all instances and are read only up to the count each
 * Find call returns.
 */
using System.Collections.Generic;
using SBM.Shared.Utilities.Water;
using UnityEngine;

namespace SBM.Shared.Utilities.Fire
{
    [RequireComponent(typeof(ParticleSystem))]
    public class WaterParticles : MonoBehaviour
    {
        [SerializeField] private float wetnessRateVsParticleSize = 1f;
        [SerializeField] private float particleExtraExtinguishmentRange = 0.1f;
        [SerializeField] private float particleSizeVsExtinquishmentChance = 1f;

        private static List<Fire> tmp_fires = new List<Fire>();
        private static List<WettableMaterial> tmp_wetMaterials = new List<WettableMaterial>();

        private ParticleSystem ps;

        /// <summary>
        /// Sized in Awake to maxParticles, so GetParticles can copy every live particle without
        /// allocating.
        /// </summary>
        private ParticleSystem.Particle[] particles;
        private Bounds ps_bounds;
        private int particleCount;
        
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireCube(ps_bounds.center, ps_bounds.size);
        }
        
        private void Awake()
        {
            ps = GetComponent<ParticleSystem>();
            var maxParticles = ps.main.maxParticles;
            particles = new ParticleSystem.Particle[maxParticles];
            ps_bounds = new Bounds(ps.transform.position, Vector3.zero);
        }

        private void FixedUpdate()
        {
            // Skips all work for an empty system.
            if (ps.particleCount <= 0)
            {
                return;
            }

            bool fires = Fire.FiresInScene > 0;
            bool wettableMaterials = WettableMaterial.CountInScene > 0;
            if (!(fires || wettableMaterials))
            {
                return;
            }

            // Shrinks the box to a point before growing it around this step's particles.
            ps_bounds.size = Vector3.zero;
            particleCount = ps.GetParticles(particles);
            
            for (int i = 0; i < particleCount; i++)
            {
                var p = particles[i];
                ps_bounds.Encapsulate(p.position);
            }
            
            if (fires)
            {
                UpdateFireExtinguishing();
            }

            if (wettableMaterials)
            {
                UpdateWetting();
            }
            
        }

        private void UpdateWetting()
        {
            int wetMaterialsCount = WettableMaterial.FindWithinBounds(ps_bounds, tmp_wetMaterials);
            for (int i = 0; i < wetMaterialsCount; i++)
            {
                var wetMaterial = tmp_wetMaterials[i];
                var colliderCount = wetMaterial.WettableColliderCount;
                for (int j = 0; j < colliderCount; j++)
                {
                    var collider = wetMaterial.GetWettableCollider(j);
                    
                    for (int k = 0; k < particleCount; k++)
                    {
                        var particle = particles[k];
                        var particleSize = particle.GetCurrentSize(ps);
                        var closestSurfacePoint = collider.ClosestPoint(particle.position);
                        
                        // Compares squared distances to avoid a square root; a particle counts as
                        // touching when its centre lies within its own size of the surface.
                        // Example: size 0.2 and distance 0.15 give 0.0225 ≤ 0.04, so it wets.
                        if ((particle.position - closestSurfacePoint).sqrMagnitude > particleSize * particleSize)
                        {
                            continue;
                        }

                        // Wetness per touching particle is rate × size × timestep; for example 1 ×
                        // 0.2 × 0.02 = 0.004. A particle touching two colliders of the same
                        // material wets it twice.
                        var drag = wetnessRateVsParticleSize * particleSize * Time.fixedDeltaTime;
                        wetMaterial.Wet(drag);
                    }
                }
            }
        }

        private void UpdateFireExtinguishing()
        {
            int firesCount = Fire.FindFiresWithinBounds(ps_bounds, tmp_fires);
            for (int i = 0; i < firesCount; i++)
            {
                Fire fire = tmp_fires[i];
                // Only active fires are tested.
                if (fire.State == Fire.FireState.Active)
                {
                    for (int j = 0; j < particleCount; j++)
                    {
                        var p = particles[j];
                        // The reach is the fire radius plus half of the particle size and extra
                        // range. Example: radius 1, size 0.2 and extra 0.1 give 0.3 and a range of
                        // 1.15, so hits need a squared distance below 1.3225.
                        var extraRange = p.GetCurrentSize(ps) + particleExtraExtinguishmentRange;
                        var dist_sqr = (fire.Center - p.position).sqrMagnitude;
                        var range = fire.Radius + extraRange / 2f;

                        if (dist_sqr >= range * range)
                        {
                            continue;
                        }

                        // The chance grows with the same size sum: 0.3 × 1 gives a 30% roll per
                        // particle per step, clamped to 0 to 1.
                        var extinguishChance = Mathf.Clamp01(extraRange * particleSizeVsExtinquishmentChance);
                        if (Random.value <= extinguishChance)
                        {
                            bool noRelight = false;
                            var dir = Vector3.zero;
                            // The loop does not stop after a success, so several particles in one
                            // step may call Extinguish on the same fire.
                            fire.Extinguish(noRelight, dir);
                        }
                    }
                }
            }
        }
    }
}
