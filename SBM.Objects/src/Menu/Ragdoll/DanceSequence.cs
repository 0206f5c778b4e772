/*
 * Serializable data for one dance step: the arm IK paths to follow, its length in music bars,
 * whether to run the paths backwards, and the face expression to show.
 */
using System;
using UnityEngine;

namespace SBM.Objects.Menu.Ragdoll
{
    /// <summary>
    /// A single sequence of a dance.
    /// </summary>
    [Serializable]
    public class DanceSequence
    {
        [SerializeField]
        private IKPaths armsIKPaths;

        [SerializeField]
        private float durationMusicBars;

        [SerializeField]
        private bool reverse;

        [SerializeField]
        private Shared.SuperBunnyManExpression faceExpression;

        public IKPaths IKPaths => armsIKPaths;

        /// <summary>
        /// The setter only writes while running in the editor; in a build, assignments are silently
        /// ignored.
        /// </summary>
        public float DurationMusicBars { get => durationMusicBars; set { if (Application.isEditor) { durationMusicBars = value; } } }

        public bool Reverse => reverse;

        public Shared.SuperBunnyManExpression FaceExpression => faceExpression;
    }
}
