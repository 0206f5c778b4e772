// Stand-in for Facepunch.Steamworks' SteamServer events: no game server runs here, so they are never raised.
using System;

namespace Steamworks
{
    public static partial class SteamServer
    {
        public static event Action OnSteamServersConnected;
        public static event Action<Result> OnSteamServersDisconnected;
        public static event Action<Result, bool> OnSteamServerConnectFailure;
    }
}
