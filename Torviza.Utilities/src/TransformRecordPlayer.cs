using System.Collections.Generic;
using UnityEngine;

namespace Torviza.Utilities
{
    /// <summary>
    /// Holds recorded frames (world position, world rotation, local scale) and puts this transform
    /// in the pose of a given frame.
    /// </summary>
    public class TransformRecordPlayer : MonoBehaviour
    {
        public List<Vector3> TimeVsPosition = new List<Vector3>();
        public List<Quaternion> TimeVsRotation = new List<Quaternion>();
        public List<Vector3> TimeVsScale = new List<Vector3>();

        /// <summary>
        /// Frames past the end hold the last pose; with no frames nothing changes.
        /// </summary>
        public void ApplyFrameNumber(int frame)
        {
            if (TimeVsPosition.Count == 0)
            {
                return;
            }
            frame = Mathf.Clamp(frame, 0, TimeVsPosition.Count - 1);
            transform.position = TimeVsPosition[frame];
            transform.rotation = TimeVsRotation[frame];
            transform.localScale = TimeVsScale[frame];
        }
    }
}
