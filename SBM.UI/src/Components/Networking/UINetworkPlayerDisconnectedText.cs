/*
 * For each user disconnection that NetworkSystem reports, it copies textPrefab under this
 * transform, writes a localized timed-out or disconnected message with the username, and slides
 * the copy in from the bottom. Two parallel lists hold each copy's UITransitioner and its age.
 * Entries are always added and removed at the same index, so position i in one list matches
 * position i in the other. Update ages every copy, starts its slide out after
 * timeBeforeTextTransitionsOut, and destroys it once its transitioner reports IsTransitionedOut.
 * The subscription lasts from Awake to OnDestroy, so messages are still created while the object
 * is disabled, though they only age while Update runs.
 */
using Torviza.Networking;
using SBM.Shared.Networking;
using SBM.UI.Utilities.Transitioner;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace SBM.UI.Components.Networking
{
    /// <summary>
    /// Displays a text (instance of `textPrefab`) for player(s) that have disconnected from the session.<br/>
    /// Maintains a List of each text instance and controls visibility for a period of time. <br/>
    /// Localizes the text based on reason/username
    /// </summary>
    public class UINetworkPlayerDisconnectedText : MonoBehaviour
    {
        /// <summary>
        /// The prefab needs a UITransitioner on the same object as its Text, because
        /// OnRemoteUserDisconnected reads it with GetComponent.
        /// </summary>
        [SerializeField]
        private Text textPrefab;

        [SerializeField]
        private float timeBeforeTextTransitionsOut;

        [SerializeField]
        private LocalizedString locString_PlayerTimedOut;
        /// <summary>
        /// A token inside the localized string; every occurrence is replaced with the username.
        /// </summary>
        [SerializeField]
        private string locString_PlayerTimedOut_ReplaceStr;

        [SerializeField]
        private LocalizedString locString_PlayerDisconnected;
        [SerializeField]
        private string locString_PlayerDisconnected_ReplaceStr;

        [UnityEngine.Header("Debug")]

        [SerializeField] private bool debugUpdateTextPrefab;
        [SerializeField] private DisconnectReason debugDisconnectReason;

        private List<UITransitioner> texts;
        private List<float> textLifeTimes;

        #region Events

        private void OnValidate()
        {
            if (debugUpdateTextPrefab)
            {
                SetTextPrefabDisconnectMessage(textPrefab, "SuperBunnyPlayer123", debugDisconnectReason);
            }
        }

        private void Awake()
        {
            texts = new List<UITransitioner>();
            textLifeTimes = new List<float>();

            NetworkSystem.OnUserDisconnected += OnRemoteUserDisconnected;
        }

        private void OnDestroy()
        {
            NetworkSystem.OnUserDisconnected -= OnRemoteUserDisconnected;
        }

        private void Update()
        {
            float dT = Time.unscaledDeltaTime;

            // Ages are counted in unscaled time. The slide out is requested only while the
            // transitioner reports IsTransitionedIn.
            for (int i = texts.Count - 1; i >= 0; i--)
            {
                UITransitioner text = texts[i];

                textLifeTimes[i] += dT;

                if (textLifeTimes[i] > timeBeforeTextTransitionsOut && text.IsTransitionedIn)
                {
                    text.TransitionOutTo(Direction.Bottom);
                }
            }

            // This pass runs backwards so that RemoveAt does not shift the entries still to be
            // visited. Both lists drop the same index to keep them paired.
            for (int i = texts.Count - 1; i >= 0; i--)
            {
                UITransitioner text = texts[i];

                if (text.IsTransitionedOut)
                {
                    texts.RemoveAt(i);
                    textLifeTimes.RemoveAt(i);
                    Destroy(text.gameObject);
                }
            }
        }

        #endregion Events

        #region Factory

        // Instantiates a new text prefab, adds to texts List and transitions it in.
        // - Setting the player username and reason for disconnect
        private void OnRemoteUserDisconnected(NetworkUserId id, NetworkUserInfo info, DisconnectReason reason)
        {
            // Parented with worldPositionStays, then given the prefab's local position, so every
            // copy starts at the same offset under this transform.
            Text text = Instantiate(textPrefab, transform, true);
            UITransitioner transitioner = text.GetComponent<UITransitioner>();
            text.gameObject.SetActive(false);
            text.transform.localPosition = textPrefab.transform.localPosition;

            texts.Add(transitioner);
            textLifeTimes.Add(0);

            // No IsRemote check is made, so a message is shown for whatever user NetworkSystem
            // reports as disconnected.
            var username = NetworkSystem.GetUsername(id);
            Text bottomText = text.GetComponent<Text>();
            SetTextPrefabDisconnectMessage(bottomText, username, reason);

            transitioner.TransitionInFrom(Direction.Bottom);
        }

        // Localizes the prefab texts based on username and disconnect reason.
        private void SetTextPrefabDisconnectMessage(Text text, string username, DisconnectReason disconnectReason)
        {
            string displayText = "";
            // Only TimedOut has its own wording; every other reason, including ManualDisconnection
            // and Session, uses the generic disconnected message.
            if (disconnectReason == DisconnectReason.TimedOut)
            {
                displayText = locString_PlayerTimedOut.GetLocalizedString().Replace(locString_PlayerTimedOut_ReplaceStr, username);
            }
            else
            {
                displayText = locString_PlayerDisconnected.GetLocalizedString().Replace(locString_PlayerDisconnected_ReplaceStr, username);
            }

            text.text = displayText;
        }

        #endregion Factory

        #region External

        /// <summary>
        /// Transitions all texts out.
        /// </summary>
        public void HideAllTexts()
        {
            // This only starts the transitions. Update removes and destroys each copy later, once
            // it reports IsTransitionedOut.
            for (int i = 0; i < texts.Count; i++)
            {
                texts[i].TransitionOutTo(Direction.Bottom);
            }
        }

        #endregion External
    }
}
