// Stand-in for Unity's DisallowMultipleComponent: AddComponent refuses a second one.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)] public sealed partial class DisallowMultipleComponent : Attribute { }
}
