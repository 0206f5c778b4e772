using SBM.Shared;
using UnityEngine;

namespace Tests.Worlds
{
    /// <summary>The host's part for the world objects: objects built inactive so that inspector fields are set before Awake.</summary>
    internal static class WorldsRig
    {
        public static T Inactive<T>(string name) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go.AddComponent<T>();
        }

        public static void ResetWorld()
        {
            WorldResetHandler.ScanForResettables();
            WorldResetHandler.ResetWorld();
        }
    }
}
