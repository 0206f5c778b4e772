/*
 * Copies MaxAngularVelocity onto the Rigidbody at Start and on every inspector change, so edits
 * apply immediately; the Rigidbody is looked up once and cached.
 */
using UnityEngine;

namespace Torviza.Utilities
{
	[RequireComponent(typeof(Rigidbody))]
	public class OverrideMaxAngularVelocity : MonoBehaviour
	{
		public float MaxAngularVelocity = 7.0f;

		private Rigidbody rb;

		void OnValidate()
		{
			SetMaxAngularVelocity();
		}

		private void Start()
		{
			SetMaxAngularVelocity();
		}

		private void SetMaxAngularVelocity()
		{
			if (rb == null)
            {
				rb = GetComponent<Rigidbody>();
			}

			if(rb != null)
            {
				rb.maxAngularVelocity = MaxAngularVelocity;
			}
		}
	}
}
