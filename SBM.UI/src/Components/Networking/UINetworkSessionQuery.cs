/*
 * Fires one of two UnityEvents depending on whether a network session exists, with an optional
 * exact player-count check. In the editor a debug override can replace the real session state, and
 * a context-menu action turns that override on for every query under the same root.
 */
using UnityEngine;
using SBM.Shared;
using Torviza.Networking;
using SBM.Shared.Networking;

namespace SBM.UI.Components.Networking
{

	public class UINetworkSessionQuery : MonoBehaviour
	{
		[Header("Responses")]
		[SerializeField] private bool whenSessionHasPlayerCount = false;
		[SerializeField] private int playerCount;
		[SerializeField] private UnityEngine.Events.UnityEvent ifSessionExists = null;
		[SerializeField] private UnityEngine.Events.UnityEvent ifSessionDoesNotExist = null;

		[Header("Debug")]
		[SerializeField] private bool debug = false;
		[SerializeField] private bool debugSessionExists = false;

		public void QuerySessionExists()
		{
			bool isInSession = NetworkSystem.IsInSession;

			if (UnityEngine.Application.isEditor && debug)
			{
				isInSession = debugSessionExists;
			}

			// The count check runs only when a session exists, so a mismatch can turn a yes into a
			// no but never the reverse; e.g. playerCount 2 with 3 profiles fires
			// ifSessionDoesNotExist.
			if(isInSession && whenSessionHasPlayerCount)
			{
				isInSession = PlayerRoster.Profiles.Count == playerCount;
			}

			if (isInSession) ifSessionExists?.Invoke();
			else ifSessionDoesNotExist?.Invoke();
		}

		[ContextMenu("Debug/Set session exists")]
		private void Debug_SetSessionExists()
		{
			if (!UnityEngine.Application.isPlaying)
				return;

			foreach (UINetworkSessionQuery query in this.transform.root.GetComponentsInChildren<UINetworkSessionQuery>(true))
			{
				query.debug = true;
				query.debugSessionExists = true;
			}
		}

	}

}
