/*
 * Runs a single wormhole object as a state machine (Opening, Open, Closing, Closed, PostClosed).
 * The wormhole pulls nearby rigidbodies in, captures those that touch its trigger, and animates
 * scale, spin, squash/stretch, light, particles and audio to match. Public Open and Close only
 * assign a state or set closePending. Update turns a pending close into Closing once no capture is
 * unfinished, runs a begin step when state differs from statePrev, advances the current phase and
 * then runs every visual update. FixedUpdate applies attraction forces separately, and each
 * capture is a SuckInTask whose object is moved every frame until the suck-in curves finish, with
 * IWormholeSuckable components told at start and end.
 */
using System.Collections.Generic;
using Torviza.Utilities.LayerHelper;
using Deform;
using SBM.Shared.Cameras;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities;
using UnityEngine;
using Torviza.Utilities;

namespace SBM.Objects.Common.Wormhole
{
    /// <summary>
    /// Registers itself in the static Instance on Awake. The instant variants OpenInstantly and
    /// CloseInstant skip the timed states by calling the begin and end steps back to back.
    /// </summary>
    public class Wormhole : MonoBehaviour, IWorldResettable
    {
        //--- Model ---
        [Header("Model rotation")]
        [SerializeField] MeshRenderer model;
        /// <summary>
        /// UpdateRotation spins this transform around its local z axis; the rates below are in
        /// degrees per second.
        /// </summary>
        [SerializeField] Transform rotationTransform;
        [SerializeField] private float IdleRotRate = 200f;
        [SerializeField] private float SuckInRotRate = 400f;
        [SerializeField] private float CloseRotRate = 400f;
        [SerializeField] private float OpenRotRate = 400f;
        /// <summary>
        /// Maximum change of currentRotRate per second, so easing from 0 to the default idle rate
        /// of 200 takes one second at the default 200.
        /// </summary>
        [SerializeField] private float RotAccelRate = 200f;

        /// <summary>
        /// Current spin speed, eased toward the state's target rate every frame; it is serialized
        /// so it can be watched in the Inspector.
        /// </summary>
        [SerializeField] float currentRotRate = 0f; //runtime
        /// <summary>
        /// Fetched with GetComponent. Its bounds center is the attraction origin, and its radius is
        /// the planar rim that captured objects bounce off.
        /// </summary>
        SphereCollider suckInCollider;

        //--- Particles ---
        private readonly Collider[] attractedColliders = new Collider[64];
        [Header("Particles")]
        [SerializeField] private ParticleSystem ps_suckInParticles;
        [SerializeField] float ps_emissionRate_Idle;
        [SerializeField] float ps_emissionRate_Closing;
        [SerializeField] private ParticleSystemForceField psff_frontAttractor_Idle;
        [SerializeField] private ParticleSystemForceField psff_frontAttractor_Closing;
        [SerializeField] Collider particleKiller;
        [Header("Suck In attraction force")]
        [SerializeField] private AnimationCurve attractorForceVsDistance;

        //--- Suck In (deformer) ---
        [Header("Suck In anim")]
        [SerializeField] private float suckInFinalDepth = 3f;   //how deep into the wormhole objects will travel before fully sucked in
        /// <summary>
        /// Units per second by which a captured object's sideways local velocity decays toward
        /// zero.
        /// </summary>
        [SerializeField] private float suckInRbSlowdownRate = 18f;

        [Header("Suck In Deformers")]
        public List<Deformer> SuckInDeformers;

        /// <summary>
        /// Per-object capture record. Because it is a struct, a copy read from suckInTasks must be
        /// written back after changes. Finished tasks stay in the list until it is cleared, which
        /// keeps HasSuckedInObj and duplicate rejection working.
        /// </summary>
        [System.Serializable] struct SuckInTask
        {
            public WormholeSuckable Suckable;
            /// <summary>
            /// Local z of the object's Copy at capture, the start point of the depth interpolation.
            /// </summary>
            public float InitialDepth;
            /// <summary>
            /// Rigidbody velocity at capture, expressed in the wormhole's local space.
            /// </summary>
            public Vector3 LocalVelocity;
            public float Elapsed;
            public bool Complete;

            public SuckInTask(WormholeSuckable suckable, float initialDepth, Vector3 initialVelocity)
            {
                Suckable = suckable;
                InitialDepth = initialDepth;
                LocalVelocity = initialVelocity;
                Elapsed = 0f;
                Complete = false;
            }
        };
        /// <summary>
        /// Maps time since capture to a factor that moves the object from InitialDepth to
        /// suckInFinalDepth.
        /// </summary>
        [SerializeField] private AnimationCurve suckInDepthAnim;

        //---- Squash/stretch (smear) ----

