// Stand-in for Unity's Renderer: material, this renderer's own copy of its first material.
namespace UnityEngine
{
    public partial class Renderer
    {
        public Material material
        {
            get
            {
                var m = materials;
                return m.Length > 0 ? m[0] : null;
            }
            set
            {
                var m = materials;
                if (m.Length == 0)
                    m = new Material[1];
                m[0] = value;
                materials = m;
            }
        }
    }
}
