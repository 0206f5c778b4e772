using Torviza.Utilities;
using SBM.Objects.Menu.Ragdoll;
using SBM.Shared;
using SBM.Shared.Audio;
using SBM.Shared.Audio.MusicTime;
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Objects.Menu.Ragdoll
{
    /// <summary>
    /// Controls different dance types for the RagdollDancer
    /// </summary>
    [RequireComponent(typeof(RagdollDancer))]
    public class DanceController : MonoBehaviour, IWormholeSuckable
    {
        /// <summary>
        /// Main dances
        /// </summary>
        [Header("Dance Moves")]
        [SerializeField]
        private Dance danceMain;

        /// <summary>
        /// Panicking dances
        /// </summary>
        [SerializeField]
        private Dance dancePanic;

        /// <summary>
        /// The height of the character will swoop upwards on the beat.
        /// This is the shape of that movement.
        /// </summary>
        [SerializeField]
        private AnimationCurve jumpDanceAnim;

        /// <summary>
        /// The duration in musical bars of the jumping animation.
        /// </summary>
        [SerializeField]
        private float jumpAnimDurationInBars;

        /// <summary>
        /// If >0 offsets the start time of the jumping dance animation, so that it might
        /// happen when the player's beat hits rather than when the beat hits.
        /// </summary>
        [SerializeField]
        private float jumpAnimOffset_T;

        /// <summary>
        /// Defines the time source used for time synchronization.
        /// </summary>
        [Header("Music to dance to")]
        [SerializeField]
        private MusicTimeSource musicTimeSource;

        [Header("Runtime")]
        /// <summary>
        /// Determines if the IK script-generated dance controls should be active (arms + face) .
        /// </summary>    
        [SerializeField]
        public bool DancingEnabled;

        /// <summary>
        /// Determines if the dancing should include jumping animations.
        /// </summary>
        [SerializeField]
        public bool JumpingEnabled;

        [SerializeField]
        private Dance currentDance;

        [SerializeField]
        private Dance previousDance;


        [SerializeField]
        private DanceSequence currentSequence;

        [SerializeField]
        private float currentSequence_T;

        [SerializeField]
        private float jumpAnimT;

        private float jumpDanceStartHeight;

        private float jumpAnimOffsetHeight;

        private ArmsIKController armsIKController;
        private PlayerFace face;

        void Awake()
        {
            armsIKController = GetComponent<ArmsIKController>();
            face = GetComponentInChildren<PlayerFace>(true);
        }

        void Start()
        {
            jumpDanceStartHeight = transform.localPosition.y;
            previousDance = danceMain;
            currentDance = danceMain;
            DancingEnabled = true;
            JumpingEnabled = true;

            // Default to the songs time source if available
            if (musicTimeSource == null)
            {
                musicTimeSource = AudioSystem.Music.TimeSource;
            }
        }

        void Update()
        {
            if (JumpingEnabled && currentDance.IncludesJumping)
            {
                jumpAnimT = musicTimeSource.GetAnim_T(jumpAnimDurationInBars, jumpAnimOffset_T);

                Vector3 localPos = transform.localPosition;
                jumpAnimOffsetHeight = jumpDanceAnim.Evaluate(jumpAnimT);
                localPos = new Vector3(localPos.x, jumpDanceStartHeight + jumpAnimOffsetHeight, localPos.z);
                transform.localPosition = localPos;
            }
            else
            {
                jumpDanceStartHeight = transform.localPosition.y - jumpAnimOffsetHeight;
            }

            if (DancingEnabled)
            {
                currentSequence = currentDance.GetSequenceAtTime(musicTimeSource.GetElapsedBars(), out currentSequence_T);

                float path_t = currentSequence.Reverse ? 1f - currentSequence_T : currentSequence_T;

                armsIKController.SetIKPaths(currentSequence.IKPaths, path_t);
            }

            if(currentSequence is not null)
            {
                face.Expression = currentSequence.FaceExpression;
            }
        }

        void IWormholeSuckable.OnSuckInStart()
        {
            DancingEnabled = false;
            JumpingEnabled = false;
        }

        void IWormholeSuckable.OnSuckInEnd() { }

        public void SetDanceMove(DanceType danceType)
        {
            previousDance = currentDance;

            Dance newDance = null;

            switch (danceType)
            {
                case DanceType.Main:
                    newDance = danceMain;
                    break;

                case DanceType.Panic:
                    newDance = dancePanic;
                    break;
            }

            currentDance = newDance;
            DancingEnabled = true;
        }

        #region Debug
        [ContextMenu("Set dance/Main")]
        public void Editor_SetDance_Main()
        {
            SetDanceMove(DanceType.Main);
        }

        [ContextMenu("Set dance/Panic")]
        public void Editor_SetDance_Panic()
        {
            SetDanceMove(DanceType.Panic);
        }
        #endregion
    }
}
