/*
 * Invokes a UnityEvent whenever a connect or disconnect leaves the user count exactly equal to a
 * configured value. The NetworkSystem subscriptions last only while the component is enabled, and
 * remoteUsersOnly picks whether the remote count or the total count is compared.
 */
using UnityEngine;
using UnityEngine.Events;
using Torviza.Networking;
using SBM.Shared.Networking;

namespace SBM.UI.Components.Networking
{

	public class UINetworkUserCountResponder : MonoBehaviour
	{
		[SerializeField] private bool remoteUsersOnly = true;
		[SerializeField] private int whenUserCountEquals;
		[SerializeField] private UnityEvent doThis = null;

		private void OnEnable()
		{
			NetworkSystem.OnUserConnectionReady += OnUserConnected;
			NetworkSystem.OnUserDisconnected += OnUserDisconnected;
		}

		private void OnDisable()
		{
			NetworkSystem.OnUserConnectionReady -= OnUserConnected;
			NetworkSystem.OnUserDisconnected -= OnUserDisconnected;
		}

		private void CheckUserCount()
		{
			int count = remoteUsersOnly ? NetworkSystem.RemoteUserCount : NetworkSystem.UserCount;

			if (count == whenUserCountEquals)
			{
				doThis?.Invoke();
			}
		}

		private void OnUserConnected(NetworkUserId id, NetworkUserInfo user)
		{
			// With remoteUsersOnly set, events for the local user are skipped and trigger no count
			// check.
			if (remoteUsersOnly && user.IsLocal)
				return;

			CheckUserCount();
		}

		private void OnUserDisconnected(NetworkUserId id, NetworkUserInfo user, DisconnectReason reason)
		{
			if (remoteUsersOnly && user.IsLocal)
				return;

			CheckUserCount();
		}

	}

}
