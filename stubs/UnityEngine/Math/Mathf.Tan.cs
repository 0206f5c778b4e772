// Stand-in for Unity's Mathf: the tangent.
namespace UnityEngine
{
    public static partial class Mathf
    {
        public static float Tan(float f) => (float)System.Math.Tan(f);
    }
}
