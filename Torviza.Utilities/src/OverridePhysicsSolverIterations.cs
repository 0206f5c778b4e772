/*
 * Pushes both solver iteration counts onto the attached Rigidbody at Start and whenever inspector
 * values change, caching the Rigidbody after its first lookup so repeated validation avoids
 * GetComponent.
 */
using UnityEngine;

namespace Torviza.Utilities
{
	[RequireComponent(typeof(Rigidbody))]
	public class OverridePhysicsSolverIterations : MonoBehaviour
	{
		public int SolverIterations = 6;
		public int SolverVelocityIterations = 5;

		private Rigidbody rb;

		void OnValidate()
		{
			SetIterations();
		}

		private void Start()
		{
			SetIterations();
		}

		private void SetIterations()
		{
			if (rb == null)
			{
				rb = GetComponent<Rigidbody>();
			}

			if (rb != null)
			{
				rb.solverIterations = SolverIterations;
				rb.solverVelocityIterations = SolverVelocityIterations;
			}
		}
	}
}
