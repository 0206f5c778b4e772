using SBM.Shared.Networking;
using UnityEngine;

namespace SBM.UI.Components.Networking
{
    /// <summary>
    /// Accepts a pending pre-launch invitation when the game has been launched<br/>
    /// (cold-launch) as a result of it.
    /// </summary>
    public class UINetworkAcceptPreLaunchInvitation : MonoBehaviour
    {
        private void Start()
        {
            NetworkSystem.AcceptPreLaunchInvitation();
        }
    }
}
