// Stand-in for Unity's AudioSource: the one-shot form with a volume scale (plays nothing, but is playing for the clip's length).
namespace UnityEngine
{
    public sealed partial class AudioSource
    {
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) oneShotEndTime = Mathf.Max(oneShotEndTime, Time.unscaledTime + clip.length);
        }
    }
}
