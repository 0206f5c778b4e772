// Stand-in for Unity's RectTransform: anchors, pivot and size delta give the rect inside the parent's rect;
// anchoredPosition is localPosition measured from the anchor reference point, so the two stay linked.
namespace UnityEngine
{
    public sealed partial class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Rect rect
        {
            get
            {
                var parentSize = m_Parent is RectTransform p ? p.rect.size : Vector2.zero;
                var size = Mul(parentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-Mul(pivot, size), size);
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                if (!(m_Parent is RectTransform p)) return Vector2.zero;
                var pr = p.rect;
                return pr.position + Mul(pr.size, anchorMin + Mul(anchorMax - anchorMin, pivot));
            }
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set { var p = AnchorReference + value; localPosition = new Vector3(p.x, p.y, localPosition.z); }
        }

        public void ForceUpdateRectTransforms() { }

        static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
    }
}
