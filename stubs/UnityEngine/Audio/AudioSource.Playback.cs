// Stand-in for Unity's AudioSource: volume, pitch and the playback position that the game reads and sets.
namespace UnityEngine
{
    public sealed partial class AudioSource
    {
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }

        /// <summary>Seconds into the clip: grows while playing (unscaled time), wrapping when looping.</summary>
        public float time
        {
            get
            {
                if (!started || clip == null || clip.length <= 0f) return 0f;
                float t = Time.unscaledTime - startTime;
                return loop ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set => startTime = Time.unscaledTime - value;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
    }
}
