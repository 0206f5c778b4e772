/*
 * Makes the bush colliders ignore each other and the trunk at start. In the editor, it pins the
 * object's local Z to 0.5 while LockZPosition is set.
 */
using SBM.Objects.World1;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SBM.Objects.World1
{
    /// <summary>
    /// Apply collision ignores between the tree trunk object and bushes.
    /// </summary>
    [ExecuteInEditMode]
    public class Tree : MonoBehaviour
    {
        public Collider TreeTrunk;
        public List<Collider> TreeBushes;
        public bool LockZPosition = true;

        void Start()
        {
            foreach (var bush in TreeBushes)
            {
                // Every pair is visited twice, as (a, b) and then (b, a). IgnoreCollision works
                // both ways, so the second call only repeats the first.
                foreach (var otherBush in TreeBushes.Where(b => b != bush))
                {
                    Physics.IgnoreCollision(bush, otherBush);
                }

                Physics.IgnoreCollision(bush, TreeTrunk);
            }            
        }

        void OnValidate()
        {
            if (LockZPosition)
            {
                // OnValidate runs on inspector edits, so the Z value snaps back to 0.5 whenever
                // any field changes.
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0.5f);
            }
        }
    }
}
