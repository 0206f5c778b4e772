/*
 * Pickup that spins in place and, when a player touches it, gives that player a new item. On the
 * first trigger contact from a player hierarchy it locks itself, plays a detached sound, and waits
 * for the length of a curve. It then creates the item and sets its owner, which runs the item's
 * own attach logic. Finally it destroys itself and clears its slot on any ItemSpawnPoint that
 * holds it, so that spawn point can start its respawn timer.
 */
using System.Collections;
using UnityEngine;
using Torviza.Utilities;
using SBM.Shared;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities;
using System.Linq;
using UnityEngine.Events;

namespace SBM.Objects.Items
{
    [System.Serializable]
    public class ItemPickupTrigger : MonoBehaviour
    {
        [Header("Item Prefab")]
        [SerializeField] private Item Prefab_Item;

        [Header("Model/Effects")]
        [SerializeField] private GameObject Model;
        [SerializeField] private float ModelRotRate = 20;
        [SerializeField] private AnimationCurve OnPickup_ModelScaleVsTime;
        [SerializeField] private AudioClip SE_Pickup;
        [SerializeField] private GameObject Prefab_PickupParticles;

        private Coroutine cOnPickedUp;
        private bool pickedUp = false;

        private void Update()
        {
            // ModelRotRate is in degrees per second about local Y; the default 20 takes 18 seconds
            // per full turn.
            this.Model.transform.localEulerAngles += new Vector3(0, this.ModelRotRate, 0) * Time.deltaTime;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Blocks repeated pickups while the pickup coroutine is still waiting, even if other
            // players touch the trigger.
            if (pickedUp)
            {
                return;
            }

            // Uses the hierarchy root, so a collider on any child of a player counts as that
            // player.
            var player = other.transform.root.GetComponent<Player>();

            if (player != null)
            {
                this.OnPickedUp(player);
            }
        }

        private void OnPickedUp(Player player)
        {
            this.pickedUp = true;
            if (this.cOnPickedUp != null)
            {
                StopCoroutine(this.cOnPickedUp);
            }

            this.cOnPickedUp = StartCoroutine(this.cOnPickedUp_Internal(player));
        }

        private IEnumerator cOnPickedUp_Internal(Player p)
        {
            // The sound plays on its own GameObject, so it keeps playing after this pickup is
            // destroyed. The added component is then left to remove that GameObject.
            var SE_Go = new GameObject("WearableItemPickup_SoundEffect");
            var SE_AudioSource = SE_Go.AddComponent<AudioSource>();
            SE_Go.transform.position = this.transform.position;
            SE_AudioSource.spatialBlend = 0.4f;
            SE_AudioSource.PlayOneShot(this.SE_Pickup);
            SE_Go.AddComponent<DestroyOnAudioSourceFinishedPlaying>();

            float visualOnPickupT = 0.0f;
            // Only the curve's Duration() is used here. It sets how long the pickup waits before
            // the item appears.
            float duration = this.OnPickup_ModelScaleVsTime.Duration();
            // The do-while waits at least one frame, even when the duration is 0.
            do
            {
                visualOnPickupT += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            while (visualOnPickupT < duration);

            var item = Instantiate(this.Prefab_Item);
            // Setting the owner runs the item's OnOwnerChanged, for example attaching a wearable
            // or adding carrot lives.
            item.ItemOwner = p;
            //Instantiate and parent particles effects to wearable item
            var psObj = Instantiate(this.Prefab_PickupParticles, this.transform.position, Quaternion.identity);
            // The particles are parented to the new item so they follow it after it attaches.
            psObj.transform.parent = item.transform;

            // Destroy is deferred, so the rest of this coroutine still runs and the comparison
            // below can still match this trigger.
            Destroy(this.gameObject);

            // Searches every ItemSpawnPoint in the scene for the one whose slot holds this
            // trigger.
            var itemSpawnPoint = GameObject.FindObjectsOfType<ItemSpawnPoint>().FirstOrDefault(s => s.OccupyingItemPickupTrigger == this);
            if (itemSpawnPoint != null)
            {
                itemSpawnPoint.OccupyingItemPickupTrigger = null;
            }
        }
    }
}
