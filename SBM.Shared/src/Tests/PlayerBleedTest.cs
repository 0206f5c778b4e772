/*
 * On each physics step, casts a small sphere with zero travel at this object's position. For each
 * body part hit, it makes that part's body bleed here with the set count and speed, and draws a
 * red debug line along the hit normal.
 */
using UnityEngine;
using Torviza.Utilities.LayerHelper;

namespace SBM.Shared.Tests
{
    public class PlayerBleedTest : MonoBehaviour
    {
        [SerializeField]
        private float speed;
        [SerializeField]
        private int count;

        /// <summary>
        /// Reused buffer, so hits beyond 128 in one step are dropped.
        /// </summary>
        private RaycastHit[] hits = new RaycastHit[128];

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(transform.position, 0.1f);
        }

        private void FixedUpdate()
        {
            var hitCount = Physics.SphereCastNonAlloc(
                transform.position, 0.025f, Vector3.forward,
                hits, 0f, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);
            
            for (int i = 0; i < hitCount; i++)
            {
                var hit = hits[i];
                if (hit.collider.TryGetComponent<BodyPart>(out var part))
                {
                    var pos = transform.position;
                    Debug.DrawLine(pos, pos + hit.normal * speed * 0.1f, Color.red);
                    part.Body.Bleed(pos, transform.up, count, speed);
                }
            }
        }
    }
}
