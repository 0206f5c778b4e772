// Stand-in for Unity's AddComponentMenu: an editor/serialization marker kept for the code that carries it.
using System;

namespace UnityEngine
{
    public sealed partial class AddComponentMenu : Attribute { public readonly string componentMenu; public readonly int componentOrder; public AddComponentMenu(string menuName) : this(menuName, 0) { } public AddComponentMenu(string menuName, int order) { componentMenu = menuName; componentOrder = order; } }
}
