// Stand-in for Unity's AudioSource: keeps its settings; plays nothing, but is playing until its clip's length has passed (unscaled time),
// or a one-shot clip's.
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed partial class AudioSource : Behaviour
    {
        private bool started;
        private float startTime;
        private float oneShotEndTime;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying => started && clip != null && (loop || Time.unscaledTime - startTime < clip.length) || Time.unscaledTime < oneShotEndTime;

        public void Play()
        {
            started = true;
            startTime = Time.unscaledTime;
        }

        public void Stop()
        {
            started = false;
            oneShotEndTime = 0f;
        }
    }
}
