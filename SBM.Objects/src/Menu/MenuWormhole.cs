using UnityEngine;

namespace SBM.Objects.Menu
{
    public class MenuWormhole : MonoBehaviour
    {
        [SerializeField]
        private Transform SuckInTransform;

        [SerializeField]
        private Transform SuckInVanishingPointTransform;

        [SerializeField]
        private Transform Armature;

        [SerializeField]
        private float RotationRate = -150;

        [Header("Sound Effects")]
        [SerializeField]
        private AudioClip SE_WormholeAmbient;

        [SerializeField]
        private AudioClip SE_WormholeClose;

        private Animator animator;
        private AudioSource aSource;

        public bool PlayCloseSound;

        /// <summary>
        /// Returns the Animator component attached to this GameObject.
        /// </summary>
        public Animator Animator => animator;
        
        /// <summary>
        /// Returns the point in world space where players will be sucked into.
        /// </summary>
        public Vector3 SuckInPoint => SuckInTransform.position;
        
        /// <summary>
        /// Returns the point in world space where players will vanish when sucked in.
        /// </summary>
        public Vector3 VanishingPoint => SuckInVanishingPointTransform.position;
        
        /// <summary>
        /// Returns the forward direction while sucking in.
        /// </summary>
        public Vector3 EntryForwardDirection => SuckInVanishingPointTransform.forward;

        /// <summary>
        /// Returns whether the wormhole is currently idling.
        /// </summary>
        public bool IsIdle => animator.GetCurrentAnimatorStateInfo(0).IsName("Idle");
    
        /// <summary>
        /// Returns whether the wormhole is currently in the Entering animation stage.
        /// </summary>
        public bool IsEntering => animator.GetCurrentAnimatorStateInfo(0).IsName("Enter");

        /// <summary>
        /// Returns whether the wormhole is currently in the SuckingIn animation stage.
        /// </summary>
        public bool IsSuckingIn => animator.GetCurrentAnimatorStateInfo(0).IsName("SuckingIn");

        /// <summary>
        /// Returns whether the wormhole is currently in the Exit animation stage.
        /// </summary>
        public bool IsExiting => animator.GetCurrentAnimatorStateInfo(0).IsName("Exit");

        void Awake()
        {
            animator = GetComponent<Animator>();
            aSource = GetComponent<AudioSource>();
        }

        void Update()
        {
            Armature.rotation *= Quaternion.Euler(0, RotationRate * Time.unscaledDeltaTime, 0);

            if (PlayCloseSound)
            {
                if (aSource.clip != SE_WormholeClose)
                {
                    aSource.Stop();
                    aSource.clip = SE_WormholeClose;
                    aSource.loop = false;
                    aSource.Play();
                }
            }
            else
            {
                if (aSource.clip != SE_WormholeAmbient)
                {
                    aSource.Stop();
                    aSource.clip = SE_WormholeAmbient;
                    aSource.loop = true;
                    aSource.Play();
                }
            }
        }
    }
}
