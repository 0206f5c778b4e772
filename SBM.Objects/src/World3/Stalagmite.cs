/*
 * Holds a parented, fully frozen rigidbody until a fast-moving body passes beneath it. It then
 * plays a Z-rotation wobble from an animation curve and drops by unfreezing and unparenting. A
 * downward ray each physics step finds the moving body. In a network session, the first local
 * agent also takes authority of this object when the local agents own the triggering body. Any
 * collision with a rigidbody drops it at once. Impaler events play a sound scaled by speed, and
 * OnWorldReset re-parents and refreezes it.
 */
using Torviza.Networking.Physics.Authority;
using Torviza.Networking.Physics.Objects;
using Torviza.Utilities;
using Torviza.Utilities.LayerHelper;
using SBM.Shared.Interfaces;
using SBM.Shared.Networking;
using SBM.Shared.Utilities;
using System.Linq;
using UnityEngine;

namespace SBM.Objects.World3
{
    public class Stalagmite : MonoBehaviour, IWorldResettable
    {
        [Header("Fall Parameters")]
        [SerializeField] bool FallTriggeringEnabled = true;
        [SerializeField] float FallTriggerRange = 10f;
        [SerializeField] float TriggeringBodyVelocityMagThreshold = 0.5f;
        [Header("Prefall Animation")]
        [SerializeField] AnimationCurve PrefallTimeVsZRot;
        [Header("Audio")]
        [SerializeField] float ImpaleSpeedVsVolume = 0.25f;
        [Header("Debug")]
        [SerializeField] bool ForceFall;

        Transform stalagmiteBase;
        Rigidbody rb;
        NObject nObject;
        RaycastHit hit;

        float timeSinceWobbleTriggered = 0f;
        bool wobbleTriggered = false;

        Impaler impaler;
        AudioSource audioSource;
        Rigidbody detectedRB;

        private void OnDrawGizmos()
        {
            // The gizmo shows only before any wobble or drop has started the timer.
            if (impaler != null && FallTriggeringEnabled && timeSinceWobbleTriggered <= 0f)
            {
                Gizmos.color = Color.yellow;
                var startPos = impaler.FrontTipPosition + impaler.TipDirection * 0.5f;
                var endPos = startPos - transform.up * FallTriggerRange;
                Gizmos.DrawLine(startPos, endPos);
            }
        }

        private void Awake()
        {
            stalagmiteBase = transform.parent;
            rb = GetComponent<Rigidbody>();
            nObject = GetComponent<NObject>();
            audioSource = GetComponent<AudioSource>();
            impaler = GetComponent<Impaler>();
            impaler.OnImpalement += OnStalagmiteImpale;
        }

        void FixedUpdate()
        {
            // A non-null parent means it has not dropped yet. The ray starts one unit below the
            // pivot along -up.
            if (transform.parent != null && FallTriggeringEnabled
                && Physics.Raycast(transform.position - transform.up, -transform.up, out hit, FallTriggerRange, (int)LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore))
            {
                detectedRB = hit.collider.attachedRigidbody;

                // If there's a rb, check velocity and if it's over a threshold, trigger a 'wobble'
                if (detectedRB != null)
                {
                    var vel = detectedRB.velocity;
                    // Only speed is compared, not direction, so a body moving in any direction
                    // beneath can trigger the wobble.
                    if (vel.magnitude > TriggeringBodyVelocityMagThreshold)
                    {
                        // Once set, this flag is not cleared by a slower body later; only the drop
                        // or a reset clears it.
                        wobbleTriggered = true;
                    }

                    // If the rigidbody is full NObject, and the local player has authority of it in network
                    // Take authority of this stalactite so is falls during the wobble sequence
                    if (NetworkSystem.IsInSession)
                    {
                        if (detectedRB != null && detectedRB.TryGetComponent<NObject>(out var triggerOnjectNObject))
                        {
                            if (NetworkAgent.LocalAgentsHaveAuthorityOf(triggerOnjectNObject))
                            {
                                NetworkAgent.GetLocalAgents().First().TakeAuthorityOf(nObject);
                            }
                        }
                    }
                }
            }

            if (ForceFall)
            {
                // The debug flag is used once and then cleared, so ticking it in the inspector
                // causes a single wobble.
                ForceFall = false;
                wobbleTriggered = true;
            }

            if (wobbleTriggered)
            {
                // The timer advances only while a wobble is running.
                timeSinceWobbleTriggered += Time.fixedDeltaTime;

                // Animate stalactite falling over
                if (timeSinceWobbleTriggered <= PrefallTimeVsZRot.Duration())
                {
                    // Animate stalactite with respect to time elapsed before falling
                    Transform _transform = transform;
                    Vector3 localRotation = _transform.localEulerAngles;
                    // The curve's value at the elapsed time is written as the local Z angle in
                    // degrees, replacing the previous angle.
                    localRotation.z = PrefallTimeVsZRot.Evaluate(timeSinceWobbleTriggered);
                    _transform.localEulerAngles = localRotation;
                }
                else if (wobbleTriggered)
                {
                    wobbleTriggered = false;
                    DropStalagmite();
                }
            }
        }

        void OnCollisionEnter(Collision other)
        {
            if (other.rigidbody != null)
            {
                // Pushing the timer to the curve's Duration also hides the trigger gizmo, which
                // shows only while the timer is at zero.
                timeSinceWobbleTriggered = PrefallTimeVsZRot.Duration();
                wobbleTriggered = false;
                DropStalagmite();
            }
        }

        void DropStalagmite()
        {
            // Unfreezing lets physics move it, and unparenting stops the base from carrying it and
            // makes FixedUpdate skip further detection.
            rb.constraints = RigidbodyConstraints.None;
            transform.parent = null;
        }

        void OnStalagmiteImpale()
        {
            // Example: a speed of 2 times 0.25 gives a volume of 0.5; any speed of 4 or more
            // clamps to full volume.
            audioSource.volume = Mathf.Clamp01(impaler.Velocity.magnitude * ImpaleSpeedVsVolume);
            audioSource.pitch = Random.Range(0.95f, 1.05f);
            audioSource.Play();
        }

        void IWorldResettable.OnWorldReset()
        {
            impaler.ResetImpaler();
            // stalagmiteBase is the parent recorded in Awake, so the stalagmite returns under its
            // original base.
            transform.parent = stalagmiteBase.transform;
            // Every position and rotation axis is frozen again, so it hangs still until the next
            // drop.
            rb.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
            detectedRB = null;
            timeSinceWobbleTriggered = 0f;
            wobbleTriggered = false;
        }
    }
}
