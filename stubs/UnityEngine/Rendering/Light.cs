// Stand-in for Unity's Light: holds its intensity; lights nothing.
namespace UnityEngine
{
    public sealed partial class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }
}
