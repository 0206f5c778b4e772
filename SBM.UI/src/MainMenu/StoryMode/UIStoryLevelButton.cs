/*
 * Shows one story level on a menu button: its number, whether it is locked, and which of its
 * badges the player has earned. Refresh looks up the level for the stored number and compares the
 * saved badge count with the level's unlock requirement. In a co-op session that is ready, a level
 * the local player has unlocked can still be locked by the remote user's badges. The resulting
 * lock flag decides which of the number, lock, requirement text and badge objects are visible, and
 * whether the button accepts submit. SetLevelNumber stores a number and refreshes straight away.
 */
using SBM.Shared;
using SBM.Shared.Save;
using SBM.Shared.Level;
using SBM.UI.Components.PlayerIcon;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SBM.UI.Utilities.Focus;
using SBM.Shared.Networking;

namespace SBM.UI.MainMenu.StoryMode
{
    /// <summary>
    /// Serializable so Unity can show and store the event as an inspector field that passes an int.
    /// </summary>
    [System.Serializable]
    public class StoryLevelEvent : UnityEvent<int> { }

    public class UIStoryLevelButton : MonoBehaviour
    {
        [SerializeField]
        Text levelNumberText;

        [Header("Badges")]
        [SerializeField]
        GameObject badges;

        [SerializeField]
        GameObject completionBadge;

        [SerializeField]
        GameObject carrotBadge;

        [SerializeField]
        GameObject timeAttackBadge;

        [Header("Level-lock")]
        [SerializeField]
        GameObject levelLock;

        [SerializeField]
        UIPlayerIcon levelLockedPlayerIcon;

        [SerializeField]
        Text levelUnlockRequirement;
        
        [Header("Runtime")]
        [SerializeField]
        int levelNumber;

        [SerializeField]
        bool isLocked;

        public StoryLevel Level { get { return LevelSystem.GetStoryLevel(levelNumber); } }

        public void Refresh()
        {
            StoryLevel level = LevelSystem.GetStoryLevel(levelNumber);
            // The level is locked when the saved badge count is below the level's requirement. For
            // example, 5 badges against a requirement of 8 locks it; 8 badges unlocks it.
            isLocked = (SaveSystem.Story.Badges.Count < level.BadgeUnlockRequirement);

            levelNumberText.text = levelNumber.ToString() ;
            levelUnlockRequirement.text = level.BadgeUnlockRequirement.ToString();

            // The remote check runs only when the level is unlocked locally, so a lock from either
            // player is enough to keep the level locked.
            if (NetworkSystem.IsReadyForCoop && !isLocked)
            {
                Badges badges = NetworkSystem.GetUserBadges(NetworkSystem.GetRemoteUserId(0));
                isLocked = badges.LevelIsLocked(level);
                // The icon number is 2 when this side hosts and 1 otherwise.
                levelLockedPlayerIcon.PlayerNumber = NetworkSystem.IsHost ? 2 : 1;
                levelLockedPlayerIcon.gameObject.SetActive(true);
            }
            else
            {
                levelLockedPlayerIcon.gameObject.SetActive(false);
            }

            levelLock.SetActive(isLocked);
            levelUnlockRequirement.gameObject.SetActive(isLocked);

            badges.SetActive(!isLocked);

            if (!isLocked) 
            {
                // Badge icons come from the local save only, even in co-op.
                Badges saveBadges = SaveSystem.Story.Badges;
                completionBadge.SetActive(saveBadges.IsUnlocked(level.CompletionBadge));
                carrotBadge.SetActive(saveBadges.IsUnlocked(level.CarrotBadge));
                timeAttackBadge.SetActive(saveBadges.IsUnlocked(level.TimeAttackBadge));
            }

            levelNumberText.gameObject.SetActive(!isLocked);

            // Needs a UIFocusable on the same GameObject; a locked button cannot be submitted.
            GetComponent<UIFocusable>().SubmitAllowed = !isLocked;
        }

        public void SetLevelNumber(int number)
        {
            levelNumber = number;
            Refresh();
        }
    }
}
