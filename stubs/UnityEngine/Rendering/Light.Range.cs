// Stand-in for Unity's Light: its range.
namespace UnityEngine
{
    public sealed partial class Light
    {
        public float range { get; set; } = 10f;
    }
}
