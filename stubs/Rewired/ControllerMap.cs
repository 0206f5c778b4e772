// Stand-in for Rewired's ControllerMap: one category's bindings of actions to a controller type's elements.
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    public partial class ControllerMap
    {
        public readonly string categoryName;
        public readonly ControllerType controllerType;
        internal readonly List<ActionElementMap> elementMaps = new();

        internal ControllerMap(string categoryName, ControllerType controllerType)
        {
            this.categoryName = categoryName;
            this.controllerType = controllerType;
        }

        // The stand-in's maps are never disabled, so skipDisabledMaps changes nothing.
        public ActionElementMap GetFirstElementMapWithAction(string actionName, bool skipDisabledMaps) =>
            elementMaps.FirstOrDefault(a => a.actionName == actionName);

        internal ControllerMap Clone()
        {
            var map = new ControllerMap(categoryName, controllerType);
            map.elementMaps.AddRange(elementMaps.Select(a => new ActionElementMap(a.actionName, a.elementIdentifierName)));
            return map;
        }
    }
}
