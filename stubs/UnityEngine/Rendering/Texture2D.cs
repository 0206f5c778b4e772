// Stand-in for Unity's Texture2D: a texture asset reference; holds no pixels.
namespace UnityEngine
{
    public partial class Texture2D : Texture
    {
    }
}
