// Stand-in for Unity's RectTransformUtility: with no camera (an overlay canvas) world space is screen pixels, so a
// screen point maps into a rect through its transform.
namespace UnityEngine
{
    public static partial class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }
    }
}
