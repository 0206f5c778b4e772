// Stand-in for Unity's SpriteRenderer: a Renderer with a tint colour.
namespace UnityEngine
{
    public sealed partial class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }
}
