using System.Collections.Generic;

namespace Torviza.Networking.Physics.Monitors
{
    /// <summary> Fills the list with the components that a monitor watches. </summary>
    public delegate void FetchComponents<T>(List<T> output);

    public delegate void OnPropertyModified<in T1, in T2>(T1 target, T2 previousValue, T2 currentValue);
}
