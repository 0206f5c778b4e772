// Stand-in for Unity's Material: the texture offset read back, and floats by property name.
namespace UnityEngine
{
    public partial class Material
    {
        public Vector2 GetTextureOffset(int nameID) => textureOffsets.TryGetValue(nameID, out var v) ? v : Vector2.zero;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
    }
}
