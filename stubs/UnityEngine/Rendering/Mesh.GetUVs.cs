// Stand-in for Unity's Mesh: UVs read into a list.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Mesh
    {
        public void GetUVs(int channel, List<Vector2> uvs)
        {
            uvs.Clear();
            uvs.AddRange(uvArray);
        }
    }
}
