// Stand-in for Unity's TextAsset: a text or binary file asset, kept as its bytes.
using System;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        public TextAsset(ReadOnlySpan<byte> bytes)
        {
            this.bytes = bytes.ToArray();
        }

        public byte[] bytes { get; }
    }
}
