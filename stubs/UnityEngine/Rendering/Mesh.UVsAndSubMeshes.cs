// Stand-in for Unity's Mesh: UVs, sub-mesh triangles and normals recalculated from them.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Mesh
    {
        private Vector2[] uvArray = new Vector2[0];
        private List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Vector2[] uv
        {
            get => (Vector2[])uvArray.Clone();
            set => uvArray = (Vector2[])value.Clone();
        }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                while (subMeshes.Count < value) subMeshes.Add(new int[0]);
                if (subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        /// <summary>
        /// The channel is ignored, so all channels share one UV array, unlike Unity's separate
        /// channels.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            uvArray = uvs.ToArray();
        }

        /// <summary>
        /// Indices are not checked against the vertex count; Unity rejects out-of-range ones.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh)
        {
            subMeshes[submesh] = (int[])triangles.Clone();
        }

        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();

        public void Clear()
        {
            vertexArray = new Vector3[0];
            normalArray = new Vector3[0];
            uvArray = new Vector2[0];
            subMeshes = new List<int[]> { new int[0] };
        }

        public void RecalculateNormals()
        {
            var sums = new Vector3[vertexArray.Length];
            foreach (var tris in subMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    var n = Vector3.Cross(vertexArray[tris[i + 1]] - vertexArray[tris[i]], vertexArray[tris[i + 2]] - vertexArray[tris[i]]);
                    sums[tris[i]] += n;
                    sums[tris[i + 1]] += n;
                    sums[tris[i + 2]] += n;
                }
            }
            normalArray = System.Array.ConvertAll(sums, s => s.normalized);
        }
    }
}
