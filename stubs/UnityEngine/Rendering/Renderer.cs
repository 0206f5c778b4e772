// Stand-in for Unity's Renderer: holds its materials and visibility; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        private Material[] materialArray = new Material[0];
        private bool instanced;

        public bool enabled { get; set; } = true;

        public Material[] sharedMaterials
        {
            get => (Material[])materialArray.Clone();
            set { materialArray = (Material[])value.Clone(); instanced = false; }
        }

        /// <summary>
        /// The first read replaces the shared materials with copies owned by this renderer; later
        /// reads give the same copies.
        /// </summary>
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    materialArray = System.Array.ConvertAll(materialArray, m => m == null ? null : new Material(m));
                    instanced = true;
                }
                return (Material[])materialArray.Clone();
            }
            set { materialArray = (Material[])value.Clone(); instanced = true; }
        }

        public void GetMaterials(List<Material> m)
        {
            m.Clear();
            m.AddRange(materials);
        }
    }
}
