/*
 * Colours UIColorTargetGroup targets with per-world colours from a palette asset in Resources,
 * either moving toward the colour or setting it at once.
 */
using SBM.UI.Utilities.Color;
using UnityEngine;
using SBM.Shared.UI.Assets;

namespace SBM.UI.MainMenu.StoryMode
{
    public class UIWorldColorTargetGroup : UIColorTargetGroup
    {
        /// <summary>
        /// Static cache shared by every instance and loaded on first use. If the load returns null,
        /// it is tried again on the next access.
        /// </summary>
        private static ColorAssetPalette _;
        private ColorAssetPalette WorldColors
        {
            get
            {
                if (_ == null)
                {
                    _ = Resources.Load<ColorAssetPalette>("UI/WorldColors");
                }
                return _;
            }
        }

        public void SetTargetWorldIndex(int index)
        {
            var color = WorldColors.GetColor(index);
            SetTargetColor(color);
        }

        public void SetWorldIndexImmediate(int index)
        {
            var color = WorldColors.GetColor(index);
            SetColorImmediate(color);
        }
    }
}
