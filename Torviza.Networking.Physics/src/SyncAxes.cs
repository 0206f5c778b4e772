using System;

namespace Torviza.Networking.Physics
{
    /// <summary> The axes of a position, rotation or velocity that are synced over the network. </summary>
    [Flags]
    public enum SyncAxes : byte
    {
        None = 0,
        X = 1,
        Y = 2,
        Z = 4
    }
}
