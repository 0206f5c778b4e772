using SBM.Shared.Networking;
using UnityEngine;
using UnityEngine.UI;
using static SBM.Shared.PlayerRoster;

namespace SBM.UI.Components.PlayerIcon
{
    /// <summary>
    /// Sets the image sprite to the correct image based on the remote players' number.
    /// </summary>
    public class UIRemotePlayerIcon : UIPlayerIcon
    {
        #region Remote player

        [UnityEngine.Header("Remote player")]

        [SerializeField]
        private int remoteUserIndex;

        /// <summary>
        /// The index of the remote user in the network system.<br/>
        /// ie: [0, 1, 2] for three remote users.
        /// </summary>
        public int RemoteUserIndex
        {
            get => remoteUserIndex;
            set => remoteUserIndex = value;
        }

        [SerializeField]
        private int remoteUserLocalPlayerIndex;

        /// <summary>
        /// The co-op local player index.
        /// </summary>
        public int RemoteUserLocalPlayerIndex
        {
            get => remoteUserLocalPlayerIndex;
            set => remoteUserLocalPlayerIndex = value;
        }

        #endregion Remote player

        #region Events

        private void OnEnable()
        {
            Refresh();
        }

        #endregion Events

        #region Factory

        /// <summary>
        /// Sets the player icon to the player number based on the assigned<br/>
        /// <see cref="remoteUserIndex"/> and <see cref="remoteUserLocalPlayerIndex"/>.
        /// </summary>
        public void Refresh()
        {
            if (!NetworkSystem.IsInSession || NetworkSystem.RemoteUserCount <= 0)
            {
                return;
            }

            var networkUserId = NetworkSystem.GetRemoteUserId(remoteUserIndex);
            var profile = GetProfile(networkUserId, remoteUserLocalPlayerIndex);

            if (profile != null)
            {
                SetPlayerNumber(profile.PlayerNumber);
            }
        }

        #endregion Factory
    }
}
