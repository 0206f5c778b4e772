/*
 * Deactivates its GameObject at Start unless a network session exists.
 */
using SBM.Shared.Networking;
using UnityEngine;

namespace SBM.UI.Components.Networking
{

	public class UIShowWhenInNetworkSession : MonoBehaviour
	{
		private void Start()
		{
			this.gameObject.SetActive(NetworkSystem.IsInSession);
		}
		
	}

}
