/*
 * Asset holding an ordered list of color assets; GetColor throws for an index outside 0 to Size
 * minus 1 or for a null entry.
 */
using UnityEngine;

namespace SBM.Shared.UI.Assets
{
    [CreateAssetMenu(fileName = "ColorAssetPalette", menuName = "Super Bunny Man/UI/Color Asset Palette")]
    public class ColorAssetPalette : ScriptableObject
    {
        [SerializeField]
        ColorAsset[] palette;

        public int Size => palette.Length;

        public Color GetColor(int index) => palette[index].Color;
    }
}
