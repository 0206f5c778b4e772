// Stand-in for Unity's TooltipAttribute: an editor/serialization marker kept for the code that carries it.
using System;

namespace UnityEngine
{
    public partial class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
}
