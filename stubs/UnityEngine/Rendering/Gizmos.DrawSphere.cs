// Stand-in for Unity's Gizmos: the solid sphere that the game draws, kept like the other draw calls.
namespace UnityEngine
{
    public static partial class Gizmos
    {
        public static void DrawSphere(Vector3 center, float radius) => Add("Sphere", center, new Vector3(radius, radius, radius));
    }
}
