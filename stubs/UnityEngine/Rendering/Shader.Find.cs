// Stand-in for Unity's Shader.Find: gives a shader of that name.
namespace UnityEngine
{
    public partial class Shader
    {
        public static Shader Find(string name) => new Shader { name = name };
    }
}
