// Stand-in for Facepunch.Steamworks' SteamNetworkingUtils: peers on this machine need no relay, so the relay
// network is current once its access is initialised.
using System;

namespace Steamworks
{
    public static partial class SteamNetworkingUtils
    {
        public static event Action<NetDebugOutput, string> OnDebugOutput;
        public static NetDebugOutput DebugLevel { get; set; }
        public static SteamNetworkingAvailability Status { get; private set; } = SteamNetworkingAvailability.NeverTried;

        public static void InitRelayNetworkAccess() => Status = SteamNetworkingAvailability.Current;
    }
}
