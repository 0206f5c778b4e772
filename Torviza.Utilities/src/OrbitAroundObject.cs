/*
 * Each frame, rotates this object around the target's position about the target's up axis by
 * OrbitSpeed degrees per second of scaled or unscaled time, then optionally points its right axis
 * at the target.
 */
using UnityEngine;

namespace Torviza.Utilities
{
	public class OrbitAroundObject : MonoBehaviour
	{
        public GameObject RotateAround;
		public bool UseUnscaledDeltaTime;
		public bool AlignToTangent = true;
		public float OrbitSpeed = 1.0f;
		public float Angle = 0.0f;

        private void Start()
		{
		}

		private void Update()
		{
			if (RotateAround != null)
			{
				var t = ((UseUnscaledDeltaTime) ? Time.unscaledDeltaTime : Time.deltaTime) * OrbitSpeed;
				transform.RotateAround(RotateAround.transform.position, RotateAround.transform.up, t);

				if (AlignToTangent)
				{
					transform.up = Vector3.up;
					transform.right = (RotateAround.transform.position - transform.position).normalized;
				}
			}

		}
	}
}
