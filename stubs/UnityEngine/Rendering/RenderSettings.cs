// Stand-in for Unity's RenderSettings: the scene's skybox and ambient light, kept as values.
namespace UnityEngine
{
    public static partial class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Color ambientLight { get; set; }
    }
}
