/*
 * Writes a remote network user's name, chosen by index, into the attached Text on enable or on
 * demand.
 */
using Torviza.Utilities;
using SBM.Shared.Networking;
using UnityEngine;
using UnityEngine.UI;

namespace SBM.UI.Components
{
[RequireComponent(typeof(Text))]
public class UIRemotePlayerName : MonoBehaviour
{
    [SerializeField]
    private int remoteUserIndex;

    private void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        // Outside a session, or with no remote users, the text keeps its previous value.
        if (NetworkSystem.IsInSession == false)
            return;

        if (NetworkSystem.RemoteUserCount <= 0)
            return;

        var name = NetworkSystem.GetUsername(NetworkSystem.GetRemoteUserId(remoteUserIndex));
        GetComponent<Text>().text = name;
    }
}
}
