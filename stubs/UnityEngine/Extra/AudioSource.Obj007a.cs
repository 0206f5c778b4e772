// Stand-in for Unity's AudioSource: the one-shot form with a volume scale (plays nothing).
namespace UnityEngine
{
    public sealed partial class AudioSource
    {
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }
}
