// Stand-in for Facepunch.Steamworks' SteamUtils: the country is this machine's region setting.
using System.Globalization;

namespace Steamworks
{
    public static partial class SteamUtils
    {
        public static string IpCountry => RegionInfo.CurrentRegion.TwoLetterISORegionName;
        public static bool IsSteamChinaLauncher => false;
    }
}
