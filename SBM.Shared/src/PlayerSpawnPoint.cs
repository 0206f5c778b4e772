/*
 * Keeps a static registry of spawn points ordered by world x, and picks random spawn positions
 * among those whose 1 x 2 x 1 box above them holds no collider with an attached rigidbody. Points
 * join the registry in Awake and leave it in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torviza.Utilities;
using Torviza.Utilities.LayerHelper;
using UnityEngine;

namespace SBM.Shared
{
	public class PlayerSpawnPoint : MonoBehaviour
	{
		private static List<PlayerSpawnPoint> all = new List<PlayerSpawnPoint>();
		private static List<PlayerSpawnPoint> unobstructed = new List<PlayerSpawnPoint>();

		private readonly Collider[] spawnBoundsOverlaps = new Collider[128];

		private const float SpawnBoundsWidth = 1f;
		private const float SpawnBoundsHeight = 2f;
		
		private Vector3 Center => transform.position + new Vector3(0, SpawnBoundsHeight / 2, 0);
		private Vector3 Size => new Vector3(SpawnBoundsWidth, SpawnBoundsHeight, SpawnBoundsWidth);

		private void OnDrawGizmos()
		{
			Gizmos.color = Color.blue;
			Gizmos.DrawWireCube(Center, Size);
			Gizmos.DrawSphere(Center, 0.2f);
			Gizmos.DrawWireSphere(Center, 0.2f);
		}

		private void Awake()
		{
			all.AddDistinct(this);
			// Re-sorting on every Awake keeps the index order matching left-to-right position for
			// GetByIndex.
			all = all.OrderBy(f => f.transform.position.x).ToList();
		}

		private void OnDestroy()
		{
			all.Remove(this);
		}

		public bool IsObstructed()
		{
			Transform t = transform;

			Vector3 center = t.position + new Vector3(0, SpawnBoundsHeight / 2, 0);
			Vector3 size = new Vector3(SpawnBoundsWidth, SpawnBoundsHeight, SpawnBoundsWidth);

			// Box half-extents are 0.5, 1 and 0.5, rotated with the point; colliders without a
			// rigidbody, such as static level geometry, do not obstruct.
			int count = Physics.OverlapBoxNonAlloc(center, size * 0.5f, spawnBoundsOverlaps, 
				t.rotation, LayerHelper.DefaultMask);

			for (int i = 0; i < count; i++)
			{
				var col = spawnBoundsOverlaps[i];
				if (col.attachedRigidbody != null) return true;
			}

			return false;
		}

		public static int Count => all.Count;

		public static Vector3 GetByIndex(int index)
		{
			return all[index].transform.position;
		}

		/// <summary>
		/// Returns null when every point is obstructed or none exist; unobstructed is shared static
		/// scratch rebuilt on each call.
		/// </summary>
		public static Vector3? GetRandomAvailable()
		{
			//Clear unobstructed list, check all spawnpoints for overlaps, add to list
			unobstructed.Clear();
			for (int i = 0; i < all.Count; i++)
			{
				PlayerSpawnPoint p = all[i];
				if (!p.IsObstructed()) unobstructed.Add(p);
			}
			
			//Return if none exists, or return random
			if (unobstructed.Count <= 0) return null;

			int rand = UnityEngine.Random.Range(0, unobstructed.Count);
			return unobstructed[rand].transform.position;
		}
	}
}
