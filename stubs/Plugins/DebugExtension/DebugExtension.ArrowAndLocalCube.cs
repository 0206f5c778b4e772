// Stand-in for the Debug Extension asset: the arrow and the local cube, drawn as debug lines.
using UnityEngine;

public static partial class DebugExtension
{
    public static void DebugArrow(Vector3 position, Vector3 direction, Color color, float duration = 0, bool depthTest = true)
    {
        // Only the shaft is drawn here, as one debug ray; the Debug Extension asset's DebugArrow
        // also draws a cone for the arrow head.
        Debug.DrawRay(position, direction, color, duration, depthTest);
    }

    public static void DrawLocalCube(Transform transform, Vector3 size, Color color, Vector3 center = default)
    {
        Vector3 h = size * 0.5f;
        for (int i = 0; i < 8; i++)
            for (int axis = 0; axis < 3; axis++)
            {
                if ((i >> axis & 1) != 0) continue;
                Vector3 a = new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z);
                Vector3 b = a;
                b[axis] = -b[axis];
                Gizmos.color = color;
                Gizmos.DrawLine(transform.TransformPoint(center + a), transform.TransformPoint(center + b));
            }
    }
}
