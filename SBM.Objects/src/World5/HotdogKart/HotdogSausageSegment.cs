/*
 * When a kart body touches this segment, asks the kart to stop its bun sides colliding with the
 * segment's collider; nothing here turns that back on.
 */
using UnityEngine;

namespace SBM.Objects.World5.HotdogKart
{
    public class HotdogSausageSegment : MonoBehaviour
    {
        private Collider col;

        private void Awake()
        {
            col = GetComponent<Collider>();
        }

        private void OnCollisionEnter(Collision collision)
        {
            // The kart must sit on the same GameObject as the rigidbody that hit.
            if (collision.rigidbody != null && collision.rigidbody.TryGetComponent<HotdogKart>(out HotdogKart kart))
            {
                kart.IgnoreBunSideCollisionWith(col, true);
            }
        }
    }
}
