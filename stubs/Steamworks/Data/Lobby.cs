// Stand-in for Facepunch.Steamworks' Lobby: a handle on a lobby record in the shared folder, read afresh on each
// call. Only the owner may change its settings and data; private lobbies take invited users only.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Steamworks.Data
{
    public partial struct Lobby
    {
        public SteamId Id { get; }

        public Lobby(SteamId id) { Id = id; }

        private Dictionary<string, string> Record => StandInStore.Read(StandInStore.LobbyPath(Id));
        private string Get(string key) => Record is { } r && r.TryGetValue(key, out var v) ? v : null;
        private List<ulong> MemberIds => StandInStore.Ids(Get("members"));

        public Friend Owner => new Friend(ulong.TryParse(Get("owner"), out ulong o) ? o : 0);
        /// <summary>
        /// MemberCount and Members read the record of any lobby, while Steam gives the member list
        /// only to a user who is inside the lobby.
        /// </summary>
        public int MemberCount => MemberIds.Count;
        public bool IsOwnedBy(SteamId id) => Owner.Id == id;

        public IEnumerable<Friend> Members
        {
            get { foreach (var id in MemberIds) yield return new Friend(id); }
        }

        public int MaxMembers
        {
            get => int.TryParse(Get("max"), out int m) ? m : 0;
            set => OwnerEdit(r => r["max"] = value.ToString());
        }

        public IEnumerable<KeyValuePair<string, string>> Data
        {
            get
            {
                foreach (var kv in Record ?? new Dictionary<string, string>())
                    if (kv.Key.StartsWith("data."))
                        yield return new KeyValuePair<string, string>(kv.Key.Substring(5), kv.Value);
            }
        }

        public string GetData(string key) => Get("data." + key) ?? "";
        public bool SetData(string key, string value) => OwnerEdit(r => r["data." + key] = value);
        public bool SetPublic() => OwnerEdit(r => r["type"] = "public");
        public bool SetPrivate() => OwnerEdit(r => r["type"] = "private");
        public bool SetFriendsOnly() => OwnerEdit(r => r["type"] = "friends");
        public bool SetJoinable(bool b) => OwnerEdit(r => r["joinable"] = b ? "1" : "0");

        // Lobby data is always current here.
        public bool Refresh() => Record != null;

        private bool OwnerEdit(System.Action<Dictionary<string, string>> edit)
        {
            ulong self = SteamClient.SteamId;
            return StandInStore.Edit(StandInStore.LobbyPath(Id), r =>
            {
                if (r["owner"] != self.ToString()) return false;
                edit(r);
                return true;
            }) == true;
        }

        /// <summary>
        /// Facepunch's Join waits for Steam's reply, but here the record is edited at once and the
        /// returned task is already complete.
        /// </summary>
        public Task<RoomEnter> Join()
        {
            string self = SteamClient.SteamId.ToString();
            RoomEnter result = RoomEnter.DoesntExist;
            StandInStore.Edit(StandInStore.LobbyPath(Id), r =>
            {
                var members = StandInStore.Ids(r["members"]);
                if (members.Contains(SteamClient.SteamId)) result = RoomEnter.Success;
                else if (members.Count == 0 || r["joinable"] != "1"
                    || r["type"] == "private" && !StandInStore.Ids(r["invited"]).Contains(SteamClient.SteamId))
                    result = RoomEnter.NotAllowed;
                else if (members.Count >= int.Parse(r["max"])) result = RoomEnter.Full;
                else
                {
                    r["members"] = r["members"] + "," + self;
                    result = RoomEnter.Success;
                    return true;
                }
                return false;
            });
            if (result == RoomEnter.Success) SteamMatchmaking.Entered(Id);
            return Task.FromResult(result);
        }

        public void Leave()
        {
            SteamMatchmaking.Left(Id);
            Remove(SteamClient.SteamId);
        }

        // The first remaining member becomes the owner when the owner goes.
        internal void Remove(ulong member) =>
            StandInStore.Edit(StandInStore.LobbyPath(Id), r =>
            {
                var members = StandInStore.Ids(r["members"]);
                if (!members.Remove(member)) return false;
                r["members"] = string.Join(",", members);
                if (r["owner"] == member.ToString() && members.Count > 0) r["owner"] = members[0].ToString();
                return true;
            });

        public bool InviteFriend(SteamId friend)
        {
            ulong self = SteamClient.SteamId;
            bool? member = StandInStore.Edit(StandInStore.LobbyPath(Id), r =>
            {
                if (!StandInStore.Ids(r["members"]).Contains(self)) return false;
                r["invited"] = r["invited"] + "," + friend;
                return true;
            });
            if (member != true) return false;
            StandInStore.Append(StandInStore.InvitePath(friend), Id + "," + self);
            return true;
        }

        /// <summary>
        /// A newline in the message is stored and delivered as a space, unlike Steam, which sends
        /// the message text as given.
        /// </summary>
        public bool SendChatString(string message)
        {
            if (!MemberIds.Contains(SteamClient.SteamId)) return false;
            StandInStore.Append(StandInStore.ChatPath(Id), SteamClient.SteamId + " " + message);
            return true;
        }
    }
}
