/*
 * Marks a place where pickups can appear, and optionally respawns one there on a timer. The slot
 * counts as empty whenever OccupyingItemPickupTrigger compares equal to null, which includes a
 * pickup that has been destroyed.
 */
using UnityEngine;
using Torviza.Utilities;
using SBM.Shared;
using SBM.Shared.Interfaces;

namespace SBM.Objects.Items
{
    public class ItemSpawnPoint : MonoBehaviour
    {
        /// <summary>
        /// ItemPickupTrigger clears this field after a pickup. With auto respawn on, that clearing
        /// starts the countdown.
        /// </summary>
        public ItemPickupTrigger OccupyingItemPickupTrigger;

        [Header("Auto Respawn")]
        [SerializeField] private bool AutoRespawnAfterTime;
        [SerializeField] private float RespawnDelay = 5;
        [SerializeField] private GameObject Prefab_ItemToSpawn;

        private float respawnElapsed = 0;

        private void Update()
        {
            if(this.AutoRespawnAfterTime && this.OccupyingItemPickupTrigger == null)
            {
                // The timer only advances while the slot is empty. It resets to 0 on each spawn,
                // so with a delay of 5 a new pickup appears 5 seconds after the slot empties.
                this.respawnElapsed += Time.deltaTime;
                if (this.respawnElapsed >= this.RespawnDelay)
                {
                    this.respawnElapsed = 0;
                    var newItemPickupGo = Instantiate(this.Prefab_ItemToSpawn, this.transform.position, Quaternion.identity);
                    // The slot counts as filled only if the spawned prefab's root has an
                    // ItemPickupTrigger. Otherwise GetComponent returns null and the timer keeps
                    // running.
                    this.OccupyingItemPickupTrigger = newItemPickupGo.GetComponent<ItemPickupTrigger>();
                }
            }
        }
    }
}
