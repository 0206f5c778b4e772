// Stand-in for the Tube Renderer asset's SplineMaker: a Catmull-Rom curve through the anchor points, handed to
// onUpdated each time the anchors are set.
using UnityEngine;
using UnityEngine.Events;

public partial class SplineMaker : MonoBehaviour
{
    public int pointsPerSegment = 8;
    public UnityEvent<Vector3[]> onUpdated = new UnityEvent<Vector3[]>();
    public Vector3[] points = new Vector3[0];
    Vector3[] anchors = new Vector3[0];

    public Vector3[] anchorPoints
    {
        get => anchors;
        set
        {
            anchors = value;
            points = Curve(value);
            onUpdated.Invoke(points);
        }
    }

    Vector3[] Curve(Vector3[] a)
    {
        if (a.Length < 2) return (Vector3[])a.Clone();
        var result = new Vector3[(a.Length - 1) * pointsPerSegment + 1];
        for (int i = 0; i + 1 < a.Length; i++)
        {
            Vector3 p0 = a[Mathf.Max(i - 1, 0)], p1 = a[i], p2 = a[i + 1], p3 = a[Mathf.Min(i + 2, a.Length - 1)];
            for (int s = 0; s < pointsPerSegment; s++)
            {
                float t = (float)s / pointsPerSegment;
                result[i * pointsPerSegment + s] = 0.5f * (2 * p1 + (p2 - p0) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t * t + (3 * p1 - p0 - 3 * p2 + p3) * t * t * t);
            }
        }
        result[result.Length - 1] = a[a.Length - 1];
        return result;
    }
}
