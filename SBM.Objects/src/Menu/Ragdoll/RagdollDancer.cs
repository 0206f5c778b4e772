/*
 * Runs a dancing ragdoll character. Awake records every child Rigidbody's resting local rotation
 * so the pose can be restored later. On enable the model is restored, the freezable bodies are
 * unfrozen and the rotations reset, and then the head and torso can be pinned as kinematic. On
 * disable the bodies are frozen and reset again. Each Update can turn the head toward a randomly
 * picked point relative to the body, picking a new point after a random interval.
 */
using Torviza.Utilities.RigidbodyHelper;
using SBM.Objects.Common.Wormhole;
using SBM.Objects.Menu.Ragdoll;
using SBM.Shared;
using SBM.Shared.Audio.MusicTime;
using SBM.Shared.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SBM.Objects.Menu.Ragdoll
{
    public class RagdollDancer : MonoBehaviour
    {        
        [Header("Components")]
        [SerializeField]
        private Rigidbody head;

        [SerializeField]
        private Rigidbody torso;

        [SerializeField]
        private Collider torsoCollider;

        private SkinnedMeshRenderer skinnedMeshRenderer;

        private DanceController danceController;

        public DanceController DanceController => danceController;
        public Rigidbody Head => head;
        public Rigidbody Torso => torso;
        public Collider TorsoCollider => torsoCollider;

        [Header("Head")]
        [SerializeField]
        private float MinTimeBetweenHeadDirChange = 0.5f;

        [SerializeField]
        private float MaxTimeBetweenHeadDirChange = 6;

        [SerializeField]
        private float HeadMoveDuration = 0.3f;

        [SerializeField]
        private bool doHeadMovements = true;

        [SerializeField]
        private bool freezeHeadOnEnable = true;

        [SerializeField]
        private bool freezeTorsoOnEnable = true;

        [SerializeField]
        private GameObject RagdollHead;

        [SerializeField]
        private Vector3 MinHeadLookTargetPos;

        [SerializeField]
        private Vector3 MaxHeadLookTargetPos;

        private Vector3 randomHeadLookDir;
        private float nextHeadMoveTime;
        private float headMoveTimerElapsed;
        private Vector3 headLookTargetPos;

        [Header("Freezable Rigidbodies")]
        [SerializeField]
        private List<Rigidbody> FreezableRBs;

        /// <summary>
        /// Has an entry for every body in rigidbodies, which ResetRigidbodyRotations depends on.
        /// </summary>
        private Dictionary<Rigidbody, Quaternion> rigidbodyRestingLocalRots; // Use to reset the rotations of the rigidbodies
        private Rigidbody[] rigidbodies;

        [Header("Sound Effects")]
        [SerializeField]
        private PlayerVoiceConfig voiceConfig;

        private AudioSource aSource;
        
        void OnDrawGizmosSelected()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(headLookTargetPos, 0.03f);
        }

        void Awake()
        {
            aSource = GetComponent<AudioSource>();
            skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();

            danceController = GetComponent<DanceController>();

            // Init a dictionary of rigidbody OG rotations. Used to reset rigidbody orientation when the dancers reset.
            rigidbodyRestingLocalRots = new Dictionary<Rigidbody, Quaternion>();
            // Gathered once in Awake, using Unity's default of skipping inactive children, so
            // bodies added later are not reset.
            rigidbodies = GetComponentsInChildren<Rigidbody>();

            foreach (var rb in rigidbodies)
            {
                rigidbodyRestingLocalRots.Add(rb, rb.transform.localRotation);
            }
        }

        /// <summary>
        /// The order matters: unfreezing runs before the kinematic options, so the head and torso
        /// end up kinematic even if they are also in FreezableRBs.
        /// </summary>
        void OnEnable()
        {
            // Hack to get dancers to reappear

            // Turn mesh back on
            var wormhole = GetComponentInChildren<WormholeSuckable>(includeInactive: true);
            if (wormhole != null)
            {
                wormhole.ResetModel();
            }

            // Unfreeze
            this.FreezeRigidbodies(false);

            // Orientation
            this.ResetRigidbodyRotations();

            // Kinematic options
            if (freezeHeadOnEnable)
            {
                if(head != null)
                {
                    head.SetKinematic(true);
                }
                
            }
            if (freezeTorsoOnEnable)
            {
                if (torso != null)
                {
                    torso.SetKinematic(true);
                }
                    
            }

            // Head Movements
            RandomizeHeadLookDir();
            // The first new look direction comes 1.5 seconds in. headMoveTimerElapsed is not reset
            // here, so it carries over from before the disable.
            nextHeadMoveTime = 1.5f;
        }

        void OnDisable()
        {
            FreezeRigidbodies(true);
            ResetRigidbodyRotations();
        }

        void Update()
        {
            if (doHeadMovements)
            {
                UpdateHeadMovement();
            }
        }

        private void UpdateHeadMovement()
        {
            headMoveTimerElapsed += Time.deltaTime;

            if (headMoveTimerElapsed >= nextHeadMoveTime)
            {
                // The modulo keeps the overshoot and uses the old interval: with an interval of 2
                // and an elapsed time of 2.1, the timer restarts at 0.1 before the new interval is
                // drawn.
                headMoveTimerElapsed %= nextHeadMoveTime;
                nextHeadMoveTime = UnityEngine.Random.Range((float)MinTimeBetweenHeadDirChange, (float)MaxTimeBetweenHeadDirChange);
                this.RandomizeHeadLookDir();
            }

            var t = transform;

            // The random components map onto body axes: x along up, y along negative right, and z
            // along negative forward.
            headLookTargetPos = t.position + t.up * randomHeadLookDir.x + t.right * -randomHeadLookDir.y + t.forward * -randomHeadLookDir.z;
            // The factor reaches 1 after HeadMoveDuration, for example 0.3 s. Because each frame
            // slerps from the current rotation, the turn eases in quickly. After that the head
            // snaps to the exact look rotation, with -right as its up direction.
            RagdollHead.transform.rotation = Quaternion.Slerp(RagdollHead.transform.rotation, Quaternion.LookRotation(headLookTargetPos - RagdollHead.transform.position, -t.right), Mathf.Clamp01(headMoveTimerElapsed / HeadMoveDuration));
        }

        private void RandomizeHeadLookDir()
        {
            randomHeadLookDir = new Vector3(UnityEngine.Random.Range(MinHeadLookTargetPos.x, MaxHeadLookTargetPos.x), UnityEngine.Random.Range(MinHeadLookTargetPos.y, MaxHeadLookTargetPos.y), UnityEngine.Random.Range(MinHeadLookTargetPos.z, MaxHeadLookTargetPos.z));
        }

        /// <summary>
        /// Only touches the bodies listed in FreezableRBs, which must be assigned in the inspector.
        /// </summary>
        private void FreezeRigidbodies(bool frozen)
        {
            foreach (var rb in FreezableRBs)
            {
                rb.SetKinematic(frozen);
            }
        }

        private void ResetRigidbodyRotations()
        {
            foreach (var rb in rigidbodies)
            {
                rb.transform.localRotation = rigidbodyRestingLocalRots[rb];
            }
        }

        public void PlayVoiceSound()
        {
            // The random pitch stays on this AudioSource and affects whatever it plays next.
            aSource.pitch = voiceConfig.GetRandomPitch();
            AudioClip clip = voiceConfig.GetRandomClip(VoiceType.NooooScreamLong);
            aSource.PlayOneShot(clip);
        }

        public void FadeVoiceVolume(float startVol, float endVol, float duration)
        {
            aSource.FadeVolume(startVol, endVol, duration);
        }
    }
}
