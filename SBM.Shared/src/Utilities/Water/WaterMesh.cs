using System.Collections.Generic;
using UnityEngine;

namespace SBM.Shared.Utilities.Water
{
    /// <summary>
    /// Collects the vertices and triangles of a Water's mesh, grid by grid, and writes them to a Mesh.
    /// </summary>
    public class WaterMesh
    {
        private readonly List<Vector3> vertices = new List<Vector3>();
        private readonly List<Vector2> uvs = new List<Vector2>();
        private readonly List<int> triangles = new List<int>();
        private int gridStart;

        public void AddVertex(Vector3 position, Vector2 uv)
        {
            vertices.Add(position);
            uvs.Add(uv);
        }

        /// <summary>
        /// Joins the vertices added since the last call, (ySegments + 1) rows of xPointCount, into
        /// quads. Clockwise faces look toward -z for a row above the previous one, and up for a row
        /// behind it.
        /// </summary>
        public void GenerateTriangles(int xSegments, int ySegments, int xPointCount, bool clockwise)
        {
            for (int y = 0; y < ySegments; y++)
            {
                for (int x = 0; x < xSegments; x++)
                {
                    int bl = gridStart + y * xPointCount + x;
                    int tl = bl + xPointCount;
                    if (clockwise)
                    {
                        triangles.AddRange(new[] { bl, tl, tl + 1, bl, tl + 1, bl + 1 });
                    }
                    else
                    {
                        triangles.AddRange(new[] { bl, tl + 1, tl, bl, bl + 1, tl + 1 });
                    }
                }
            }
            gridStart = vertices.Count;
        }

        public int[] GetCurrentTriangleList(int startIndex = 0)
        {
            return triangles.GetRange(startIndex, triangles.Count - startIndex).ToArray();
        }

        public void Build(ref Mesh mesh)
        {
            if (mesh == null)
            {
                mesh = new Mesh();
            }
            mesh.Clear();
            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(triangles.ToArray(), 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }
    }
}