        [Header("Suck In anim (squash/stretch)")]
        [SerializeField] AnimationCurve SquashStretchAnim_TimeVsFactor;
        [SerializeField] AnimationCurve SquashStretchIdleAnim_TimeVsFactor;
        [SerializeField] float squashStretchTargetRate;
        SquashAndStretchDeformer deformer_squashStretch;
        float squashStretchIdleElapsed;
        /// <summary>
        /// Length of the Opening phase: the longer of the scale and light curves, so both finish
        /// before Open is entered.
        /// </summary>
        private float OpenAnimDuration => Mathf.Max(OpenAnim_Scale.Duration(), OpenAnim_LightIntensity.Duration());
        /// <summary>
        /// The animation duration of the Sucking In active during the Open phase.
        /// </summary>
        private float SuckInDuration => Mathf.Max(suckInDepthAnim.Duration(), SquashStretchAnim_TimeVsFactor.Duration());

        /// <summary>
        /// The animation duration of the Closing phase.
        /// </summary>
        private float CloseAnimDuration => Mathf.Max(SquashStretchCloseAnim_TimeVsFactor.Duration(), ScaleCloseAnim_TimeVsScale.Duration());

        /// <summary>
        /// PostClosed counts as closing, so Close() is ignored during the post-close sparkle.
        /// </summary>
        public bool IsClosing => state == State.Closing || state == State.PostClosed;
        /// <summary>
        /// Set by Close() and consumed by Update once no capture is unfinished.
        /// </summary>
        public bool ClosePending => closePending;

        public bool IsClosed => state == State.Closed;
        public bool IsOpening => state == State.Opening;
        public bool IsOpen => state == State.Open;

        /// <summary>
        /// Are any objects currently being suctioned in?
        /// </summary>
        public bool IsSuckingIn
        {
            // True while any task is still running; finished tasks left in the list do not count.
            get
            {
                foreach (var task in suckInTasks)
                    if (!task.Complete) return true;
                return false;
            }
        }


        [Header("Closing anim")]

        [SerializeField] AnimationCurve SquashStretchCloseAnim_TimeVsFactor;
        /// <summary>
        /// Scaled by the open and close curves. Its magnitude also decides whether physics suction
        /// keeps running while closing.
        /// </summary>
        [SerializeField] Transform ScaleTransform;
        [SerializeField] AnimationCurve ScaleCloseAnim_TimeVsScale;

        [SerializeField] CameraTarget cameraTarget;
        public CameraTarget CameraTarget
        {
            get { return cameraTarget; }
        }
        /// <summary>
        /// Set by the first Awake; a second Wormhole component destroys itself instead of replacing
        /// this.
        /// </summary>
        public static Wormhole Instance { get; private set; }
        /// <summary>
        /// Activated for the PostClosed burst and deactivated again when opening begins.
        /// </summary>
        [SerializeField] ParticleSystem ps_closing;

        //--- Disrupt particles (via Raycast) ---

        [Header("Particle disturbing (via raycast)")]

        [SerializeField] float raycastStartOffset = 1.5f;

        /// <summary>
        /// Backward length of each ray per unit of sideways offset. Values from 2.5 to 3.5 tilt
        /// rays roughly 22 to 16 degrees off the wormhole's local back axis.
        /// </summary>
        [SerializeField] float raycastSpreadMin = 2.5f;
        [SerializeField] float raycastSpreadMax = 3.5f;
        [SerializeField] float raycastDistance = 3f;
        /// <summary>
        /// Ray budgets per state. A value of 0 casts no rays, because the wait between rays becomes
        /// infinite and the ray count truncates to zero.
        /// </summary>
        [SerializeField] float raycastsPerSecond_Idle;
        [SerializeField] float raycastsPerSecond_SuckIn;
        [SerializeField] float raycastsPerSecond_Closing;
        [SerializeField] float raycastsPerSecond_Opening;
        /// <summary>
        /// Time carried over between frames toward the next ray.
        /// </summary>
        float raycastElapsed = 0f;
        /// <summary>
        /// Holds at most 10 hits per ray; any further hits are dropped.
        /// </summary>
        private readonly RaycastHit[] raycastHits = new RaycastHit[10];

        //--- Light ---

        [Header("Light anim")]
        [SerializeField] Light light;
        /// <summary>
        /// The idle curve is looped while Open. The Close and Sparkle curves are sampled with
        /// closingElapsed and timeSinceClosed.
        /// </summary>
        [SerializeField] AnimationCurve LightIntensityAnim_Idle;
        [SerializeField] AnimationCurve LightIntensityAnim_Close;
        [SerializeField] AnimationCurve LightIntensityAnim_Sparkle;
        /// <summary>
        /// Reset to zero whenever the state is not Open, so the idle light loop restarts from its
        /// beginning each time.
        /// </summary>
        float lightIdleAnimElapsed;

        //--- Sound effects ---

        [SerializeField] private bool openOnEnable = true;

        [Header("Sound Effects")]
        [SerializeField] AudioClip se_wormholeIdle;
        [SerializeField] AudioClip se_wormholeClose;
        /// <summary>
        /// A single source is shared by the looping idle clip and the one-shot close clip, so
        /// starting one stops the other.
        /// </summary>
        AudioSource audioSource;


