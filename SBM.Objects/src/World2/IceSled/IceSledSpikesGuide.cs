/*
 * A box collider that stays solid only against the ice sled. Anything else that touches it has
 * collisions with it switched off from then on. The box is drawn as a cyan wireframe in the scene
 * view.
 */
using SBM.Objects.World2.IceSled;
using UnityEngine;

namespace SBM.Objects.World2.IceSled
{
    public class IceSledSpikesGuide : MonoBehaviour
    {
        private BoxCollider col;

        void OnValidate()
        {
            // The collider is fetched here too, so the gizmo can draw in edit mode, where Awake
            // has not run.
            col = GetComponent<BoxCollider>();
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireCube(col.bounds.center, col.bounds.size);
            Gizmos.DrawWireSphere(transform.position, 0.1f);
        }

        void Awake()
        {
            col = GetComponent<BoxCollider>();
        }

        void OnCollisionEnter(Collision collision)
        {
            // The first contact has already happened; the ignore only applies to later contacts
            // with that collider.
            if(collision.collider.GetComponent<IceSled>() == null)
            {
                // Ignore collisions with anything that is not the ice sled
                Physics.IgnoreCollision(col, collision.collider);
            }
        }
    }
}
