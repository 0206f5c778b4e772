// Stand-in for Facepunch.Steamworks' Friend: a user known in the shared folder.
namespace Steamworks
{
    public partial struct Friend
    {
        public SteamId Id;

        public Friend(SteamId id) { Id = id; }

        public string Name => Id == SteamClient.SteamId ? SteamClient.Name
            : StandInStore.Read(StandInStore.UserPath(Id)) is { } r && r.TryGetValue("name", out var n) ? n : "";

        /// <summary>
        /// Online here means the user's recorded process still runs, not Steam's friend presence.
        /// </summary>
        public bool IsOnline => Id == SteamClient.SteamId ? SteamClient.IsValid
            : StandInStore.Read(StandInStore.UserPath(Id)) is { } r && r.TryGetValue("pid", out var p) && StandInStore.ProcessAlive(p);
    }
}
