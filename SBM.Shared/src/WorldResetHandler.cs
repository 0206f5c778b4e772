using System.Collections.Generic;
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Shared
{
    /// <summary>
    /// Calls OnWorldReset on every IWorldResettable of the loaded scenes (found by a scan, again at each reset, so that
    /// what appeared after the level started is reached too) and on those registered, each once.
    /// </summary>
    public static class WorldResetHandler
    {
        private static readonly List<IWorldResettable> resettables = new List<IWorldResettable>();

        public static void RegisterWorldResettable(IWorldResettable resettable)
        {
            if (!resettables.Contains(resettable)) resettables.Add(resettable);
        }

        public static void ScanForResettables()
        {
            resettables.RemoveAll(IsDestroyed);

            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>(true))
            {
                if (behaviour is IWorldResettable resettable) RegisterWorldResettable(resettable);
            }
        }

        public static void ResetWorld()
        {
            ScanForResettables();

            foreach (var resettable in resettables.ToArray())
            {
                if (!IsDestroyed(resettable)) resettable.OnWorldReset();
            }
        }

        private static bool IsDestroyed(IWorldResettable resettable) => resettable is Object o && o == null;
    }
}
