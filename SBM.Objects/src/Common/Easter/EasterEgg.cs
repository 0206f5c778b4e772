/*
 * Gives each egg one material, chosen at random from its list, when the component starts. This
 * happens in play mode and, through ExecuteInEditMode, in the editor.
 */
using UnityEngine;

namespace SBM.Objects.Common.Easter
{
    // Easter egg which can gets is material swapped at the start 
    [ExecuteInEditMode]
    public class EasterEgg : MonoBehaviour
    {
        [SerializeField] private Material[] easterEggMaterials;

        private void Start()
        {
            SetRandomMaterial();
        }

        private void SetRandomMaterial()
        {
            MeshRenderer mr = GetComponent<MeshRenderer>();
            Material chosen = easterEggMaterials[Random.Range(0, easterEggMaterials.Length)];
            // In play mode a per-renderer material instance is set; in the editor the shared slot
            // is set instead. An empty list throws, because index 0 is out of range.
            if (Application.isPlaying)
                mr.material = chosen;
            else
                mr.sharedMaterial = chosen;
        }
    }
}
