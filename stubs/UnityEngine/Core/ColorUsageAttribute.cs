// Stand-in for Unity's ColorUsageAttribute: an editor/serialization marker kept for the code that carries it.
using System;

namespace UnityEngine
{
    public sealed partial class ColorUsageAttribute : PropertyAttribute { public readonly bool showAlpha, hdr; public ColorUsageAttribute(bool showAlpha) : this(showAlpha, false) { } public ColorUsageAttribute(bool showAlpha, bool hdr) { this.showAlpha = showAlpha; this.hdr = hdr; } }
}
