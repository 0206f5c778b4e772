// Stand-in for Unity's HideInInspector: an editor/serialization marker kept for the code that carries it.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed partial class HideInInspector : Attribute { }
}
