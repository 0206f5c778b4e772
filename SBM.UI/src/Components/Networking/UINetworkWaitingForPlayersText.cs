/*
 * Slides a waiting-for-players message up from the bottom while the round is starting and a
 * session exists whose scene is not yet synced with remote users, and slides it out otherwise.
 * Awake finds the transitioner among children, inactive ones included, and hides it.
 */
using UnityEngine;
using SBM.UI.Utilities.Transitioner;
using SBM.Shared.Networking;

namespace SBM.UI.Components.Networking
{

	public class UINetworkWaitingForPlayersText : MonoBehaviour
	{
		private UITransitioner text;

		private void Awake()
		{
			text = GetComponentInChildren<UITransitioner>(true);

			text.Hide();
		}

		private void Update()
		{
			bool preGame = Shared.GameManager.Instance.RoundState == Shared.RoundState.Starting;
			bool inSession = NetworkSystem.IsInSession && !NetworkSystem.SceneIsSyncedWithRemoteUsers;

			if (preGame && inSession)
			{
				if(!text.IsTransitionedIn && !text.IsTransitioningIn)
				{
					text.TransitionInFrom(Direction.Bottom);
				}
			}
			else
			{
				if (!text.IsTransitionedOut && !text.IsTransitioningOut)
				{
					text.TransitionOutTo(Direction.Bottom);
				}
			}
		}
	}

}
