/*
 * Relays NetworkSystem's static events to UnityEvents set in the inspector, so each prefab can
 * wire its own UI reactions without code. Handlers are subscribed in OnEnable and removed in
 * OnDisable, so a disabled object hears nothing and re-enabling does not subscribe twice. Each
 * handler checks whether the user is remote or host, turns the user id into a remote-user index
 * with NetworkSystem.GetRemoteUserIndex, and invokes the matching events. One network event can
 * fire several UnityEvents in a fixed order: a remote host that times out fires
 * onRemoteUserDisconnected, onRemotePlayerTimedOut, onHostLeft, onConnectionToHostTimedOut, then
 * onRemoteUserCountChanged.
 */
using Torviza.Networking;
using SBM.Shared;
using SBM.Shared.Networking;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Components.Networking
{
    /// <summary>
    /// A component for hooking UI events up to network-system events.<br/>
    /// Enables prefab-specific code to remain hooked to the network system.<br/>
    /// a UINetworkEventResponder should be configured for every unique prefab that<br/>
    /// requires a respond to network-system events.
    /// </summary>
    public class UINetworkEventResponder : MonoBehaviour
    {
        #region Session Events

        [UnityEngine.Header("Session events")]

        [SerializeField] private UnityEvent onSessionStarted;
        [SerializeField] private UnityEvent onSessionJoined;
        [SerializeField] private UnityEvent onSessionEnded;

        #endregion Session Events

        #region Remote User Events

        [UnityEngine.Header("Remote user events")]

        [SerializeField] private RemoteUserEvent onRemoteUserConnected;
        [SerializeField] private RemoteUserEvent onRemoteUserDisconnected;
        [SerializeField] private RemoteUserEvent onRemotePlayerManuallyDisconnected;
        [SerializeField] private RemoteUserEvent onRemotePlayerTimeOutStart;
        [SerializeField] private RemoteUserEvent onRemotePlayerTimeOutEnd;
        [SerializeField] private RemoteUserEvent onRemotePlayerTimedOut;
        /// <summary>
        /// Receives NetworkSystem.RemoteUserCount, read only after the other events for that
        /// connection or disconnection have fired.
        /// </summary>
        [SerializeField] private CountChangedEvent onRemoteUserCountChanged;
        [SerializeField] private SceneStateEvent onSceneStateDoesNotMatchRemoteUser;

        #endregion Remote User Events

        #region Host Events

        [UnityEngine.Header("Host events")]

        [SerializeField] private UnityEvent onHostLeft;
        [SerializeField] private UnityEvent onHostChanged;

        /// <summary>
        /// Timeout start and end fire only when the timed-out user reports IsHost;
        /// onConnectionToHostTimedOut fires only from a host disconnect whose reason is TimedOut.
        /// </summary>
        [SerializeField] private UnityEvent onConnectionToHostTimeOutStart;
        [SerializeField] private UnityEvent onConnectionToHostTimeOutEnd;
        [SerializeField] private UnityEvent onConnectionToHostTimedOut;

        /// <summary>
        /// Receives sceneState.TargetSceneIndex, and only when the conflicting remote user is the
        /// host.
        /// </summary>
        [SerializeField] private SceneEvent onRemoteHostTargettingDifferentScene;

        #endregion Host Events

        #region Events

        private void OnEnable()
        {
            NetworkSystem.OnSessionStarted += OnSessionStart;
            NetworkSystem.OnSessionJoined += OnSessionJoined;
            NetworkSystem.OnSessionEnded += OnSessionEnd;

            NetworkSystem.OnUserConnectionReady += OnUserConnected;
            NetworkSystem.OnUserDisconnected += OnUserDisconnected;
            NetworkSystem.OnRemoteUserSceneStateConflict += OnRemoteUserSceneStateConflict;

            NetworkSystem.OnUserTimeoutStart += OnUserTimeoutStart;
            NetworkSystem.OnUserTimeoutEnd += OnUserTimeoutEnd;

            NetworkSystem.OnHostChanged += OnHostChanged;
        }

        /// <summary>
        /// This must mirror OnEnable handler for handler, or the static events keep calling into
        /// this component after it is disabled or destroyed.
        /// </summary>
        private void OnDisable()
        {
            NetworkSystem.OnSessionStarted -= OnSessionStart;
            NetworkSystem.OnSessionJoined -= OnSessionJoined;
            NetworkSystem.OnSessionEnded -= OnSessionEnd;

            NetworkSystem.OnUserConnectionReady -= OnUserConnected;
            NetworkSystem.OnUserDisconnected -= OnUserDisconnected;
            NetworkSystem.OnRemoteUserSceneStateConflict -= OnRemoteUserSceneStateConflict;

            NetworkSystem.OnUserTimeoutStart -= OnUserTimeoutStart;
            NetworkSystem.OnUserTimeoutEnd -= OnUserTimeoutEnd;

            NetworkSystem.OnHostChanged -= OnHostChanged;
        }

        private void OnSessionStart()
        {
            onSessionStarted?.Invoke();
        }

        private void OnSessionJoined()
        {
            onSessionJoined?.Invoke();
        }

        private void OnSessionEnd()
        {
            onSessionEnded?.Invoke();
        }

        /// <summary>
        /// Both arguments are ignored; listeners learn only that the host changed, not who the new
        /// host is.
        /// </summary>
        private void OnHostChanged(NetworkUserId newHostId, NetworkUserInfo info)
        {
            onHostChanged?.Invoke();
        }

        private void OnUserConnected(NetworkUserId id, NetworkUserInfo user)
        {
            // The local user's own connection fires nothing here.
            if (user.IsRemote)
            {
                int index = NetworkSystem.GetRemoteUserIndex(id);
                onRemoteUserConnected?.Invoke(index);
                onRemoteUserCountChanged?.Invoke(NetworkSystem.RemoteUserCount);
            }
        }

        private void OnUserDisconnected(NetworkUserId id, NetworkUserInfo info, DisconnectReason reason)
        {
            if (info.IsRemote)
            {
                int index = NetworkSystem.GetRemoteUserIndex(id);
                onRemoteUserDisconnected?.Invoke(index);

                // Only ManualDisconnection and TimedOut have dedicated events; Session and any
                // other reason fire just the generic disconnect event above.
                switch (reason)
                {
                    case DisconnectReason.ManualDisconnection:
                        onRemotePlayerManuallyDisconnected?.Invoke(index);
                        break;
                    case DisconnectReason.TimedOut:
                        onRemotePlayerTimedOut?.Invoke(index);
                        break;
                    case DisconnectReason.Session:
                    default:
                        break;
                }

                // Host departure is detected here, so a host disconnect fires both the per-user
                // events and the host events.
                if (info.IsHost)
                {
                    onHostLeft?.Invoke();

                    if (reason == DisconnectReason.TimedOut)
                    {
                        onConnectionToHostTimedOut?.Invoke();
                    }
                }

                // The count is read after all per-user and host events have fired.
                onRemoteUserCountChanged?.Invoke(NetworkSystem.RemoteUserCount);
            }
        }

        private void OnRemoteUserSceneStateConflict(NetworkUserId userId, NetworkUserInfo info, SceneState sceneState)
        {
            // Conflicts reported for a non-remote user are dropped entirely.
            if (!info.IsRemote)
            {
                return;
            }

            if (info.IsHost)
            {
                // A host conflict fires this event and then the general mismatch event below as
                // well.
                onRemoteHostTargettingDifferentScene?.Invoke(sceneState.TargetSceneIndex);
            }

            onSceneStateDoesNotMatchRemoteUser?.Invoke(info, sceneState);
        }

        private void OnUserTimeoutStart(NetworkUserId id, NetworkUserInfo info)
        {
            // Unlike the connect and disconnect handlers, the timeout handlers make no IsRemote
            // check, so the index is looked up for whichever user NetworkSystem reports.
            var index = NetworkSystem.GetRemoteUserIndex(id);
            onRemotePlayerTimeOutStart?.Invoke(index);

            if (info.IsHost)
            {
                onConnectionToHostTimeOutStart?.Invoke();
            }
        }

        private void OnUserTimeoutEnd(NetworkUserId id, NetworkUserInfo info)
        {
            var index = NetworkSystem.GetRemoteUserIndex(id);
            onRemotePlayerTimeOutEnd?.Invoke(index);

            if (info.IsHost)
            {
                onConnectionToHostTimeOutEnd?.Invoke();
            }
        }

        #endregion Events
    }

    /// <summary>
    /// UnityEvent sub-class for remote user query results.
    /// </summary>
    [Serializable]
    public class RemoteUserEvent : UnityEvent<int> { }

    /// <summary>
    /// UnityEvent sub-class for scene index query results.
    /// </summary>
    [Serializable]
    public class SceneEvent : UnityEvent<int> { }

    /// <summary>
    /// UnityEvent sub-class for conflicting scene state events.
    /// </summary>
    [Serializable]
    public class SceneStateEvent : UnityEvent<NetworkUserInfo, SceneState> { }

    /// <summary>
    /// UnityEvent sub-class for count event query results.
    /// </summary>
    [Serializable]
    public class CountChangedEvent : UnityEvent<int> { }
}
