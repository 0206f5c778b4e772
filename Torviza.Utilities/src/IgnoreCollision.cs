/*
 * Keeps physics collisions disabled between this object's colliders and every collider in
 * ignoredColliders, and can add colliders to that list when they first touch. FixedUpdate
 * reapplies the ignore flag for the current list. It then restores collision for anything removed
 * since the previous step, using ignoredColliders_prev as the snapshot. OnCollisionEnter only
 * appends to the list, so its additions reach the other self colliders on the next physics step.
 */
using System.Linq;
using UnityEngine;

namespace Torviza.Utilities
{
    public class IgnoreCollision : MonoBehaviour
    {
        [Header("Ignored Colliders")]
        [SerializeField]
        private System.Collections.Generic.List<Collider>
            ignoredColliders;

        /// <summary>
        /// Copy of ignoredColliders taken at the end of the last FixedUpdate, used to find entries
        /// removed since then.
        /// </summary>
        private System.Collections.Generic.List<Collider> ignoredColliders_prev;

        [Header("Own colliders")]
        [SerializeField]
        private bool includeChildColliders;

        [SerializeField]
        private Collider[] selfColliders;

        [Header("Ignore on collision")]
        [SerializeField]
        private bool ignoreOnCollisionEnter;

        [SerializeField]
        private bool staticCollidersOnly;

        [SerializeField]
        private bool
            onlyIfCollisionInvolvesAnyOfTheseColliders;

        [SerializeField]
        private Collider[] theseColliders;

        #region Unity Lifecycle

        private void Awake()
        {
            if (this.ignoredColliders == null)
            {
                this.ignoredColliders = new System.Collections.Generic.List<Collider>();
            }
            if (this.ignoredColliders_prev == null)
            {
                this.ignoredColliders_prev =
                    new System.Collections.Generic.List<Collider>();
            }
            // Replaces whatever was assigned in the inspector. The child search uses the default
            // GetComponentsInChildren, so colliders on inactive children are left out.
            this.selfColliders = includeChildColliders
                ? this.GetComponentsInChildren<Collider>()
                : this.GetComponents<Collider>();
        }

        private void FixedUpdate()
        {
            foreach (var col in this.ignoredColliders)
            {
                if (col == null)
                {
                    continue;
                }
                foreach (var selfCol in this.selfColliders)
                {
                    Physics.IgnoreCollision(col, selfCol, true);
                }
            }

            // A collider still present in the current list is skipped so its ignore flag stays
            // set; only colliders dropped entirely get collision back.
            foreach (var col in this.ignoredColliders_prev)
            {
                if (this.ignoredColliders.Contains(col))
                {
                    continue;
                }
                if (col == null)
                {
                    continue;
                }
                foreach (var selfCol in this.selfColliders)
                {
                    Physics.IgnoreCollision(col, selfCol, false);
                }
            }

            this.ignoredColliders_prev.Clear();
            this.ignoredColliders_prev.AddRange(this.ignoredColliders);
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (!this.ignoreOnCollisionEnter)
            {
                return;
            }

            foreach (var contact in collision.contacts)
            {
                if (this.staticCollidersOnly &&
                    !contact.otherCollider.gameObject.isStatic)
                {
                    continue;
                }
                // With this filter on, only contacts made by one of theseColliders are ignored and
                // recorded; every other contact is skipped.
                if (this.onlyIfCollisionInvolvesAnyOfTheseColliders)
                {
                    if (this.theseColliders.Contains(contact.thisCollider))
                    {
                        Physics.IgnoreCollision(
                            contact.thisCollider,
                            contact.otherCollider,
                            true);
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    Physics.IgnoreCollision(
                        contact.thisCollider,
                        contact.otherCollider,
                        true);
                }
                // Each contact appends its collider, so one collision can add the same collider
                // several times. Removing one copy leaves it ignored until every copy is gone, and
                // FixedUpdate then ignores it against all self colliders, not only the one that
                // touched.
                this.ignoredColliders.Add(contact.otherCollider);
            }
        }

        #endregion Unity Lifecycle
    }
}
