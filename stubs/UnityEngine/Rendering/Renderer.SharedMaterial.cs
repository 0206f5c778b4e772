// Stand-in for Unity's Renderer: sharedMaterial, the first of its shared materials.
namespace UnityEngine
{
    public partial class Renderer
    {
        public Material sharedMaterial
        {
            get => materialArray.Length > 0 ? materialArray[0] : null;
            set => sharedMaterials = new[] { value };
        }
    }
}
