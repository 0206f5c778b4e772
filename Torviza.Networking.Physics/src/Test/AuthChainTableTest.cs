/*
 * An edit-mode harness driven by inspector toggles. Ticking populateA clears tableA and refills
 * six entries with NObjects picked by id. Ticking addSome adds ids 1 to 10 to a timed NList. Every
 * Update then advances that list by the frame's delta time, dropping ids whose time runs out.
 * OnEnable rebuilds all three collections, discarding earlier contents.
 */
using Torviza.Networking.Physics.Authority;
using Torviza.Networking.Physics.Utilities;
using UnityEngine;
using System.Collections.Generic;
using Torviza.Networking.Physics.Objects;

namespace Torviza.Networking.Physics.Test
{
	[ExecuteInEditMode]
	public class AuthChainTableTest : MonoBehaviour
	{
		[Header("NListTimed test")]
		[SerializeField]
		private float expiry = 1f;

		[SerializeField]
		private NListTimed nlist;

		[SerializeField]
		private bool addSome;

		[Header("AuthChainTable test")]
		[SerializeField]
		private AuthChainTable tableA, tableB;

		[SerializeField]
		private bool populateA;

		private void OnEnable()
		{
			nlist = new NListTimed(expiry);
			tableA = new AuthChainTable(8);
			tableB = new AuthChainTable(8);
		}

		private void Start()
		{
			NetworkPhysics.LocalDebugMode = true;
		}

		private void Update()
		{
			if(populateA)
			{
				populateA = false;

				tableA.Clear();
				for(int i = 0; i < 6; ++i)
				{
					tableA.Add();
					List<NObject> group = GetRandomGroupOfNObjects();
					for(int j = 0; j < group.Count; ++j)
					{
						tableA[i].Add(group[j]);
					}
				}
			}

			if(addSome)
			{
				addSome = false;
				nlist.AddTestSet(10);
			}

			// Reassigned every frame so inspector edits apply, though only ids added afterwards
			// start with the new expiry.
			nlist.ExpiryTime = expiry;
			nlist.Update(Time.deltaTime);
		}

		private List<NObject> GetRandomGroupOfNObjects()
		{
			NObject[] options = FindObjectsOfType<NObject>();
			List<NObject> group = new List<NObject>();

			for(int i = 0; i < 6; ++i)
			{
				// The int overload of Random.Range excludes its upper bound. With five NObjects,
				// both counts and ids fall in 1..4, and repeated ids are possible.
				int colliderCount = Random.Range(1, options.Length);

				for(int j = 0; j < colliderCount; ++j)
				{
					int chosen = Random.Range(1, options.Length);
					group.Add(NObject.GetById((ushort)chosen));
				}
			}

			return group;
		}
	}
}
