/*
 * Groups the items that are used up when a player obtains them.
 */
using UnityEngine;
using Torviza.Utilities;
using SBM.Shared;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities;
using SBM.Objects.GameModes.Deathmatch;

namespace SBM.Objects.Items
{
    public abstract class ItemConsumable : Item
    {
    }
}
