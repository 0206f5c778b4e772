/*
 * Implements the network service over Steamworks: Steam client startup and shutdown, P2P packet
 * traffic, friend and username lookups, and session discovery through SteamLobbyHelper.
 * OnServiceAwake must run first; it allocates the buffers, splitter and joiner the later methods
 * use, subscribes to Steam callbacks, initialises the client and relay access, and sets the user
 * id. Outgoing messages are split into chunks no larger than MaxPacketSize and sent unreliably.
 * Incoming chunks are pumped in ReceivePackets and reassembled per sender before being handed to
 * Receive. Update logs relay status changes and drops stale partial reassemblies, and
 * OnServiceDestroyed unhooks everything and shuts the client down.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks;
using Steamworks.Data;
using UnityEngine;
using Unity.Services.Analytics;

namespace Torviza.Networking.Steam
{
    /// <summary>
    /// <see cref="NetworkService"/> implementation with Steamworks Facepunch.
    /// </summary>
    internal sealed class SteamService : ServiceBase
    {
        /// <summary>
        /// Steam Application ID
        /// </summary>
        [Header("Steam")]
        [SerializeField] uint SteamAppId;

        /// <summary>
        /// By default, Steam splits packets bigger than this value into multiple.
        /// </summary>
        const int MaxPacketSize = 1200;

        /// <summary>
        /// How long to wait before discarding old packet joiners.
        /// </summary>
        const float PacketJoinerTimeout = 5;

        /// <summary>
        /// Splits outgoing messages into MaxPacketSize chunks for SendBytes.
        /// </summary>
        private PacketSplitter packetSplitter;
        /// <summary>
        /// Reassembles incoming chunks per sender; the state for one sender is dropped when the P2P
        /// handler reports its session ended.
        /// </summary>
        private PacketJoinerHandler pjh;
        /// <summary>
        /// Output buffer for reassembled messages: 100 × 1200 = 120,000 bytes.
        /// </summary>
        private byte[] tmp;

        private byte[] txBuffer;
        private byte[] rxBuffer;
        /// <summary>
        /// rxSize and rxSenderId are reused as ref outputs of ReadP2PPacket for each packet read.
        /// </summary>
        private uint rxSize;
        private SteamId rxSenderId;

        /// <summary>
        /// Reused scratch list, refilled from Steam on each lookup.
        /// </summary>
        private List<Friend> friends;

        private bool overlayActive;

        private ISteamP2PHandler p2pHandler;

        private SteamNetworkingAvailability sdr_status;

        /// <summary>
        /// Holds a single handler; registering another replaces the reference, but earlier
        /// subscriptions to OnP2PSessionEnded stay attached.
        /// </summary>
        internal void RegisterP2PSessionHandler(ISteamP2PHandler handler)
        {
            p2pHandler = handler;
            p2pHandler.OnP2PSessionEnded += OnP2PSessionClosedByHandler;
        }

        /// <summary>
        /// If Steam requires a relaunch, an analytics event is attempted, with any failure logged,
        /// and the app quits with code 1 before anything else is set up. Callbacks are subscribed
        /// before SteamClient.Init; if Init throws, the app quits and the method returns before Id
        /// is set.
        /// </summary>
        protected override void OnServiceAwake()
        {
            if (!Application.isEditor && SteamClient.RestartAppIfNecessary(SteamAppId))
            {
                try
                {
                    AnalyticsService.Instance.CustomData("SteamClient_RestartAppIfNecessary", new Dictionary<string, object>());
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }

                Log("Restarting app...");
                Application.Quit(1);
                return;
            }

            friends = new List<Friend>();
            packetSplitter = new PacketSplitter(MaxPacketSize);
            pjh = new PacketJoinerHandler(MaxPacketSize);
            tmp = new byte[MaxPacketSize * 100];

            txBuffer = new byte[MaxPacketSize];
            rxBuffer = new byte[MaxPacketSize];

            SteamNetworkingUtils.OnDebugOutput += OnSteamNetworkingDebugOutput;

            SteamServer.OnSteamServersConnected += OnSteamServersConnected;
            SteamServer.OnSteamServersDisconnected += OnSteamServersDisconnected;
            SteamServer.OnSteamServerConnectFailure += OnSteamServerConnectFailure;

            SteamFriends.OnGameOverlayActivated += OnSteamOverlayActivated;

            SteamLobbyHelper.OnInviteReceived += OnSteamLobbyInviteReceived;

            SteamNetworking.OnP2PSessionRequest += OnP2PSessionRequest;
            SteamNetworking.OnP2PConnectionFailed += OnP2PConnectionFailed;

            Dispatch.OnException += OnSteamworksException;

            // Initialize Steam Client
            try
            {
                SteamClient.Init(SteamAppId, false);
            }
            catch (Exception e) // Steamworks throws InitialiseException and DllNotFoundException.
            {
                Log($"ERROR: Unable to initialize Steam client: {e}");
                Application.Quit();
                return;
            }

            Log("Connected to Steam (Id: " + SteamClient.SteamId + ", name: " + SteamClient.Name + ")");

            // Initialize Steam Datagram Relay
            SteamNetworkingUtils.DebugLevel = NetDebugOutput.Msg;
            // Starts Steam Datagram Relay access; OnServiceUpdate then logs each change in its
            // status from the snapshot taken below.
            SteamNetworkingUtils.InitRelayNetworkAccess();

            sdr_status = SteamNetworkingUtils.Status;

            Id = new NetworkUserId(SteamClient.SteamId);
        }

        /// <summary>
        /// The P2P and Dispatch callbacks are cleared by assigning null, which removes every
        /// handler on them, not only this service's. The client is shut down last, after all
        /// unhooking.
        /// </summary>
        protected override void OnServiceDestroyed()
        {
            SteamNetworkingUtils.OnDebugOutput -= OnSteamNetworkingDebugOutput;

            SteamServer.OnSteamServersConnected -= OnSteamServersConnected;
            SteamServer.OnSteamServersDisconnected -= OnSteamServersDisconnected;
            SteamServer.OnSteamServerConnectFailure -= OnSteamServerConnectFailure;

            SteamFriends.OnGameOverlayActivated -= OnSteamOverlayActivated;

            SteamLobbyHelper.OnInviteReceived -= OnSteamLobbyInviteReceived;

            SteamNetworking.OnP2PSessionRequest = null;
            SteamNetworking.OnP2PConnectionFailed = null;

            Dispatch.OnException = null;

            SteamClient.Shutdown();
        }

        protected override void OnServiceUpdate()
        {
            SteamNetworkingAvailability prev_sdr_status = sdr_status;
            sdr_status = SteamNetworkingUtils.Status;
            if (sdr_status != prev_sdr_status)
            {
                Log($"SDR status changed from [{prev_sdr_status}] to [{sdr_status}]");
            }

            // Clean up old packet joiners
            pjh.DiscardOldPackets(PacketJoinerTimeout);
        }

        /// <summary>
        /// Does nothing unless the client is valid and logged on. RunCallbacks dispatches pending
        /// Steam callbacks, including the lobby events handled in SteamLobbyHelper. The loop drains
        /// every available packet and feeds each chunk to the joiner; Receive gets tmp only when a
        /// message completes, with read as its length.
        /// </summary>
        protected override void ReceivePackets()
        {
            if (!SteamClient.IsValid || !SteamClient.IsLoggedOn)
                return;

            // Get Steam network updates
            SteamClient.RunCallbacks();

            // Pump packets
            while (SteamNetworking.IsP2PPacketAvailable())
            {
                SteamNetworking.ReadP2PPacket(rxBuffer, ref rxSize, ref rxSenderId);

                int read;
                NetworkUserId sender = new NetworkUserId(rxSenderId);
                pjh.ProcessReceivedBytes(sender, rxBuffer, (int)rxSize, tmp, out read, out bool complete);
                if (complete)
                {
                    Receive(sender, tmp, read);
                }
            }
        }

        protected override event Action OnSessionInviteReceived;

        /// <summary>
        /// Each chunk goes on channel 0 as UnreliableNoDelay, so chunks can be lost or reordered;
        /// send failures are logged only in the editor or debug builds.
        /// </summary>
        internal override void SendBytes(NetworkUserId recipient, byte[] bytes, int count)
        {
            packetSplitter.SplitPacket(bytes, count);

            for (int i = 0; i < packetSplitter.SplitCount; i++)
            {
                packetSplitter.GetSplit(i).Read(txBuffer, 0, out int read);
                bool success = SteamNetworking.SendP2PPacket((ulong)recipient, txBuffer, read, 0, P2PSend.UnreliableNoDelay);
                if (Application.isEditor || Debug.isDebugBuild)
                {
                    if (!success)
                        Log("ERROR! Failed to send packet");
                }
            }
        }

        private void OnSteamNetworkingDebugOutput(NetDebugOutput type, string msg)
        {
            Log($"SteamNetworking debug output: ({type}) {msg}");
        }

        private void OnSteamServersConnected()
        {
            Log("Connected to Steam");
        }
        
        private void OnSteamServersDisconnected(Result result)
        {
            Log("Disconnected from Steam (" + result + ")");
        }

        private void OnSteamServerConnectFailure(Result result, bool stillTrying)
        {
            Log("Steam connection failure (" + result + ", " + (stillTrying ? "still trying to connect" : "given up") + " )");
        }

        /// <summary>
        /// Rethrows Steamworks dispatch exceptions wrapped with their message and stack trace, so
        /// they surface instead of being swallowed.
        /// </summary>
        private void OnSteamworksException(Exception exception)
        {
            throw new Exception("Steamworks exception: " + exception.Message + ". Stack trace:\n" + exception.StackTrace, exception);
        }

        private void OnSteamOverlayActivated(bool activated)
        {
            overlayActive = activated;
        }

        private void OnSteamLobbyInviteReceived()
        {
            OnSessionInviteReceived?.Invoke();
        }

        /// <summary>
        /// Sessions are accepted only when a handler is registered and allows the request; with no
        /// handler, every request goes unanswered.
        /// </summary>
        private void OnP2PSessionRequest(SteamId steamId)
        {
            if (p2pHandler != null)
            {
                p2pHandler.HandleP2PRequest(steamId, out bool allow);
                if (allow)
                {
                    SteamNetworking.AcceptP2PSessionWithUser(steamId);
                }
            }
            
        }

        private void OnP2PConnectionFailed(SteamId steamId, P2PSessionError error)
        {
            p2pHandler?.HandleP2PConnectionFailed(steamId, error);
        }

        private void OnP2PSessionClosedByHandler(SteamId steamId)
        {
            pjh.DestroyPacketJoinerForSender(new NetworkUserId(steamId));
        }

        // Service implementation

        internal override bool OverlayIsActive() => overlayActive;
        internal override bool IsConnected() => SteamClient.IsValid;
        internal override string GetServiceName() => "Steam";
        internal override string GetUsername() => IsConnected() ? SteamClient.Name : null;

        /// <summary>
        /// Resolves our own id first, then refreshes and searches the friends list, then falls back
        /// to the recorded lobby members. Returns null when nothing matches or when the client is
        /// not connected.
        /// </summary>
        internal override string GetUsernameById(NetworkUserId id)
        {
            if (id == Id)
                return GetUsername();

            if (IsConnected())
            {
                friends.Clear();
                friends.AddRange(SteamFriends.GetFriends());

                foreach (var friend in friends)
                {
                    if (friend.Id == id)
                        return friend.Name;
                }

                // If nobody in Steam friends list matches, check steam lobby members as a fallback
                if (SteamLobbyHelper.InLobby)
                {
                    var user = SteamLobbyHelper.GetLobbyMember((ulong)id);
                    if (user != null)
                        return user.Value.Name;
                }
            }

            return null;
        }

        /// <summary>
        /// Clears the caller's list first; offline friends are included only when requested.
        /// </summary>
        internal override void GetNetworkFriends(List<NetworkUserId> friendsOutput, bool includeOffline = false)
        {
            friendsOutput.Clear();

            friends.Clear();
            friends.AddRange(SteamFriends.GetFriends());

            foreach (Friend f in friends)
            {
                if (includeOffline || f.IsOnline)
                {
                    NetworkUserId user = new NetworkUserId(f.Id);
                    friendsOutput.Add(user);
                }
            }
        }

        /// <summary>
        /// Returns null when the query returns null or no lobbies. With ignoreFullSessions set,
        /// lobbies with MemberCount ≥ MaxMembers are dropped, so 4 of 4 is skipped while 3 of 4 is
        /// kept; when every lobby is full, the result is an empty array rather than null.
        /// </summary>
        internal override async Task<NetworkSessionId[]> FetchSessionList(Region region, bool ignoreFullSessions, params SessionQueryFilter[] filters)
        {
            Lobby[] results = await SteamLobbyHelper.FetchLobbyList(region, filters);

            if (results == null)
                return null;

            if (results.Length == 0)
                return null;

            List<NetworkSessionId> ids = new List<NetworkSessionId>();
            foreach (var lobby in results)
            {
                if (!ignoreFullSessions || lobby.MemberCount < lobby.MaxMembers)
                {
                    ids.Add(new NetworkSessionId(lobby.Id));
                }
            }
            return ids.ToArray();
        }

        internal override void AcceptLastInvitation() => SteamLobbyHelper.AcceptLobbyInvitation();


        /// <summary>
        /// Handles a launch started from a Steam invite by reading the lobby id from the
        /// command-line arguments.
        /// </summary>
        protected override void OnPreLaunchInvitationAccepted() => SteamLobbyHelper.AcceptLobbyInvitationViaCommandLineArgs();
    }
}
