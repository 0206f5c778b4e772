/*
 * Wraps Steam lobbies as the session layer. Lobby state lives in static fields, filled by the
 * create and join paths and kept current by the Steam matchmaking callbacks registered when Unity
 * loads. Joining ends any running NetworkSession, joins the Steam lobby, then joins the matching
 * NetworkSession with the lobby owner as host. The owner drives members through lobby data, such
 * as a migration target that makes every member move to another lobby, and through '#'-separated
 * chat commands that only non-owners act on. Other classes learn of joins, leaves, kicks, invites,
 * owner changes and migrations through the static events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Steamworks;
using Steamworks.Data;
using UnityEngine;

namespace Torviza.Networking.Steam
{
    internal static class SteamLobbyHelper
    {
        internal static event Action<SteamId> OnMemberJoined;
        internal static event Action<SteamId> OnMemberLeft;
        internal static event Action<SteamId> OnMemberDisconnected;
        internal static event Action<SteamId> OnMemberKicked;

        internal static event Action OnInviteReceived;
        internal static event Action<SteamId> OnOwnerChanged;
        internal static event Action<NetworkSessionId> OnMigrationStarted;
        internal static event Action<bool> OnMigrationComplete;

        /// <summary>
        /// The lobby we are in, or default when we are in none; default fails LobbyIsValid, so
        /// InLobby reads false after LeaveLobby resets it.
        /// </summary>
        private static Lobby currentLobby;
        /// <summary>
        /// Cached owner id, compared against the lobby's live owner in OnLobbyDataChanged to detect
        /// and announce owner changes.
        /// </summary>
        private static SteamId owner;

        /// <summary>
        /// Members recorded from join, leave and disconnect callbacks, with one entry per Steam id;
        /// this is the list behind GetLobbyMembers and GetLobbyMember.
        /// </summary>
        private static List<Friend> members = new List<Friend>();

        /// <summary>
        /// Last invitation that passed a refresh; a newer invitation overwrites it, and
        /// AcceptLobbyInvitation joins whatever is stored here.
        /// </summary>
        private static Lobby? invitedToLobby;

        internal static bool InLobby => LobbyIsValid(currentLobby);
        /// <summary>
        /// Compares Steam's live owner of the current lobby against this client's user id from the
        /// network service.
        /// </summary>
        internal static bool IsOwner => currentLobby.Owner.Id == Network.Service.UserId;
        internal static bool IsMigrating { get; private set; }
        /// <summary>
        /// Built from the cached owner, so it lags the live owner until OnLobbyDataChanged updates
        /// the cache.
        /// </summary>
        internal static NetworkUserId LobbyOwner => new NetworkUserId(owner);

        /// <summary>
        /// Max listings that SteamMatchmaking will return for a lobby query.
        /// </summary>
        private const int MaxLobbyListings = 10;

        /// <summary>
        /// Timeout (in seconds) for listing lobbies.
        /// </summary>
        private const float LobbyRefreshTimeout = 1f;

        // Lobby data keys
        private const string LobbyDataKeyMigrationTarget = "MigrationTarget";

        // Chat command separator
        const char ChatCommandSeparator = '#';

        /// <summary>
        /// Runs once when Unity loads, so the Steam callbacks below are wired before any lobby call
        /// can be made.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void Initialize()
        {
            // Register Steam Matchmaking handlers
            SteamMatchmaking.OnLobbyMemberJoined += OnLobbyMemberJoined;
            SteamMatchmaking.OnLobbyMemberLeave += OnLobbyMemberLeave;
            SteamMatchmaking.OnLobbyMemberDisconnected += OnLobbyMemberDisconnected;

            SteamMatchmaking.OnLobbyInvite += OnLobbyInvitationReceived;
            SteamMatchmaking.OnLobbyDataChanged += OnLobbyDataChanged;
            SteamMatchmaking.OnChatMessage += OnLobbyChatMessage;

            // Covers accepting an invite from the Steam overlay while the game is already running;
            // launches through an invite are handled by AcceptLobbyInvitationViaCommandLineArgs.
            SteamFriends.OnGameLobbyJoinRequested += OnLobbyInvitationAcceptedViaSteamOverlay;
            SteamFriends.OnGameRichPresenceJoinRequested += OnLobbyJoinViaOverlayFriend;
        }

        /// <summary>
        /// Scans the launch arguments for a "+connect_lobby" token and joins the lobby whose id
        /// follows it. For example, args ["game", "+connect_lobby", "123"] join lobby 123. The
        /// match is a substring test, a token with no following argument or a non-numeric id is
        /// skipped, and every matching token starts its own join.
        /// </summary>
        public static void AcceptLobbyInvitationViaCommandLineArgs()
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                if (args[i].Contains("+connect_lobby"))
                {
                    if (i + 1 < args.Length)
                    {
                        if (ulong.TryParse(args[i + 1], out var lobbyId))
                        {
                            Log("Accepted lobby invitation found in COMMAND LINE ARGS (lobby ID: " + lobbyId + "). Joining session...");
                            JoinLobby(new Lobby(lobbyId));
                        }
                    }
                }
            }
        }

        private static void Log(string msg)
        {
            Debug.Log("SteamLobby: " + msg);
        }

        /// <summary>
        /// Linear search of the Steam friends list; returns a default Friend when the id is not a
        /// friend, so callers may log an empty name.
        /// </summary>
        private static Friend GetFriend(SteamId id)
        {
            foreach (var friend in SteamFriends.GetFriends())
            {
                if (friend.Id == id)
                    return friend;
            }
            return default;
        }

        /// <summary>
        /// A lobby counts as valid only with a nonzero id, a nonzero owner and at least one member,
        /// which rules out default(Lobby) and lobbies that have emptied.
        /// </summary>
        private static bool LobbyIsValid(Lobby lobby)
        {
            return lobby.Id != 0 && lobby.Owner.Id != 0 && lobby.MemberCount > 0;
        }

        /// <summary>
        /// Fire-and-forget wrapper so callbacks and other non-async callers can start a join
        /// without awaiting it.
        /// </summary>
        private static async void JoinLobby(Lobby lobby) => await JoinLobbyAsync(lobby);

        /// <summary>
        /// Ends any existing NetworkSession first, because a client cannot sit in two sessions. The
        /// continuation registered on the join task does the bookkeeping only on RoomEnter.Success:
        /// it stores the lobby and owner, joins the NetworkSession keyed by the lobby id with the
        /// owner as host, and replays every member through OnLobbyMemberJoined. The raw RoomEnter
        /// result is returned so MigrateToLobbyAsync can report it.
        /// </summary>
        private static async Task<RoomEnter> JoinLobbyAsync(Lobby lobby)
        {
            // Connect to lobby
            if (Network.Session.Exists)
            {
                Log("Ending NetworkSession so that we can join a new one via Steam invitation...");
                await Network.Session.EndAsync();
            }

            Task<RoomEnter> joinTask = lobby.Join();
            joinTask.GetAwaiter().OnCompleted(() =>
            {
                if (joinTask.Result != RoomEnter.Success)
                {
                    Log("Failed to join Steam lobby! (Reason: " + Enum.GetName(typeof(RoomEnter), joinTask.Result) + ")");
                    return;
                }

                currentLobby = lobby;
                owner = lobby.Owner.Id;
                Log("Entered Steam lobby (lobby ID: " + lobby.Id + ", members: " + lobby.MemberCount + ")");

                // Join NetworkSession (as a client)
                var networkOwner = new NetworkUserId(lobby.Owner.Id);
                var session = new NetworkSessionId(lobby.Id);
                Network.Session.Join(networkOwner, session);

                // The replay fills the members list and raises OnMemberJoined for members already
                // present; RecordMember skips ids that are already recorded, so a member also
                // reported by a Steam callback is not stored twice.
                foreach (var member in lobby.Members)
                    OnLobbyMemberJoined(currentLobby, member);
            });

            return await joinTask;
        }

        /// <summary>
        /// Sets IsMigrating and raises OnMigrationStarted with the target session id before
        /// leaving. Leaving the old lobby first clears the lobby, owner and member state, so the
        /// join starts from a clean slate. OnMigrationComplete always fires afterwards with true
        /// only when the join returned Success, and IsMigrating is cleared before it fires.
        /// </summary>
        private static async Task<bool> MigrateToLobbyAsync(Lobby lobby)
        {
            Log("Migrating to new Steam lobby... (lobbyId = " + lobby.Id + ")");

            IsMigrating = true;
            OnMigrationStarted?.Invoke(new NetworkSessionId(lobby.Id));

            // Destroy old lobby info
            LeaveLobby();

            RoomEnter result = await JoinLobbyAsync(lobby);
            bool success = result == RoomEnter.Success;

            Log(success ? "Migration successful." : $"Migration FAILED! Couldn't join new Steam lobby (reason = {result})");

            IsMigrating = false;
            OnMigrationComplete?.Invoke(success);

            return success;
        }

        private static async void MigrateToLobby(Lobby lobby) => await MigrateToLobbyAsync(lobby);



        /// <summary>
        /// Owner only. Writes the target session id under the migration key; OnLobbyDataChanged
        /// reads that key and moves the lobby to the target.
        /// </summary>
        internal static bool SetMigrationTarget(NetworkSessionId target)
        {
            if (!IsOwner)
            {
                Log("Attempted to SetMigrationTarget, but we are not the lobby owner!");
                return false;
            }

            return currentLobby.SetData(LobbyDataKeyMigrationTarget, target);
        }

        /// <summary>
        /// Leaves any current lobby before creating, so only one lobby is held at a time. Returns
        /// null when Steam returns no lobby and logs whether the Steam client was invalid. On
        /// success it caches the lobby and its owner and returns the lobby id as the session id.
        /// </summary>
        internal static async Task<NetworkSessionId?> CreateLobbyAsync(int maxMembers)
        {
            if (InLobby)
            {
                Log("Tried to create a Steam lobby, but one already exists! Destroying existing lobby and creating new one");
                LeaveLobby();
            }

            Lobby? lobby = await SteamMatchmaking.CreateLobbyAsync(maxMembers);
            if (lobby == null)
            {
                Log("Steam lobby creation failed!");
                if (!SteamClient.IsValid)
                {
                    Log("   Steam client was invalid!");
                }
                return null;
            }

            currentLobby = lobby.Value;
            owner = currentLobby.Owner.Id;

            Log("Created Steam lobby (lobby ID: " + currentLobby.Id + ")");

            // Return lobby Id
            return new NetworkSessionId(currentLobby.Id);
        }

        /// <summary>
        /// Resets the lobby and owner to default and clears the recorded members only when
        /// currently in a lobby; any exception thrown during leaving is swallowed, so callers such
        /// as CreateLobbyAsync and MigrateToLobbyAsync continue regardless.
        /// </summary>
        internal static void LeaveLobby()
        {
            try
            {
                if (InLobby)
                {
                    currentLobby.Leave();

                    currentLobby = default;
                    owner = default;

                    members.Clear();
                    Log("Left Steam lobby.");
                }
            }
            catch { }
        }

        internal static void InviteToLobby(SteamId userId)
        {
            // The username is looked up before the lobby check because both log lines use it.
            var username = Network.Service.GetUsernameById(new NetworkUserId(userId));

            if (!InLobby)
            {
                Log("Attempted to invite user (" + username + ") to lobby, but we are not in a lobby!");
                return;
            }
            
            currentLobby.InviteFriend(userId);

            Log("Invited user (" + username + ") to lobby.");
        }

        internal static void InviteToLobbyViaSteamOverlay()
        {
            if (!InLobby)
            {
                Log("Attempted to open Steam overlay to invite friend to lobby, but we are not in a lobby!");
                return;
            }

            SteamFriends.OpenGameInviteOverlay(currentLobby.Id);

            Log("Opened Steam overlay to invite friend to lobby.");
        }

        /// <summary>
        /// Owner only. Kicking is done by broadcasting a KICK chat command carrying the target id
        /// and reason; OnLobbyChatMessage on the members' side interprets it.
        /// </summary>
        internal static void KickFromLobby(SteamId userId, string reason)
        {
            var username = Network.Service.GetUsernameById(new NetworkUserId(userId));

            if (!InLobby)
            {
                Log("Attempted to kick user (" + username + ") from Steam lobby, but we are not in a lobby!");
                return;
            }

            if (!IsOwner)
            {
                Log("Attempted to kick user (" + username + ") from Steam lobby, but we are not the lobby owner!");
                return;
            }

            SendChatMessageCommand("KICK", new string[] { userId.ToString(), reason });
        }

        /// <summary>
        /// Builds "CMD#name#arg0#arg1…" with args joined by the separator and no trailing
        /// separator. For example, KICK with args ["42", "afk"] sends "CMD#KICK#42#afk". It returns
        /// silently when not in a lobby or not the owner.
        /// </summary>
        private static void SendChatMessageCommand(string commandName, string[] args = null)
        {
            if (!InLobby || !IsOwner)
                return;

            string separator = ChatCommandSeparator.ToString();
            string commandString = "CMD" + separator + commandName;
            if (args != null)
            {
                commandString += separator;
                for (int i = 0; i < args.Length; i++)
                {
                    commandString += args[i];
                    if (i + 1 < args.Length)
                    {
                        commandString += separator;
                    }
                }
            }

            currentLobby.SendChatString(commandString);
            Log("Sent chat command (" + commandString + ") (as lobby owner).");
        }

        internal static void SetLobbyMaxMembers(int max)
        {
            if (!InLobby)
            {
                Log("Attempted to set Steam lobby max members, but we are not in a lobby!");
                return;
            }

            if (!IsOwner)
            {
                Log("Attempted to set Steam lobby max members, but we are not the lobby owner!");
                return;
            }

            currentLobby.MaxMembers = max;
            Log("Set Steam lobby MaxMembers = " + max);
        }

        /// <summary>
        /// Returns 0 when not in a lobby.
        /// </summary>
        internal static int GetLobbyMaxMembers()
        {
            if (!InLobby)
            {
                Log("Attempted to get Steam lobby max members, but we are not in a lobby!");
                return 0;
            }

            return currentLobby.MaxMembers;
        }

        /// <summary>
        /// Owner only. Public, InviteOnly and FriendsOnly set the lobby's visibility; Locked
        /// matches no case, so the visibility is left unchanged. Every value then sets joinability,
        /// which is false only for Locked.
        /// </summary>
        internal static void SetLobbyAccessType(SessionAccess access)
        {
            if (!InLobby)
            {
                Log("Attempted to set Steam lobby access type, but we are not in a lobby!");
                return;
            }

            if (!IsOwner)
            {
                Log("Attempted to set Steam lobby access type, but we are not the lobby owner!");
                return;
            }

            switch (access)
            {
                case SessionAccess.Public:
                    currentLobby.SetPublic();
                    Log("Set Steam lobby access to PUBLIC");
                    break;

                case SessionAccess.InviteOnly:
                    currentLobby.SetPrivate();
                    Log("Set Steam lobby access to PRIVATE");
                    break;

                case SessionAccess.FriendsOnly:
                    currentLobby.SetFriendsOnly();
                    Log("Set Steam lobby access to FRIENDS ONLY");
                    break;
            }

            // [can only enter lobby] if not locked
            currentLobby.SetJoinable(access != SessionAccess.Locked);
        }

        /// <summary>
        /// Unlike the other data accessors, this has no lobby or owner check and queries
        /// currentLobby directly.
        /// </summary>
        internal static bool LobbyHasDataForKey(string key)
        {
            return currentLobby.HasDataForKey(key);
        }

        /// <summary>
        /// Owner only. Returns Steam's success flag and logs the key and value either way.
        /// </summary>
        internal static bool SetLobbyData<T>(string key, T data)
        {
            if (!InLobby)
            {
                Log("Attempted to set Steam lobby data, but we are not in a lobby!");
                return false;
            }

            if (!IsOwner)
            {
                Log("Attempted to set Steam lobby data, but we are not the lobby owner!");
                return false;
            }

            bool success = currentLobby.SetData(key, data);
            Log(success ? "Set Steam lobby data (key = " + key + ", value = " + data + ")" : 
                          "Failed to set Steam lobby data! (key = " + key + ", value = " + data + ")");

            return success;
        }

        /// <summary>
        /// Returns default when not in a lobby and also when not the owner, so non-owner members
        /// read default for every key through this method.
        /// </summary>
        internal static T GetLobbyData<T>(string key)
        {
            if (!InLobby)
            {
                Log("Attempted to get Steam lobby data, but we are not in a lobby!");
                return default;
            }

            if (!IsOwner)
            {
                Log("Attempted to get Steam lobby data, but we are not the lobby owner!");
                return default;
            }

            return currentLobby.GetData<T>(key);
        }

        /// <summary>
        /// Read-only view over the live list, so later joins and leaves show through it.
        /// </summary>
        internal static ReadOnlyCollection<Friend> GetLobbyMembers()
        {
            return members.AsReadOnly();
        }

        /// <summary>
        /// Searches the recorded members, not Steam's live list; returns null when the id is not
        /// recorded.
        /// </summary>
        internal static Friend? GetLobbyMember(SteamId memberId)
        {
            for (int i = 0; i < members.Count; i++)
            {
                var friend = members[i];
                if (friend.Id == memberId)
                    return friend;
            }

            return null;
        }

        /// <summary>
        /// Unlike GetLobbyMember, this asks Steam's live member list of the current lobby and
        /// returns false when not in a lobby.
        /// </summary>
        internal static bool LobbyContainsSteamUser(SteamId user)
        {
            if (!InLobby)
                return false;

            foreach (var friend in currentLobby.Members)
            {
                if (friend.Id == user)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Requests a refresh, then yields each frame until the lobby passes LobbyIsValid or one
        /// second of real time has passed. The Refresh result is taken only once, so when it
        /// returns false the loop can end only through the timeout, with a false result.
        /// </summary>
        private static async Task<bool> RefreshLobbyAsync(Lobby lobby)
        {
            float startTime = Time.realtimeSinceStartup;
            bool refreshed = lobby.Refresh();
            while (!refreshed || !LobbyIsValid(lobby))
            {
                if (Time.realtimeSinceStartup - startTime > LobbyRefreshTimeout)
                    return false;

                await Task.Yield();
            }

            return true;
        }

        /// <summary>
        /// Convenience overload capped at MaxLobbyListings, which is 10.
        /// </summary>
        internal static async Task<Lobby[]> FetchLobbyList(Region region, params SessionQueryFilter[] filters)
        {
            return await FetchLobbyList(region, filters, MaxLobbyListings);
        }

        /// <summary>
        /// Builds the query with the result cap, then a distance filter by region, then one numeric
        /// filter per SessionQueryFilter. Each comparison maps to the matching Steam filter and any
        /// other Compare value is skipped. Callers such as FetchSessionList check the result for
        /// null.
        /// </summary>
        internal static async Task<Lobby[]> FetchLobbyList(
            Region region, SessionQueryFilter[] filters, int maxListings)
        {
            var query = SteamMatchmaking.LobbyList.WithMaxResults(maxListings);
            await SteamMatchmaking.LobbyList.RequestAsync();

            switch (region)
            {
                case Region.Near:
                    query = query.FilterDistanceClose();
                    break;

                case Region.Far:
                    query = query.FilterDistanceFar();
                    break;

                case Region.Worldwide:
                    query = query.FilterDistanceWorldwide();
                    break;
            }

            if (filters != null)
            {
                foreach (SessionQueryFilter filter in filters)
                {
                    string key = filter.Key;
                    int value = filter.CompareTo;
                    switch (filter.Comparison)
                    {
                        case Compare.EqualTo:
                            query = query.WithEqual(key, value);
                            continue;

                        case Compare.NotEqualTo:
                            query = query.WithNotEqual(key, value);
                            continue;

                        case Compare.GreaterThan:
                            query = query.WithHigher(key, value);
                            continue;

                        case Compare.LessThan:
                            query = query.WithLower(key, value);
                            continue;

                        default:
                            continue;
                    }
                }
            }

            Lobby[] result = await query.RequestAsync();
            return result;
        }



        /// <summary>
        /// Joins the last stored invitation; the stored invitation is not cleared, so calling this
        /// again rejoins the same lobby.
        /// </summary>
        internal static void AcceptLobbyInvitation()
        {
            if (invitedToLobby != null)
            {
                JoinLobby(invitedToLobby.Value);
            }
            else
            {
                Log("Attempted to accept lobby invitation, but we haven't received any!");
            }
        }

        /// <summary>
        /// Adds a member only if no recorded entry has the same Steam id.
        /// </summary>
        private static void RecordMember(Friend member)
        {
            for (int i = 0; i < members.Count; i++)
            {
                if (members[i].Id == member.Id)
                    return;
            }

            members.Add(member);
        }

        /// <summary>
        /// Iterates backwards so RemoveAt does not shift unvisited entries; it removes every entry
        /// with the id.
        /// </summary>
        private static void UnrecordMember(Friend member)
        {
            for (int i = members.Count - 1; i >= 0; i--)
            {
                if (members[i].Id == member.Id)
                {
                    members.RemoveAt(i);
                }
            }
        }

        private static void OnLobbyMemberJoined(Lobby lobby, Friend friend)
        {
            RecordMember(friend);
            Log("Steam user (" + friend.Name + ") joined Steam lobby.");
            OnMemberJoined?.Invoke(friend.Id);
        }

        private static void OnLobbyMemberLeave(Lobby lobby, Friend friend)
        {
            UnrecordMember(friend);
            Log("Steam user (" + friend.Name + ") left Steam lobby.");
            OnMemberLeft?.Invoke(friend.Id);
        }

        /// <summary>
        /// Handled the same way as a leave apart from the event raised, so listeners can tell the
        /// two apart.
        /// </summary>
        private static void OnLobbyMemberDisconnected(Lobby lobby, Friend friend)
        {
            UnrecordMember(friend);
            Log("Steam user (" + friend.Name + ") disconnected from Steam lobby.");
            OnMemberDisconnected?.Invoke(friend.Id);
        }

        /// <summary>
        /// The lobby is refreshed before the invitation is stored, so only lobbies that validate
        /// within the refresh timeout are kept and announced through OnInviteReceived.
        /// </summary>
        private static void OnLobbyInvitationReceived(Friend friend, Lobby lobby)
        {
            var refresh = RefreshLobbyAsync(lobby).GetAwaiter();
            refresh.OnCompleted(() =>
            {
                if (!refresh.GetResult())
                {
                    Log("Received lobby invitation, but failed to refresh lobby data. Are we connected to Steam?");
                    return;
                }

                Log("Received lobby invitation (from user: " + friend.Name + ", lobby ID: " + lobby.Id + ").");

                invitedToLobby = lobby;

                OnInviteReceived?.Invoke();
            });
        }

        /// <summary>
        /// A lobby with no members is treated as expired and ignored; the friend lookup only feeds
        /// the log line.
        /// </summary>
        private static void OnLobbyInvitationAcceptedViaSteamOverlay(Lobby lobby, SteamId friendId)
        {
            if (lobby.MemberCount <= 0)
            {
                Log("Tried to accept Steam lobby invitation, but lobby has expired (lobby ID: " + lobby.Id + ")");
                return;
            }

            Friend friend = GetFriend(friendId);

            Log("Accepted Steam lobby invitation from friend (lobby ID: " + lobby.Id + ", friend: " + friend.Name + ")");
            JoinLobby(lobby);
        }

        /// <summary>
        /// Only logs; this path starts no join.
        /// </summary>
        private static void OnLobbyJoinViaOverlayFriend(Friend friend, string s)
        {
            Log("Attempted to join lobby of friend (" + friend.Name + ") via Steam overlay");
        }

        /// <summary>
        /// Ignores changes to any lobby other than the current one. A present migration key takes
        /// priority and returns early, so an owner change in the same update is not announced here.
        /// </summary>
        private static void OnLobbyDataChanged(Lobby lobby)
        {
            if (!InLobby || lobby.Id != currentLobby.Id)
                return;

            // Handle lobby migration...
            if (LobbyHasDataForKey(LobbyDataKeyMigrationTarget))
            {
                // The target is read back as a ulong lobby id and joined through the
                // fire-and-forget migration path.
                MigrateToLobby(new Lobby(currentLobby.GetData<ulong>(LobbyDataKeyMigrationTarget)));
                return;
            }

            if (lobby.Owner.Id != owner)
            {
                owner = lobby.Owner.Id;

                Log("Steam lobby owner changed to: " + lobby.Owner.Name);
                OnOwnerChanged?.Invoke(owner);
            }
        }

        /// <summary>
        /// Commands are obeyed only by non-owners, only from the lobby's owner, and only for
        /// messages starting with "CMD". The message is split on the separator, index 1 is the
        /// command name and the rest are arguments.
        /// </summary>
        private static void OnLobbyChatMessage(Lobby lobby, Friend friend, string msg)
        {
            if (!InLobby || lobby.Id != currentLobby.Id)
                return;

            // Interpret chat commands (if not lobby owner)
            if (!IsOwner && currentLobby.IsOwnedBy(friend.Id) && msg.StartsWith("CMD"))
            {
                Log("Received chat command from lobby owner: " + msg);
                string[] sections = msg.Split(ChatCommandSeparator);

                string commandName = sections[1];
                string[] commandArgs = null;
                if (sections.Length > 2)
                {
                    commandArgs = new List<string>(sections).GetRange(2, sections.Length - 2).ToArray();
                }

                if (commandName == "KICK")
                {
                    ulong userId = ulong.Parse(commandArgs[0]);
                    var username = Network.Service.GetUsernameById(new NetworkUserId(userId));
                    // The reason is rejoined from argument 1 onward because the split also breaks
                    // a reason containing the separator. For example, "CMD#KICK#42#too#slow"
                    // yields args ["42", "too", "slow"] and the reason "too#slow".
                    string reason = string.Join(ChatCommandSeparator.ToString(), commandArgs, 1, commandArgs.Length - 1);

                    Log("Lobby owner kicked member (username: " + username + ", reason: " + reason + ").");

                    // Raised for whichever member id the command names, including other members;
                    // listeners decide what a kick means locally.
                    OnMemberKicked?.Invoke(userId);
                }
            }
        }
    }
}
