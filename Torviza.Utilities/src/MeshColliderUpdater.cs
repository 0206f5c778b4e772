using UnityEngine;

namespace Torviza.Utilities
{
	[RequireComponent(typeof(MeshCollider))]
	[RequireComponent(typeof(MeshFilter))]
	public class MeshColliderUpdater : MonoBehaviour
	{
		/// <summary>
		/// This is called each time the selected object is drawn in the Editor.
		/// </summary>
		void OnDrawGizmosSelected()
		{
			MeshCollider meshCollider = GetComponent<MeshCollider>();
			MeshFilter meshFilter = GetComponent<MeshFilter>();

			if (meshFilter.sharedMesh == null)
			{
				return;
			}

			if(meshCollider.sharedMesh == null)
			{
				meshCollider.sharedMesh = meshFilter.sharedMesh;
			}

			// Meshes are compared by name only, so a different mesh with the same name is left in
			// place.
			if (meshCollider.sharedMesh.name != meshFilter.sharedMesh.name)
			{
				meshCollider.sharedMesh = meshFilter.sharedMesh;
			}
		}
	}
}
