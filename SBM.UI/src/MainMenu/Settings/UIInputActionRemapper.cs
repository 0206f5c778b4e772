/*
 * One rebindable action row on the settings screen. It holds the action name and device type that
 * the controls page passes to InputSystem, and lazily finds and caches the child Text label and
 * this object's UIFocusable.
 */
using SBM.Shared.Input;
using SBM.UI.Utilities.Focus;
using UnityEngine;
using UnityEngine.UI;

namespace SBM.UI.MainMenu.Settings
{
    public class UIInputActionRemapper : MonoBehaviour
    {
        /// <summary>
        /// Passed as the action identifier when querying and remapping bindings.
        /// </summary>
        [SerializeField, Header("Rewired: Action Element Mapping")] private string actionName;
        [SerializeField] private InputDeviceType controllerType;

        private Text text;
        private UIFocusable focusable;

        public string ActionName => actionName;
        public InputDeviceType ControllerType { get => controllerType; set => controllerType = value; }
        /// <summary>
        /// Finds the first child Text on first use and caches it; both getter and setter need such
        /// a child to exist.
        /// </summary>
        public string Text
        {
            get
            {
                if (text == null)
                {
                    text = GetComponentInChildren<Text>();
                }
                return text.text;
            }
            set
            {
                if (text == null)
                {
                    text = GetComponentInChildren<Text>();
                }
                text.text = value;
            }
        }
        /// <summary>
        /// GetComponent returns null when no UIFocusable is present, so the lookup repeats on each
        /// access until one is found.
        /// </summary>
        public UIFocusable Focusable
        {
            get
            {
                if (focusable == null)
                {
                    focusable = GetComponent<UIFocusable>();
                }
                return focusable;
            }
        }
    }
}
