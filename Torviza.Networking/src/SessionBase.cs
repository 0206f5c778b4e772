/*
 * Runs one networked session as a single scene instance, holding the host id, session id, tick
 * counter and a list of SessionMember child objects. It raises static events when the session
 * starts, ticks or ends, when members join or leave, and when the host changes. Subclasses supply
 * service-specific id generation, initialization, migration, invites and public data. Ticking does
 * nothing until BeginAsync succeeds, and EndAsync waits for a running BeginAsync, broadcasts a
 * disconnect signal for about a second, then destroys the component. Members change only through
 * ConnectMember and DisconnectMember, and a departing host ends the whole session.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;

namespace Torviza.Networking
{
    /// <summary>
    /// Orchestrates members joining/leaving, the host of a session transferring, the host
    /// assigning and then finally initiating a session, and other related events.
    /// </summary>
    abstract class SessionBase : MonoBehaviour
    {
        internal static event Action OnStart;
        internal static event Action OnEnd;
        internal static event Action OnTick;
        internal static event Action<NetworkUserId> OnMemberJoined;
        internal static event Action<NetworkUserId, DisconnectReason> OnMemberLeft;
        internal static event Action<NetworkUserId> OnHostChanged;

        /// <summary>
        /// Set in Awake by the first instance and cleared in EndAsync; a second instance destroys
        /// itself rather than replacing this.
        /// </summary>
        internal static SessionBase Instance;

        protected int maxMembers = 4;
        /// <summary>
        /// Default copied onto each member as it connects; the TimeoutEnabled property also pushes
        /// changes to members already present.
        /// </summary>
        private static bool timeoutEnabled = true;

        [Header("State")]
        [SerializeField] private NetworkUserId hostId;
        [SerializeField] private NetworkSessionId sessionId;
        [SerializeField] private SessionAccess accessType;
        /// <summary>
        /// initialized gates Tick, and initializing lets EndAsync wait until BeginAsync has
        /// finished.
        /// </summary>
        private bool initialized = false;
        private bool initializing = false;
        /// <summary>
        /// Marks an instance that removed itself in Awake, so its OnDestroy leaves the real
        /// session's members alone and does not raise OnEnd.
        /// </summary>
        private bool isDuplicate = false;

        [Header("Members")]
        [SerializeField] private List<SessionMember> members = null;

        [Header("Time")]
        [SerializeField] private TickNumber tickNumber = 0;
        /// <summary>
        /// Accumulates unscaled time while timeScale is zero, so ticks keep coming at the
        /// fixed-step rate during a pause.
        /// </summary>
        private float pausedGameTickTimer = 0f;
        private bool timingOutEnabled = false;

        [Header("Disconnection")]
        [SerializeField] private bool disconnecting = false;
        [SerializeField] private float disconnectElapsed = 0f;
        /// <summary>
        /// The disconnect signal is resent every 60 ms until disconnectElapsed passes this many
        /// seconds.
        /// </summary>
        private const float DisconnectSignalDuration = 1f; 

        [Header("Debug")]
        [SerializeField] private bool debugDrawGraphs = false;

        /// <summary>
        /// One shared writer and buffer for every outgoing packet, so each write must be followed
        /// by its sends before the next write.
        /// </summary>
        private PacketSender packetSender;

        protected abstract Task<NetworkSessionId?> GenerateSessionId();
        protected abstract Task<bool> InitializeAsync();
        protected abstract Task<bool> MigrateUsersAsync(NetworkSessionId newSessionId);

        internal static bool Exists { get; private set; }
        /// <summary>
        /// Reads through Instance, so this requires a live session.
        /// </summary>
        internal static bool Initialized => Instance.initialized;
        internal NetworkSessionId Id => sessionId;
        internal NetworkUserId HostId => hostId;
        internal SessionAccess AccessType => accessType;
        /// <summary>
        /// Compares the stored host with the local user's id from the service.
        /// </summary>
        internal bool IsHost => hostId == Network.Service.UserId;
        internal int MemberCount => members.Count;
        internal int MaxMembers => maxMembers;
        internal bool AnyClientsAreTimingOut => members.Any(m => m.IsTimingOut);
        internal TickNumber TickNumber => tickNumber;
        internal bool IsDisconnecting => disconnecting;

        internal static bool TimeoutEnabled
        {
            get => timeoutEnabled;
            // Updates every current member as well as the default used for members that connect
            // later.
            set
            {
                timeoutEnabled = value;
                if (Instance != null)
                    foreach (var member in Instance.members)
                        member.TimeoutEnabled = timeoutEnabled;
            }
        }

        // This should only be changed once, at a time designated by the user
        // to avoid unexpected code being run when the host changes mid-frame.
        internal static bool AllowHostChanging { get; set; } = false;

        ///<summary>
        /// Called just before a session is destroyed, so that subclasses
        /// can cleanup any remaining subscriptions.
        ///</summary>
        protected virtual void OnSessionDestroyed() { }

        /// <summary>
        /// Called every tick, after it has processed disconnects, and ticked its own
        /// members. Useful for incrementing a tick counter.
        /// </summary>
        protected virtual void OnSessionTick() { }

        /// <summary>
        /// Called every time a member leaves the session. Useful for handling complicated
        /// change in ownership, such as in NetworkVariable, or NetworkProperty.
        /// </summary>
        protected virtual void OnMemberDisconnected(NetworkUserId memberId, DisconnectReason reason) { }

        internal abstract void SetPublicData(string key, int value);
        internal abstract int GetPublicData(string key);

        internal abstract void Invite(NetworkUserId userId);

        internal abstract void InviteViaServiceOverlay();

        internal abstract void KickMember(NetworkUserId userId, string reason);

        /// <summary>
        /// Does nothing while AllowHostChanging is false. When the previous host is the default id
        /// the log says the host was set; otherwise it says the host changed. OnHostChanged fires
        /// only when the id actually differs, so setting the same host twice raises nothing.
        /// </summary>
        protected void SetHost(NetworkUserId newHost)
        {
            if (!AllowHostChanging) return;

            NetworkUserId oldHost = hostId;
            hostId = newHost;

            string hostName = Network.Service.GetUsernameById(newHost);
            if (oldHost != newHost)
            {
                Log(oldHost == default(NetworkUserId) ?
                $"Set session host: {hostName}" :
                $"Session host changed to: {hostName}");

                OnHostChanged?.Invoke(newHost);
            }
        }

        internal virtual void SetAccessType(SessionAccess access) => accessType = access;

        internal virtual void SetMaxMembers(int max) => maxMembers = max;

        /// <summary>
        /// The first instance registers itself and creates its member list and packet sender; any
        /// later instance flags itself as a duplicate and removes itself at once, leaving the
        /// original untouched.
        /// </summary>
        private void Awake()
        {
            if (Instance != null)
            {
                Log("Only one instance of a NetworkSession can exist at a time!");
                isDuplicate = true;
                DestroyImmediate(this);
                return;
            }

            Instance = this;
            Exists = true;
            members = new List<SessionMember>();
            packetSender = new PacketSender();
            timeoutEnabled = Network.Session.TimeoutEnabled;
        }

        /// <summary>
        /// Destroys each member's GameObject, lets the subclass release subscriptions, then raises
        /// OnEnd and clears Exists.
        /// </summary>
        private void OnDestroy()
        {
            if (isDuplicate) return;

            for (int i = 0; i < members.Count; i++)
                Destroy(members[i].gameObject);

            OnSessionDestroyed();

            Log("Session ended");
            OnEnd?.Invoke();
            Exists = false;
        }

        /// <summary>
        /// Once the disconnect signal is being sent, neither paused ticking nor the debug toggle
        /// runs.
        /// </summary>
        private void Update()
        {
            if (disconnecting) return; // early out if we sent our signal and are waiting

            // tick here if we are paused, and as such not ticking in FixedUpdate()
            if (Mathf.Approximately(Time.timeScale, 0f))
            {
                pausedGameTickTimer += Time.unscaledDeltaTime;
                // Example: with fixedDeltaTime 0.02 and a 0.05 s frame, two ticks run and 0.01 s
                // carries into the next frame.
                while (pausedGameTickTimer >= Time.fixedDeltaTime)
                {
                    pausedGameTickTimer -= Time.fixedDeltaTime;
                    Tick();
                }
            }
            else
            {
                // Reset so time left over from an earlier pause cannot cause a burst of ticks when
                // the next pause begins.
                pausedGameTickTimer = 0f;
            }

            // Holding F1 and pressing period toggles ping graph drawing on every member.
            if (Input.GetKey(KeyCode.F1) && Input.GetKeyDown(KeyCode.Period))
            {
                debugDrawGraphs = !debugDrawGraphs;
                foreach (var member in members)
                    member.DrawPingGraphs = debugDrawGraphs;
            }
        }

        /// <summary>
        /// FixedUpdate stops running while timeScale is zero, which is why Update ticks during a
        /// pause.
        /// </summary>
        private void FixedUpdate()
        {
            if (disconnecting) return;
            Tick();
        }

        /// <summary>
        /// Runs only after BeginAsync succeeded. The tick number increments before members are
        /// checked, so packets written from OnTick handlers carry the new number.
        /// </summary>
        private void Tick()
        {
            if (!initialized) return;

            tickNumber++;

            // Walks backwards because DisconnectMember removes entries from members; a timeout is
            // reported in preference to a manual disconnect when both are set.
            for (int i = members.Count - 1; i >= 0; i--)
            {
                var member = members[i];
                if (member.HasTimedOut)
                    DisconnectMember(member.Id, DisconnectReason.TimedOut);
                else if (member.Disconnected)
                    DisconnectMember(member.Id, DisconnectReason.ManualDisconnection);
            }

            // The subclass hook runs before external OnTick subscribers.
            OnSessionTick();
            OnTick?.Invoke();
        }

        /// <summary>
        /// The header carries the current session id, channel and tick number, and the message is
        /// serialized right after it in the shared buffer.
        /// </summary>
        private void WriteToPacketSender(NetworkData d, NetworkChannel channel)
        {
            var header = new PacketHeader(sessionId, channel, TickNumber);
            packetSender.Write(header, d);
        }

        protected void Log(string msg) => Debug.Log($"NetworkSession: {msg}");

        /// <summary>
        /// A repeated id is logged and ignored, so each id appears at most once in members. The new
        /// member is a GameObject parented to the session at zero local offset, named after the
        /// service username, and it takes the current timeout setting before OnMemberJoined fires.
        /// </summary>
        protected void ConnectMember(NetworkUserId memberId)
        {
            if (members.Any(m => m.Id == memberId))
            {
                Log($"Attempted to connect member (id = {memberId}) to session, but"
                    + " they are already in the session!");
                return;
            }

            string username = Network.Service.GetUsernameById(memberId);

            var prefab = new GameObject($"Member ({username})");
            var prefabTransform = prefab.transform;
            prefabTransform.parent = transform;
            prefabTransform.localPosition = Vector3.zero;
            prefabTransform.localRotation = Quaternion.identity;

            var member = prefab.AddComponent<SessionMember>();
            member.Id = memberId;
            member.TimeoutEnabled = timeoutEnabled;
            members.Add(member);

            Log($"Member joined ({username}).");

            OnMemberJoined?.Invoke(memberId);
        }

        /// <summary>
        /// An unknown id is logged and ignored. The member is removed from the list before its
        /// GameObject is destroyed. The subclass hook then runs before OnMemberLeft, and if the
        /// departing id is the host, the whole session ends.
        /// </summary>
        protected void DisconnectMember(NetworkUserId memberId, DisconnectReason disconnectReason)
        {
            SessionMember member = null;
            foreach (var m in members)
                if (m.Id == memberId)
                {
                    member = m; break;
                }

            if (member == null)
            {
                Log($"Attempted to disconnect member from session, but the specified member (id = {memberId}) does not exist!");
                return;
            }

            members.Remove(member);
            Destroy(member.gameObject);

            string username = Network.Service.GetUsernameById(member.Id);
            Log($"Member disconnected (name: {username},"
                + $" reason: {disconnectReason},"
                + $" remaining members: {members.Count})");

            OnMemberDisconnected(memberId, disconnectReason);
            OnMemberLeft?.Invoke(memberId, disconnectReason);

            if (memberId == hostId) // if the host of the session disconnects, end the entire session
                End();
        }

        internal async 
        Task<bool> BeginAsync(NetworkUserId hostId, 
                              NetworkSessionId? sessionId = null)
        {
            // Raised first so that an EndAsync called meanwhile waits instead of tearing down
            // mid-start.
            initializing = true;
            this.hostId = hostId;

            bool host = hostId == Network.Service.UserId;

            // A session id is only specified when a host is migrating users
            if (sessionId.HasValue)
            {
                this.sessionId = sessionId.Value;
            }
            else
            {
                // A null result from the subclass aborts the start and returns false without
                // calling InitializeAsync.
                NetworkSessionId? idAttempt = await GenerateSessionId();
                if (idAttempt == null)
                {
                    initializing = false;
                    return false;
                }
                else
                {
                    this.sessionId = idAttempt.Value;
                }
            }

            bool success = await InitializeAsync();
            if (success)
            {
                string hostName = Network.Service.GetUsernameById(hostId);
                Log(host ? 
                    $@"Hosted session (host: {hostName}, session ID: {this.sessionId})" 
                    : 
                    $@"Joined remote session (host ID: {hostId}, session ID: {this.sessionId})");

                // OnStart fires before the host's own member is added below.
                OnStart?.Invoke();
            }

            // if we're hosting, connect our own session member, otherwise assume that the newly
            // hosted session knows about the member and will send connect messages if it migrates
            // the session.
            if (host && success)
                ConnectMember(hostId);

            initializing = false;
            // Set only at the very end, so Tick stays idle until the whole start sequence,
            // including connecting the host, has finished; a failed start leaves it false.
            initialized = success;

            return success;
        }


        internal async Task<bool> EndAsync()
        {
            // Polls every millisecond until a running BeginAsync completes, so teardown never
            // overlaps initialization.
            while (initializing)
                await Task.Delay(1);

            // With no members there is nobody to notify, and the component is destroyed at once.
            if (members.Count > 0)
            {
                // Let other members know we are leaving, and await a response.
                Log($"Sending disconnect signal..");
                var signal = ScriptableObject.CreateInstance<DisconnectSignal>();
                // Setting this stops both Update and FixedUpdate from ticking while the signal is
                // broadcast.
                disconnecting = true;
                disconnectElapsed = 0f;

                // Elapsed time is counted rather than measured. Adding 0.06 s per send gives 17
                // sends (elapsed 0 through 0.96) before 1.02 exceeds the one-second limit.
                while (disconnectElapsed <= DisconnectSignalDuration)
                {
                    SendToAll(NetworkChannel.Internal.Disconnect, signal);
                    disconnectElapsed += 60 / 1000f;
                    await Task.Delay(60); // temp hack so editor doesn't hang on End()
                }

                Destroy(signal);
            }

            // Unity defers Destroy to the end of the frame, so OnDestroy and OnEnd run after
            // Instance has been cleared below.
            Destroy(this);
            Instance = null;
            return true;
        }

        /// <summary>
        /// Fire-and-forget wrapper for callers that cannot await; DisconnectMember uses it when the
        /// host leaves.
        /// </summary>
        internal async void End()
        {
            await EndAsync();
            return;
        }

        /// <summary>
        /// Only the host may migrate; anyone else gets an already-completed false result and the
        /// subclass is not called.
        /// </summary>
        internal Task<bool> MigrateUsers(NetworkSessionId newSessionId)
        {
            if (!IsHost)
            {
                Log("Attemped to migrate session, but we are not the host of the current session!");
                return Task.FromResult(false);
            }

            return MigrateUsersAsync(newSessionId);
        }

        /// <summary>
        /// Each call serializes the message afresh, stamped with the current tick, before sending
        /// to the one recipient.
        /// </summary>
        internal void Send(NetworkUserId recipient, NetworkChannel channel, NetworkData d)
        {
            // Don't send data to ourselves
            if (Network.Service.UserIsLocal(recipient))
                return;

            WriteToPacketSender(d, channel);
            packetSender.Send(recipient);
        }

        /// <summary>
        /// Serializes once and sends the same buffer to every member that is not local, so the cost
        /// of serializing does not grow with the member count.
        /// </summary>
        internal void SendToAll(NetworkChannel channel, NetworkData d)
        {
            WriteToPacketSender(d, channel);
            for (int i = 0; i < members.Count; i++)
                if (!members[i].IsLocal)
                    packetSender.Send(members[i].Id);
        }

        internal SessionMember GetMember(NetworkUserId memberId)
        {
            for (int i = 0; i < members.Count; i++)
            {
				SessionMember m = members[i];
                if (m.Id == memberId)
                    return m;
            }

            return null;
        }

        /// <summary>
        /// An index at or beyond the member count yields the default id instead of an exception.
        /// </summary>
        internal NetworkUserId GetMemberId(int index) =>
            index < members.Count ? members[index].Id : default;

        /// <summary>
        /// Returns -1 when the id is not a member.
        /// </summary>
        internal int GetMemberIndex(NetworkUserId memberId)
        {
            for (int i = 0; i < members.Count; i++)
                if (members[i].Id == memberId)
                    return i;

            return -1;
        }

        /// <summary>
        /// Hands the subscription to the member's own data events for type T on that channel; an
        /// unknown member is logged and nothing is subscribed.
        /// </summary>
        internal void SubscribeToReceiveEvent<T>(NetworkUserId memberId, NetworkChannel channel,
            OnDataReceived onReceived, bool singlePacketPerFrame) where T : NetworkData, new()
        {
            SessionMember member = GetMember(memberId);
            if (member == null)
            {
                Log($"Attempted to subscribe to event for receiving member data, but the specified member (id = {memberId}) does not exist!");
                return;
            }

            member.SubscribeToDataEvent<T>(channel, onReceived, singlePacketPerFrame);
        }

        /// <summary>
        /// Mirrors SubscribeToReceiveEvent: an unknown member is logged and nothing changes.
        /// </summary>
        internal void UnsubscribeFromReceiveEvent(NetworkUserId memberId, NetworkChannel channel,
            OnDataReceived onReceived)
        {
            SessionMember member = GetMember(memberId);
            if (member == null)
            {
                Log($"Attempted to unsubscribe from event for receiving member data, but the specified member (id = {memberId}) does not exist!");
                return;
            }

            member.UnsubscribeFromDataEvent(channel, onReceived);
        }

        // These methods below are Unity Editor shortcuts for connecting to specific dev users
        [ContextMenu("End session")]
        void ContextEndSession()
        {
            Debug.Log("ContextEndSession");
            Network.Session.End();
        }

        /// <summary>
        /// Invites each of the four dev users except the local one, and all four when the local
        /// user is not a dev user. On platforms without a dev list, each invite receives the
        /// default id.
        /// </summary>
        [ContextMenu("Invite all")]
        void InviteAllDevUsers()
        {
            Debug.Log("InviteAll");
            TorvizaDevUser user = DevUsers.GetDevUser(Network.Service.UserId);
            if (user != TorvizaDevUser.Dev1) InviteDevUser1();
            if (user != TorvizaDevUser.Dev2) InviteDevUser2();
            if (user != TorvizaDevUser.Dev3) InviteDevUser3();
            if (user != TorvizaDevUser.Dev4) InviteDevUser4();
        }

        [ContextMenu("Invite TorvizaDev1")]
        void InviteDevUser1()
        {
            Debug.Log("InviteDevUser1");
            Invite(DevUsers.GetDevUserId(TorvizaDevUser.Dev1));
        }

        [ContextMenu("Invite TorvizaDev2")]
        void InviteDevUser2()
        {
            Debug.Log("InviteDevUser2");
            Invite(DevUsers.GetDevUserId(TorvizaDevUser.Dev2));
        }

        [ContextMenu("Invite TorvizaDev3")]
        void InviteDevUser3()
        {
            Debug.Log("InviteDevUser3");
            Invite(DevUsers.GetDevUserId(TorvizaDevUser.Dev3));
        }

        [ContextMenu("Invite TorvizaDev4")]
        void InviteDevUser4()
        {
            Debug.Log("InviteDevUser4");
            Invite(DevUsers.GetDevUserId(TorvizaDevUser.Dev4));
        }
    }
}
