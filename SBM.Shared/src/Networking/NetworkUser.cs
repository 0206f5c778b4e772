/*
 * Represents one connected user, local or remote, and holds the network data received for it.
 * ReceiveData stores each incoming NetworkData in Data, hooks the badge and UI change events the
 * first time those types arrive, and raises OnConnectionReady when a required type arrives and the
 * user counts as ready. IsReady, SceneIsSynced, Badges and LocalPlayerCount read that stored data.
 * The exception is the editor with debug set, where they return DebugConfig values instead.
 */
using Torviza.Networking;
using SBM.Shared.Networking.Data;
using SBM.Shared.Save;
using System;
using UnityEngine;

namespace SBM.Shared.Networking
{
    [Serializable]
    public class NetworkUser
    {
        [SerializeField] private NetworkUserId id;
        [SerializeField] private bool isLocal;
        [SerializeField] private NetworkUserData data;
        [SerializeField] private bool isTimingOut;

        [Header("Debug")]
        [SerializeField] private bool debug;
        /// <summary>
        /// Inspector values that stand in for received data in the editor while debug is on.
        /// </summary>
        [SerializeField] private DebugConfig debugConfig;

        [Serializable]
        public class DebugConfig
        {
            [SerializeField] private bool isReady;
            [SerializeField] private bool isInLocalScene;
            [SerializeField] private Badges badges;
            [SerializeField] private int localPlayerCount;

            public bool IsReady => isReady;
            public bool IsInLocalScene => isInLocalScene;
            public Badges Badges => badges;
            public int LocalPlayerCount => localPlayerCount;
        }

        /// <summary>
        /// User is ready when all <see cref="NetworkData"/> has been received.
        /// </summary>
        public static event Action<NetworkUser> OnConnectionReady;
        public static event Action<NetworkUser, Badge> OnBadgeUnlocked;
        public static event Action<NetworkUser> OnUIDataChanged;

        public NetworkUser(NetworkUserId id, bool isLocal)
        {
            this.id = id;
            this.isLocal = isLocal;
            // Starts with all data slots empty; they fill in as ReceiveData is called.
            Data = new(true);
        }

        public NetworkUserId Id { get { return id; } set => id = value; }

        public bool IsLocal { get { return isLocal; } set => isLocal = value; }

        public NetworkUserData Data { get { return data; } set => data = value; }

        public bool IsTimingOut { get { return isTimingOut; } set => isTimingOut = value; }

        public virtual bool IsReady 
        {
            get 
            {
                if (UnityEngine.Application.isEditor && debug) { return debugConfig.IsReady; }

                // When this object is the host user and the local session is the host, the user
                // counts as ready without having received any data.
                if (Id == Network.Session.HostId && Network.Session.IsHost)
                {
                    return true;
                }

                // Otherwise game, roster and badge data must all have arrived; scene, players and
                // UI data are not required.
                return
                    Data.Game != null &&
                    Data.PlayerRoster != null &&
                    Data.Badge != null;
            }
        }

        public bool SceneIsSynced
        {
            get
            {
                if (UnityEngine.Application.isEditor && debug) { return debugConfig.IsInLocalScene; }

                // Synced when the scene state the user reported equals the local SceneSystem
                // state.
                return
                    Data.Scene != null &&
                    Data.Scene.State == SceneSystem.GetState();
            }
        }

        /// <summary>
        /// The game mode the user plays, from its game data.
        /// </summary>
        public GameModeType GameMode => Data.Game != null ? Data.Game.Mode : GameModeType.None;

        public Badges Badges
        {
            get
            {
                if (UnityEngine.Application.isEditor && debug) { return debugConfig.Badges; }

                if (Data.Badge == null) { return null; }

                return Data.Badge.Badges;
            }
        }

        public int LocalPlayerCount
        {
            get
            {
                if (UnityEngine.Application.isEditor && debug) { return debugConfig.LocalPlayerCount; }

                if (Data.PlayerRoster == null) { return 0; }

                // Counts the roster entries owned by this user's id. For example, a roster with
                // entries for users A, B and A gives 2 for A.
                int playerCount = 0;
                var roster = Data.PlayerRoster.RosterEntries;
                for (int i = 0; i < roster.Count; i++)
                {
                    if (roster[i].NetworkUserId == Id) { playerCount++; }
                }

                return playerCount;
            }
        }

        public T ReceiveData<T>(NetworkData rxd) where T : NetworkData
        {
            // Checked before Set, because Set marks the type as received.
            bool isNewEntry = !data.HasBeenSet<T>();

            data.Set(rxd);

            if (isNewEntry)
            {
                if (rxd is BadgeData badgeData)
                {
                    // Handlers are attached only on the first arrival of each type.
                    badgeData.Badges.OnBadgeUnlocked += (badge) =>
                    {
                        OnBadgeUnlocked?.Invoke(this, badge);
                    };
                }

                else if (rxd is UIData uiData)
                {
                    uiData.OnChanged += () => { OnUIDataChanged?.Invoke(this); };
                }

                // For a user not covered by the host shortcut in IsReady, this fires once, when
                // the last of the three required types first arrives. For the local host, IsReady
                // is already true, so it fires on the first arrival of each of the three.
                if ((rxd is GameData || rxd is BadgeData || rxd is PlayerRosterData) && IsReady)
                {
                    OnConnectionReady?.Invoke(this);
                }
            }

            // The cast throws if rxd is not a T, so callers must pass a T that matches the data's
            // runtime type.
            return (T)rxd;
        }
    }
}
