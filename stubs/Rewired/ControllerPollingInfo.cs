// Stand-in for Rewired's ControllerPollingInfo: the element an InputMapper found pressed.
using UnityEngine;

namespace Rewired
{
    public partial struct ControllerPollingInfo
    {
        public ControllerType controllerType;
        public KeyCode keyboardKey;
        public string elementIdentifierName;
    }
}
