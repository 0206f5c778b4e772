// Stand-in for Unity's DefaultExecutionOrder: the host loop sends messages in this order.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)] public partial class DefaultExecutionOrder : Attribute { public int order { get; } public DefaultExecutionOrder(int order) { this.order = order; } }
}
