/*
 * Sways a palm tree by pushing the last trunk rigid body along world +X with a sine wave of game
 * time. On world reset every trunk body is put back through the RestPoseRecorder and every child
 * leaf is reset.
 */
using Torviza.Networking.Physics.Objects;
using Torviza.Utilities;
using SBM.Shared;
using SBM.Shared.Interfaces;
using System.Linq;
using UnityEngine;

namespace SBM.Objects.World4.PalmTree
{


    /// <summary>
    /// Controls the palm tree's behaviour.
    /// Applies a sinusoidal wind force to the top of the trunk, and restores the trunk and leaves on world reset.
    /// </summary>
    public class PalmTree : MonoBehaviour, IWorldResettable
    {
        /// <summary>
        /// Last() throws on an empty trunkRigidbodies array, so the array must hold at least one
        /// body, with the top segment last.
        /// </summary>
        public Rigidbody TrunkTopRigidbody => trunkRigidbodies.Last();

        [Header("Trunk")]
        [SerializeField] Rigidbody[] trunkRigidbodies;
        PalmTreeLeaf[] leaves;

        RestPoseRecorder restPoseRecorder;

        [Header("Wind")]
        [SerializeField] bool ApplyWindForce = true;
        [SerializeField] float WindForceMax = 10;
        [SerializeField] float WindPeriod = 5;

        [HideInInspector]
        public NObject[] nObjects;

        private void Awake()
        {
            restPoseRecorder = GetComponent<RestPoseRecorder>();
            leaves = GetComponentsInChildren<PalmTreeLeaf>();
            nObjects = GetComponentsInChildren<NObject>();
        }

        private void FixedUpdate()
        {
            if (ApplyWindForce)
            {
                // GameManager's world time is used when a GameManager exists, otherwise the time
                // since the level loaded.
                float gameTime = GameManager.Exists ? GameManager.Instance.WorldTime : Time.timeSinceLevelLoad;
                // One full swing lasts WindPeriod seconds; with 10 and 5, t = 1.25 gives +10, t =
                // 2.5 gives 0 and t = 3.75 gives -10.
                float timeBasedWindForce = WindForceMax * Mathf.Sin(2f * Mathf.PI * gameTime / WindPeriod);

                TrunkTopRigidbody.AddForce(Vector3.right * timeBasedWindForce);
            }
        }

        void IWorldResettable.OnWorldReset()
        {
            foreach (Rigidbody rb in trunkRigidbodies)
            {
                restPoseRecorder.Restore(rb);
            }

            foreach (PalmTreeLeaf leaf in leaves)
            {
                leaf.ResetLeaf();
            }
        }
    }
}
