/*
 * Shows a network error panel. ShowErrorMessage sets the child text and slides the panel in from
 * the top, and the panel slides out toward the bottom as soon as a network session starts. The
 * child Text and UITransitioner are found on first use and cached after that.
 */
using SBM.Shared.Networking;
using SBM.UI.Utilities.Transitioner;
using UnityEngine;
using UnityEngine.UI;

namespace SBM.UI.MainMenu
{
    public class UINetworkError : MonoBehaviour
    {
        Text _text;
        UITransitioner _transitioner;

        Text Text { get { if (_text == null) { _text = GetComponentInChildren<Text>(); } return _text; } }
        UITransitioner Transitioner { get { if (_transitioner == null) { _transitioner = GetComponentInChildren<UITransitioner>(); } return _transitioner; } }

        /// <summary>
        /// The handler is added here and removed in OnDisable, so only an enabled panel reacts to
        /// session starts.
        /// </summary>
        void OnEnable()
        {
            NetworkSystem.OnSessionStarted += OnNetworkSessionStarted;
        }

        void OnDisable()
        {
            NetworkSystem.OnSessionStarted -= OnNetworkSessionStarted;
        }

        void OnNetworkSessionStarted()
        {
            Transitioner.TransitionOutTo(Direction.Bottom);
        }

        public void ShowErrorMessage(string message)
        {
            Text.text = message;
            Transitioner.TransitionInFrom(Direction.Top);
        }

        public void DisconnectFromNetworkSession()
        {
            // Ends the session only if one is running, so calling this with no session does
            // nothing.
            if (NetworkSystem.IsInSession)
            {
                NetworkSystem.EndSession();
            }
        }
    }
}
