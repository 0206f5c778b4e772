/*
 * Holds a rigidbody kinematic for kinematicDuration seconds after each world reset, or on enable
 * when resetOnEnable is set, then releases it. A reset zeroes the timer and makes the body
 * kinematic; Update adds frame time and turns kinematic off once the timer reaches the duration.
 */
using Torviza.Utilities.RigidbodyHelper;
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Shared.Utilities
{
    /// <summary>
    /// This script is responsible for setting a rigidbody to kinematic for a brief period after a WorldReset
    /// </summary>
    public class KinematicOnWorldReset : MonoBehaviour, IWorldResettable
    {
        [SerializeField] private float kinematicDuration = 0.5f;
        [SerializeField] private bool resetOnEnable = false;

        private Rigidbody rb;
        private float timeSinceReset = 0;

        private void Awake()
        {
            // Fetched in Awake so that OnEnable, which runs after it, can already use rb.
            rb = GetComponent<Rigidbody>();
        }

        private void OnEnable()
        {
            if(resetOnEnable)
            {
                ResetKinematic();
            }
        }

        private void Update()
        {
            if (timeSinceReset < kinematicDuration)
            {
                timeSinceReset += Time.deltaTime;

                // This runs only on the frame the timer first reaches the duration, so the body is
                // released once per reset.
                if(timeSinceReset >= kinematicDuration)
                {
                    rb.SetKinematic(false);
                }
            }
        }

        #region IWorldResettable Methods
        void IWorldResettable.OnWorldReset()
        {
            ResetKinematic();
        }

        private void ResetKinematic()
        {
            timeSinceReset = 0;
            rb.SetKinematic(true);
        }
        #endregion
    }
}
