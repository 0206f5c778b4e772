// Stand-in for Unity's Texture: only its size in pixels; holds no pixels.
namespace UnityEngine
{
    public partial class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }
}
