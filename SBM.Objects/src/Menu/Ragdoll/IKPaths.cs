/*
 * Holds one start and end transform pair for each hand and elbow, fetched by LimbType and sampled
 * with Hermite easing. Endpoints are read live from the transforms on each call, so moving those
 * transforms reshapes the path.
 */
using Torviza.Utilities;
using UnityEngine;

namespace SBM.Objects.Menu.Ragdoll
{
    /// <summary>
    /// A collection of paths for the limbs of a character.
    /// Each path will have a start and end point in space, that can be Hermite'd between.
    /// </summary>
    public class IKPaths : MonoBehaviour
    {
        [SerializeField]
        private IKPath hand_L;

        [SerializeField]
        private IKPath hand_R;

        [SerializeField]
        private IKPath elbow_L;

        [SerializeField]
        private IKPath elbow_R;

        public IKPath HandL => hand_L;
        public IKPath HandR => hand_R;
        public IKPath ElbowL => elbow_L;
        public IKPath ElbowR => elbow_R;

        /// <summary>
        /// Returns null for any value outside the four named limbs.
        /// </summary>
        public IKPath GetPath(LimbType limbType)
        {
            IKPath path = null;

            switch (limbType)
            {
                case LimbType.Hand_L:
                    path = HandL;
                    break;
                case LimbType.Hand_R:
                    path = HandR;
                    break;
                case LimbType.Elbow_L:
                    path = ElbowL;
                    break;
                case LimbType.Elbow_R:
                    path = ElbowR;
                    break;
            }

            return path;
        }

        [System.Serializable]
        public class IKPath
        {
            [SerializeField]
            private Transform start;

            [SerializeField]
            private Transform end;

            public Vector3 Start => start.position;
            public Vector3 End => end.position;

            /// <summary>
            /// t is passed straight through with no clamping.
            /// </summary>
            public Vector3 Hermite(float t)
            {
                return Mathfx.Hermite(Start, End, t);
            }
        }

        public enum LimbType
        {
            Hand_L = 0,
            Hand_R = 1,
            Elbow_L = 2,
            Elbow_R = 3,
        }
        
    }
}
