// Stand-in for Rewired's InputAction: an action, by name.
namespace Rewired
{
    public partial class InputAction
    {
        public readonly string name;

        internal InputAction(string name) => this.name = name;
    }
}
