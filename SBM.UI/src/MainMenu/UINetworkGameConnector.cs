/*
 * Runs the "joining game" screen. BeginConnection starts a coroutine that shows a connecting
 * message and then polls until this side is connected to the host or a timeout runs out. On
 * success it shows the connected text, checks the session once more and raises the story or party
 * event according to the host's game mode. On failure it ends any session and raises
 * onConnectionFailed. The three status texts are switched so that only one is visible at a time.
 */
using Torviza.Networking;
using SBM.Shared;
using SBM.Shared.Audio;
using SBM.Shared.Networking;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SBM.UI.MainMenu
{
    public class UINetworkGameConnector : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField]
        float timeoutMax = 10;
        [SerializeField]
        UnityEvent onConnectedToStoryModeGame;
        [SerializeField]
        UnityEvent onConnectedToPartyModeGame;
        [SerializeField]
        UnityEvent onConnectionFailed;

        [SerializeField]
        float timeoutElapsed;

        [SerializeField]
        Text statusText_Connecting;
        [SerializeField]
        Text statusText_Connected;
        [SerializeField]
        Text statusText_Error;

        Coroutine cJoinSession;

        [Header("Debug")]
        [SerializeField]
        bool debugSimulateTimeout;

        void OnEnable()
        {
            SetStatusText(statusText_Connecting);
        }

        public void BeginConnection()
        {
            // Stops an earlier run first, so only one sequence is polling the connection.
            if (cJoinSession != null)
            {
                StopCoroutine(cJoinSession);
            }
            cJoinSession = StartCoroutine(ConnectToSessionSequence());
        }

        /// <summary>
        /// Hides all three status texts and then shows the one passed in.
        /// </summary>
        void SetStatusText(Text text)
        {
            statusText_Connecting.gameObject.SetActive(false);
            statusText_Connected.gameObject.SetActive(false);
            statusText_Error.gameObject.SetActive(false);

            text.gameObject.SetActive(true);
        }

        IEnumerator ConnectToSessionSequence()
        {
            SetStatusText(statusText_Connecting);
            
            // artificial to show cute little "Joining game..." message
            yield return new WaitForSeconds(2);

            timeoutElapsed = 0;
            // The timeout counts unscaled time, after the fixed two-second wait. With timeoutMax
            // 10, the loop gives up after about ten more real seconds without a host connection.
            while (timeoutElapsed < timeoutMax)
            {
                // Incase your friend disconnects after you succesfully joined, then go back to false...
                if (NetworkSystem.IsConnectedToHost == true)
                {
                    break;
                }

                timeoutElapsed += Time.unscaledDeltaTime;
                yield return new WaitForEndOfFrame();
            }

            // In the editor, debugSimulateTimeout forces this failure path even when the
            // connection succeeded.
            if (timeoutElapsed >= timeoutMax || (Application.isEditor && debugSimulateTimeout))
            {
                if (NetworkSystem.IsInSession)
                {
                    NetworkSystem.EndSession();
                }

                onConnectionFailed?.Invoke();
                // Clears the handle so a later BeginConnection does not try to stop a finished
                // coroutine.
                cJoinSession = null;

                yield break;
            }

            // we know we successfully connect to host here
            SetStatusText(statusText_Connected);
            yield return new WaitForSeconds(1);

            // last check if still in session and session is still going to work
            if (NetworkSystem.IsInSession && NetworkSystem.IsConnectedToHost)
            {
                // Story and CoopStory lead to the story event; every other mode leads to the party
                // event.
                switch (NetworkSystem.Host.Data.Game.Mode)
                {
                    case GameModeType.Story:
                    case GameModeType.CoopStory:
                        onConnectedToStoryModeGame?.Invoke();
                        break;

                    default:
                        onConnectedToPartyModeGame?.Invoke();
                        break;
                }
            }
            else
            {
                SetStatusText(statusText_Error);
                onConnectionFailed?.Invoke();
            }
        }
    }
}
