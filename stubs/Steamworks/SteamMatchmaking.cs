// Stand-in for Facepunch.Steamworks' SteamMatchmaking: lobbies are records in the shared folder. Each process
// polls the lobbies it is in and raises member, data and chat callbacks in RunCallbacks.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public static partial class SteamMatchmaking
    {
        public static event Action<Lobby, Friend> OnLobbyMemberJoined;
        public static event Action<Lobby, Friend> OnLobbyMemberLeave;
        public static event Action<Lobby, Friend> OnLobbyMemberDisconnected;
        public static event Action<Friend, Lobby> OnLobbyInvite;
        public static event Action<Lobby> OnLobbyDataChanged;
        public static event Action<Lobby, Friend, string> OnChatMessage;

        private class Seen { public List<ulong> Members; public string State; public long ChatOffset; }
        private static readonly Dictionary<ulong, Seen> joined = new Dictionary<ulong, Seen>();
        private static readonly Random random = new Random();

        public static LobbyQuery LobbyList => new LobbyQuery();

        public static Task<Lobby?> CreateLobbyAsync(int maxMembers = 100)
        {
            if (!SteamClient.IsValid) return Task.FromResult<Lobby?>(null);
            ulong id = 109775240000000000UL + (ulong)random.NextInt64(1, 1L << 40);
            StandInStore.Write(StandInStore.LobbyPath(id), new Dictionary<string, string>
            {
                ["owner"] = SteamClient.SteamId.ToString(), ["max"] = maxMembers.ToString(), ["type"] = "private",
                ["joinable"] = "1", ["members"] = SteamClient.SteamId.ToString(), ["invited"] = ""
            });
            Entered(id);
            return Task.FromResult<Lobby?>(new Lobby(id));
        }

        internal static void Entered(ulong lobby)
        {
            var rec = StandInStore.Read(StandInStore.LobbyPath(lobby));
            joined[lobby] = new Seen { Members = StandInStore.Ids(rec["members"]), State = State(rec),
                ChatOffset = StandInStore.Length(StandInStore.ChatPath(lobby)) };
        }

        internal static void Left(ulong lobby) => joined.Remove(lobby);

        internal static void LeaveAll()
        {
            foreach (var id in new List<ulong>(joined.Keys)) new Lobby(id).Leave();
        }

        internal static void RaiseInvite(Friend from, Lobby lobby) => OnLobbyInvite?.Invoke(from, lobby);

        private static string State(Dictionary<string, string> rec)
        {
            var copy = new SortedDictionary<string, string>(rec);
            copy.Remove("members");
            copy.Remove("invited");
            return string.Join("\n", copy);
        }

        // Steam's back end drops the members whose game has stopped, once a second.
        private static readonly System.Diagnostics.Stopwatch sinceDropCheck = System.Diagnostics.Stopwatch.StartNew();

        internal static void Poll()
        {
            bool dropCheck = sinceDropCheck.Elapsed.TotalSeconds >= 1;
            if (dropCheck) sinceDropCheck.Restart();
            foreach (var (id, seen) in new List<KeyValuePair<ulong, Seen>>(joined))
            {
                var lobby = new Lobby(id);
                if (dropCheck)
                    foreach (var m in seen.Members)
                        if (!new Friend(m).IsOnline) lobby.Remove(m);
                var rec = StandInStore.Read(StandInStore.LobbyPath(id));
                if (rec == null) { joined.Remove(id); continue; }
                var members = StandInStore.Ids(rec["members"]);
                // Member events come from comparing two snapshots, so a user who joins and leaves
                // between polls raises neither event, unlike Steam, which reports each change.
                foreach (var m in members)
                    if (!seen.Members.Contains(m)) SteamClient.Queue(() => OnLobbyMemberJoined?.Invoke(lobby, new Friend(m)));
                foreach (var m in seen.Members)
                    if (!members.Contains(m))
                    {
                        bool online = new Friend(m).IsOnline;
                        // The choice between leave and disconnect is made here by whether the
                        // member's process still runs, not by the state flag Steam reports.
                        SteamClient.Queue(() => (online ? OnLobbyMemberLeave : OnLobbyMemberDisconnected)?.Invoke(lobby, new Friend(m)));
                    }
                seen.Members = members;
                string state = State(rec);
                if (state != seen.State) SteamClient.Queue(() => OnLobbyDataChanged?.Invoke(lobby));
                seen.State = state;
                foreach (var line in StandInStore.ReadNewLines(StandInStore.ChatPath(id), ref seen.ChatOffset))
                {
                    int space = line.IndexOf(' ');
                    var sender = new Friend(ulong.Parse(line.Substring(0, space)));
                    string msg = line.Substring(space + 1);
                    SteamClient.Queue(() => OnChatMessage?.Invoke(lobby, sender, msg));
                }
            }
        }
    }
}
