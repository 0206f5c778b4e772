/*
 * On world reset, restores every pose recorded by the attached RestPoseRecorder, returning the
 * obstacle to its recorded starting pose.
 */
using UnityEngine;
using Torviza.Utilities;
using Torviza.Networking.Physics;
using SBM.Shared;
using SBM.Shared.Interfaces;

namespace SBM.Objects.World5
{
    public class FloppyObstacle : MonoBehaviour, IWorldResettable
    {
        private RestPoseRecorder restPoseRecorder;
        
        private void Awake()
        {
            restPoseRecorder = GetComponent<RestPoseRecorder>();
        }
        
        void IWorldResettable.OnWorldReset()
        {
            restPoseRecorder.RestoreAll();
        }
    }
}
