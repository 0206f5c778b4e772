// Stand-in for Unity's Material: vector properties and texture offsets, kept as values.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Material
    {
        private readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        private readonly Dictionary<int, Vector2> textureOffsets = new Dictionary<int, Vector2>();

        public void SetVector(int nameID, Vector4 value) => vectors[nameID] = value;

        public Vector4 GetVector(int nameID) => vectors.TryGetValue(nameID, out var v) ? v : Vector4.zero;

        public void SetTextureOffset(int nameID, Vector2 value) => textureOffsets[nameID] = value;
    }
}
