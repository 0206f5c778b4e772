using System.Collections.Generic;
using UnityEngine;

namespace Torviza.Networking.Physics.Utilities
{
	internal static class RigidbodyExtensions
	{
		/* Collects the colliders in this rigidbody's hierarchy which belong to this rigidbody. */
		public static void GetChildColliders(this Rigidbody rb, List<Collider> outputList)
		{
			outputList.Clear();
			// The true argument includes inactive children; they are filtered below like the rest.
			rb.GetComponentsInChildren(true, outputList);

			//Remove any child colliders which dont belong to this object.
			for(int i = outputList.Count - 1; i >= 0; --i)
			{
				// Colliders under a nested rigidbody resolve to that body and are dropped.
				if(outputList[i].GetParentRigidbody() == rb)
				{
					continue;
				}

				outputList.RemoveAt(i);
			}
		}

		public static Rigidbody GetParentRigidbody(this Collider c)
		{
			if(c.gameObject.activeInHierarchy)
			{
				// Only used for active objects; inactive ones fall back to the nearest Rigidbody
				// found in the parents.
				return c.attachedRigidbody;
			}
			else
			{
				//The parent rigidbody is looked up including inactive objects,
				//since any object regardless of activity state is needed for the network system to be robust.
				return c.GetComponentInParent(typeof(Rigidbody), true) as Rigidbody;
			}
		}
	}
}
