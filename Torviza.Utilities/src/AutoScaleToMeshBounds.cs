/*
 * Scales this transform to the followed mesh's bounds size, multiplied per axis by scaleFactor, on
 * each editor frame outside play mode; at runtime nothing happens.
 */
using UnityEngine;

namespace Torviza.Utilities
{
    [ExecuteInEditMode]
    public class AutoScaleToMeshBounds : MonoBehaviour
    {
        [SerializeField] private MeshFilter meshToFollow;
        [SerializeField] private Vector3 scaleFactor = Vector3.one;

        private void Update()
        {
            if (Application.isEditor && !Application.isPlaying)
            {
                Rescale();
            }
        }

        private void Rescale()
        {
            if (meshToFollow == null) return;
            // Prefers sharedMesh and uses mesh only when sharedMesh is null. Example: bounds size
            // (2,1,4) with scaleFactor (1,1,0.5) gives scale (2,1,2).
            var bounds = meshToFollow.sharedMesh == null ? meshToFollow.mesh.bounds : meshToFollow.sharedMesh.bounds;
            transform.localScale = Vector3.Scale(bounds.size, scaleFactor);
        }
    }
}
