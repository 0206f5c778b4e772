/*
 * A GameManager with no game mode, driven by inspector toggles to host a network session, end it,
 * or invite friends into it. Update resets each toggle after acting, so one tick triggers one
 * call. Awake clears the roster, turns off network timeouts and subscribes to session end;
 * OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using SBM.Shared.Networking;
using UnityEngine;
using Torviza.Networking;
using SBM.Shared.Input;

namespace SBM.Shared.Tests
{
    public class GameManagerNetworkPartyModeTest : GameManager
    {
        protected override GameModeType GameModeType => GameModeType.None;
        [Header("Networking")]
        [SerializeField]
        int maxPlayersInSession = 4;
        [SerializeField]
        SessionAccess hostAccessType = SessionAccess.Public;

        [SerializeField]
        bool hostNetworkSession;

        [SerializeField]
        bool endNetworkSession;

        [SerializeField]
        bool inviteFriends;

        List<NetworkUserId> friends;

        protected override void Awake()
        {
            PlayerRoster.Clear();
            friends = new List<NetworkUserId>();
            // The handler is removed in OnDestroy so a destroyed manager is not called when a
            // session ends.
            NetworkSystem.OnSessionEnded += OnNetworkSessionEnded;
            NetworkSystem.TimeoutEnabled = false;
            base.Awake();
        }

        protected override void OnDestroy()
        {
            NetworkSystem.OnSessionEnded -= OnNetworkSessionEnded;
            base.OnDestroy();
        }

        protected override void Update()
        {
            base.Update();

            if (hostNetworkSession)
            {
                hostNetworkSession = false;
                Network.Session.HostAsync(maxPlayersInSession, hostAccessType);
            }
            if (endNetworkSession)
            {
                // The round is ended locally before the session end is requested.
                EndRound();
                endNetworkSession = false;
                Network.Session.EndAsync();
            }

            if (inviteFriends)
            {
                inviteFriends = false;
                Network.Service.GetFriends(friends, false);
                foreach (var friend in friends)
                    Network.Session.Invite(friend);
            }
        }

        /// <summary>
        /// The round is ended only if it is running, then every player is destroyed.
        /// </summary>
        private void OnNetworkSessionEnded()
        {
            if (RoundState == RoundState.Started)
                EndRound();

            Player.DestroyAll();
        }
    }
}
