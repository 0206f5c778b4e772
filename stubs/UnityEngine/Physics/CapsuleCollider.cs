// Stand-in for Unity's CapsuleCollider: its world bounds along the chosen axis (0 x, 1 y, 2 z).
namespace UnityEngine
{
    public partial class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        public override Bounds bounds
        {
            get
            {
                var size = Vector3.one * (2f * radius);
                size[direction] = Mathf.Max(height, 2f * radius);
                return WorldBox(center, size);
            }
        }
    }
}
