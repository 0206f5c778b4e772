// Stand-in for Unity's Mesh: holds vertices, normals and bounds; no GPU side.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private Vector3[] normalArray = new Vector3[0];

        public Bounds bounds { get; set; }

        public int vertexCount => vertexArray.Length;

        /// <summary>Like Unity, gives and takes copies.</summary>
        public Vector3[] vertices
        {
            get => (Vector3[])vertexArray.Clone();
            set => vertexArray = (Vector3[])value.Clone();
        }

        public Vector3[] normals
        {
            get => (Vector3[])normalArray.Clone();
            // Any length is taken here, while Unity refuses, with an error, a normals array whose
            // length differs from vertexCount.
            set => normalArray = (Vector3[])value.Clone();
        }

        public void GetVertices(List<Vector3> output)
        {
            output.Clear();
            output.AddRange(vertexArray);
        }

        public void SetVertices(List<Vector3> input)
        {
            vertexArray = input.ToArray();
        }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            var b = new Bounds(vertexArray[0], Vector3.zero);
            foreach (var v in vertexArray)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }
    }
}
