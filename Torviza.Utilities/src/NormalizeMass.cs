/*
 * On Start, walks this object's hierarchy recursively; each Joint with a connected body gets
 * massScale = connected mass / own Rigidbody mass and connectedMassScale 1.
 */
using UnityEngine;

namespace Torviza.Utilities
{
	public class NormalizeMass : MonoBehaviour
	{
		private void Apply(Transform root)
		{
			var joint = root.GetComponent<Joint>();
			if (joint && joint.connectedBody)
			{
				joint.massScale = joint.connectedBody.mass / root.GetComponent<Rigidbody>().mass;
				joint.connectedMassScale = 1.0f;
			}

			for (int i = 0; i < root.childCount; ++i)
			{
				Apply(root.GetChild(i));
			}
		}

		public void Start()
		{
			Apply(transform);
		}
	}
}
