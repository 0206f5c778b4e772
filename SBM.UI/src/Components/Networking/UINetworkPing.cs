/*
 * Shows one remote user's ping as coloured rich text on the Text on this object, refreshed every
 * pingRefreshTime seconds. The user is found either by position among remote users or by roster
 * player index. The text is cleared when there is no session, when the remote position is past the
 * remote user count, or when the roster profile is local. SetPing clamps the value, turns it into
 * a hue and adds an optional localized label in front.
 */
using SBM.Shared;
using SBM.Shared.Networking;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace SBM.UI.Components.Networking
{
    /// <summary>
    /// Displays the the ping of a remote user by their index.<br/>
    /// Ping is color representative (cool colors - low ping, warm colors - high ping).
    /// </summary>
    public class UINetworkPing : MonoBehaviour
    {
        private enum GetRemoteUserBy
        {
            RemoteUserIndex,
            PlayerIndex,
        }

        [UnityEngine.Header("Get remote user")]

        [SerializeField] private GetRemoteUserBy getRemoteUserBy;
        /// <summary>
        /// Interpreted through getRemoteUserBy: a zero-based position among remote users, or a
        /// PlayerRoster player index.
        /// </summary>
        [SerializeField] private int index;
        /// <summary>
        /// The elapsed remainder is carried over: with 0.5 and 0.52 accumulated, Refresh runs and
        /// 0.02 is kept. A value of zero or less refreshes every frame.
        /// </summary>
        [SerializeField] private float pingRefreshTime;
        private float refreshElapsed;

        [UnityEngine.Header("Text (localized)")]

        [SerializeField] private bool showValueOnly;
        [SerializeField] private LocalizedString locString_Ping;
        [SerializeField] private LocalizedString locString_Colon;

        [UnityEngine.Header("Ping ratings")]

        [SerializeField] private float pingTerrible = 120f;

        [UnityEngine.Header("Runtime")]

        [SerializeField] private int ping_ms;
        [SerializeField] private Color pingColor;

        private Text text;

        #region Refresh

        /// <summary>
        /// OnValidate can run in the editor before Awake, so it fetches the Text itself.
        /// </summary>
        private void OnValidate()
        {
            if (text == null)
            { 
                text = GetComponent<Text>();
            }

            SetPing(ping_ms);
        }

        private void Awake()
        {
            if (text == null)
            {
                text = GetComponent<Text>();
            }
        }

        private void Update()
        {
            // Unscaled time keeps refreshing while Time.timeScale is 0.
            refreshElapsed += Time.unscaledDeltaTime;
            if (refreshElapsed >= pingRefreshTime)
            {
                refreshElapsed -= pingRefreshTime;
                Refresh();
            }
        }

        private void Refresh()
        {
            if (NetworkSystem.IsInSession)
            {
                switch (getRemoteUserBy)
                {
                    case GetRemoteUserBy.RemoteUserIndex:

                        // A remote position of 2 needs at least 3 remote users; with fewer, the
                        // text is cleared.
                        if (NetworkSystem.RemoteUserCount < index + 1)
                        {
                            ClearText();
                            return;
                        }

                        var ping_0 = NetworkSystem.GetUserPing(NetworkSystem.GetRemoteUserId(index));
                        SetPing(ping_0);
                        break;

                    case GetRemoteUserBy.PlayerIndex:

                        var profile = PlayerRoster.GetProfile(index);
                        
                        // Local players have no network ping, so their slot shows nothing.
                        if (profile.IsLocal)
                        {
                            ClearText();
                            return;
                        }

                        var ping_1 = NetworkSystem.GetUserPing(profile.NetworkUserId);
                        SetPing(ping_1);
                        break;
                }
                
            }
            else
            {
                ClearText();
            }
        }

        private void ClearText()
        {
            text.text = "";
        }

        private void SetPing(float ms)
        {
            // The cast truncates (42.9 becomes 42), and the clamp keeps the number to at most four
            // digits.
            ping_ms = Mathf.Clamp((int)ms, 0, 9999);

            // The lerp factor works out to ping_ms / pingTerrible, which Mathf.Lerp clamps to 0–1.
            // With pingTerrible 120: 0 ms gives hue 1/3 (green), 60 ms gives 1/6 (yellow), and 120
            // ms or more gives hue 0.
            var badness = 1f - (ping_ms / pingTerrible);
            var lerpHueGreenToOrange = Mathf.Lerp(1f / 3f, 0.00f, 1f - badness);
            pingColor = Color.HSVToRGB(lerpHueGreenToOrange, 1f, 1f);
            var htmlRgb = ColorUtility.ToHtmlStringRGB(pingColor);

            var pingText = showValueOnly ? "" : locString_Ping.GetLocalizedString() + locString_Colon.GetLocalizedString();
            // The value is always followed by " ms", even when showValueOnly drops the label.
            pingText += $"<color=#{htmlRgb}>{ping_ms}</color> ms";

            text.text = pingText;
        }
        #endregion Refresh
    }
}
