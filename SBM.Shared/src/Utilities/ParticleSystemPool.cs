/*
 * Keeps one pool of pre-created, inactive particle system instances per prefab, shared through a
 * static list so that GetPool returns an existing pool for the same prefab before it builds a new
 * one under a common parent object. A pool is filled by Populate. GetNextAvailable hands out the
 * first inactive instance and activates it. Clear, which also runs on world reset, clears and
 * deactivates the pooled instances and reparents them under the pool.
 */
using System.Collections.Generic;
using System.Linq;
using Torviza.Utilities;
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Shared.Utilities
{
    public class ParticleSystemPool : MonoBehaviour, IWorldResettable
    {
        /// <summary>
        /// Static registry of live pools, searched by prefab in GetPoolOfType; a pool removes
        /// itself in OnDestroy.
        /// </summary>
        private static readonly List<ParticleSystemPool> PoolsInScene = new List<ParticleSystemPool>();

        private readonly List<ParticleSystem> pool = new List<ParticleSystem>();

        /// <summary>
        /// Shared parent for every pool object, created lazily by the first GetPool call that has
        /// none.
        /// </summary>
        private static GameObject poolsParentObj;

        private GameObject prefab;
        private int poolSize;

        /// <summary>
        /// An existing pool for psPrefab is reused, so size only counts the first time; GetPool(x,
        /// 5) followed by GetPool(x, 20) returns the same five-instance pool.
        /// </summary>
        public static ParticleSystemPool GetPool(GameObject psPrefab, int size)
        {
            var pool = GetPoolOfType(psPrefab);
            if (pool != null)
            {
                return pool;
            }

            if (poolsParentObj == null)
            {
                poolsParentObj = new GameObject()
                {
                    name = "ParticleSystemPools",
                    transform =
                    {
                        position = Vector3.zero,
                        rotation = Quaternion.identity,
                        localScale = Vector3.one
                    }
                };
            }

            GameObject poolObj = new GameObject()
            {
                name = "[PS_Pool] " + psPrefab.name,
                transform =
                {
                    parent = poolsParentObj.transform,
                    localPosition = Vector3.zero,
                    localEulerAngles = Vector3.zero,
                    localScale = Vector3.one
                }
            };

            ParticleSystemPool poolScript = poolObj.AddComponent<ParticleSystemPool>();
            poolScript.prefab = psPrefab;
            poolScript.poolSize = size;

            PoolsInScene.AddDistinct(poolScript);

            poolScript.Populate();

            return poolScript;
        }

        public static ParticleSystemPool GetPoolOfType(GameObject psPrefab)
        {
            // Matches on the prefab GameObject reference and yields null when no pool has it.
            ParticleSystemPool pool = PoolsInScene.FirstOrDefault(p => p.prefab == psPrefab);
            return pool;
        }

        private void OnDestroy()
        {
            PoolsInScene.Remove(this);

            // Dropping the shared parent reference makes the next GetPool create a fresh parent
            // object.
            poolsParentObj = null;
        }

        public void Populate()
        {
            // Emptying the list first means a repeated Populate replaces its entries instead of
            // appending to them.
            pool.Clear();

            for (int i = 0; i < poolSize; i++)
            {
                ParticleSystem psInstance = PrefabHandler.GetPrefab(prefab).GetComponent<ParticleSystem>();

                Transform transform = psInstance.transform;
                transform.parent = base.transform;
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                transform.localScale = Vector3.one;
                // Instances start inactive, and activeSelf is the only flag GetNextAvailable uses
                // to tell free from in-use.
                psInstance.gameObject.SetActive(false);
                psInstance.name = prefab.name + " [" + i + "]";
                pool.Add(psInstance);
            }
        }

        /// <summary>
        /// Linear scan that never grows the pool; when every instance is active it returns false
        /// with ps null, and an instance only becomes available again once its GameObject is
        /// deactivated, as Clear does.
        /// </summary>
        public bool GetNextAvailable(out ParticleSystem ps)
        {
            for (int i = 0; i < pool.Count; i++)
            {
                var p = pool[i];

                if (p.gameObject.activeSelf)
                {
                    continue;
                }

                ps = p;
                ps.gameObject.SetActive(true);

                return true;
            }

            ps = null;
            return false;
        }

        public void Clear()
        {
            for (int i = 0; i < poolSize; i++)
            {
                // Removes live particles so that a reused instance does not show leftovers from
                // its last use.
                pool[i].Clear();
                pool[i].gameObject.SetActive(false);
                // Pulls back instances that were moved elsewhere in the hierarchy while in use,
                // and the next line likewise resets their layer to Default.
                pool[i].transform.parent = transform;
                pool[i].gameObject.layer = LayerMask.NameToLayer("Default");
            }
        }

        void IWorldResettable.OnWorldReset()
        {
            Clear();
        }
    }
}
