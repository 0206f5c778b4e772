// Stand-in for Unity's MultilineAttribute: an editor/serialization marker kept for the code that carries it.
using System;

namespace UnityEngine
{
    public sealed partial class MultilineAttribute : PropertyAttribute { public readonly int lines; public MultilineAttribute() : this(3) { } public MultilineAttribute(int lines) { this.lines = lines; } }
}
