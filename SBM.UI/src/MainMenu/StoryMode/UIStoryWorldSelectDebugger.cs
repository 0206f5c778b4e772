/*
 * Editor-only helper that lets a world be selected from the Inspector. When debug is on and
 * debugSetSelectedWorldIndexNow is ticked, it passes debugSelectedWorldIndex to the child
 * UIWorldSelector once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SBM.UI.MainMenu.StoryMode
{
    public class UIStoryWorldSelectDebugger : MonoBehaviour
    {
        [SerializeField, Header("Debug")] private bool debug;
        [SerializeField] private int debugSelectedWorldIndex;
        [SerializeField] private bool debugSetSelectedWorldIndexNow;

        private UIWorldSelector worldSelector;

        private void Awake()
        {
            // Includes inactive children, so the selector is found even if it starts disabled.
            worldSelector = GetComponentInChildren<UIWorldSelector>(true);
        }

        private void Update()
        {
            if (Application.isEditor)
            {
                if (debug && debugSetSelectedWorldIndexNow)
                {
                    // Cleared before the call, so each tick of the flag triggers exactly one
                    // selection.
                    debugSetSelectedWorldIndexNow = false;
                    worldSelector.SetSelectedWorldIndex(debugSelectedWorldIndex);
                }
            }
        }
    }
}
