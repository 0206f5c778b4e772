using SBM.Shared;
using SBM.Shared.Cameras;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities;
using System.Collections.Generic;
using UnityEngine;
using Torviza.Utilities.LayerHelper;

namespace SBM.Objects.Common
{
    /// <summary>
    /// Camera tracking enables and disables for attached CameraTarget-s when a player enters/leaves it's volume.
    /// </summary>
    public class CameraTargetVolume : MonoBehaviour, IWorldResettable, IOutOfBoundsResponse
    {
        public enum VolumeType { Box, Sphere }

        [Header("CameraTarget to modify")]
        [SerializeField] private CameraTarget cameraTarget;

        [Header("Camera Tracking Volume")]
        [SerializeField] private VolumeType volumeType = VolumeType.Box;
        [SerializeField] private Vector3 volumeExtents; // Sphere uses X for the radius
        [SerializeField] private Vector3 volumeOffset = Vector3.zero;
        [SerializeField] private bool disableOnOutOfBounds = false;
        [SerializeField] private bool absorbOtherCameraTargets = false;
        [SerializeField] private float disableTime = 1.5f; // time to wait before camera target stops moving

        private Collider[] overlapColliders = new Collider[max_collisions];
        private const int max_collisions = 128; // this is if 128 players go into the area, at once

        private Vector3 VolumeOrigin
        {
            get
            {
                var tr = transform;
                return tr.position + tr.right * this.volumeOffset.x + tr.up * this.volumeOffset.y + tr.forward * this.volumeOffset.z;
            }
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.blue;

            switch (this.volumeType)
            {
                case VolumeType.Box:
                    var trs = Matrix4x4.TRS(this.VolumeOrigin, transform.rotation, this.volumeExtents);
                    var old = Gizmos.matrix;

                    // rotation and scale the gizmo
                    Gizmos.matrix *= trs;
                    Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
                    Gizmos.matrix = old;
                    break;

                case VolumeType.Sphere:
                    Gizmos.DrawWireSphere(this.VolumeOrigin, this.volumeExtents.x);
                    break;
            }
        }

        private void OnValidate()
        {
            // clear the excess extents for spheres
            if (this.volumeType == VolumeType.Sphere)
                this.volumeExtents = new Vector3(this.volumeExtents.x, 0, 0);
        }

        private List<CameraTarget> absorbedCameraTargets = new();

        private void FixedUpdate()
        {
            // clear previous collisions
            int size = 0;
            bool playerFound = false;

            switch (this.volumeType)
            {
                case VolumeType.Box:
                    size = Physics.OverlapBoxNonAlloc(
                        this.VolumeOrigin, halfExtents: this.volumeExtents / 2, results: this.overlapColliders,
                        orientation: transform.rotation, mask: LayerHelper.DefaultMask, queryTriggerInteraction: QueryTriggerInteraction.Ignore);
                    break;

                case VolumeType.Sphere:
                    size = Physics.OverlapSphereNonAlloc(
                        this.VolumeOrigin, radius: this.volumeExtents.x, results: this.overlapColliders,
                        layerMask: LayerHelper.DefaultMask, queryTriggerInteraction: QueryTriggerInteraction.Ignore);
                    break;
            }

            for (int i = 0; i < size; i++)
            {
                var col = this.overlapColliders[i];
                if (col.attachedRigidbody != null && col.attachedRigidbody.TryGetComponent(out Player p))
                {
                    this.cameraTarget.TrackingEnabled = true;

                    // if absorbing, disable other camera targets
                    if (this.absorbOtherCameraTargets)
                    {
                        if (!this.absorbedCameraTargets.Contains(p.CameraTarget))
                            this.absorbedCameraTargets.Add(p.CameraTarget);

                        p.CameraTarget.TrackingEnabled = false;
                        playerFound = true;
                    }
                    else
                    {
                        return; // return if just checking for player tracking
                    }
                }
            }

            if (playerFound)
                return; // players still inside while absorbing

            // if there isn't a tracking enable/disable change pending, go ahead and disable given no colliders
            //  assists the mid-way split functionality of the safety net - avoid a permenantly stuck camera
            //  in one area
            if (!this.cameraTarget.TrackingChangePending)
            {
                this.cameraTarget.SetTrackingEnabledAfterTime(enabled: false, time: this.disableTime);

                // re-enable all absorbed camera targets
                for (int i = 0; i < this.absorbedCameraTargets.Count; i++)
                {
                    this.absorbedCameraTargets[i].SetTrackingEnabledAfterTime(enabled: true, time: this.disableTime);
                }

                // clear absorbed targets, we want them to be territorial for now
                this.absorbedCameraTargets.Clear();
            }
        }

        void IWorldResettable.OnWorldReset()
        {
            this.cameraTarget.TrackingEnabled = false;
        }

        void IOutOfBoundsResponse.OutOfBoundsResponse()
        {
            if (this.disableOnOutOfBounds)
                this.cameraTarget.TrackingEnabled = false;
        }
    }
}
