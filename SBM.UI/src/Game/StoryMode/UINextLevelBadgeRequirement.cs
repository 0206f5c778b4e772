/*
 * Once at Start, writes the next story level's badge unlock requirement into the attached Text,
 * and leaves the text unchanged when there is no next level.
 */
using SBM.Shared.Level;
using UnityEngine;
using UnityEngine.UI;

namespace SBM.UI.Game.StoryMode
{
    [RequireComponent(typeof(Text))]
    public class UINextLevelBadgeRequirement : MonoBehaviour
    {
        void Start()
        {
            StoryLevel nextStoryLevel = LevelSystem.NextStoryLevel;
            if (nextStoryLevel != null)
            {
                GetComponent<Text>().text = nextStoryLevel.BadgeUnlockRequirement.ToString();
            }
        }
    }
}
