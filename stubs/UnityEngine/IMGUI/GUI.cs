// Stand-in for Unity's immediate-mode GUI: no screen is drawn here, so labels show nothing.
namespace UnityEngine
{
    public partial class GUI
    {
        public static void Label(Rect position, string text) { }
    }
}
