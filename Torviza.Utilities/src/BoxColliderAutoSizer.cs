/*
 * Fits the sibling BoxCollider to a followed mesh's local bounds, scaling the size per axis by
 * sizeFactor and adding sizeExtra. It can also move this object to the mesh's position and
 * rotation. It runs on each editor frame outside play mode and from the "Resize now" context menu.
 */
using UnityEngine;

namespace Torviza.Utilities
{
    [RequireComponent(typeof(BoxCollider))]
    [ExecuteInEditMode]
    public class BoxColliderAutoSizer : MonoBehaviour
    {
        [SerializeField] private MeshFilter meshToFollow;
        [SerializeField] private Vector3 sizeFactor = Vector3.one;
        [SerializeField] private Vector3 sizeExtra;
        [SerializeField] private bool followTransform = true;

        [SerializeField, HideInInspector] private BoxCollider boxCollider;

        private void Update()
        {
            if (Application.isEditor && !Application.isPlaying)
            {
                ResizeBoxCollider();
            }
        }

        [ContextMenu("Resize now")]
        private void ResizeBoxCollider()
        {
            // TryGetComponent also refreshes the cached collider field, and with no mesh or no
            // collider the method leaves everything unchanged.
            if (meshToFollow == null || !TryGetComponent(out boxCollider))
            {
                return;
            }

            var bounds = meshToFollow.sharedMesh == null ? meshToFollow.mesh.bounds : meshToFollow.sharedMesh.bounds;

            // Example: bounds size (2,2,2), sizeFactor (1,0.5,1) and sizeExtra (0.1,0,0) give
            // collider size (2.1,1,2).
            boxCollider.size = Vector3.Scale(bounds.size, sizeFactor) + sizeExtra;
            boxCollider.center = bounds.center;

            if (followTransform)
            {
                // boxCollider.transform is this GameObject's transform, so this moves the whole
                // object, not only the collider.
                boxCollider.transform.position = meshToFollow.transform.position;
                boxCollider.transform.rotation = meshToFollow.transform.rotation;
            }
        }
    }
}
