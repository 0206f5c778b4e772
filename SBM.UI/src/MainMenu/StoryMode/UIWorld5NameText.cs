/*
 * Each time it is enabled, shows one of two name labels for world index 4: the locked label while
 * saved badges still lock that world, the unlocked label otherwise.
 */
using SBM.Shared.Level;
using SBM.Shared.Save;
using UnityEngine;
using UnityEngine.UI;

namespace SBM.UI.MainMenu.StoryMode
{
    public class UIWorld5NameText : MonoBehaviour
    {
        [SerializeField] private Text w5_locked_text;
        [SerializeField] private Text w5_unlocked_text;

        private void OnEnable()
        {
            World w = LevelSystem.GetWorld(4);
            bool locked = SaveSystem.Story.Badges.WorldIsLocked(w);
            w5_locked_text.gameObject.SetActive(locked);
            w5_unlocked_text.gameObject.SetActive(!locked);
        }
    }
}
