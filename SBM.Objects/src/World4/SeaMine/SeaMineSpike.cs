/*
 * Gives a sea mine spike its post-ejection behaviour: Eject pushes it along its up axis and shows
 * a bubble trail, and for 0.2 seconds afterwards each contact with a body part makes that body
 * bleed and kills a player hit on a critical part. OnDisable clears the ejection state, scale and
 * trail, so a spike deactivated by the mine's world reset starts fresh.
 */
using SBM.Shared;
using UnityEngine;

namespace SBM.Objects.World4.SeaMine
{
    /// <summary>
    /// Controls the spike's additional behaviour after being ejected from the seamine.
    /// </summary>
    public class SeaMineSpike : MonoBehaviour
    {
        [Header("Ejection")]
        [SerializeField] float EjectionForce = 10;
        [SerializeField] int OnHitPlayer_BleedCount = 10;
        [SerializeField] float OnHitPlayer_BleedSpeed = 5;

        Rigidbody rb;
        bool ejected;
        /// <summary>
        /// Kill window in seconds, measured by Update with Time.deltaTime.
        /// </summary>
        const float EjectionTimeForKilling = 0.2f;
        float timeSinceEjected;
        ParticleSystem psBubblesTrail;

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
            // Prevent spikes from locking up when exploded at target
            rb.maxDepenetrationVelocity = 0.1f;
            // Inactive children are searched because the trail object stays disabled until
            // ejection.
            psBubblesTrail = GetComponentInChildren<ParticleSystem>(true);
        }

        private void OnDisable()
        {
            ejected = false;
            timeSinceEjected = 0;
            // Scale is reset to one along with the ejection state.
            transform.localScale = Vector3.one;
            psBubblesTrail.gameObject.SetActive(false);
        }

        private void Update()
        {
            if (ejected)
            {
                timeSinceEjected += Time.deltaTime;
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (ejected && timeSinceEjected < EjectionTimeForKilling)
            {
                foreach (ContactPoint cp in collision.contacts)
                {
                    if (cp.otherCollider.TryGetComponent<BodyPart>(out BodyPart bodyPart))
                    {
                        // Bleeding happens on every body-part contact in the window, critical or
                        // not, sprayed along the spike's up axis.
                        bodyPart.Body.Bleed(cp.point, transform.up, OnHitPlayer_BleedCount, OnHitPlayer_BleedSpeed);

                        if (bodyPart.IsCritical)
                        {
                            // Only bodies that are players are killed.
                            if (bodyPart.Body is Player player)
                            {
                                player.Kill(DeathType.Impalement);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when the seamine ejects its spikes.
        /// </summary>
        public void Eject()
        {
            ejected = true;
            // An impulse, so the velocity change is EjectionForce divided by mass: 10 on a mass of
            // 0.5 gives 20 units/s.
            rb.AddForce(transform.up * EjectionForce, ForceMode.Impulse);
            psBubblesTrail.gameObject.SetActive(true);
        }
    }
}
