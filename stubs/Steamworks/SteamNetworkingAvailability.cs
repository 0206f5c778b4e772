// Stand-in for Facepunch.Steamworks' SteamNetworkingAvailability: the relay network states.
namespace Steamworks
{
    public enum SteamNetworkingAvailability { Unknown = 0, NeverTried = 1, Waiting = 2, Attempting = 3, Current = 100 }
}
