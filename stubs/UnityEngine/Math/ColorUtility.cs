// Stand-in for Unity's ColorUtility: colours as HTML hex strings.
using System;

namespace UnityEngine
{
    public static partial class ColorUtility
    {
        static byte ToByte(float channel) => (byte)Math.Round(Mathf.Clamp01(channel) * 255f);

        public static string ToHtmlStringRGB(Color color) => ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2");
    }
}
