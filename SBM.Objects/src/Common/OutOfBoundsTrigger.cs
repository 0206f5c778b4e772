using SBM.Shared;
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Objects.Common
{
    [ExecuteInEditMode]
    public class OutOfBoundsTrigger : MonoBehaviour
    {
        private void OnDrawGizmos()
        {
            var old = Gizmos.matrix;

			// rotation and scale the gizmo
            var tr = this.transform;
            var transformMatrix = Matrix4x4.TRS(tr.position, tr.rotation, tr.localScale);
            Gizmos.matrix *= transformMatrix;

			// draw a transparent red cube
			var cubeColor = new Color(1.0f, 0.0f, 0.0f, 0.2f);
            Gizmos.color = cubeColor;

			// Draw cube object where they enter the box not on top for visual clarity
            Gizmos.DrawCube(Vector3.zero, Vector3.Scale(Vector3.one, new Vector3(1f, 1f, 1.01f)));

			// Brighten for overline
            cubeColor.a *= 1.5f;

            Gizmos.color = cubeColor;
            Gizmos.DrawWireCube(Vector3.zero, Vector3.Scale(Vector3.one, new Vector3(1f, 1f, 1.01f)));
            Gizmos.matrix = old;
        }

        private void OnTriggerEnter(Collider col)
        {
            var components = col.attachedRigidbody.GetComponentsInChildren(typeof(IOutOfBoundsResponse));
            foreach (var component in components)
                ((IOutOfBoundsResponse)component).OutOfBoundsResponse();
        }
    }
}
