using SBM.Shared.Networking;
using SBM.UI.Utilities.Focus;
using UnityEngine;

namespace SBM.UI.Components.Networking
{
    /// <summary>
    /// Prevents non-host users from using focus input within a networked session.<br/>
    /// Disables focus input when within a network session and user is a non-host<br/>
    /// Otherwise (previous behaviour) focus input will be enabled.
    /// </summary>
    [RequireComponent(typeof(UIFocusable))]
    public class UIFocusablePreventInputWhenNotNetworkHost : MonoBehaviour
    {
        private UIFocusable focusable;

        private void Awake()
        {
            focusable = GetComponent<UIFocusable>();
            Refresh();
        }

        private void Update()
        {
            Refresh();
        }

        private void Refresh()
        {
            if (NetworkSystem.IsInSession && !NetworkSystem.IsHost)
            {
                focusable.InputEnabled = false;
            }
            else
            {
                focusable.InputEnabled = true;
            }
        }
    }
}
