// Stand-in for SplineMesh's Spline: cubic Bezier curves between nodes (handles: a node's Direction and its mirror),
// sampled by arc length. When IsLoop, the last node takes the first node's place.
using System.Collections.Generic;
using UnityEngine;

namespace SplineMesh
{
    [ExecuteInEditMode]
    public partial class Spline : MonoBehaviour
    {
        const int StepsPerCurve = 32;

        public List<SplineNode> nodes = new List<SplineNode>();
        public bool IsLoop;

        public float Length
        {
            get
            {
                float length = 0;
                for (int i = 0; i + 1 < nodes.Count; i++) length += CurveLength(i);
                return length;
            }
        }

        public void AddNode(SplineNode node) => nodes.Add(node);

        public void RemoveNode(SplineNode node) => nodes.Remove(node);

        public CurveSample GetSampleAtDistance(float d)
        {
            for (int i = 0; i + 1 < nodes.Count; i++)
            {
                float length = CurveLength(i);
                // A distance below 0 or past the end is clamped to that end of the curve here.
                // SplineMesh's Spline throws an ArgumentException for a distance outside 0 to
                // Length.
                if (d <= length || i + 2 == nodes.Count) return SampleCurve(i, TimeAtDistance(i, Mathf.Clamp(d, 0, length)));
                d -= length;
            }
            throw new System.ArgumentException("The spline needs at least two nodes.");
        }

        SplineNode Node(int i) => IsLoop && i == nodes.Count - 1 ? nodes[0] : nodes[i];

        Vector3 Point(int curve, float t)
        {
            SplineNode a = Node(curve), b = Node(curve + 1);
            Vector3 p1 = a.Direction, p2 = 2 * b.Position - b.Direction;
            float u = 1 - t;
            return u * u * u * a.Position + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * b.Position;
        }

        float CurveLength(int curve)
        {
            float length = 0;
            Vector3 previous = Point(curve, 0);
            for (int s = 1; s <= StepsPerCurve; s++)
            {
                Vector3 p = Point(curve, (float)s / StepsPerCurve);
                length += Vector3.Distance(previous, p);
                previous = p;
            }
            return length;
        }

        float TimeAtDistance(int curve, float d)
        {
            Vector3 previous = Point(curve, 0);
            for (int s = 1; s <= StepsPerCurve; s++)
            {
                Vector3 p = Point(curve, (float)s / StepsPerCurve);
                float step = Vector3.Distance(previous, p);
                if (d <= step) return (s - 1 + (step > 0 ? d / step : 0)) / StepsPerCurve;
                d -= step;
                previous = p;
            }
            return 1;
        }

        CurveSample SampleCurve(int curve, float t)
        {
            SplineNode a = Node(curve), b = Node(curve + 1);
            const float h = 0.001f;
            Vector3 tangent = (Point(curve, Mathf.Min(t + h, 1)) - Point(curve, Mathf.Max(t - h, 0))).normalized;
            Vector3 up = Vector3.Lerp(a.Up, b.Up, t).normalized;
            float roll = Mathf.Lerp(a.Roll, b.Roll, t);
            Vector3 normal = Quaternion.AngleAxis(roll, tangent) * Vector3.Cross(tangent, Vector3.Cross(up, tangent)).normalized;
            return new CurveSample { location = Point(curve, t), tangent = tangent, up = up, normal = normal, scale = Vector2.Lerp(a.Scale, b.Scale, t), roll = roll };
        }
    }
}
