// Stand-in for Unity's Material: its main texture.
namespace UnityEngine
{
    public partial class Material
    {
        public Texture mainTexture { get; set; }
    }
}
