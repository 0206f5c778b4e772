// Stand-in for the Debug Extension asset: draws its shapes as debug lines.
using UnityEngine;

public static partial class DebugExtension
{
    public static void DebugCapsule(Vector3 start, Vector3 end, float radius = 1f)
    {
        Vector3 axis = (end - start).normalized;
        Vector3 side = Vector3.Cross(axis, Mathf.Abs(axis.y) < 0.99f ? Vector3.up : Vector3.right).normalized * radius;
        Debug.DrawLine(start + side, end + side);
        Debug.DrawLine(start - side, end - side);
        Debug.DrawLine(start - axis * radius, end + axis * radius);
    }
}
