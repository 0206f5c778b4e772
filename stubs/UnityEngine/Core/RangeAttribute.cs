// Stand-in for Unity's RangeAttribute: an editor/serialization marker kept for the code that carries it.
using System;

namespace UnityEngine
{
    public sealed partial class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
}
