// Stand-in for Rewired's ActionElementMap: one binding of an action to a controller element.
namespace Rewired
{
    public partial class ActionElementMap
    {
        public readonly string actionName;
        public readonly string elementIdentifierName;

        internal ActionElementMap(string actionName, string elementIdentifierName)
        {
            this.actionName = actionName;
            this.elementIdentifierName = elementIdentifierName;
        }
    }
}
