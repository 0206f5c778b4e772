/*
 * Shows a localized timed-out countdown while the scene is synced with remote users and any of
 * them is timing out, sliding the text in from the right, and slides it out again otherwise. Each
 * frame it takes the smallest rounded timeout remaining across remote users and puts it in place
 * of a placeholder token in the localized string.
 */
using UnityEngine;
using UnityEngine.UI;
using SBM.Shared.Networking;
using SBM.UI.Utilities.Transitioner;
using UnityEngine.Localization;

namespace SBM.UI.Components.Networking
{

	public class UINetworkTimingOutText : MonoBehaviour
	{
		[Header("Components")]
		[SerializeField] private Text text = null;
		[SerializeField] private UITransitioner transitioner = null;

		[Header("Localization")]
		[SerializeField] private LocalizedString locString_ConnectionTimedOut;
		[SerializeField] private string locStringToReplace;

		[Header("Runtime")]
		[SerializeField] private int remainingSeconds = 0;

		private void OnValidate()
		{
			if (UnityEngine.Application.isPlaying)
				return;

			RefreshText();
		}

		private void Update()
		{
			if (NetworkSystem.SceneIsSyncedWithRemoteUsers && NetworkSystem.AnyRemoteUsersAreTimingOut)
			{
				if(!transitioner.IsTransitionedIn && !transitioner.IsTransitioningIn)
				{
					transitioner.TransitionInFrom(Direction.Right);
				}

				// Starting at int.MaxValue lets the first user set the minimum; e.g. 4.6 and 9.2
				// seconds remaining round to 5 and 9, giving 5.
				remainingSeconds = int.MaxValue;
				for (int i = 0; i < NetworkSystem.RemoteUserCount; i++)
				{
					float remain = NetworkSystem.GetUserTimeoutRemaining(NetworkSystem.GetRemoteUserId(i));
					remainingSeconds = Mathf.Min(remainingSeconds, Mathf.RoundToInt(remain));
				}
				RefreshText();
			}
			else
			{
				if (!transitioner.IsTransitionedOut && !transitioner.IsTransitioningOut)
				{
					transitioner.TransitionOutTo(Direction.Right);
				}
			}
		}

		private void RefreshText()
		{
			text.text = locString_ConnectionTimedOut.GetLocalizedString().Replace(locStringToReplace, remainingSeconds.ToString());
		}

	}

}
