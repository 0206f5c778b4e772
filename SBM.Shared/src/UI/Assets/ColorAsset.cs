/*
 * A ScriptableObject asset holding one color set in the inspector, exposed read-only.
 */
using UnityEngine;

namespace SBM.Shared.UI.Assets
{
    [CreateAssetMenu(fileName = "ColorAsset", menuName = "Super Bunny Man/UI/Color Asset")]
    public class ColorAsset : ScriptableObject
    {
        [SerializeField]
        Color color;

        public Color Color => color;
    }
}
