/*
 * Destroys its GameObject once Activated has been true for DestroyAfterSeconds of accumulated
 * frame time.
 */
using UnityEngine;

namespace Torviza.Utilities
{
    public class DestroyAfterTime : MonoBehaviour
    {
        public bool Activated;
        public float DestroyAfterSeconds = 1f;
        private float elapsed;

        private void Start()
        {
        }

        private void Update()
        {
            if (Activated)
            {
                // Time accumulates only while Activated, so clearing the flag pauses the countdown
                // without resetting it.
                elapsed += Time.deltaTime;
                if (elapsed >= DestroyAfterSeconds)
                {
                    Destroy(this.gameObject);
                }
            }
        }
    }
}
