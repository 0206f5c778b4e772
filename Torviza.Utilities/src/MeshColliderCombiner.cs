/*
 * Declares an edit-mode component's settings for combining mesh colliders, optionally taken from
 * children, with hidden earlier colliders, positions, rotations and scales, and a vertex-merge
 * threshold.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Torviza.Utilities
{
	[ExecuteInEditMode]
	public class MeshColliderCombiner : MonoBehaviour
	{
		[SerializeField]
		private List<MeshCollider> collidersToCombine;
		[SerializeField]
		private bool getCollidersInChildren;

		// DEBUG

		[Header("DEBUG")]
		[SerializeField]
		[HideInInspector]
		private List<MeshCollider> collidersToCombinePrev;
		[SerializeField]
		[HideInInspector]
		private List<Vector3> positionsPrev;
		[SerializeField]
		[HideInInspector]
		private List<Quaternion> rotsPrev;
		[SerializeField]
		[HideInInspector]
		private List<Vector3> scalesPrev;
		[SerializeField]
		private float mergeVerticesThreshold = 0.1f;

		/// <summary>
		/// Not serialized, so it starts true again whenever the component is loaded.
		/// </summary>
		private bool firstRefresh = true;
	}
}
