/*
 * Assigns the inspector's mixer group to the AudioSource on the same GameObject once, in Start, so
 * later changes to the field have no effect.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Torviza.Utilities
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioMixerGroupOverride : MonoBehaviour
    {
        public AudioMixerGroup overrideMixerGroup;
        private AudioSource source;

        private void Start()
        {
            source = GetComponent<AudioSource>();
            source.outputAudioMixerGroup = overrideMixerGroup;
        }
    }
}
