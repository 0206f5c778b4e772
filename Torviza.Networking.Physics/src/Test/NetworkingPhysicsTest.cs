/*
 * Hosts a session when the host toggle is ticked. When the session starts, it assigns agent roles
 * and enables network physics. OnDestroy unsubscribes and ends any live session.
 */
using Torviza.Networking.Physics.Authority;
using UnityEngine;

namespace Torviza.Networking.Physics.Test
{
	internal class NetworkingPhysicsTest : MonoBehaviour
	{
		[SerializeField]
		private bool host;

		[SerializeField]
		private NetworkAgent agent_A;
		
		[SerializeField]
		private NetworkAgent agent_B;

		private void Start()
		{
			Network.Session.OnStart += OnSessionStart;
		}

		private void OnSessionStart()
		{
			// The host drives agent_A and treats agent_B as remote, while a joining peer gets the
			// mirror arrangement.
			if(Network.Session.IsHost)
			{
				agent_A.Type = AgentType.Local;
				agent_B.Type = AgentType.Remote;
			}
			else
			{
				agent_A.Type = AgentType.Remote;
				agent_B.Type = AgentType.Local;
			}

			NetworkPhysics.IsEnabled = true;
		}

		private void Update()
		{
			if(host)
			{
				host = false;
				Network.Session.Host(4, SessionAccess.Public);
			}
		}

		private void OnDestroy()
		{
			Network.Session.OnStart -= OnSessionStart;

			if(Network.Session.Exists)
			{
				Network.Session.End();
			}
		}
	}
}
