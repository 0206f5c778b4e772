// Stand-in for Unity's GL immediate drawing: no renderer runs here, so the calls draw nothing.
namespace UnityEngine
{
    public static partial class GL
    {
        public const int LINES = 1;
        public const int QUADS = 7;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }
    }
}
