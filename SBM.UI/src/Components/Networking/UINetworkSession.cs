using Torviza.Networking;
using SBM.Shared.Networking;
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Components.Networking
{
    /// <summary>
    /// Exposes various session functions to external UI Elements.<br/>
    /// Allows users to:<br/>
    /// - host a new network session<br/>
    /// - leave a network session<br/>
    /// - invite friends to the network session from platforms supported invitation methods<br/>
    /// - Change all of the varying session access levels.
    /// </summary>
    public class UINetworkSession : MonoBehaviour
    {
        [UnityEngine.Header("Host config")]

        [SerializeField] private int maxUsers = 4;
        [SerializeField] private SessionAccess access = SessionAccess.FriendsOnly;

        #region Events

        [SerializeField]
        private UnityEvent onSessionHosted;

        private Coroutine cInviteFriend;

        private void OnEnable()
        {
            NetworkSystem.OnSessionHosted += OnSessionHosted;
        }

        private void OnDisable()
        {
            if (cInviteFriend != null)
            {
                StopCoroutine(cInviteFriend);
            }

            NetworkSystem.OnSessionHosted -= OnSessionHosted;
        }

        private void OnSessionHosted()
        {
            onSessionHosted?.Invoke();
        }

        #endregion Events

        #region Factory

        /// <summary>
        /// Hosts a new network session with the current <see cref="maxUsers"/> and the current
        /// <see cref="access"/> settings.
        /// </summary>
        public void HostSession()
        {
            NetworkSystem.HostSession(maxUsers, access);
        }

        /// <summary>
        /// Ends the current network session for the user (remote users & server disconnect).
        /// </summary>
        public void EndSession()
        {
            if (!NetworkSystem.IsInSession)
            {
                return;
            }

            NetworkSystem.EndSession();
        }

        /// <summary>
        /// Invites users to the current active network-session through the platform system's Invitation<br/>
        /// function.<br/>
        /// Automatically hosts a session if not in a network session already.<br/>
        /// See <see cref="HostSession"/> for the associated configuration settings used<br/>
        /// when auto-hosting a session. The default config is SessionAccess.FriendsOnly.
        /// </summary>
        public void InviteFriend()
        {
            if (cInviteFriend != null)
            {
                StopCoroutine(cInviteFriend);
            }

            cInviteFriend = StartCoroutine(IEInviteFriend());

            System.Collections.IEnumerator IEInviteFriend()
            {
                if (!NetworkSystem.IsInSession)
                {
                    HostSession();
                    yield return new WaitUntil(() => NetworkSystem.IsInSession);
                }

                NetworkSystem.InviteViaServiceOverlay();
            }
        }

        private void SetAccess(SessionAccess sessionAccess)
        {
            access = sessionAccess;

            if (NetworkSystem.IsInSession && NetworkSystem.IsHost)
            {
                NetworkSystem.SetSessionAccess(access);
            }
        }

        #endregion Factory

        #region Set Access

        /// <summary>
        /// Sets the network session access to SessionAccess.Locked (No joins regardless).
        /// </summary>
        public void SetAccess_Locked()
        {
            SetAccess(SessionAccess.Locked);
        }

        /// <summary>
        /// Sets the network session access to SessionAccess.InviteOnly (Invites from network platform-APIs)
        /// </summary>
        public void SetAccess_InviteOnly()
        {
            SetAccess(SessionAccess.InviteOnly);
        }

        /// <summary>
        /// Sets the network session access to SessionAccess.FriendsOnly (Friends platform level)
        /// </summary>
        public void SetAccess_FriendsOnly()
        {
            SetAccess(SessionAccess.FriendsOnly);
        }

        /// <summary>
        /// Sets the network session access to SessionAccess.Public (Any players based on platform policy level)
        /// </summary>
        public void SetAccess_Public()
        {
            SetAccess(SessionAccess.Public);
        }

        #endregion Set Access
    }
}
