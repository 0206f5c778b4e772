/*
 * Writes the number of badges needed to unlock a world into the attached Text. When the
 * requirement is zero or less, the text keeps whatever it showed before.
 */
using SBM.Shared.Level;
using UnityEngine;
using UnityEngine.UI;

namespace SBM.UI.MainMenu.StoryMode
{
    [RequireComponent(typeof(Text))]
    public class UIText_BadgesRequiredToUnlockWorld : MonoBehaviour
    {
        public void SetWorldIndex(int index)
        {
            if (TryGetComponent(out Text txt))
            {
                int reqBadges = LevelSystem.GetWorld(index).BadgeUnlockRequirement;

                if (reqBadges > 0)
                {
                    txt.text = reqBadges.ToString();
                }
            }
        }
    }
}
