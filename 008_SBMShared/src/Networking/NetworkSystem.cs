using System;
using Torviza.Networking;
using SBM.Shared.Save;

namespace SBM.Shared.Networking
{
    /// <summary>
    /// The online session manager, as its callers use it. This holds the offline side only: no session is running,
    /// no event is raised, and player requests are applied to PlayerRoster at once, as the host would.
    /// </summary>
    public static class NetworkSystem
    {
        public static event Action OnSessionStarted;
        public static event Action OnSessionHosted;
        public static event Action OnSessionJoined;
        public static event Action OnSessionEnded;
        public static event Action<NetworkUserId, NetworkUserInfo> OnUserConnectionReady;
        public static event Action<NetworkUserId, NetworkUserInfo, DisconnectReason> OnUserDisconnected;
        public static event Action<NetworkUserId, NetworkUserInfo> OnUserTimeoutStart;
        public static event Action<NetworkUserId, NetworkUserInfo> OnUserTimeoutEnd;
        public static event Action<NetworkUserId, NetworkUserInfo> OnHostChanged;
        public static event Action<NetworkUserId, NetworkUserInfo, SceneState> OnRemoteUserSceneStateConflict;

        public static bool IsInSession => false;
        public static bool IsHost => false;
        public static bool IsConnectedToHost => false;
        public static bool ServiceIsConnected => false;
        public static bool SceneIsSyncedWithRemoteUsers => true;
        public static bool IsReadyForCoop => false;
        public static bool AnyRemoteUsersAreTimingOut => false;
        public static bool TimeoutEnabled { get; set; } = true;
        public static bool NetworkPhysicsLocalDebugMode { get; set; }

        public static NetworkUserId LocalUserId => default;
        public static string LocalUsername => string.Empty;
        public static string RemoteCoopPartnerUsername => string.Empty;
        public static NetworkUser Host => null;
        public static int UserCount => 1;
        public static int RemoteUserCount => 0;

        public static NetworkUserId GetRemoteUserId(int remoteUserIndex) =>
            throw new ArgumentOutOfRangeException(nameof(remoteUserIndex), "Not in a network session");

        public static int GetRemoteUserIndex(NetworkUserId id) => -1;
        public static string GetUsername(NetworkUserId id) => string.Empty;
        public static Badges GetUserBadges(NetworkUserId id) => id == LocalUserId ? SaveSystem.Story.Badges : null;
        public static float GetUserPing(NetworkUserId id) => 0f;
        public static float GetUserTimeoutRemaining(NetworkUserId id) => 0f;

        public static void HostSession(int maxUsers, SessionAccess access) { }
        public static void EndSession() { }
        public static void SetSessionAccess(SessionAccess access) { }
        public static void InviteViaServiceOverlay() { }
        public static void InviteDevUser(int devUserIndex) { }
        public static void AcceptPreLaunchInvitation() { }

        public static void RequestPlayerRegistration(int playerNumber, int localPlayerIndex, int inputDeviceIndex) =>
            PlayerRoster.RegisterLocalPlayer(playerNumber, inputDeviceIndex);

        public static void RequestPlayerDeregistration(int playerNumber) => PlayerRoster.Deregister(playerNumber);

        public static void RequestPlayerTeamChange(int playerNumber, Team team)
        {
            var profile = PlayerRoster.GetProfile(playerNumber);
            if (profile != null) profile.Team = team;
        }
    }
}
