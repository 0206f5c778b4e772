// Stand-in for Rewired's ControllerStatusChangedEventArgs: which controller was plugged in or out.
namespace Rewired
{
    public partial class ControllerStatusChangedEventArgs
    {
        public readonly ControllerType controllerType;
        public readonly int controllerId;

        internal ControllerStatusChangedEventArgs(ControllerType controllerType, int controllerId)
        {
            this.controllerType = controllerType;
            this.controllerId = controllerId;
        }
    }
}
