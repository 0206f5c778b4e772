// Stand-in for Facepunch.Steamworks' SteamApps: the game runs on the default branch.
namespace Steamworks
{
    public static partial class SteamApps
    {
        public static string CurrentBetaName => null;
    }
}
