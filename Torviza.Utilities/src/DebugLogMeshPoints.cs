/*
 * Dumps the attached MeshFilter's vertices once per request, in the editor too. Ticking logNow
 * makes the next Update convert each vertex to world space. If relativeTo is set, it then converts
 * it into relativeTo's local space. It writes every vertex, indexed, in one Debug.Log message.
 */
using UnityEngine;

namespace Torviza.Utilities
{
    [ExecuteInEditMode]
    public class DebugLogMeshPoints : MonoBehaviour
    {
        [SerializeField]
        private bool logNow;

        [Header("Optional parameters")]
        [SerializeField]
        private Transform relativeTo;

        private void Update()
        {
            if (logNow)
            {
                // Cleared before the work so each tick of the box gives a single dump instead of
                // one every frame.
                logNow = false;
                Mesh mesh = GetComponent<MeshFilter>().sharedMesh;

                string logString = "---Debug Log Mesh Points---\n";
                for (int i = 0; i < mesh.vertexCount; i++)
                {
                    Vector3 vert = transform.TransformPoint(mesh.vertices[i]);
                    if (relativeTo != null)
                    {
                        vert = relativeTo.InverseTransformPoint(vert);
                    }
                    logString += "\n   " + i + ": " + vert.x + ", " + vert.y + ", " + vert.z;
                }
                logString += "\n---------------";
                Debug.Log(logString);
            }
        }
    }
}
