using System.Collections;
using UnityEngine;
using Torviza.Utilities;
using SBM.Shared;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities;
using SBM.Shared.Utilities.Water;

namespace SBM.Objects.Items
{
    /// <summary>
    /// Jetpack that pushes its wearer along the chest's up axis while active and while it has fuel.
    /// It also blows back players or rigidbodies in front of its exhaust. Update sets activation
    /// from the owner's extended legs, drains fuel per second, and switches particles, light and
    /// sound. FixedUpdate applies the physics forces. When fuel runs out, the jetpack can despawn
    /// after a delay. Underwater, bubble emitters replace smoke and thrust is scaled by a
    /// multiplier.
    /// </summary>
    public class ItemWearableJetpack : ItemWearable, IColorable
    {
        [Header("Jetpack")]
        [SerializeField] private float JetForce = 30;
        [SerializeField] private float JetForceRagdoll = 60;
        /// <summary>
        /// This field has no initializer, so it is 0 unless set in the inspector, and a value of 0
        /// cancels all thrust underwater.
        /// </summary>
        [SerializeField] private float JetForceUnderwaterMultiplier;
        [SerializeField] private float CarryingPlayerHelperForce = 30;
        public bool InfiniteFuel;
        /// <summary>
        /// Counts down in seconds of active use, so the default 6 gives six seconds of thrust.
        /// </summary>
        [SerializeField] private float FuelRemaining_seconds = 6;
        [SerializeField] private bool DestroyWhenFuelIsZero = true;

        [SerializeField] private ParticleSystem Particles_Fire_R;
        [SerializeField] private ParticleSystem Particles_Fire_L;
        [SerializeField] private ParticleSystem Particles_Smoke_R;
        [SerializeField] private ParticleSystem Particles_Smoke_L;
        [SerializeField] private ParticleSystem Particles_Bubbles_L;
        [SerializeField] private ParticleSystem Particles_Bubbles_R;
        [SerializeField] private Light FireLight;

        [SerializeField] private AudioClip SE_Jetpack;

        [Header("Jetpack Exhaust")]
        [SerializeField] private bool DebugDraw_Exhaust;
        [SerializeField] private GameObject ExhaustPoint;
        /// <summary>
        /// Maps the exhaust's distance to a hit onto a blow-back force. The curve's Duration() is
        /// also used as the raycast length.
        /// </summary>
        [SerializeField] private AnimationCurve DistanceToExhaust_Vs_BlowBackForce;
        private WaterSubmersionChecker exhaustUnderwaterChecker;

        [Header("Jetpack Despawn")]
        [SerializeField] private GameObject Prefab_DespawnParticles;
        [SerializeField] private AudioClip SE_Despawn;
        [SerializeField] private AnimationCurve Despawn_TimeVsScale;
        private Coroutine cDespawn;

        private AudioSource audioSource;
        [HideInInspector]
        public MeshRenderer meshRenderer;

        private void Awake()
        {
            // These are the first matching components found in this object or its children;
            // SetEffectsActive and Update rely on them being present.
            this.meshRenderer = this.GetComponentInChildren<MeshRenderer>();
            this.exhaustUnderwaterChecker = this.GetComponentInChildren<WaterSubmersionChecker>();
            this.audioSource = this.GetComponentInChildren<AudioSource>();
        }

        private void Start()
        {
            // Effects start off, so an unused jetpack shows no flames.
            this.SetEffectsActive(false);
        }

        private void OnDrawGizmos()
        {
            if (this.DebugDraw_Exhaust)
            {
                Gizmos.color = Color.blue;
                var v = this.ExhaustPoint.transform.position;
                // Draws the same ray that FixedUpdate casts for blow-back.
                Gizmos.DrawLine(v, v + this.ExhaustPoint.transform.forward * this.DistanceToExhaust_Vs_BlowBackForce.Duration());
            }
        }

        private void FixedUpdate()
        {
            if (this.IsActivated)
            {                
                if (this.FuelRemaining_seconds > 0 || this.InfiniteFuel)
                {
                    if (this.ItemOwner != null)
                    {
                        //Add force to owner for movement
                        var playerBody = this.ItemOwner.Chest.Rigidbody;
                        // Worked example with the defaults: carrying a player gives 30 + 30 = 60.
                        // A dead owner replaces this with JetForceRagdoll, also 60, and drops the
                        // carrying bonus. Being underwater then multiplies the result.
                        float jetForce = this.JetForce;
                        
                        if (this.ItemOwner.Arms.GetGrabbedPlayer() != null)
                        {
                            jetForce += this.CarryingPlayerHelperForce;
                        }

                        if (!this.ItemOwner.Alive)
                        {
                            jetForce = this.JetForceRagdoll;
                            // When the owner is dead, the force goes to the ragdoll's chest rather
                            // than the live chest.
                            playerBody = this.ItemOwner.Ragdoll.Chest.Rigidbody;
                        }

                        if (this.exhaustUnderwaterChecker.IsSubmersed)
                        {
                            jetForce *= JetForceUnderwaterMultiplier;
                        }

                        // Uses the default force mode each physics step, along the chest's current
                        // up axis.
                        playerBody.AddForce(playerBody.transform.up * jetForce);
                    }

                    RaycastHit hit;
                    //Check for players and such
                    if (Physics.Raycast(this.ExhaustPoint.transform.position, this.ExhaustPoint.transform.forward, out hit, this.DistanceToExhaust_Vs_BlowBackForce.Duration()))
                    {
                        // The force points along the exhaust's forward axis. Its size is the curve
                        // value at the hit distance, so a hit at 0.5 where the curve reads 40
                        // gives a force of 40.
                        Vector3 blowBackForce = this.ExhaustPoint.transform.forward * this.DistanceToExhaust_Vs_BlowBackForce.Evaluate(hit.distance);
                        var player = hit.collider.transform.root.GetComponent<Player>();
                        if (player != null)
                        {
                            // Any part of a player that is hit pushes the player's chest, not the
                            // part that was struck.
                            player.Chest.Rigidbody.AddForce(blowBackForce);
                        }
                        else if (hit.collider.attachedRigidbody != null)
                        {
                            hit.collider.attachedRigidbody.AddForce(blowBackForce);
                        }
                    }
                }
            }
        }

