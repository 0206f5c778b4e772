// Stand-in for Rewired's ControllerType: the kinds of input device.
namespace Rewired
{
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick,
        Custom
    }
}
