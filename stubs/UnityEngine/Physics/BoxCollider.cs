// Stand-in for Unity's BoxCollider: a box in the transform's space.
namespace UnityEngine
{
    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => WorldBox(center, size);
    }
}
