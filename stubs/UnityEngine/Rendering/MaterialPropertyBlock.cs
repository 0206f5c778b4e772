// Stand-in for Unity's MaterialPropertyBlock: per-renderer float and colour overrides, by property id.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public void SetFloat(string name, float value) => floats[Shader.PropertyToID(name)] = value;
        public void SetColor(string name, Color value) => colors[Shader.PropertyToID(name)] = value;
        public float GetFloat(string name) => floats.TryGetValue(Shader.PropertyToID(name), out var v) ? v : 0f;
        public Color GetColor(string name) => colors.TryGetValue(Shader.PropertyToID(name), out var c) ? c : default;
    }
}
