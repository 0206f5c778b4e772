/*
 * Trigger volume that switches off any boulder entering it, and draws its box in the editor as a
 * translucent orange cube with a stronger outline.
 */
using UnityEngine;

namespace SBM.Objects.World3.Boulder
{
    public class BoulderDeactivator : MonoBehaviour
    {
        void OnDrawGizmos()
        {
            var old = Gizmos.matrix;
            var t = transform;
            // The gizmo matrix follows this object's position, rotation and scale, so the unit
            // cube drawn below matches the trigger's scaled box.
            Gizmos.matrix *= Matrix4x4.TRS(t.position, t.rotation, t.localScale);

            var color = new Color(1, 0.53333336f, 0.12941177f, 0.2f);
            Gizmos.color = color;
            Gizmos.DrawCube(Vector3.zero, Vector3.Scale(Vector3.one, new Vector3(1, 1, 1.01f)));
            color.a *= 1.5f;
            Gizmos.color = color;
            Gizmos.DrawWireCube(Vector3.zero, Vector3.Scale(Vector3.one, new Vector3(1, 1, 1.01f)));
            Gizmos.matrix = old;
        }

        void OnTriggerEnter(Collider col)
        {
            if (col.TryGetComponent<Boulder>(out var boulder))
            {
                // This hides the object holding the rigidbody, not just the collider's object, so
                // a boulder whose collider sits on a child goes away whole.
                col.attachedRigidbody.gameObject.SetActive(false);
            }
        }
    }
}
