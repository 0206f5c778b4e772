/*
 * Asset holding an ordered sprite array; Get throws for any index outside 0 to Count minus 1.
 */
using UnityEngine;

namespace SBM.Shared.UI.Assets
{
    [CreateAssetMenu(fileName = "TexturesAsset", menuName = "Super Bunny Man/UI/Sprite Group Asset")]
    public class SpriteGroupAsset : ScriptableObject
    {
        [SerializeField]
        Sprite[] textures;

        public int Count => textures.Length;

        public Sprite Get(int index) => textures[index];
    }
}
