/*
 * Tracks whether focus is inside a set of focusables and remembers the last member that held it.
 * The group subscribes to each member's focus-change event and, on any change, rescans the members
 * instead of trusting the event's argument. Group events fire only when focus enters or leaves the
 * set as a whole.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Utilities.Focus
{
    public sealed class UIFocusableGroup : MonoBehaviour
    {
        [SerializeField] public UIFocusable[] group;

        [SerializeField] private FocusChangeEvent onGroupFocusChanged;
        [SerializeField] private UnityEvent onGroupFocused;
        [SerializeField] private UnityEvent onGroupFocusLost;

        [Header("Runtime")]
        [SerializeField] private UIFocusable prevGroupFocus;

        private bool groupIsFocused;

        /// <summary>
        /// Requires a non-empty group: group[0] is the default remembered member.
        /// </summary>
        private void Awake()
        {
            foreach (UIFocusable f in group)
            {
                f.Subscribe_FocusChangeEvent(OnGroupObjectFocusedModified);
            }

            if (prevGroupFocus == null)
            {
                prevGroupFocus = group[0];
            }
        }

        private void OnDestroy()
        {
            foreach (UIFocusable f in group)
            {
                f.Unsubscribe_FocusChangeEvent(OnGroupObjectFocusedModified);
            }
        }

        /// <summary>
        /// The argument is ignored. Because UIFocusable sets the new owner before the old one's
        /// lost event fires, moving between two members keeps groupIsFocused true on both
        /// callbacks, so no group events fire. Moving to an object outside the group fires the lost
        /// events.
        /// </summary>
        private void OnGroupObjectFocusedModified(bool focused)
        {
            //determine the prior focus state
            bool wasFocused = groupIsFocused;
            groupIsFocused = false;

            //gather the current focus state
            foreach (UIFocusable f in group)
            {
                if (f.IsFocused) 
                {
                    prevGroupFocus = f;
                    groupIsFocused = true;
                    break;
                }
            }

            //handle group events if focus state has interesting transformation
            if (!wasFocused && groupIsFocused) //group has recently came into focus
            {
                onGroupFocused?.Invoke();
            }
            if (wasFocused && !groupIsFocused) //group has recently went out of focus
            {
                onGroupFocusLost?.Invoke();
            }
            if (wasFocused != groupIsFocused)
            {
                onGroupFocusChanged?.Invoke(groupIsFocused);
            }
        }

        public void ResetGroup() => prevGroupFocus = group[0];

        /// <summary>
        /// Restores focus to the last remembered member, or to group[0] after a reset.
        /// </summary>
        public void FocusGroup() => prevGroupFocus.Focus();

        public void OverrideIndexOfPrevGroupFocus(int index) => prevGroupFocus = group[index];

        public void FocusOnGroupMember(int index)
        {
            OverrideIndexOfPrevGroupFocus(index);
            FocusGroup();
        }

        /// <summary>
        /// If f is not a member, the index stays -1 and the array access throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void OverridePrevGroupFocus(UIFocusable f)
        {
            int index = -1;
            for (int i = 0; i < group.Length; i++)
            {
                if (group[i] == f)
                {
                    index = i;
                    break;
                }
            }
            OverrideIndexOfPrevGroupFocus(index);
        }

        public void SetGroupSubmitAllowed(bool allowed)
        {
            foreach (UIFocusable f in group)
            {
                f.SubmitAllowed = allowed;
            }
        }
    }
}
