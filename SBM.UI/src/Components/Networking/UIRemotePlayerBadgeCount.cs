/*
 * Shows the first remote user's badge count in its Text, on enable or on demand. Outside a
 * session, with no remote users, or with no badge list, the text stays unchanged.
 */
using SBM.Shared;
using SBM.Shared.Networking;
using UnityEngine;
using UnityEngine.UI;
using SBM.UI.Utilities.Transitioner;

namespace SBM.UI.Components.Networking
{

	public class UIRemotePlayerBadgeCount : MonoBehaviour
	{
		private Text textBadgeCount;

		private void Awake()
		{
			textBadgeCount = GetComponent<Text>();
		}

		private void OnEnable()
		{
			Refresh();
		}

		public void Refresh()
		{
			if (!NetworkSystem.IsInSession || NetworkSystem.RemoteUserCount <= 0)
				return;

			var badges = NetworkSystem.GetUserBadges(NetworkSystem.GetRemoteUserId(0));

			if(badges != null)
				textBadgeCount.text = badges.Count.ToString();
		}
		
	}

}
