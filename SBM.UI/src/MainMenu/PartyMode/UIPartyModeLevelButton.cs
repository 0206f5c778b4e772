/*
 * Level-select button for party mode that shows its level's preview image for the current game
 * mode and reacts when that level is locked. It can optionally block submission of a locked level,
 * and it raises onIsLocked so other components can show the locked state.
 */
using SBM.Shared;
using SBM.UI.Utilities.Focus;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SBM.UI.MainMenu.PartyMode
{
    public class UIPartyModeLevelButton : MonoBehaviour
    {
        [SerializeField] private int levelIndex;
        [SerializeField] private bool preventSubmitIfLevelIsLocked;
        [SerializeField] private UnityEvent onIsLocked;
        [SerializeField] private UIFocusable focusable;
        [SerializeField] private RawImage image;
        [SerializeField, Header("PartyModeData")] private PartyModeData partyModeData;

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset; it fills both
        /// references from this object and its children.
        /// </summary>
        private void Reset()
        {
            image = GetComponentInChildren<RawImage>();
            focusable = GetComponent<UIFocusable>();
        }

        public void SetLevelIndex(int index)
        {
            levelIndex = index;
            Refresh();
        }

        public void Refresh()
        {
            // With no mode chosen there is nothing to look up, so the image and submit state are
            // left as they were.
            if (GameMode.Current == GameModeType.None)
            {
                return;
            }

            bool locked = partyModeData.LevelIsLocked(GameMode.Current, levelIndex);
            image.texture = partyModeData.GetLevelImage(GameMode.Current, levelIndex);

            if (preventSubmitIfLevelIsLocked)
            {
                // Only written when the flag is set; otherwise SubmitAllowed keeps whatever value
                // it already had.
                focusable.SubmitAllowed = !locked;
            }

            if (locked)
            {
                // Raised on every Refresh while the level is locked; nothing is raised for an
                // unlocked level.
                onIsLocked?.Invoke();
            }
        }
    }
}
