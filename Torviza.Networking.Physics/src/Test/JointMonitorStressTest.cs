/*
 * Spawns count child GameObjects, each with a Rigidbody and a JointMonitor. FixedUpdate adds or
 * strips ConfigurableJoints on all of them when the inspector toggles are ticked. It then
 * refreshes every monitor each physics step, so change detection is exercised across many bodies
 * at once.
 */
using System.Collections.Generic;
using UnityEngine;

using Torviza.Networking.Physics.Monitors;

namespace Torviza.Networking.Physics.Test
{
	public class JointMonitorStressTest : MonoBehaviour
	{
		[SerializeField]
		private int count = 100;

		[SerializeField]
		private List<Rigidbody> rbs;

		[SerializeField]
		private List<JointMonitor> jointMonitors;

		[SerializeField]
		private bool addJoint, removeJoint;

		private void Awake()
		{
			rbs = new List<Rigidbody>();
			jointMonitors = new List<JointMonitor>();
		}

		private void OnEnable()
		{
			// Destroys the bodies from an earlier enable before the lists are cleared, so
			// re-enabling does not leave unreferenced objects behind.
			foreach(Rigidbody rb in rbs)
			{
				Destroy(rb.gameObject);
			}

			rbs.Clear();
			jointMonitors.Clear();
			for(int i = 0; i < count; i++)
			{
				GameObject go = new GameObject() { transform = { parent = this.transform } };
				Rigidbody rb = go.AddComponent<Rigidbody>();

				rbs.Add(rb);
				jointMonitors.Add(new JointMonitor(rb));
			}
		}

		private void FixedUpdate()
		{
			if(addJoint)
			{
				addJoint = false;

				foreach(Rigidbody rb in rbs)
				{
					rb.gameObject.AddComponent<ConfigurableJoint>();
				}
			}

			if(removeJoint)
			{
				removeJoint = false;
				foreach(Rigidbody rb in rbs)
				{
					// GetComponent returns a single joint, so each press removes one joint per
					// body. Bodies with several joints from repeated adds keep the rest.
					ConfigurableJoint joint = rb.GetComponent<ConfigurableJoint>();
					if(joint != null)
					{
						Destroy(joint);
					}
				}
			}

			foreach(JointMonitor jm in jointMonitors)
			{
				jm.Refresh();
			}
		}
	}
}
