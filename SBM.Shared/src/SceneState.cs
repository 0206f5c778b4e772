/*
 * A serializable pair of scene indices, current and target, whose equality compares both fields.
 */
using System;

namespace SBM.Shared
{
    [Serializable]
    public struct SceneState
    {
        public int CurrentSceneIndex;
        public int TargetSceneIndex;

        public static bool operator ==(SceneState a, SceneState b)
        {
            return a.CurrentSceneIndex == b.CurrentSceneIndex && a.TargetSceneIndex == b.TargetSceneIndex;
        }

        public static bool operator !=(SceneState a, SceneState b)
        {
            // Negates == so both operators stay consistent if fields are added.
            return !(a == b);
        }
    }
}
