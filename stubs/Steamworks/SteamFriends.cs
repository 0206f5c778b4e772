// Stand-in for Facepunch.Steamworks' SteamFriends: every other user known in the shared folder is a friend;
// lobby invites arrive through the shared folder and are raised in RunCallbacks. There is no overlay here.
using System;
using System.Collections.Generic;
using System.IO;
using Steamworks.Data;

namespace Steamworks
{
    public static partial class SteamFriends
    {
        public static event Action<bool> OnGameOverlayActivated;
        public static event Action<Lobby, SteamId> OnGameLobbyJoinRequested;
        public static event Action<Friend, string> OnGameRichPresenceJoinRequested;

        private static long inviteOffset;

        internal static void Start() => inviteOffset = StandInStore.Length(StandInStore.InvitePath(SteamClient.SteamId));

        internal static void Poll()
        {
            foreach (var line in StandInStore.ReadNewLines(StandInStore.InvitePath(SteamClient.SteamId), ref inviteOffset))
            {
                var ids = StandInStore.Ids(line);
                SteamClient.Queue(() => SteamMatchmaking.RaiseInvite(new Friend(ids[1]), new Lobby(ids[0])));
            }
        }

        public static IEnumerable<Friend> GetFriends()
        {
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(StandInStore.UserPath(0))))
                if (ulong.TryParse(Path.GetFileName(file), out ulong id) && id != SteamClient.SteamId)
                    yield return new Friend(id);
        }

        public static void OpenGameInviteOverlay(SteamId lobby) =>
            Console.WriteLine($"[Steam stand-in] The invite overlay for lobby {lobby} would open here.");
    }
}