        private void Update()
        {
            // Activation follows the owner's legs only while the owner is alive. After death,
            // IsActivated keeps its last value.
            if(this.ItemOwner != null && this.ItemOwner.Alive)
            {
                this.IsActivated = this.ItemOwner.Legs.AreExtended;
            }

            if (this.IsActivated)
            {
                if (this.FuelRemaining_seconds > 0 && this.InfiniteFuel == false)
                {
                    // Fuel drains by frame time and may end slightly below 0. Any value of 0 or
                    // less counts as empty.
                    this.FuelRemaining_seconds -= Time.deltaTime;
                }
            }

            bool showParticles = this.FuelRemaining_seconds > 0 || this.InfiniteFuel;
            var showEffects = showParticles && IsActivated;
            this.SetEffectsActive(showEffects);

            if (showEffects)
            {
                // Play is called only when the sound is not already playing, so the loop does not
                // restart every frame.
                if (!this.audioSource.isPlaying)
                {
                    this.audioSource.Play();
                }
            }
            else
            {
                if (this.audioSource.isPlaying)
                {
                    this.audioSource.Stop();
                }
            }

            if (this.DestroyWhenFuelIsZero && showParticles == false)
            {
                // Called every frame once fuel is empty; Despawn starts the coroutine only once.
                this.Despawn();
            }
        }

        private void SetEffectsActive(bool active)
        {
            this.Particles_Fire_R.gameObject.SetActive(active);
            this.Particles_Fire_L.gameObject.SetActive(active);

            // Submersion chooses between bubbles and smoke. The emitters not in use always have
            // emission turned off.
            if (this.exhaustUnderwaterChecker.IsSubmersed)
            {
                this.SetEmission(this.Particles_Bubbles_L, active);
                this.SetEmission(this.Particles_Bubbles_R, active);
                this.SetEmission(this.Particles_Smoke_R, false);
                this.SetEmission(this.Particles_Smoke_L, false);
            }
            else
            {
                this.SetEmission(this.Particles_Smoke_R, active);
                this.SetEmission(this.Particles_Smoke_L, active);
                this.SetEmission(this.Particles_Bubbles_L, false);
                this.SetEmission(this.Particles_Bubbles_R, false);
            }

            this.FireLight.enabled = active;
        }

        private void SetEmission(ParticleSystem ps, bool isEnabled)
        {
            // The emission module is a struct, but setting enabled on this copy still changes the
            // particle system itself.
            var e = ps.emission;
            e.enabled = isEnabled;
        }

        private void Despawn()
        {
            if (this.cDespawn == null)
            {
                this.cDespawn = StartCoroutine(cDespawn_Internal());
            }
        }

        private IEnumerator cDespawn_Internal()
        {
            // Effects are turned off at once. Update keeps calling SetEffectsActive(false) during
            // the wait because fuel is empty.
            this.SetEffectsActive(false);

            // Only the curve's Duration() is used, as the delay before the jetpack disappears.
            var duration = this.Despawn_TimeVsScale.Duration();
            yield return new WaitForSeconds(duration);

            //Spawn despawn particles
            var pos = this.transform.position;
            var particlesGO = Instantiate(this.Prefab_DespawnParticles, pos, Quaternion.identity);
            // Parented to the owner, if any, so the particles follow the player.
            if (this.ItemOwner != null)
            {
                particlesGO.transform.parent = this.ItemOwner.transform;
            }

            var SE_Go = new GameObject("JetpackDespawn_SoundEffect");
            var SE_AudioSource = SE_Go.AddComponent<AudioSource>();
            SE_Go.transform.position = pos;
            SE_AudioSource.spatialBlend = 0.4f;
            SE_AudioSource.PlayOneShot(this.SE_Despawn);
            SE_Go.AddComponent<DestroyOnAudioSourceFinishedPlaying>();

            Destroy(this.gameObject);
        }

        #region IColorable
        void IColorable.SetColor(Color color)
        {
            // Passes material index 0 to the renderer's SetColor.
            this.meshRenderer.SetColor(0, color);
        }
        #endregion IColorable

        protected override void OnRemovedFromWearer()
        {
            // Turns off emission on all six emitters; the fire objects themselves are left active.
            SetEmission(this.Particles_Fire_R, false);
            SetEmission(this.Particles_Fire_L, false);
            SetEmission(this.Particles_Smoke_R, false);
            SetEmission(this.Particles_Smoke_L, false);
            SetEmission(this.Particles_Bubbles_R, false);
            SetEmission(this.Particles_Bubbles_L, false);
        }
    }
}
