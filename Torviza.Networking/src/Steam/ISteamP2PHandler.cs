using System;
using Steamworks;

namespace Torviza.Networking.Steam
{
	/// <summary>
	/// Decides which Steam users may open a P2P session with us, and tells the service when one is closed.
	/// </summary>
	internal interface ISteamP2PHandler
	{
		event Action<SteamId> OnP2PSessionEnded;
		void HandleP2PRequest(SteamId steamId, out bool accepted);
		void HandleP2PConnectionFailed(SteamId steamId, P2PSessionError error);
	}
}