        //--- Opening ---

        [Header("Opening")]
        [SerializeField] AnimationCurve OpenAnim_Scale;
        [SerializeField] AnimationCurve OpenAnim_LightIntensity;
        /// <summary>
        /// Time since the Opening phase began; it is also used to sample the opening light curve.
        /// </summary>
        float openingElapsed;

        //--- Closing ---

        [Header("Closing")]
        [SerializeField] float closingElapsed;

        /// <summary>
        /// Seconds of closingElapsed during which objects may still enter. closingElapsed does not
        /// advance while captures are running.
        /// </summary>
        [SerializeField] float EntryAllowedTimeAfterClosing = 1f;
        /// <summary>
        /// Reset by EndClosingAnim and advanced only in PostClosed, where it times the sparkle.
        /// </summary>
        float timeSinceClosed;

        //--- Runtime ---
        [Header("Runtime")]
        [SerializeField] State state = State.Closed;
        [SerializeField] bool closePending;
        /// <summary>
        /// Created in Awake; cleared when opening begins, on disable and on world reset.
        /// </summary>
        [SerializeField] List<SuckInTask> suckInTasks;

        /// <summary>
        /// State seen at the end of the previous Update. Comparing against it detects transitions
        /// for the begin steps and for audio.
        /// </summary>
        State statePrev;

        enum State
        {
            Opening,
            Open,

            Closing,
            Closed,
            PostClosed
        }

        /// <summary>
        /// Reused buffer that GetComponentsInChildren fills in OnTriggerEnter.
        /// </summary>
        List<WormholeSuckable> tmpSuckables;

        void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            // The attraction curve's time span is used as the radius, so its horizontal axis is
            // distance. This draws the same sphere that UpdatePhysicsSuction queries.
            var suckSphereRadius = attractorForceVsDistance.Duration();

            // Edit mode has not run Awake, so the collider is fetched here on demand.
            if (suckInCollider == null)
                suckInCollider = GetComponent<SphereCollider>();

            Gizmos.DrawWireSphere(suckInCollider.bounds.center, suckSphereRadius);
        }

        void Awake()
        {
            if (Instance != null)
            {
                Debug.Log("Wormhole: WARNING! Attempted to instantiate more than one Wormhole!");
                // Only this component is destroyed; the rest of its GameObject remains.
                DestroyImmediate(this);
                return;
            }
            Instance = this;

            suckInTasks = new List<SuckInTask>();
            tmpSuckables = new List<WormholeSuckable>();

            //cache components
            suckInCollider = GetComponent<SphereCollider>();
            audioSource = GetComponent<AudioSource>();
            deformer_squashStretch = GetComponentInChildren<SquashAndStretchDeformer>();

            // Starts with a small nonzero squash factor before the instant close sets every visual
            // to its closed values.
            deformer_squashStretch.Factor = 0.01f;
            CloseInstant();
        }

        void OnDestroy()
        {
            // Only the registered instance clears the slot, so destroying a rejected duplicate
            // leaves the real instance registered.
            if (Instance == this)
                Instance = null;
        }

        void OnEnable()
        {
            if (openOnEnable)
            {
                // Snaps to closed first so the animated opening always starts from a closed
                // wormhole.
                CloseInstant();
                Open();
            }
        }

        void OnDisable()
        {
            CloseInstant();
            // Drops every capture, including unfinished ones, without sending OnSuckInEnd.
            suckInTasks.Clear();
        }

        void Update()
        {
            // A pending close waits here until every capture finishes, so objects already being
            // swallowed are not cut off.
            if (closePending)
            {
                if (!IsSuckingIn)
                {
                    closePending = false;
                    state = State.Closing;
                }
            }
            // Begin steps run in the first Update that sees state differ from statePrev. A state
            // set by Open() begins on a later frame, while a pending close becomes Closing and
            // begins within this same Update. Open, Closed and PostClosed have no begin step here.
            if (state != statePrev)
            {
                if (state == State.Opening)
                {
                    BeginOpeningAnim();
                }
                else if (state == State.Closing)
                {
                    BeginClosingAnim();
                }
            }
            switch (state)
            {
                case State.Opening:
                    UpdateOpeningAnim();
                    break;

                case State.Closing:
                    UpdateClosingAnim();
                    break;

                case State.PostClosed:
                    UpdatePostClosedAnim();
                    break;
            }
            // These run in every state and pick their own targets from state and IsSuckingIn.
            UpdateSuckInObjects();
            UpdateRotation();
            UpdateSquashStretchEffect();
            UpdateParticleDisturbing();
            UpdateLightEffect();
            UpdateAudio();
            // Recorded last so the next frame can detect transitions made anywhere in this Update,
            // such as Opening to Open.
            statePrev = state;
        }

        void FixedUpdate()
        {
            UpdatePhysicsSuction();
        }

