/*
 * Moves a platform on a piston through a repeating extension cycle. FixedUpdate samples a looping
 * curve, or keeps the inspector value when movement is off, and sets a ConfigurableJoint target.
 * Update toggles particle emission from the same phase, and LateUpdate pins the piston's local
 * rotation and x. Audio plays once per cycle, OnWorldReset reseeds the phase and pose, and a
 * one-shot OnValidate sizes the shaft and the platform.
 */
using Torviza.Utilities;
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Objects.World5
{
    public class PistonPlatform : MonoBehaviour, IWorldResettable
    {
        [Header("Parts")]
        [SerializeField] Rigidbody piston;
        [SerializeField] MeshRenderer shaftModel;
        [SerializeField] GameObject shaftPivot;
        [SerializeField] GameObject platform;
        /// <summary>
        /// Fetched from the piston in Awake; every later joint call relies on it.
        /// </summary>
        ConfigurableJoint joint;

        [Header("Platform")]
        [SerializeField] Vector3 platformSize;
        [SerializeField] float platformOffset;
        [SerializeField] float shaftOffset;

        [Header("Piston")]
        [SerializeField] float pistonMaxTravel;
        [SerializeField] float extraShaftLength;
        [SerializeField] float pistonSpring;
        [SerializeField] float pistonDamper;
        
        [Header("Movement")]
        [SerializeField] AnimationCurve normalizedLengthVsTime;
        [SerializeField] float normalizedStartTime;
        [SerializeField] bool movement;
        [SerializeField] bool useTargetSpring;
        float elapsed;
        
        [Header("Particles")]
        [SerializeField] private bool emitsParticles = true;
        
        [Header("Audio")]
        [SerializeField] AudioSource audioSource;
        [SerializeField] float launchSoundStartTime;
        private bool launchSoundPlayed = false;

        [SerializeField] ParticleSystem particles;
        [SerializeField] float particlesOnTimeNormalized;
        [SerializeField] float particlesOffTimeNormalized;

        [Header("Runtime")]
        [SerializeField, Range(0, 1)] float extensionFactor;

        [Header("Regenerate")]
        [SerializeField] bool regenerateNow;

        void OnValidate()
        {
            if (!regenerateNow)
                return;

            regenerateNow = false;

            var t = shaftModel.transform;
            var s = t.localScale;
            // Shaft height is full travel plus the extra length, e.g. 3 + 0.5 gives 3.5.
            t.localScale = new Vector3(s.x, pistonMaxTravel + extraShaftLength, s.z);
            
            var sp = shaftPivot.transform.localPosition;
            shaftPivot.transform.localPosition = new Vector3(sp.x, shaftOffset, sp.z);

            var msas = platform.GetComponent<MeshSliceAndStretch>();
            msas.Size = platformSize;
            var pos = msas.transform.localPosition;
            pos.y = platformOffset;
            msas.transform.localPosition = pos;
        }

        
        void Awake()
        {
            joint = piston.GetComponent<ConfigurableJoint>();
            particles.gameObject.SetActive(emitsParticles);
        }
        
                
        void Update()
        {
            // Update reads the phase that FixedUpdate advances; emission is on only strictly
            // between the on and off fractions, e.g. between 0.2 and 0.6 of the cycle.
            var normElapsed = elapsed / normalizedLengthVsTime.Duration();
            
            var em = particles.emission;
            em.enabled = normElapsed > particlesOnTimeNormalized && normElapsed < particlesOffTimeNormalized;
        }


        void FixedUpdate()
        {
            elapsed += Time.deltaTime;
            
            var duration = normalizedLengthVsTime.Duration();
            
            if (elapsed > duration)
            {
                elapsed %= duration;
                launchSoundPlayed = false;
            }

            // With movement off, the inspector's extensionFactor is used as it is and only
            // clamped.
            if (movement)
                extensionFactor = normalizedLengthVsTime.Evaluate(elapsed);

            extensionFactor = Mathf.Clamp01(extensionFactor);
            SetJointExtension(extensionFactor);
            
            if (elapsed > launchSoundStartTime && !launchSoundPlayed)
            {
                audioSource.Play();
                launchSoundPlayed = true;
            }
        }


        void LateUpdate()
        {
            // Lock piston rotation
            var t = piston.transform;
            // Runs after physics each frame, zeroing local rotation and x so the piston moves only
            // in local y and z.
            t.localEulerAngles = Vector3.zero;
            var localPos = t.localPosition;
            localPos = new Vector3(0, localPos.y, localPos.z);
            t.localPosition = localPos;
        }

        
        void SetJointExtension(float normLength)
        {
            var platformTransform = transform;
            joint.linearLimit = new SoftJointLimit { limit = pistonMaxTravel / 2 };
            joint.anchor = Vector3.zero;
            joint.autoConfigureConnectedAnchor = false;
            // The connected anchor is set by hand on every step, half the travel along the
            // object's up axis from its position.
            joint.connectedAnchor = platformTransform.position + 0.5f * pistonMaxTravel * platformTransform.up;

            joint.yDrive = new JointDrive
            {
                positionSpring = useTargetSpring ? pistonSpring : 0,
                positionDamper = pistonDamper,
                maximumForce = float.MaxValue
            };
            
            // The mapping is inverted: normLength 0 gives +travel/2 and 1 gives -travel/2; with
            // travel 4 and 0.25, the target y is 1.
            joint.targetPosition = new Vector3(0, (normLength - 0.5f) * pistonMaxTravel * -1, 0);
        }
        
        
        void IWorldResettable.OnWorldReset()
        {
            // Here the start time is a fraction of the cycle: 0.25 of a 4-second curve starts at 1
            // second.
            elapsed = (normalizedStartTime * normalizedLengthVsTime.Duration()) % normalizedLengthVsTime.Duration();
            extensionFactor = normalizedLengthVsTime.Evaluate(elapsed);

            // Sets the piston's local y directly to -extension × travel, then sets the matching
            // joint target.
            piston.transform.localPosition = new Vector3(0, -extensionFactor * pistonMaxTravel, 0);

            SetJointExtension(extensionFactor);
            
            audioSource.Stop();
            launchSoundPlayed = false;
        }
    }
}
