// Stand-in for Unity's MinAttribute: an editor/serialization marker kept for the code that carries it.
using System;

namespace UnityEngine
{
    public sealed partial class MinAttribute : PropertyAttribute { public readonly float min; public MinAttribute(float min) { this.min = min; } }
}
