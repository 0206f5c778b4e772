using UnityEngine;

namespace Torviza.Utilities
{
	public class MeshDebugger : MonoBehaviour
	{
		[Header("Mesh")]
		[SerializeField]
		private MeshFilter meshFilter;

		[Header("Normals")]
		[SerializeField]
		private bool DebugDrawNormals;
		[SerializeField]
		private float DebugNormalsLength = 0.1f;
		[SerializeField]
		private Color DebugNormalsColor = Color.blue;

		/// <summary>
		/// Draws only while DebugDrawNormals is set. Each line starts at a vertex's world position
		/// and runs along its normal, DebugNormalsLength long.
		/// </summary>
		private void OnDrawGizmos()
		{
			if (meshFilter.sharedMesh != null && DebugDrawNormals)
			{
				Gizmos.color = DebugNormalsColor;
				for (int vertexIdx = 0; vertexIdx < meshFilter.sharedMesh.vertexCount; vertexIdx++)
				{
					var worldPoint = meshFilter.transform.TransformPoint(meshFilter.sharedMesh.vertices[vertexIdx]);
					// Expects one normal per vertex index.
					Gizmos.DrawLine(worldPoint, worldPoint + meshFilter.transform.TransformDirection(meshFilter.sharedMesh.normals[vertexIdx]) * DebugNormalsLength);
				}
			}
		}

		// Start is called once before the first execution of Update after the MonoBehaviour is created
		private void Start()
		{

		}

		// Update is called once per frame
		private void Update()
		{

		}
	}
}
