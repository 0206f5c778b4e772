/*
 * Drives the game ball. It caches its components on wake, plays throttled bounce sounds, and makes
 * its surface glossier while it is in water. It also runs shrink-away and grow-back animations as
 * coroutines. Despawn is started by going out of bounds or by outside code, and raises OnDespawned
 * when the shrink ends so a game manager can call Respawn. Respawn cancels any running despawn or
 * respawn first, so only one animation drives the scale. During both animations the ball cannot be
 * grabbed, and a respawn keeps it kinematic with its collider off until it has fully grown.
 */
using Torviza.Utilities;
using Torviza.Utilities.RigidbodyHelper;
using SBM.Shared;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities.Water;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace SBM.Objects.GameModes.Basketball
{
    [DisallowMultipleComponent]
    public class Basketball : MonoBehaviour, IOutOfBoundsResponse, IKickable
    {
        // Sounds
        [SerializeField] private float MinPitch = 0.9f;
        [SerializeField] private float MaxPitch = 1.1f;
        [SerializeField] private float SE_Bounce_MinReplayTime = 0.2f; // in seconds

        [Header("Respawn Animation")]
        [SerializeField] private AnimationCurve RespawnTimeVsScale;
        private Vector3 spawnPosition;

        private Coroutine cRespawnBall;
        private Coroutine cDespawnBall;

        // Despawning
        [Header("Despawn Animation")]
        [SerializeField] private AnimationCurve DespawnTimeVsScale;

        public event Action OnDespawned;

        [Header("Force on Kick")]
        [SerializeField] private float ForceOnKick_Ball = 5f;
        [SerializeField] private float ForceOnKick_HoldingPlayer = 10f;


        // Cached
        private GrabModifier grabModifier;

        [HideInInspector] public Collider collider;
        [HideInInspector] public Rigidbody rb;

        [Header("Sound")]
        [SerializeField] private System.Collections.Generic.List<AudioClip> SoundEffects;
        [SerializeField] private AnimationCurve CollisionSpeedVsVolume;
        private AudioSource audioSource;
        private float seReplayTimeElapsed;
        private MeshRenderer mr;

        // Rain
        private const float DefaultSmoothness = 0.4f;
        private const float WetSmoothness = 0.85f;
        private const float WetnessRate = 0.5f; // 100% re/de-wettening rate, per second
        private float wetnessFactor = 0f; // 0 is not wet, 1 is water-logged

        private void Awake()
        {
            // Remembered once; every respawn puts the ball back here with zero rotation.
            this.spawnPosition = transform.position;
            // Starting the timer at the minimum lets the very first collision play a sound.
            this.seReplayTimeElapsed = this.SE_Bounce_MinReplayTime;

            this.collider = GetComponent<Collider>();
            this.rb = GetComponent<Rigidbody>();
            this.audioSource = GetComponent<AudioSource>();
            this.grabModifier = GetComponent<GrabModifier>();
            this.mr = GetComponent<MeshRenderer>();
        }

        private void Start()
        {
            // Relies on GameManager.Instance already being set when Start runs.
            GameManager.Instance.OnRoundStateSet += this.OnRoundStateChanged;
        }

        private void OnRoundStateChanged(RoundState state)
        {
            // A restart halts a pending or running respawn, leaving the ball at whatever scale and
            // kinematic state the coroutine had reached.
            if (state == RoundState.Restarting && this.cRespawnBall != null)
                this.StopCoroutine(this.cRespawnBall);
        }

        private void Update()
        {
            // so we can play sounds being based on collision speeds
            this.seReplayTimeElapsed += Time.deltaTime;

            bool IsInWater = Water.ColliderIsInWater(this.collider, out Water unused);
            // Wetness moves toward 1 in water and toward 0 outside at 0.5 per second, so a full
            // change takes two seconds; the clamp keeps it within 0..1.
            this.wetnessFactor = Mathf.Clamp(this.wetnessFactor + WetnessRate * (IsInWater ? 1f : -1f) * Time.deltaTime, 0f, 1f);

            // Falls back to a renderer on a child when none sits on this object.
            if (this.mr == null)
                this.mr = GetComponentInChildren<MeshRenderer>();

            // Glossiness is interpolated between dry and wet smoothness: a wetness of 0.5 gives
            // 0.4 + 0.5 × 0.45 = 0.625.
            this.mr.SetGlossiness(0, DefaultSmoothness + this.wetnessFactor * (WetSmoothness - DefaultSmoothness));
        }

        private void OnCollisionEnter(Collision collision)
        {
            // Bounces closer together than SE_Bounce_MinReplayTime play no sound, so rapid
            // contacts don't stack clips.
            if (this.seReplayTimeElapsed >= this.SE_Bounce_MinReplayTime)
            {
                // bounce
                float volume = this.CollisionSpeedVsVolume.Evaluate(collision.relativeVelocity.magnitude);
                // The integer Random.Range excludes its upper bound, so any clip in the list can
                // be picked; an empty list throws here.
                var clip = this.SoundEffects[UnityEngine.Random.Range(0, this.SoundEffects.Count())];

                this.audioSource.pitch = UnityEngine.Random.Range(this.MinPitch, this.MaxPitch);
                // Volume comes from the collision speed curve, and pitch varies randomly between
                // MinPitch and MaxPitch.
                this.audioSource.PlayOneShot(clip, volume);

                this.seReplayTimeElapsed = 0f;
            }
        }

        /// <summary>
        /// Respawns the basketball.
        /// </summary>
        /// <param name="delay">The delay in seconds before the ball spawns.</param>
        public void Respawn(float delay = 0f)
        {
            // Stopping both coroutines first means a respawn overrides a despawn in progress, and
            // a repeated call restarts the animation instead of running two at once.
            if (this.cDespawnBall != null)
                StopCoroutine(this.cDespawnBall);

            if (this.cRespawnBall != null)
                StopCoroutine(this.cRespawnBall);

            this.cRespawnBall = StartCoroutine(RespawnEnum(delay));
        }

        [ContextMenu("Debug/Despawn")]
        public void Despawn()
        {
            // Only a previous despawn is stopped here; a running respawn is not.
            if (this.cDespawnBall != null)
                StopCoroutine(this.cDespawnBall);

            this.cDespawnBall = StartCoroutine(DespawnEnum());
        }

        private IEnumerator RespawnEnum(float preDelay)
        {
            if (this.grabModifier == null)
                this.grabModifier = GetComponentInChildren<GrabModifier>();

            // Grabbing stays blocked through both the delay and the animation.
            this.grabModifier.CanBeGrabbed = false;

            if (preDelay > 0)
                yield return new WaitForSeconds(preDelay);

            // Physics and collisions are off while the ball grows, so nothing can push it away
            // from its spawn spot.
            this.rb.SetKinematic(true);
            this.collider.enabled = false;
            this.mr.SetGlossiness(0, DefaultSmoothness);

            // Sit underground for a bit before spawning
            float timeElapsed = 0f;
            float respawnDuration = this.RespawnTimeVsScale.Duration();

            // Each pass waits for the end of the frame, so the loop advances once per frame by
            // that frame's delta time until the curve's duration is reached.
            while (timeElapsed < respawnDuration)
            { 
                timeElapsed += Time.deltaTime;

                // Rise from ground
                Transform tr = transform;
                tr.localScale = Vector3.one * this.RespawnTimeVsScale.Evaluate(timeElapsed);

                // Position and rotation are pinned every frame, holding the ball at its spawn
                // point while it scales.
                tr.position = this.spawnPosition;
                tr.localEulerAngles = Vector3.zero;

                yield return new WaitForEndOfFrame();
            }

            this.rb.SetKinematic(false);
            this.collider.enabled = true;
            this.grabModifier.CanBeGrabbed = true;
        }

        private IEnumerator DespawnEnum()
        {
            if (this.grabModifier == null)
                this.grabModifier = GetComponentInChildren<GrabModifier>();

            this.grabModifier.CanBeGrabbed = false;

            float timeElapsed = 0f;
            float despawnDuration = this.DespawnTimeVsScale.Duration();

            // Unlike the respawn, position is not pinned and physics stay on, so the ball can keep
            // moving while it shrinks.
            while (timeElapsed < despawnDuration)
            {
                timeElapsed += Time.deltaTime;

                // Fall into ground
                transform.localScale = Vector3.one * this.DespawnTimeVsScale.Evaluate(timeElapsed);

                yield return new WaitForEndOfFrame();
            }

            // Only after the shrink finishes is the ball frozen and made non-colliding; then
            // listeners are told it is gone.
            this.rb.SetKinematic(true);
            this.collider.enabled = false;

            // GameManagerBasketball listens here to schedule the next respawn.
            this.OnDespawned?.Invoke();
        }

        void IOutOfBoundsResponse.OutOfBoundsResponse()
        {
            this.Despawn();
        }

        void IKickable.OnKicked(GameObject kicker, Vector3 point, Vector3 direction, Vector3 normal, float strength)
        {
            // Force on ball
            var toRepelWith = -kicker.transform.up * (this.ForceOnKick_Ball * strength);
            // The impulse points opposite the kicker's up axis and scales with strength: with
            // ForceOnKick_Ball at 5 and a strength of 2, it is 10.
            this.rb.AddForce(toRepelWith, ForceMode.Impulse);

            // Each player holding the ball also gets a chest impulse of fixed size
            // ForceOnKick_HoldingPlayer, which is not scaled by strength.
            if (this.grabModifier == null)
                this.grabModifier = GetComponentInChildren<GrabModifier>();

            // Force on holding player chest (if applicable)
            foreach (var player in this.grabModifier.GrabbingPlayers)
                player.Chest.Rigidbody.AddForce(this.ForceOnKick_HoldingPlayer * -kicker.transform.up, ForceMode.Impulse);
        }
    }
}
