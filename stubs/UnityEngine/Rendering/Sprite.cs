// Stand-in for Unity's Sprite: an image asset reference; holds no pixels.
namespace UnityEngine
{
    public sealed partial class Sprite : Object
    {
    }
}
