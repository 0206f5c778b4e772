/*
 * Keeps a static list of instances, adding each in Awake and removing it in OnDestroy, and
 * recolors or hides the Renderer on the same GameObject. SetColor picks a branch by renderer type.
 * For a MeshRenderer it writes the color into one slot of the renderer's own material copies, and
 * it keeps those copies so OnDestroy can destroy them. For a SpriteRenderer it sets the sprite
 * tint, and any other renderer type is left unchanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Torviza.Utilities
{
    [RequireComponent(typeof(Renderer))]
    public class ApplyColorToMaterial : MonoBehaviour
    {
        /// <summary>
        /// Wraps the live list in a read-only view, so callers can read the instances but cannot
        /// add or remove them.
        /// </summary>
        public static ReadOnlyCollection<ApplyColorToMaterial> All { get => all.AsReadOnly(); }
        private static List<ApplyColorToMaterial> all = new List<ApplyColorToMaterial>();

        [Header("Material Index")]
        [SerializeField] private int MaterialIndex;

        private Renderer renderer;
        private Material[] instancedMaterials;

        private void Awake()
        {
            all.Add(this);

            renderer = GetComponent<Renderer>();
        }

        private void OnDestroy()
        {
            all.Remove(this);

            if (instancedMaterials != null)
            {
                foreach (Material mat in instancedMaterials)
                {
                    Destroy(mat);
                }
            }
        }

        public void SetColor(Color c)
        {
            switch (renderer)
            {
                case MeshRenderer m:
                    // Reading materials gives this renderer its own material copies, which is why
                    // the array is kept for OnDestroy. MaterialIndex must be below the array
                    // length or the write throws.
                    instancedMaterials = m.materials;
                    instancedMaterials[MaterialIndex].color = c;
                    break;

                case SpriteRenderer s:
                    s.color = c;
                    break;
            }
        }

        public void SetVisible(bool visible)
        {
            renderer.enabled = visible;
        }
    }
}
