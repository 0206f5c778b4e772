// Stand-in for Unity's UnityException: the engine's exception type.
using System;

namespace UnityEngine
{
    public partial class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }
}
