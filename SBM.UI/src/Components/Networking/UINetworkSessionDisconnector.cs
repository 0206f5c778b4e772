using SBM.Shared.Networking;
using UnityEngine;

namespace SBM.UI.Components.Networking
{
    /// <summary>
    /// Flexible button designed to automate ending a network session.<br/>
    /// Used in pause menu for disconnecting players from a session or auto-returning<br/>
    /// remote users back to the main menu when a host leaves the network session.
    /// </summary>
    public class UINetworkSessionDisconnector : MonoBehaviour
    {
        public void DisconnectFromNetworkSession()
        {
            NetworkSystem.EndSession();
        }
    }
}
