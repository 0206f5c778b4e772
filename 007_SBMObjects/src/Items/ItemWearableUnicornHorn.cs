using Torviza.Utilities;
using SBM.Objects.Characters;
using UnityEngine;

namespace SBM.Objects.Items
{
    public class ItemWearableUnicornHorn : ItemWearable
    {
        protected override void OnOwnerChanged()
        {
            base.OnOwnerChanged();
        }
        
        public void OnDestroy()
        {
        }
    }
}
