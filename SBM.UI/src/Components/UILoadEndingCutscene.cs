/*
 * Starts the ending cutscene the first time a level is completed. OnEnable records whether the
 * local player already holds the completion badge, and, in a network session, whether the first
 * remote user does too. LoadCutsceneIfFirstTimeLevelComplete starts a countdown when either player
 * lacks the badge. Update then calls FadeOutToEndingCutscene once predelay seconds have passed.
 */
using SBM.Shared.Networking;
using SBM.Shared.Save;
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Components
{
	public class UILoadEndingCutscene : MonoBehaviour
	{
		[SerializeField]
		private string endingCutsceneSceneName;

		[SerializeField]
		private float predelay;
		
		[SerializeField]
		private ScreenFader screenFader;

		[SerializeField]
		private UnityEvent onFadeOutStart;

		[SerializeField]
		private UnityEvent onFadeOutEnd;

		[Header("Runtime")]
		[SerializeField]
		private bool playerHasCompletedLevelBefore;

		[SerializeField]
		private bool remotePlayerHasCompletedLevelBefore;

		private bool isFadingOut;

		private float fadeoutElapsed;


		private void OnEnable()
		{
			// The same badge value is checked against both players' badge sets.
			var build = new Badge(50, BadgeType.Completion);
			playerHasCompletedLevelBefore	= SaveSystem.Story.Badges.IsUnlocked(build);

			if (NetworkSystem.IsInSession)
			{
				var remotebadges = NetworkSystem.GetUserBadges(NetworkSystem.GetRemoteUserId(0));
				// Missing remote badge data counts as not completed, which lets the cutscene play.
				remotePlayerHasCompletedLevelBefore = remotebadges != null && remotebadges.IsUnlocked(build);
			}
		}

		private void Update()
		{
			if (isFadingOut == false)
				return;

			// This uses scaled time, so the countdown stalls while Time.timeScale is zero.
			fadeoutElapsed += Time.deltaTime;

			if (fadeoutElapsed >= predelay)
			{
				FadeOutToEndingCutscene();
				isFadingOut = false;
			}
		}

		public void LoadCutsceneIfFirstTimeLevelComplete()
		{

			if ((!playerHasCompletedLevelBefore) || (NetworkSystem.IsInSession && !remotePlayerHasCompletedLevelBefore))
			{
				// A second call during the countdown raises onFadeOutStart again but does not
				// restart the count.
				isFadingOut = true;
				onFadeOutStart?.Invoke();
			}
		}

		public void FadeOutToEndingCutscene()
		{
			onFadeOutEnd?.Invoke();
			screenFader.FadeOutToScene(endingCutsceneSceneName);
		}
	}
}
