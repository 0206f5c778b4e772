// Stand-in for Unity's RectTransform (continued): places the rect at an inset from one parent edge with a size.
namespace UnityEngine
{
    public sealed partial class RectTransform
    {
        public enum Edge { Left, Right, Top, Bottom }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int i = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            Vector2 pos = anchoredPosition, aMin = anchorMin, aMax = anchorMax, sd = sizeDelta;
            aMin[i] = aMax[i] = end ? 1f : 0f;
            sd[i] = size;
            pos[i] = end ? -inset - size * (1f - pivot[i]) : inset + size * pivot[i];
            anchorMin = aMin; anchorMax = aMax; sizeDelta = sd;
            anchoredPosition = pos;
        }
    }
}