        void OnTriggerEnter(Collider col)
        {
            // Captures are accepted while Open, and during Closing only for the first
            // EntryAllowedTimeAfterClosing seconds of closingElapsed. For example, with 1 second,
            // an object arriving at 1.2 seconds is ignored.
            if (state != State.Open && state != State.Closing) return;
            if (state == State.Closing && closingElapsed >= EntryAllowedTimeAfterClosing) return;
            // Trigger colliders are ignored, so only solid bodies are captured.
            if (col.isTrigger) return;

            var otherRb = col.attachedRigidbody;

            if (otherRb == null)
                return;

            // Includes inactive children, so every WormholeSuckable under the touched body starts
            // its own capture; BeginSuckIn skips any already tracked.
            otherRb.GetComponentsInChildren(true, tmpSuckables);
            foreach (var suckable in tmpSuckables)
            {
                BeginSuckIn(suckable);
            }
        }

        void IWorldResettable.OnWorldReset()
        {
            // Captures are dropped before reopening, so objects from before the reset are not
            // tracked afterwards.
            suckInTasks.Clear();
            OpenInstantly();
        }

        #region Open transitions

        /// <summary>
        /// Resets to the start of an opening: scale zero with the model hidden, no captures,
        /// capture trigger off, particles cleared with emission stopped, idle attractor active and
        /// burst particles off.
        /// </summary>
        void BeginOpeningAnim()
        {
            closePending = false;

            openingElapsed = 0f;

            suckInTasks.Clear();
            ScaleTransform.localScale = Vector3.zero;
            model.enabled = false;

            deformer_squashStretch.Factor = 0f;

            // The capture trigger stays off until EndOpeningAnim, so nothing can be swallowed
            // while the wormhole is still growing.
            suckInCollider.enabled = false;

            var emission = ps_suckInParticles.emission;
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
            ps_suckInParticles.Clear();

            psff_frontAttractor_Idle.gameObject.SetActive(true);
            psff_frontAttractor_Closing.gameObject.SetActive(false);

            ps_closing.gameObject.SetActive(false);
        }

        /// <summary>
        /// Grows the wormhole along OpenAnim_Scale and shows the model only once scale reaches 0.1,
        /// which hides the tiniest first frames.
        /// </summary>
        void UpdateOpeningAnim()
        {
            closePending = false;

            openingElapsed += Time.deltaTime;
            var scale = OpenAnim_Scale.Evaluate(openingElapsed);
            ScaleTransform.localScale = Vector3.one * scale;

            if (scale >= 0.1f)
            {
                model.enabled = true;
            }

            // Compares against the longer of the two opening curves, so the light curve also plays
            // out before Open.
            if (openingElapsed >= OpenAnimDuration)
            {
                EndOpeningAnim();
            }
        }

        /// <summary>
        /// Finalizes Open: full scale, idle spin rate, idle emission, particle killer and capture
        /// trigger on, camera tracking off, then state Open.
        /// </summary>
        void EndOpeningAnim()
        {
            closePending = false;

            ScaleTransform.localScale = Vector3.one;
            model.enabled = true;
            // Sets the spin directly instead of easing it, so an instant open spins at idle speed
            // immediately.
            currentRotRate = IdleRotRate;
            
            var emission = ps_suckInParticles.emission;
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(ps_emissionRate_Idle);

            particleKiller.enabled = true;
            suckInCollider.enabled = true;

            cameraTarget.TrackingEnabled = false;
            state = State.Open;
        }
        #endregion

        #region Close transitions
        /// <summary>
        /// Switches particles to the closing emission and attractor and restarts closingElapsed.
        /// The scale is left as it is until UpdateClosingAnim runs.
        /// </summary>
        void BeginClosingAnim()
        {
            closePending = false;

            var emissionActive = ps_suckInParticles.emission;
            emissionActive.rateOverTime = new ParticleSystem.MinMaxCurve(ps_emissionRate_Closing);

            psff_frontAttractor_Idle.gameObject.SetActive(false);
            psff_frontAttractor_Closing.gameObject.SetActive(true);

            closingElapsed = 0f;
        }

        /// <summary>
        /// While any capture is unfinished, the closing timer and scale stay frozen, which also
        /// keeps the entry window open.
        /// </summary>
        void UpdateClosingAnim()
        {
            if (IsSuckingIn)
                return;

            closePending = false;
            closingElapsed += Time.deltaTime;
            var scale = ScaleCloseAnim_TimeVsScale.Evaluate(closingElapsed);
            ScaleTransform.localScale = Vector3.one * scale;

            if (closingElapsed >= CloseAnimDuration)
            {
                // Passes through Closed into PostClosed within one frame, so the next Update sees
                // statePrev as Closing, not Closed.
                EndClosingAnim();
                BeginPostClosedAnim();
            }
        }

