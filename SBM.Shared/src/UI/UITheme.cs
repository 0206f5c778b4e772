/*
 * Shared theme colors: one built from RGBA components, the rest parsed from hex strings by a
 * helper when the class loads; none are readonly.
 */
using UnityEngine;
using Torviza.Utilities;
namespace SBM.Shared.UI
{
    public static class UITheme
    {
        public static Color SBM_Theme_Blue = new Color(0.176f, 0.726f, 1f, 1f);
        public static Color SBM_Theme_Blue_Invalid = ExtensionMethods.ColorFromHexCode("B3C8D2FF");
        public static Color Color_Team_Red = ExtensionMethods.ColorFromHexCode("EC1E1EFF");
        public static Color Color_Team_Blue = ExtensionMethods.ColorFromHexCode("0095FFFF");
    }
}
