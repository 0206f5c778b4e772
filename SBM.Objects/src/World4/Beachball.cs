using Torviza.Utilities.RigidbodyHelper;
using SBM.Shared;
using SBM.Shared.Interfaces;
using System.Linq;
using UnityEngine;

namespace SBM.Objects.World4
{

    /// <summary>
    /// This script controls the beachball's behaviour. 
    /// Spherical collider of the beachball is disabled after burst.
    /// Position is NOT reset back to there they were, as this allows the players, coins, etc, to bounce back up.
    /// </summary>
    public class Beachball : MonoBehaviour, IWorldResettable
    {
        [Header("Burst properties")]
        [SerializeField] float BurstAnimDuration = 0.2f;
        [SerializeField] float BurstExplosionForce = 50;
        [SerializeField] float BurstExplosionRadius = 1.5f;
        [SerializeField] float BurstExplosionLiftModifier = 1.2f;

        float burstAnimElapsed;

        //Cached components
        Rigidbody rb;
        SphereCollider col;

        MaterialPropertyBlock props;
        MeshRenderer mr;
        GrabModifier grabModifier;
        bool bursting;

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
            col = GetComponent<SphereCollider>();
            props = new MaterialPropertyBlock();
            mr = GetComponent<MeshRenderer>();
            grabModifier = GetComponent<GrabModifier>();
            grabModifier.CanBeGrabbed = true;
        }

        private void Update()
        {
            if (bursting)
            {
                burstAnimElapsed += Time.deltaTime;
                SetBurstAmount(Mathf.Clamp01(burstAnimElapsed / BurstAnimDuration));
            }
        }

        void IWorldResettable.OnWorldReset()
        {
            col.enabled = true;

            rb.SetKinematic(false);
            grabModifier.CanBeGrabbed = true;
            bursting = false;
            burstAnimElapsed = 0;
            SetBurstAmount(0);
        }

        /// <summary>
        /// Called on bursting of the beachball
        /// </summary>
        public void Burst()
        {
            col.enabled = false;
            rb.SetKinematic(true);
            grabModifier.CanBeGrabbed = false;
            bursting = true;

            Rigidbody[] rigidbodies = Physics.OverlapSphere(transform.position, BurstExplosionRadius).Select((c) => c.attachedRigidbody).Where((r) => r != null).ToArray();
            foreach (Rigidbody rb in rigidbodies)
            {
                rb.AddExplosionForce(BurstExplosionForce, transform.position, BurstExplosionRadius, BurstExplosionLiftModifier);
            }
        }

        private void SetBurstAmount(float amount)
        {
            props.SetFloat("_BurstAmount", amount);
            mr.SetPropertyBlock(props);
        }

        //The beachball is packed full of air (the pinterest pictures aren't helpful to assess actual tensable range of the beachball)
        //this means it will consistently burst at low energy collisions (below physical "natural" values - i.e. likely to break before a collisional change in velocity properly reflects)
        //this motivates us to detect a collision with the player, and simply burst

        private void OnCollisionEnter(Collision collision)
        {
            //Only interested in things that belong to a rigidbody
            if (collision.collider.attachedRigidbody != null)
            {
                //Only interested if its a player
                if (collision.collider.attachedRigidbody.GetComponent<Player>() != null)
                {
                    Burst();
                }
            }
        }
    }
}
