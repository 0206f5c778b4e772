/*
 * Moves four IK handle transforms, for two hands and two elbows, along start-to-end paths supplied
 * from outside. A caller such as DanceController passes an IKPaths set and a path position to
 * SetIKPaths. Each Update samples every handle's path at that position into targetPositions, then
 * pulls the handle there with SmoothDamp. The lists and dictionaries built in Awake are shared by
 * Update and the play-mode gizmos.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SBM.Objects.Menu.Ragdoll
{
    /// <summary>
    /// Moves the arms of a character such that they follow IK target paths.
    /// </summary>
    public class ArmsIKController : MonoBehaviour
    {
        [Header("Arms")]
        [SerializeField]
        private Transform hand_L;

        [SerializeField]
        private Transform hand_R;

        [SerializeField]
        private Transform elbow_L;

        [SerializeField]
        private Transform elbow_R;

        [SerializeField]
        private Transform shoulder_L;

        [SerializeField]
        private Transform shoulder_R;

        [Header("IK Handles")]
        [SerializeField]
        private Transform IKH_Hand_L;

        [SerializeField]
        private Transform IKH_Hand_R;

        [SerializeField]
        private Transform IKH_Elbow_L;

        [SerializeField]
        private Transform IKH_Elbow_R;

        [Header("Smooth damp handles to targets")]
        [SerializeField]
        private float smoothDampMaxSpeed;

        // Debug options in Play mode
        [Header("Debug")]
        [SerializeField]
        private bool drawIKHandles;

        [SerializeField]
        private bool drawIKTargets;

        [SerializeField]
        private bool drawCurrentIKPath;
        
        // Runtime
        [Header("Runtime")]
        [SerializeField]
        private IKPaths currentPaths;

        [SerializeField]
        private float currentPaths_T;

        private List<Transform> limbs;
        private List<Transform> ikHandles;
        /// <summary>
        /// Maps each handle to the key that IKPaths.GetPath uses to pick its path.
        /// </summary>
        private Dictionary<Transform, IKPaths.LimbType> limbTypes;

        /// <summary>
        /// Each handle starts with a target of Vector3.zero. Until paths are set, handles are
        /// pulled toward the world origin. When currentPaths becomes null, they keep heading to
        /// their last sampled target.
        /// </summary>
        private Dictionary<Transform, Vector3> targetPositions;
        private Dictionary<Transform, float> distanceToTarget;

        void OnDrawGizmos()
        {
            // The collections used below are created in Awake, so the gizmos are only drawn in
            // play mode.
            if (!Application.isPlaying)
            {
                return;
            }

            if (drawIKHandles)
            {
                // Draw Arms
                Gizmos.color = Color.blue;

                foreach (Transform limb in limbs)
                {
                    Gizmos.DrawSphere(limb.position, 0.01f);
                }

                Gizmos.DrawLine(shoulder_L.position, elbow_L.position);
                Gizmos.DrawLine(shoulder_R.position, elbow_R.position);
                Gizmos.DrawLine(elbow_L.position, hand_L.position);
                Gizmos.DrawLine(elbow_R.position, hand_R.position);

                // Draw IK Handles
                Gizmos.color = Color.cyan;

                foreach (Transform handle in ikHandles)
                {
                    Gizmos.DrawSphere(handle.position, 0.005f);
                }

                Gizmos.DrawLine(hand_L.position, IKH_Hand_L.position);
                Gizmos.DrawLine(hand_R.position, IKH_Hand_R.position);
                Gizmos.DrawLine(elbow_L.position, IKH_Elbow_L.position);
                Gizmos.DrawLine(elbow_R.position, IKH_Elbow_R.position);
            }

            if (drawIKTargets)
            {
                // Draw IK Targets
                Gizmos.color = Color.red;
                Gizmos.DrawSphere(targetPositions[IKH_Hand_L], 0.007f);
                Gizmos.DrawSphere(targetPositions[IKH_Hand_R], 0.007f);
                Gizmos.DrawSphere(targetPositions[IKH_Elbow_L], 0.007f);
                Gizmos.DrawSphere(targetPositions[IKH_Elbow_R], 0.007f);
            }

            if (drawCurrentIKPath)
            {
                if (currentPaths != null)
                {
                    Gizmos.color = Color.green;
                    Gizmos.DrawLine(currentPaths.HandL.Start, currentPaths.HandL.End);
                    Gizmos.DrawLine(currentPaths.HandR.Start, currentPaths.HandR.End);
                    Gizmos.DrawLine(currentPaths.ElbowL.Start, currentPaths.ElbowL.End);
                    Gizmos.DrawLine(currentPaths.ElbowR.Start, currentPaths.ElbowR.End);
                }
            }
        }

        void Awake()
        {
            /*Define limbs*/
            limbs = new List<Transform>()
            {
                hand_L, hand_R,
                elbow_L, elbow_R,
                shoulder_L, shoulder_R
            };

            limbTypes = new Dictionary<Transform, IKPaths.LimbType>()
            {
                { IKH_Hand_L, IKPaths.LimbType.Hand_L },
                { IKH_Hand_R, IKPaths.LimbType.Hand_R },
                { IKH_Elbow_L, IKPaths.LimbType.Elbow_L },
                { IKH_Elbow_R, IKPaths.LimbType.Elbow_R },
            };

            ikHandles = new List<Transform>()
            {
                IKH_Hand_L, IKH_Hand_R,
                IKH_Elbow_L, IKH_Elbow_R
            };

            targetPositions = new Dictionary<Transform, Vector3>();
            distanceToTarget = new Dictionary<Transform, float>();

            // Both dictionaries are seeded with every handle, so the indexer reads in Update and
            // OnDrawGizmos never miss a key.
            for (int i = 0; i < ikHandles.Count; i++)
            {
                Transform handle = ikHandles[i];
                targetPositions.Add(handle, Vector3.zero);
                distanceToTarget.Add(handle, 0);
            }
        }

        void Update()
        {
            bool hasPaths = currentPaths != null;

            foreach (Transform ikhandle in ikHandles)
            {               
                if (hasPaths)
                {
                    IKPaths.IKPath path = currentPaths.GetPath(limbTypes[ikhandle]);
                    // currentPaths_T is passed through unclamped.
                    targetPositions[ikhandle] = path.Hermite(currentPaths_T);
                }

                // The velocity is a fresh zero each frame, so no momentum carries between frames.
                // The very small smooth time makes the pull strong, and smoothDampMaxSpeed caps
                // how far a handle can move.
                Vector3 vel = Vector3.zero;
                ikhandle.position = Vector3.SmoothDamp(ikhandle.position, targetPositions[ikhandle],
                    ref vel, 0.000001f, smoothDampMaxSpeed);
            }
        }

        /// <summary>
        /// Only stores the values; handles react on the next Update. Passing null freezes the
        /// targets where they are.
        /// </summary>
        public void SetIKPaths(IKPaths paths, float paths_t)
        {
            currentPaths = paths;
            currentPaths_T = paths_t;
        }
    }
}
