// Stand-in for Unity's Gizmos: each draw call is kept in `Drawn` (stand-in only) in world space, for the run to read.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Gizmos
    {
        public struct Drawing
        {
            public string Shape;
            public Vector3 A, B;
            public Color Color;
        }

        /// <summary>Stand-in only: the draw calls so far; a run clears it.</summary>
        public static readonly List<Drawing> Drawn = new List<Drawing>();

        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        private static void Add(string shape, Vector3 a, Vector3 b)
        {
            Drawn.Add(new Drawing { Shape = shape, A = matrix.MultiplyPoint3x4(a), B = b, Color = color });
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
            Add("Line", from, matrix.MultiplyPoint3x4(to));
        }

        public static void DrawWireSphere(Vector3 center, float radius) => Add("WireSphere", center, new Vector3(radius, radius, radius));

        public static void DrawWireCube(Vector3 center, Vector3 size) => Add("WireCube", center, size);

        public static void DrawCube(Vector3 center, Vector3 size) => Add("Cube", center, size);
    }
}
