/*
 * Each frame, reads the current force and torque magnitudes of up to four ConfigurableJoints on
 * this GameObject into serialized fields for the inspector. It tracks the largest values seen
 * since the component was last enabled. It pauses the editor with Debug.Break when any reading
 * reaches its threshold. Slots beyond the number of joints found read zero, and joints past the
 * fourth are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Plugins.Torviza.Utilities
{
    public class JointForceDebugger : MonoBehaviour
    {
        /// <summary>
        /// Infinity as the default means no pause happens until a finite threshold is set, since a
        /// finite magnitude never reaches it.
        /// </summary>
        [SerializeField] private float pauseOnForceExceeding = Mathf.Infinity;
        [SerializeField] private float pauseOnTorqueExceeding = Mathf.Infinity;
        /// <summary>
        /// These initializers can use JointCount, declared below, because it is a compile-time
        /// constant.
        /// </summary>
        private float[] jointForces = new float[JointCount];
        private float[] jointTorques = new float[JointCount];

        private const int JointCount = 4;
        private List<ConfigurableJoint> joints = new List<ConfigurableJoint>();

        private void OnEnable()
        {
            greatestForceSoFar = 0;
            greatestTorqueSoFar = 0;
        }

        private void Update()
        {
            // Refills the reused list each frame, so joints added or removed at runtime are picked
            // up.
            GetComponents(joints);

            //update info
            {
                for (int i = 0; i < JointCount; i++)
                {
                    // Reset first so a slot whose joint is gone drops to zero instead of keeping
                    // its last reading.
                    jointForces[i] = 0;
                    jointTorques[i] = 0;

                    if (i < joints.Count)
                    {
                        jointForces[i] = joints[i].currentForce.magnitude;
                        jointTorques[i] = joints[i].currentTorque.magnitude;

                        greatestForceSoFar = Mathf.Max(greatestForceSoFar, jointForces[i]);
                        greatestTorqueSoFar = Mathf.Max(greatestTorqueSoFar, jointTorques[i]);
                    }
                }
            }

            //pause breakpoint
            {
                for (int i = 0; i < JointCount; i++)
                {
                    // Uses >=, so a reading exactly equal to the threshold also pauses.
                    if (jointForces[i] >= pauseOnForceExceeding)
                    {
                        Debug.Break();
                    }
                    if (jointTorques[i] >= pauseOnTorqueExceeding)
                    {
                        Debug.Break();
                    }
                }
            }

            //to display
            {
                // Indexes 0 to 3 are written out by hand and must stay in step with JointCount.
                jointForce0 = jointForces[0];
                jointForce1 = jointForces[1];
                jointForce2 = jointForces[2];
                jointForce3 = jointForces[3];

                jointTorque0 = jointTorques[0];
                jointTorque1 = jointTorques[1];
                jointTorque2 = jointTorques[2];
                jointTorque3 = jointTorques[3];
            }
        }

        /// <summary>
        /// These fields are serialized only for display; Update overwrites the per-joint values
        /// every frame, so edits made in the inspector do not last.
        /// </summary>
        [Header("Joint Forces")]
        [SerializeField] private float jointForce0;
        [SerializeField] private float jointForce1;
        [SerializeField] private float jointForce2;
        [SerializeField] private float jointForce3;
        /// <summary>
        /// Reset to 0 in OnEnable and raised with Mathf.Max, so it holds the peak force since the
        /// last enable.
        /// </summary>
        [SerializeField] private float greatestForceSoFar;

        [Header("Joint Torques")]
        [SerializeField] private float jointTorque0;
        [SerializeField] private float jointTorque1;
        [SerializeField] private float jointTorque2;
        [SerializeField] private float jointTorque3;
        [SerializeField] private float greatestTorqueSoFar;
    }
}
