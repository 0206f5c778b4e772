/*
 * Asset that lists, for each party game mode, a preview texture and a lock flag per level, and
 * builds the scene name for a mode and level. Every lookup uses the first entry whose GameMode
 * matches the requested mode. When no entry matches, the image is null, the level counts as
 * unlocked, and the scene name is a placeholder string.
 */
using SBM.Shared;
using System.Linq;
using UnityEngine;

namespace SBM.UI.MainMenu.PartyMode
{
    public class PartyModeData : ScriptableObject
    {
        [System.Serializable]
        public class UIPartyGameModeData
        {
            [SerializeField] private GameModeType gameMode;
            [SerializeField] private Texture[] levelImages;
            /// <summary>
            /// Indexed by the same zero-based level index as levelImages. An index past either
            /// array's end throws.
            /// </summary>
            [SerializeField] private bool[] levelIsLocked;

            public GameModeType GameMode => gameMode;

            public Texture GetLevelImage(int levelIndex) => levelImages[levelIndex];
            public bool LevelIsLocked(int levelIndex) => levelIsLocked[levelIndex];
        }

        [SerializeField] private UIPartyGameModeData[] gameModeDatas;

        /// <summary>
        /// Returns null when no entry exists for the mode, so callers get no texture instead of an
        /// exception.
        /// </summary>
        public Texture GetLevelImage(GameModeType gameMode, int levelIndex) => gameModeDatas.FirstOrDefault(d => d.GameMode == gameMode)?.GetLevelImage(levelIndex);
        public string GetSceneName(GameModeType gameMode, int levelIndex)
        {
            // Placeholder returned unchanged when the mode has no entry in gameModeDatas.
            string scene = "SCENE_NAME_NOT_FOUND!";
            var d = gameModeDatas.FirstOrDefault(m => m.GameMode == gameMode);
            if (d != null)
            {
                // The scene prefix comes from this switch, not from the entry's data. The entry
                // only has to exist.
                switch (gameMode)
                {
                    case GameModeType.Deathmatch:
                        scene = "Deathmatch";
                        break;
                    case GameModeType.Basketball:
                        scene = "Basketball";
                        break;
                    case GameModeType.CarrotGrab:
                        scene = "CarrotGrab";
                        break;
                }

                // Level indices are zero-based but scene numbers start at 1. For example,
                // Basketball with index 0 gives "Basketball_1".
                scene += "_" + (levelIndex + 1).ToString();
            }

            return scene;
        }

        public bool LevelIsLocked(GameModeType gameMode, int levelIndex)
        {
            var d = gameModeDatas.FirstOrDefault(m => m.GameMode == gameMode);
            // A mode with no entry counts as unlocked.
            return d != null ? d.LevelIsLocked(levelIndex) : false;
        }
    }
}
