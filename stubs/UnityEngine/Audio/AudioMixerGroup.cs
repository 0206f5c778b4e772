// Stand-in for Unity's AudioMixerGroup: a named output that sources point at.
namespace UnityEngine.Audio
{
    public partial class AudioMixerGroup : Object
    {
    }
}
