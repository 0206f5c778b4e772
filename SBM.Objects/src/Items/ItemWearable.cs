/*
 * Base for items that attach to a body part of their owner. Assigning the owner casts the player
 * to IWearer and attaches the item. Attaching replaces any worn item of the same exact type, then
 * parents this item to the chosen body part with fixed offsets. Removal passes still-playing
 * particle systems to DetachFromParent, runs a subclass hook, and destroys the item; a world reset
 * also destroys it.
 */
using UnityEngine;
using Torviza.Utilities;
using SBM.Shared;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities;
using System.Linq;

namespace SBM.Objects.Items
{
    public abstract class ItemWearable : Item, IWorldResettable, IWearable
    {
        [Header("Wearable Item Properties")]
        public BodyPartType WearingBodyPart;
        public Vector3 OffsetPosition;
        public Vector3 OffsetEulerAngles;
        public bool IsActivated;
        private Collider[] colliders;

        private void Awake()
        {
            this.colliders = this.GetComponentsInChildren<Collider>();
        }

        protected override void OnOwnerChanged()
        {
            ((IWearable)this).AttachToWearer((IWearer)this.ItemOwner);
        }

        #region IResetable
        /// <summary>
        /// A world reset simply destroys the item, wherever it is.
        /// </summary>
        void IWorldResettable.OnWorldReset()
        {
            Destroy(this.gameObject);
        }
        #endregion

        #region IWearable
        void IWearable.AttachToWearer(IWearer wearer)
        {
            var body = wearer as PlayerBody;
            // Wearers that are not a PlayerBody are ignored, so the item stays unparented and the
            // subclass hook does not run.
            if (body != null)
            {
                // Matches by exact runtime type, so a wearer holds at most one item of each
                // concrete wearable class.
                var existingItem = body.GetComponentsInChildren<ItemWearable>().FirstOrDefault(i => i.GetType() == this.GetType());
                if (existingItem != null)
                {
                    // Uses DestroyImmediate, so the old item is gone at once rather than at the
                    // end of the frame.
                    DestroyImmediate(existingItem.gameObject);
                }

                var bodyPart = body.GetBodyPart(this.WearingBodyPart);

                var tr = this.transform;
                // The offsets are local to the body part, so the item follows that part as it
                // moves.
                tr.parent = bodyPart.transform;
                tr.localPosition = this.OffsetPosition;
                tr.localEulerAngles = this.OffsetEulerAngles;

                this.OnAttachedToWearer(wearer);
            }
        }

        void IWearable.RemoveFromWearer()
        {
            var playingWearablePS = GetComponentsInChildren<ParticleSystem>();

            foreach (var ps in playingWearablePS)
            {
                // Only particle systems still playing are passed to DetachFromParent with the
                // Destroy stop action and moved to the default layer.
                if (ps.isPlaying)
                {
                    ps.DetachFromParent(true, ParticleSystemStopAction.Destroy);
                    ps.gameObject.layer = Torviza.Utilities.LayerHelper.LayerHelper.DefaultLayer;
                }
            }

            // The subclass hook runs before this GameObject is queued for destruction.
            this.OnRemovedFromWearer();
            Destroy(this.gameObject);
        }

        protected virtual void OnAttachedToWearer(IWearer wearer) { }
        protected virtual void OnRemovedFromWearer() { }
        #endregion
    }
}
