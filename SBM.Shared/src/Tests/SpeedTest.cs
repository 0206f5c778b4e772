/*
 * Tracks the highest linear and angular speed this object's Rigidbody reaches, checked every
 * physics step, and can also keep a record across all instances that logs each time it is beaten.
 */
using UnityEngine;

namespace SBM.Shared.Tests
{
    [RequireComponent(typeof(Rigidbody))]
    public class SpeedTest : MonoBehaviour
    {
        [SerializeField] private float maxSpeed;
        [SerializeField] private float maxAngularSpeed;
        [SerializeField] private bool compareAgainstGlobal;
        [SerializeField] private bool reset;

        private Rigidbody rb;

        /// <summary>
        /// Static, so one record is shared by every SpeedTest and is only lowered by
        /// ResetGlobalSpeedRecords.
        /// </summary>
        private static float maxSpeedGlobal;
        private static float maxAngularSpeedGlobal;

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            // Running peaks only grow: for example, a speed of 3 against a stored 5 keeps 5.
            maxSpeed = Mathf.Max(rb.velocity.magnitude, maxSpeed);
            maxAngularSpeed = Mathf.Max(rb.angularVelocity.magnitude, maxAngularSpeed);

            if (compareAgainstGlobal)
            {
                if (maxSpeed > maxSpeedGlobal)
                {
                    maxSpeedGlobal = maxSpeed;
                    Debug.Log($"SpeedTest: New MAX SPEED! - {name} - {maxSpeed}", gameObject);
                }

                if (maxAngularSpeed > maxAngularSpeedGlobal)
                {
                    maxAngularSpeedGlobal = maxAngularSpeed;
                    Debug.Log($"SpeedTest: New MAX ANGULAR SPEED! - {name} - {maxAngularSpeed}", gameObject);
                }
            }

            // An inspector toggle read once on the next physics step. It clears only this
            // instance's peaks and leaves the global records as they are.
            if (reset)
            {
                reset = false;
                maxSpeed = 0;
                maxAngularSpeed = 0;
            }
        }

        [ContextMenu("Reset global speed records")]
        public void ResetGlobalSpeedRecords()
        {
            maxSpeedGlobal = 0;
            maxAngularSpeedGlobal = 0;
        }
    }
}
