/*
 * Carrot item that adds lives to its new owner in deathmatch and then removes itself.
 */
using UnityEngine;
using Torviza.Utilities;
using SBM.Shared;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities;
using SBM.Objects.GameModes.Deathmatch;

namespace SBM.Objects.Items
{
    public class ItemConsumableCarrot : ItemConsumable
    {
        [Header("ItemConsumableCarrot")]
        [SerializeField] private int LivesToAdd = 1;

        protected override void OnOwnerChanged()
        {
            // Lives are added only when a deathmatch game manager exists; in other modes the
            // carrot does nothing before being destroyed.
            if (GameManagerDeathmatch.Exists)
            {
                // Calls the increment once per life, so a value of 3 makes three calls, and 0 or
                // less makes none.
                for (int i = 0; i < this.LivesToAdd; i++)
                {
                    GameManager.Instance.IncrementPlayerLives(this.ItemOwner);
                }
            }

            // This passes the component rather than its GameObject, so only this component is
            // destroyed.
            Destroy(this);
        }
    }
}
