// Stand-in for Unity's Material: holds its colour and float properties.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Material : Object
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public Color color { get; set; } = Color.white;

        public Material(Shader shader)
        {
        }

        /// <summary>
        /// Copies only the name, colour and floats; Unity's copy takes every property.
        /// </summary>
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            floats = new Dictionary<int, float>(source.floats);
        }

        public void SetFloat(int nameID, float value) => floats[nameID] = value;

        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out var v) ? v : 0f;
    }
}
