using Torviza.Networking;
using SBM.Shared.Networking;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Components.Networking
{
    /// <summary>
    /// Queries network-system remote user count (NetworkSystem.RemoteUserCount) and invokes a UnityEvent based on<br/>
    /// the query result.<br/>
    /// Should be queried after user connect/disconnect event.<br/>
    /// Invokes Events for each matching case.
    /// 
    /// The UnityEvent "onQuery" will always invoke, regardless if the case matched or not.<br/>
    /// If none of the cases matches, the UnityEvent "onNoCaseMatched" is invoked.
    /// 
    /// Example: 2 remote users
    /// Case "CountIs == Equalto, Value = 2"  has and matches event response.   Invokes
    /// Case "CountIs == Equalto, Value = 1"  has and does not match.           Does not invoke
    /// Case "CountIs == Equalto, Value = 0"  has and does not match.           Does not invoke
    /// `onNoCaseMatched`                     has event response                Does not invoke because a case matched
    /// `onQuery`                             has event response                Invokes
    /// </summary>
    public class UINetworkRemoteUserCountQuery : MonoBehaviour
    {
        [SerializeField] private bool queryOnEnable;
        [SerializeField] private bool queryOnNetworkUserEvents;

        [SerializeField] private CountEvent onQuery;
        [SerializeField] private CountQuery[] cases;
        [SerializeField] private CountEvent onNoCaseMatched;

        [Serializable]
        public class CountQuery
        {
            [SerializeField]
            public Compare CountIs;
            [SerializeField]
            public int Value;
            [SerializeField]
            public CountEvent Response;
        }

        [Serializable]
        public enum Compare
        {
            EqualTo,
            NotEqualTo,
            LessThan,
            GreaterThan,
            LessThanOrEqualTo,
            GreaterThanOrEqualTo,
        }

        [Serializable]
        public class CountEvent : UnityEvent<int> { }

        #region Events

        private void OnEnable()
        {
            if (queryOnEnable)
            {
                Query();
            }

            NetworkSystem.OnUserConnectionReady += OnNetworkUserConnected;
            NetworkSystem.OnUserDisconnected += OnNetworkUserDisconnected;
        }

        private void OnDisable()
        {
            NetworkSystem.OnUserConnectionReady -= OnNetworkUserConnected;
            NetworkSystem.OnUserDisconnected -= OnNetworkUserDisconnected;
        }

        private void OnNetworkUserConnected(NetworkUserId id, NetworkUserInfo info)
        {
            if (queryOnNetworkUserEvents)
            {
                Query();
            }
        }

        private void OnNetworkUserDisconnected(NetworkUserId userId, NetworkUserInfo user, DisconnectReason reason)
        {
            if (queryOnNetworkUserEvents)
            {
                Query();
            }
        }

        /// <summary>
        /// Queries <see cref="NetworkSystem.RemoteUserCount"/> and invokes the UnityEvents in each
        /// <see cref="cases"/> instance that matches.
        /// it also invokes the UnityEvent in "onQuery" regardless if a case matched.
        /// </summary>
        [ContextMenu("Query")]
        public void Query()
        {
            int remoteUserCount = NetworkSystem.RemoteUserCount;

            bool anyMatch = false;

            for (int i = 0; i < cases.Length; i++)
            {
                var c = cases[i];
                int n = c.Value;
                bool matches = false;

                switch (c.CountIs)
                {
                    case Compare.EqualTo:
                        if (remoteUserCount == n)
                        {
                            matches = true;
                        }

                        break;
                    case Compare.NotEqualTo:
                        if (remoteUserCount != n)
                        {
                            matches = true;
                        }

                        break;
                    case Compare.LessThan:
                        if (remoteUserCount < n)
                        {
                            matches = true;
                        }

                        break;
                    case Compare.GreaterThan:
                        if (remoteUserCount > n)
                        {
                            matches = true;
                        }

                        break;
                    case Compare.LessThanOrEqualTo:
                        if (remoteUserCount <= n)
                        {
                            matches= true;
                        }

                        break;
                    case Compare.GreaterThanOrEqualTo:
                        if (remoteUserCount >= n)
                        {
                            matches= true;
                        }

                        break;
                }

                if (matches)
                {
                    anyMatch = true;
                    c.Response?.Invoke(remoteUserCount);
                }
            }

            if (!anyMatch)
            {
                onNoCaseMatched?.Invoke(remoteUserCount);
            }

            onQuery?.Invoke(remoteUserCount);
        }
        #endregion Events
    }
}
