// Stand-in for Facepunch.Steamworks' P2PSessionError: why a P2P session failed.
namespace Steamworks
{
    public enum P2PSessionError { None = 0, NotRunningApp = 1, NoRightsToApp = 2, DestinationNotLoggedIn = 3, Timeout = 4 }
}
