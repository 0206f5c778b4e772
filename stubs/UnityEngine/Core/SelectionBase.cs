// Stand-in for Unity's SelectionBase: an editor/serialization marker kept for the code that carries it.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)] public partial class SelectionBase : Attribute { }
}
