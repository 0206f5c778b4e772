using System;
using System.Collections.Generic;
using UnityEngine;

namespace Torviza.Utilities
{
    /// <summary>
    /// While RecordingEnabled, records this transform once per physics step: world position,
    /// world rotation and local scale, 40 bytes a frame (ten floats), as TransformRecordPlayer
    /// replays them.
    /// </summary>
    public class TransformRecorder : MonoBehaviour
    {
        public const int BytesPerFrame = 40;

        public bool RecordingEnabled;
        public int framesRecorded;

        private readonly List<byte> recordData = new List<byte>();

        private void FixedUpdate()
        {
            if (!RecordingEnabled)
            {
                return;
            }

            Vector3 pos = transform.position;
            Quaternion rot = transform.rotation;
            Vector3 sca = transform.localScale;
            foreach (float f in new[] { pos.x, pos.y, pos.z, rot.x, rot.y, rot.z, rot.w, sca.x, sca.y, sca.z })
            {
                recordData.AddRange(BitConverter.GetBytes(f));
            }
            framesRecorded++;
        }

        public void DeleteRecording()
        {
            recordData.Clear();
            framesRecorded = 0;
        }

        public byte[] GetRecordData()
        {
            return recordData.ToArray();
        }
    }
}
