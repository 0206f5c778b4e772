// Stand-in for Facepunch.Steamworks' RoomEnter: the answers to a lobby join.
namespace Steamworks
{
    public enum RoomEnter { Success = 1, DoesntExist = 2, NotAllowed = 3, Full = 4 }
}
