// Stand-in for Unity's AudioMixerGroup: the mixer the group belongs to.
namespace UnityEngine.Audio
{
    public partial class AudioMixerGroup
    {
        public AudioMixer audioMixer { get; private set; }
    }
}
