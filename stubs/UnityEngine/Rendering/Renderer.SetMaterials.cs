// Stand-in for Unity's Renderer (continued): SetMaterials gives the renderer its own materials.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Renderer
    {
        public void SetMaterials(List<Material> m) => materials = m.ToArray();
    }
}
