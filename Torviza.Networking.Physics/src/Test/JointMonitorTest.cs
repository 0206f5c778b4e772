/*
 * Logs every event a JointMonitor raises for this GameObject's Rigidbody: joint additions,
 * removals, and changes to anchor, connectedAnchor and connectedBody. Each OnEnable creates a
 * fresh monitor with new handlers, and FixedUpdate polls it through Refresh once per physics step.
 */
using UnityEngine;

using Torviza.Networking.Physics.Monitors;

namespace Torviza.Networking.Physics.Test
{
	public class JointMonitorTest : MonoBehaviour
	{
		[SerializeField]
		private JointMonitor monitor;

		private void OnEnable()
		{
			monitor = new JointMonitor(GetComponent<Rigidbody>());

			monitor.OnAdded += (ConfigurableJoint joint) =>
			{
				Debug.Log("Added joint: " + joint.name);
			};

			// Removal events carry only an int instance id, so this log cannot print a joint name.
			monitor.OnRemoved += (int instanceId) =>
			{
				Debug.Log("Removed joint (id: " + instanceId.ToString() + ")");
			};

			monitor.OnJointAnchorModified += (ConfigurableJoint joint, Vector3 prevValue, Vector3 newValue) =>
			{
				Debug.Log("Joint anchor modified (" + joint.name + "), prev=" + prevValue.ToString() + ", new=" + newValue.ToString());
			};

			monitor.OnJointConnectedAnchorModified += (ConfigurableJoint joint, Vector3 prevValue, Vector3 newValue) =>
			{
				Debug.Log("Joint connectedAnchor modified (" + joint.name + "), prev=" + prevValue.ToString() + ", new=" + newValue.ToString());
			};

			monitor.OnJointConnectedBodyModified += (ConfigurableJoint joint, Rigidbody prevValue, Rigidbody newValue) =>
			{
				// Either side of a connectedBody change may be null, and is printed as None.
				string prev = prevValue == null ? "None" : prevValue.name;
				string curr = newValue == null ? "None" : newValue.name;
				Debug.Log("Joint connectedBody modified (" + joint.name + "), prev=" + prev + ", new=" + curr);
			};
		}

		private void FixedUpdate()
		{
			monitor.Refresh();
		}
	}
}
