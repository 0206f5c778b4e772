// Stand-in for Unity's Cursor: whether the mouse cursor is shown; there is no mouse.
namespace UnityEngine
{
    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
