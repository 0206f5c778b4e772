/*
 * Shows a player's name in a Text. During play it uses the roster username when remote players
 * exist, and otherwise a localized default name with the player number substituted in.
 */
using UnityEngine;
using UnityEngine.UI;
using SBM.Shared;
using Torviza.Utilities;
using UnityEngine.Localization;
using System;

namespace SBM.UI.Components
{
[RequireComponent(typeof(Text))]
public class UIPlayerName : MonoBehaviour
{
    [SerializeField]
    private int playerNumber;

    [SerializeField, HideInInspector]
    private Text text;

    [SerializeField]
    private LocalizedString locString_PlayerX;

    [SerializeField]
    private string locString_PlayerX_replaceStr;

    private void OnValidate()
    {
        Refresh();
    }

    private void Reset()
    {
        text = GetComponent<Text>();
    }

    private void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        string defaultName = locString_PlayerX.GetLocalizedString();
        // For example, with replace string "#" and playerNumber 2, a localized "Player #" becomes
        // "Player 2"; an empty replace string leaves the text unchanged.
        if (!string.IsNullOrEmpty(locString_PlayerX_replaceStr))
            defaultName = defaultName.Replace(locString_PlayerX_replaceStr, playerNumber.ToString());

        if (Application.isPlaying)
        {
            var profile = PlayerRoster.GetProfile(playerNumber);

            // If there is no profile for this number, the text keeps its previous value.
            if (profile != null)
            {
                var name = PlayerRoster.RemotePlayerCount > 0 ? profile.Username : defaultName;

                text.text = name;
            }
        }
        else
        {
            text.text = defaultName;
        }
    }

    public void OverrideText(string s)
    {
        text.text = s;
    }
}
}
