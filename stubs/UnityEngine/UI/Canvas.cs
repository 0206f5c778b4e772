// Stand-in for Unity's Canvas: holds its sorting and pixel-perfect settings; covers the screen as an overlay canvas.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed partial class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public bool overridePixelPerfect { get; set; }
        public bool pixelPerfect { get; set; }
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
    }
}
