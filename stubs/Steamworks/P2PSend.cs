// Stand-in for Facepunch.Steamworks' P2PSend: the P2P send types.
namespace Steamworks
{
    public enum P2PSend { Unreliable = 0, UnreliableNoDelay = 1, Reliable = 2, ReliableWithBuffering = 3 }
}
