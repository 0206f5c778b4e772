using UnityEngine;

namespace Torviza.Utilities.LayerHelper
{
    public static class LayerHelper
    {
        /// <summary>
        /// Layers by their names in the project's layer settings.
        /// </summary>
        public static int DefaultLayer => LayerMask.NameToLayer("Default");
        public static int HiddenLayer => LayerMask.NameToLayer("Hidden");
        /// <summary>
        /// Only the default layer, so hidden objects are left out of queries that use it.
        /// </summary>
        public static int DefaultMask => 1 << DefaultLayer;

        /// <summary>
        /// Moves the object and all its children to the hidden layer, or back to the default layer.
        /// </summary>
        public static void SetHidden(this GameObject g, bool hidden)
        {
            foreach (var t in g.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.layer = hidden ? HiddenLayer : DefaultLayer;
            }
        }
    }
}