        /// <summary>
        /// Sets scale to the close curve's final value, stops emission and disables the particle
        /// killer. The capture trigger stays enabled; OnTriggerEnter rejects entries by state
        /// instead.
        /// </summary>
        void EndClosingAnim()
        {
            closePending = false;
            // Scale is taken from the close curve at CloseAnimDuration, the same point at which
            // UpdateClosingAnim stops.
            var duration = CloseAnimDuration;
            var scale = ScaleCloseAnim_TimeVsScale.Evaluate(duration);
            ScaleTransform.localScale = Vector3.one * scale;


            var emission = ps_suckInParticles.emission;
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);


            psff_frontAttractor_Closing.gameObject.SetActive(false);
            particleKiller.enabled = false;
            state = State.Closed;
            timeSinceClosed = 0f;
        }

        /// <summary>
        /// Enables the burst particles. The light then follows the sparkle curve until
        /// UpdatePostClosedAnim returns to Closed.
        /// </summary>
        void BeginPostClosedAnim()
        {
            ps_closing.gameObject.SetActive(true);
            state = State.PostClosed;
        }

        void UpdatePostClosedAnim()
        {
            timeSinceClosed += Time.deltaTime;
            var duration = LightIntensityAnim_Sparkle.Duration();
            // Waits 0.75 seconds past the sparkle curve; for example, a 1.25 second curve keeps
            // PostClosed for 2 seconds.
            if (timeSinceClosed >= duration + 0.75f)
            {
                state = State.Closed;
            }
        }
        #endregion Close transitions

        /// <summary>
        /// Update model rotation from state
        /// </summary>
        void UpdateRotation()
        {
            var targetRotRate = 0f;
            // A running capture overrides the state's rate; Closed and PostClosed aim for zero.
            if (IsSuckingIn)
            {
                targetRotRate = SuckInRotRate;
            }
            else
            {
                switch (state)
                {
                    case State.Opening:
                        targetRotRate = OpenRotRate;
                        break;
                    case State.Open:
                        targetRotRate = IdleRotRate;
                        break;
                    case State.Closing:
                        targetRotRate = CloseRotRate;
                        break;
                    default:
                        targetRotRate = 0f;
                        break;
                }
            }
            // The rate eases toward its target with RotAccelRate*deltaTime as the step. The model
            // then turns by rate*deltaTime degrees about local z, so at 400 degrees per second and
            // a 0.02 second frame it turns 8 degrees.
            currentRotRate = Mathfx.MoveTowards(currentRotRate, targetRotRate, RotAccelRate * Time.deltaTime);
            rotationTransform.transform.localEulerAngles += new Vector3(0f, 0f, currentRotRate * Time.deltaTime);
        }
        /// <summary>
        /// Update the "squash and stretch" anim effect depending on state
        /// </summary>
        void UpdateSquashStretchEffect()
        {
            float target;
            if (IsSuckingIn)
            {
                // While capturing, the curve is sampled at the smallest Elapsed among tasks,
                // capped at SuckInDuration. With tasks at 0.2 and 0.9 seconds and a 1 second
                // duration it samples 0.2, so the newest capture drives the effect; finished tasks
                // sit at or past the cap and never lower it.
                var suckInDuration = SuckInDuration;
                foreach (var suckinTask in suckInTasks)
                {
                    var elapsed = suckinTask.Elapsed;
                    if (elapsed < suckInDuration)
                        suckInDuration = elapsed;
                }

                target = SquashStretchAnim_TimeVsFactor.Evaluate(suckInDuration);
                squashStretchIdleElapsed = 0f;
            }
            else
            {
                switch (state)
                {
                    case State.Opening:
                        target = 0f;
                        squashStretchIdleElapsed = 0f;
                        break;

                    case State.Closing:
                        target = SquashStretchCloseAnim_TimeVsFactor.Evaluate(closingElapsed);
                        break;

                    case State.Open:
                        squashStretchIdleElapsed += Time.deltaTime;
                        // Wraps the idle timer by subtracting the curve length and keeping the
                        // leftover time; with length 2 and a timer of 2.1 it continues at 0.1.
                        if (squashStretchIdleElapsed > SquashStretchIdleAnim_TimeVsFactor.Duration())
                        {
                            squashStretchIdleElapsed -= SquashStretchIdleAnim_TimeVsFactor.Duration();
                        }
                        target = SquashStretchIdleAnim_TimeVsFactor.Evaluate(squashStretchIdleElapsed);
                        break;

                    default:
                        target = 0f;
                        break;
                }
            }
            // The applied factor moves toward the target with squashStretchTargetRate*deltaTime as
            // the step, which smooths abrupt target changes between states.
            deformer_squashStretch.Factor = Mathfx.MoveTowards(deformer_squashStretch.Factor, target, squashStretchTargetRate * Time.deltaTime);
        }
        /// <summary>
        /// Update particle disturbing (raycasting)
        /// </summary>
        void UpdateParticleDisturbing()
        {
            var raycastsPerSecond = 0f;
            // A running capture overrides the state's ray rate; Closed and PostClosed cast none.
            if (IsSuckingIn)
            {
                raycastsPerSecond = raycastsPerSecond_SuckIn;
            }
            else
            {
                switch (state)
                {
                    case State.Opening:
                        raycastsPerSecond = raycastsPerSecond_Opening;
                        break;

                    case State.Open:
                        raycastsPerSecond = raycastsPerSecond_Idle;
                        break;

                    case State.Closing:
                        raycastsPerSecond = raycastsPerSecond_Closing;
                        break;

                    default:
                        raycastsPerSecond = 0f;
                        break;
                }
            }
            raycastElapsed += Time.deltaTime;
            // Rays are cast at a fixed average rate regardless of frame time. At 20 rays per
            // second the wait is 0.05 seconds, so 0.12 accumulated seconds cast 2 rays and keep
            // 0.02.
            var waitDelta = 1f / raycastsPerSecond;
            var raysToCheck = (int)(raycastElapsed / waitDelta);
            if (raycastElapsed >= waitDelta)
            {
                raycastElapsed %= waitDelta;
            }

            for (var i = 0; i < raysToCheck; i++)
            {
                // Each ray starts raycastStartOffset behind the wormhole along -forward.
                var tr = transform;
                var ray = new Ray
                {
                    origin = tr.position - (raycastStartOffset * tr.forward)
                };
                // Random angle in radians around the local z axis.
                var offsetAngle = UnityEngine.Random.Range(0f, 360f * Mathf.Deg2Rad);
                var magOffset = UnityEngine.Random.Range(raycastSpreadMin, raycastSpreadMax);
                // The local direction points backward along -z with a sideways tilt set by
                // magOffset, forming a cone behind the wormhole. It is then normalized and turned
                // into world space.
                ray.direction = new Vector3(Mathf.Cos(offsetAngle), Mathf.Sin(offsetAngle), -magOffset);
                ray.direction = tr.TransformDirection(ray.direction.normalized);

                Debug.DrawRay(ray.origin, ray.direction * raycastDistance);

                // Only the default layer mask is tested, and triggers are ignored.
                var hits = Physics.RaycastNonAlloc(ray, raycastHits, raycastDistance, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);

                for (var k = 0; k < hits; k++)
                {
                    if (raycastHits[k].collider.TryGetComponent(out SpawnParticlesOnDisturbed disruptable))
                    {
                        // Each disturbed object receives the hit point and the direction back
                        // toward the ray origin.
                        disruptable.Disturb(raycastHits[k].point, -ray.direction);
                    }
                }
            }
        }

        /// <summary>
        /// Update lighting effect depending on state
        /// </summary>
        void UpdateLightEffect()
        {
            // Intensity is picked per state from the timer of that phase; Closed gives 0.
            if (state != State.Open)
            {
                lightIdleAnimElapsed = 0f;
            }
            else
            {
                lightIdleAnimElapsed += Time.deltaTime;
            }

            float intensity;
            switch (state)
            {
                case State.Open:
                    // EvaluateLooped repeats the idle curve for as long as the wormhole stays
                    // Open.
                    intensity = LightIntensityAnim_Idle.EvaluateLooped(lightIdleAnimElapsed);
                    break;

                case State.Opening:
                    intensity = OpenAnim_LightIntensity.Evaluate(openingElapsed);
                    break;

                case State.Closing:
                    intensity = LightIntensityAnim_Close.Evaluate(closingElapsed);
                    break;

                case State.PostClosed:
                    intensity = LightIntensityAnim_Sparkle.Evaluate(timeSinceClosed);
                    break;

                default:
                    intensity = 0f;
                    break;
            }
            light.intensity = intensity;
        }



        #region Audio
        /// <summary>
        /// Starts the looping idle clip unless it is already playing; a fade-in is applied only
        /// when the flag is true.
        /// </summary>
        void PlayIdleSoundEffect(bool fadeIn = false)
        {
            // Returning early keeps the idle loop from restarting every frame when UpdateAudio
            // re-checks it.
            if (audioSource.isPlaying && audioSource.clip == se_wormholeIdle)
            {
                return;
            }
            audioSource.Stop();
            audioSource.loop = true;
            audioSource.clip = se_wormholeIdle;
            if (fadeIn)
                audioSource.FadeVolume(0, 1, 0.5f);
            audioSource.Play();
        }
        void PlayClosingSoundEffect()
        {
            if (audioSource.isPlaying && audioSource.clip == se_wormholeClose)
            {
                return;
            }
            audioSource.Stop();
            // The close clip plays once. Nothing replaces it in Closed or PostClosed, so it plays
            // to its end.
            audioSource.loop = false;
            audioSource.clip = se_wormholeClose;
            // Volume is set to full before playing.
            audioSource.volume = 1f;
            audioSource.Play();
        }
        /// <summary>
        /// Clips start on entering Closing or Opening, detected against statePrev. After that, the
        /// idle loop is restarted whenever it has stopped during Opening or Open, which also covers
        /// an instant open that never passes through Opening.
        /// </summary>
        void UpdateAudio()
        {
            //check for state transition and play audio from there
            if (state == State.Closing && statePrev != State.Closing)
            {
                PlayClosingSoundEffect();
            }
            if (state == State.Opening && statePrev != State.Opening)
            {
                PlayIdleSoundEffect(false);
            }

            //make sure audio is in correct state
            if (state == State.Open || state == State.Opening)
            {
                if (!audioSource.isPlaying || audioSource.clip != se_wormholeIdle)
                {
                    PlayIdleSoundEffect(false);
                }
            }
        }
        #endregion

        /// <summary>
        /// Pulls every rigidbody whose collider overlaps the attraction sphere toward the capture
        /// collider's center. The force comes from attractorForceVsDistance at that collider's
        /// distance.
        /// </summary>
        void UpdatePhysicsSuction()
        {
            // While closing, suction lasts only while the scale vector's magnitude exceeds 0.3.
            // With uniform scale s the magnitude is s*1.732, so suction stops once s falls to
            // about 0.17.
            var inActiveState = state switch
            {
                State.Open => true,
                State.Closing => ScaleTransform.localScale.magnitude > 0.3f,
                _ => false
            };

            if (inActiveState)
            {

                var suckSphereRadius = attractorForceVsDistance.Duration();
                var pos = suckInCollider.bounds.center;
                // At most 64 colliders are handled per physics step; any further overlaps are
                // dropped.
                var count = Physics.OverlapSphereNonAlloc(pos, suckSphereRadius, attractedColliders, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);
                for (var i = 0; i < count; ++i)
                {
                    var col = attractedColliders[i];
                    // Colliders without a rigidbody are skipped, and a body with several colliders
                    // receives one pull per collider.
                    var rb = col.attachedRigidbody;
                    if (rb != null)
                    {
                        var targetPos = col.bounds.center;
                        var dirToWormhole = (pos - targetPos).normalized;
                        var dist = Vector3.Distance(pos, targetPos);
                        var forceAmount = attractorForceVsDistance.Evaluate(dist);
                        // The force is applied at the collider's bounds center, so an off-center
                        // collider can also make the body spin.
                        rb.AddForceAtPosition(forceAmount * dirToWormhole, targetPos);
                    }
                }
            }
        }

        #region Suck In/Devour effect
        /// <summary>
        /// Matches any task for the object, whether finished or not.
        /// </summary>
        public bool IsSuckingInObj(WormholeSuckable suckable)
        {
            foreach (var suckInTask in suckInTasks)
            {
                if (suckInTask.Suckable == suckable)
                    return true;
            }
            return false;
        }

        public bool HasSuckedInObj(WormholeSuckable suckable)
        {
            foreach (var suckInTask in suckInTasks)
            {
                if (suckInTask.Suckable == suckable && suckInTask.Complete)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Starts a capture: it rejects objects already tracked, records the Copy's local depth and
        /// the rigidbody's local velocity, then notifies every IWormholeSuckable under the
        /// rigidbody, inactive ones included.
        /// </summary>
        void BeginSuckIn(WormholeSuckable suckable)
        {
            if (IsSuckingInObj(suckable) || HasSuckedInObj(suckable))
            {
                return;
            }

            // Depth is measured on the Copy transform, the one UpdateSuckInObjects moves.
            var initialDepth = transform.InverseTransformPoint(suckable.Copy.transform.position).z;
            var velocity = transform.InverseTransformVector(suckable.Rigidbody.velocity);

            var suckInTask = new SuckInTask(suckable, initialDepth, velocity);
            suckInTasks.Add(suckInTask);

            foreach (IWormholeSuckable component in suckable.Rigidbody.GetComponentsInChildren(typeof(IWormholeSuckable), true))
            {
                component?.OnSuckInStart();
            }
        }

        /// <summary>
        /// Advances each unfinished capture: sideways velocity decays and bounces off the rim,
        /// depth follows the curve, and completion fires OnSuckInEnd once.
        /// </summary>
        void UpdateSuckInObjects()
        {
            // Walks backwards so RemoveAt does not shift tasks that are not yet visited.
            for (var i = suckInTasks.Count - 1; i >= 0; i--)
            {
                var suckInTask = suckInTasks[i];

                if (suckInTask.Complete)
                    continue;

                // Tasks whose object, Copy or rigidbody has been destroyed are dropped without
                // notification.
                if (suckInTask.Suckable == null || suckInTask.Suckable.Copy == null || suckInTask.Suckable.Rigidbody == null)
                {
                    suckInTasks.RemoveAt(i);
                    continue;
                }

                suckInTask.Elapsed += Time.deltaTime;
                var newLocalVelocity = suckInTask.LocalVelocity;
                // Example: with an x velocity of 6, rate 18 and a 0.1 second frame, x becomes 4.2;
                // the value never crosses zero.
                newLocalVelocity.x = Mathf.MoveTowards(newLocalVelocity.x, 0f, suckInRbSlowdownRate * Time.deltaTime);
                newLocalVelocity.y = Mathf.MoveTowards(newLocalVelocity.y, 0f, suckInRbSlowdownRate * Time.deltaTime);
                // Depth is not integrated from velocity; it is set from the curve below.
                newLocalVelocity.z = 0f;

                var localPos = transform.InverseTransformPoint(suckInTask.Suckable.Copy.transform.position);
                var localPosPlane = new Vector2(localPos.x, localPos.y);
                var distFromCenter = Mathf.Abs(localPosPlane.magnitude);

                //if moving towards the edges of the wormhole, should bounce off the edges
                var angle = Vector2.Angle(localPos.normalized, newLocalVelocity);

                // When the object is at or beyond the collider radius in the local xy plane and
                // its velocity points outward (angle up to 90 degrees), the velocity is reflected
                // about the inward direction so it heads back inside.
                if (distFromCenter >= suckInCollider.radius && angle <= 90f)
                {
                    //reflect!
                    newLocalVelocity = Vector2.Reflect(newLocalVelocity, -localPos.normalized);
                }

                // Local velocity is converted to world space with scale applied, then integrated
                // over the frame.
                var displacement = transform.TransformVector(newLocalVelocity);

                suckInTask.LocalVelocity = newLocalVelocity;

                var suckingTransform = suckInTask.Suckable.Copy.transform;
                var newPosition = suckingTransform.position + (displacement * Time.deltaTime);

                var depthFactor = suckInDepthAnim.Evaluate(suckInTask.Elapsed);
                localPos = transform.InverseTransformPoint(newPosition);
                // Depth is interpolated from the capture depth to suckInFinalDepth; for an initial
                // depth of -1, a final depth of 3 and a factor of 0.5 the result is 1.
                localPos.z = Mathf.Lerp(suckInTask.InitialDepth, suckInFinalDepth, depthFactor);
                newPosition = transform.TransformPoint(localPos);

                suckingTransform.position = newPosition;

                // Completion uses SuckInDuration, the longer of the depth and squash curves.
                if (suckInTask.Elapsed >= SuckInDuration)
                {
                    suckInTask.Complete = true;
                }

                // Required because the task is a struct copy; without this write, the progress
                // would be lost.
                suckInTasks[i] = suckInTask; //write changes made to task struct list

                //notify suckable components
                if (suckInTask.Complete)
                {
                    // Reached only in the frame the task completes, since finished tasks are
                    // skipped afterwards.
                    foreach (IWormholeSuckable component in suckInTask.Suckable.Rigidbody.GetComponentsInChildren(typeof(IWormholeSuckable), true))
                    {
                        component?.OnSuckInEnd();
                    }
                }
            }
        }
        #endregion

        #region Public control methods
        /// <summary>
        /// Instantly open wormhole (skip animations)
        /// </summary>
        [ContextMenu("Open wormhole (instantly)")]
        public void OpenInstantly()
        {
            // Context menu calls outside Play mode do nothing.
            if (!Application.isPlaying)
                return;

            // A running close is finished first, so its emission and particle killer settings are
            // applied before being overridden.
            if (state == State.Closing)
                EndClosingAnim();

            // Begin then End jumps straight to Open, clearing captures and particles along the
            // way. statePrev still differs afterwards, but Open has no begin step.
            BeginOpeningAnim();
            EndOpeningAnim();
        }

        //Close Wormhole Instantly
        [ContextMenu("Close wormhole (instantly)")]
        public void CloseInstant()
        {
            if (!Application.isPlaying) return;

            // An opening is completed first, so the closing steps start from the Open
            // configuration.
            if (state == State.Opening)
                EndOpeningAnim();

            // Goes directly to Closed, skipping the PostClosed sparkle and burst particles.
            BeginClosingAnim();
            EndClosingAnim();
            audioSource.Stop();
            // Also clears live particles of child systems.
            ps_suckInParticles.Clear(true);
        }

        //Open Wormhole with animation
        [ContextMenu("Open wormhole")]
        public void Open()
        {
            if (!Application.isPlaying)
                return;

            // Inactive objects do not run Update, so the request could not progress.
            if (!gameObject.activeInHierarchy)
                return;

            // Allowed during Closing, Closed and PostClosed. A closing wormhole restarts its
            // opening from zero scale on the next Update.
            if (IsOpen || IsOpening) return;

            state = State.Opening;
        }

        //Close Wormhole with animation
        [ContextMenu("Close wormhole")]
        public void Close()
        {
            if (!Application.isPlaying)
                return;

            if (!gameObject.activeInHierarchy)
                return;

            // This only requests the close. Update turns it into Closing when no capture is
            // unfinished, so IsClosing may stay false for a while afterwards.
            if (IsClosed || IsClosing) return;

            closePending = true;
        }
        #endregion
    }
}
