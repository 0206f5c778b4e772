// Stand-in for Unity's PropertyAttribute: an editor/serialization marker kept for the code that carries it.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)] public abstract partial class PropertyAttribute : Attribute { public int order { get; set; } }
}
