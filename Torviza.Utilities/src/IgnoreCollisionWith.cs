/*
 * When enabled, sets whether this object's collider collides with one chosen collider and,
 * optionally, with every collider on that collider's object; nothing happens if this object has no
 * collider.
 */
using UnityEngine;

namespace Torviza.Utilities
{
	public class IgnoreCollisionWith : MonoBehaviour
	{
		public Collider IgnoreColWith;
		public bool IgnoreCollision = true;
		public bool IgnoreAttachedColliders = false;
		
		Collider selfCollider;
		
		void OnEnable()
		{
			selfCollider = GetComponent<Collider>();
			if (selfCollider != null) {
				// Passing false turns collision between the pair back on.
				Physics.IgnoreCollision(selfCollider, IgnoreColWith, IgnoreCollision);
				if (IgnoreAttachedColliders)
				{
					Collider[] cols = IgnoreColWith.GetComponents<Collider>();
					foreach (Collider c in cols)
					{
						Physics.IgnoreCollision(selfCollider, c, IgnoreCollision);
					}
				}
			}
		}

	}
}
