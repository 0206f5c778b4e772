// Stand-in for Unity's AudioListener: the ears of the scene; hears nothing, keeps the global pause flag.
namespace UnityEngine
{
    public sealed partial class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }
}
