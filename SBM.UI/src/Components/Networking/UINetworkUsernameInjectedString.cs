/*
 * Sets its Text to a username wrapped in a fixed prefix and suffix when Refresh is called, taking
 * either the host or the remote user at a configured index. The Text component is looked up once
 * on first use and cached.
 */
using UnityEngine;
using UnityEngine.UI;
using SBM.Shared.Networking;
using Torviza.Networking;

namespace SBM.UI.Components.Networking
{
	[RequireComponent(typeof(Text))]
	public class UINetworkUsernameInjectedString : MonoBehaviour
	{
		[SerializeField] private int remoteUserIndex = 0;
		[SerializeField] private bool getHostUsername = false;

		[SerializeField] private string preString;
		[SerializeField] private string postString;

		private Text _ = null;
		private Text Text { get
			{ 
				if (_ == null) _ = GetComponent<Text>();

				return _;
			} }

		public void Refresh()
		{
			NetworkUserId userId;
			if (getHostUsername)
				userId = NetworkSystem.Host.Id;
			else
				userId = NetworkSystem.GetRemoteUserId(remoteUserIndex);

			string username = NetworkSystem.GetUsername(userId);

			Text.text = preString + username + postString;
		}

	}
	
}
