/*
 * Defines the base for items that a player can own. Setting the owner calls a hook that each
 * subclass implements to react to the new owner.
 */
using UnityEngine;
using SBM.Shared;
using SBM.Shared.Interfaces;

namespace SBM.Objects.Items
{
    public abstract class Item : MonoBehaviour
    {
        private Player owner;
        /// <summary>
        /// Every assignment runs OnOwnerChanged after storing the value. This includes assigning
        /// null or the same player again.
        /// </summary>
        public Player ItemOwner
        {
            get
            {
                return this.owner;
            }
            set
            {
                this.owner = value;
                this.OnOwnerChanged();
            }
        }

        protected abstract void OnOwnerChanged();
    }
}
