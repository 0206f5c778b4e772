using SBM.UI.Utilities.Focus;
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Utilities.Transitioner
{
    /// <summary>
    /// A UITransitioner which can be triggered as an 'overlay'. Use this when you want to trigger a menu or other UI
    /// from anywhere and then return focus to that caller. This component is used to manage caller focus and event subscription.
    /// </summary>
    [RequireComponent(typeof(UITransitioner))]
    public class UITransitionerOverlay : MonoBehaviour
    {
        [SerializeField]
        private UnityEvent onOverlayCalled;
        [SerializeField]
        private UnityEvent onOverlayDismissed;

        [Header("Runtime")]
        [SerializeField]
        private UIFocusable caller;

        /// <summary>
        /// Call this when you want to bring up the overlayed UI.
        /// </summary>
        /// <param name="calledBy"></param>
        public void ShowOverlay(UIFocusable calledBy)
        {
            caller = calledBy;
            onOverlayCalled?.Invoke();
        }

        /// <summary>
        /// Call this to dismiss the overlay, and transition back to the logical parent/caller.
        /// </summary>
        public void DismissOverlay()
        {
            onOverlayDismissed?.Invoke();
        }

        /// <summary>
        /// Sets focus to the previous item focused before the overlay was invoked.
        /// </summary>
        public void ReturnFocusToCaller()
        {
            caller.Focus();
        }
    }
}
