/*
 * Pairs an item pickup prefab with an integer spawn priority.
 */
using System;
using UnityEngine;

namespace SBM.Objects.Items
{
    [Serializable]
    public struct ItemSpawnData
    {
        public ItemPickupTrigger Prefab;

        public int SpawnPriority;
    }
}
