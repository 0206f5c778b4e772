/*
 * Runs the online co-op invitation screen: it hosts a two-player public session, opens the network
 * service's invite overlay, waits for a partner to join and become ready for co-op, shows the
 * joined and starting messages, then fires onInviteSuccess. BeginInvitation starts _DoInvite;
 * OnCancelButton, which destruction also calls, stops it and, unless a partner was accepted, runs
 * _DoCancel to end the session and fire onInviteCancelled. SetStatusText leaves one status label
 * visible at a time, and the UIFocusable's input is switched off during automatic steps.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Torviza.Networking;
using SBM.Shared.Networking;
using SBM.UI.Utilities.Transitioner;
using SBM.UI.Utilities.Focus;

namespace SBM.UI.MainMenu.StoryMode
{
    public class UIStoryNetworkInvite : MonoBehaviour
    {
        [SerializeField] private UnityEvent onInviteSuccess;
        [SerializeField] private UnityEvent onInviteCancelled;

        [Header("Components")]
        [SerializeField] private UITransitioner iconP1;
        [SerializeField] private UITransitioner iconP2;
        [SerializeField] private Text textUsernameP1;
        [SerializeField] private Text textUsernameP2;

        [SerializeField] private Text textStatus_Connecting;
        [SerializeField] private Text textStatus_Error_CantConnectToNetworkService;
        [SerializeField] private Text textStatus_WaitingForFriend;
        [SerializeField] private Text textStatus_Player2Joining;
        [SerializeField] private Text textStatus_Player2Joined;
        [SerializeField] private Text textStatus_Starting;
        [SerializeField] private Text textStatus_InvitationCancelled;

        /// <summary>
        /// cInvite is non-null while an invitation runs, and also after it stalls on a service
        /// error; cCancel is non-null while a cancel runs.
        /// </summary>
        Coroutine cInvite;
        Coroutine cCancel;
        /// <summary>
        /// Set once the partner is ready; after that, cancelling no longer ends the session.
        /// </summary>
        bool invitationAccepted = false;

        #region monobehaviour functions
        private void OnDestroy()
        {
            // Destroying the screen runs the same cancel path as the button.
            OnCancelButton();
        }
        #endregion

        #region public functions
        public void BeginInvitation()
        {
            // A new invitation restarts from the first step.
            if (cInvite != null)
                StopCoroutine(cInvite);
            cInvite = StartCoroutine(_DoInvite());
        }

        /// <summary>
        /// Stops the invitation only; the session and status text are left as they are.
        /// </summary>
        public void CancelInvitationRoutine()
        {
            if (cInvite != null)
                StopCoroutine(cInvite);
            cInvite = null;
        }

        public void OnCancelButton()
        {
            // Nothing to cancel, or a cancel already running; after success cInvite is null, so
            // cancel does nothing.
            if (cInvite == null || cCancel != null)
                return;

            CancelInvitationRoutine();

            if (invitationAccepted)
                return;

            if (cCancel != null)
                StopCoroutine(cCancel);
            cCancel = StartCoroutine(_DoCancel());
        }
        #endregion

        #region private functions
        IEnumerator _DoInvite()
        {
            invitationAccepted = false;

            UIFocusable focusable = GetComponent<UIFocusable>();
            // Input stays off while connecting so the player can't act mid-setup.
            focusable.InputEnabled = false;

            iconP1.Hide();
            iconP2.Hide();

            SetStatusText(textStatus_Connecting);

            if (!NetworkSystem.ServiceIsConnected)
            {
                SetStatusText(textStatus_Error_CantConnectToNetworkService);
                focusable.InputEnabled = true;
                // Without the service the routine waits forever rather than ending, so cInvite
                // stays set and the cancel button still works.
                while (true)
                {
                    //loop forever
                    yield return new WaitForEndOfFrame();
                }
            } 

            textUsernameP1.text = NetworkSystem.LocalUsername;
            iconP1.TransitionInFrom(Direction.Left);
            yield return new WaitWhile(() => iconP1.IsTransitioningIn);

            //assign ourselves a public lobby
            NetworkSystem.HostSession(2, SessionAccess.Public);
            SetStatusText(textStatus_Connecting);
            yield return new WaitUntil(() => NetworkSystem.IsInSession);

            //wait for a connection
            yield return new WaitForSeconds(1.5f);
            NetworkSystem.InviteViaServiceOverlay();
            SetStatusText(textStatus_WaitingForFriend);
            yield return new WaitForSeconds(1f);
            focusable.InputEnabled = true;

            // Input is back on here, so the player can cancel while waiting.
            string remotePlayerName = "";
            while (!invitationAccepted)
            {
                if (!NetworkSystem.ServiceIsConnected)
                {
                    // If the service drops, the error shows and the routine stops, leaving cInvite
                    // set so cancel still runs.
                    SetStatusText(textStatus_Error_CantConnectToNetworkService);
                    yield break;
                }

                if (NetworkSystem.RemoteUserCount >= 1)
                {
                    focusable.InputEnabled = false;
                    remotePlayerName = NetworkSystem.RemoteCoopPartnerUsername;
                    SetStatusText(textStatus_Player2Joining);
                    yield return new WaitForSeconds(1);
                    // After a 1 s pause, waits until the partner is ready or has left; if they
                    // left, waiting resumes with input back on.
                    yield return new WaitUntil(() => NetworkSystem.IsReadyForCoop || NetworkSystem.RemoteUserCount < 1);
                    if (NetworkSystem.IsReadyForCoop)
                        invitationAccepted = true;
                    else
                    {
                        SetStatusText(textStatus_WaitingForFriend);
                        focusable.InputEnabled = true;
                    }
                }

                yield return new WaitForEndOfFrame();
            }

            textUsernameP2.text = remotePlayerName;
            iconP2.TransitionInFrom(Direction.Right);
            yield return new WaitWhile(() => iconP2.IsTransitioningIn);
            SetStatusText(textStatus_Player2Joined);
            yield return new WaitForSeconds(1.4f);
            SetStatusText(textStatus_Starting);
            yield return new WaitForSeconds(1.4f);

            // cInvite is cleared only after the success event, so a cancel during the final
            // messages still stops the routine but skips the session end.
            onInviteSuccess?.Invoke();
            cInvite = null;
        }

        IEnumerator _DoCancel()
        {
            // The session is ended before the cancelled message shows; the event fires 1 s later.
            NetworkSystem.EndSession();

            SetStatusText(textStatus_InvitationCancelled);
            yield return new WaitForSeconds(1f);

            onInviteCancelled?.Invoke();
            cCancel = null;
        }

        private void SetStatusText(Text text)
        {
            // Every label is hidden first, so only the one passed stays visible.
            textStatus_Connecting.gameObject.SetActive(false);
            textStatus_Error_CantConnectToNetworkService.gameObject.SetActive(false);
            textStatus_WaitingForFriend.gameObject.SetActive(false);
            textStatus_Player2Joining.gameObject.SetActive(false);
            textStatus_Player2Joined.gameObject.SetActive(false);
            textStatus_Starting.gameObject.SetActive(false);
            textStatus_InvitationCancelled.gameObject.SetActive(false);
            text.gameObject.SetActive(true);
        }
        #endregion
    }
}
