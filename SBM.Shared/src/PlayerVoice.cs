using UnityEngine;
using Torviza.Utilities;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities;

namespace SBM.Shared
{
    /// <summary>
    /// Plays player vocalization of various types. Attach this to a child GameObject of Player, anywhere in the hierarchy, 
    /// specifically on an object with an AudioSource component of AudioComponentType 2D.
    /// </summary>
    public class PlayerVoice : MonoBehaviour, IWorldResettable
    {
        //-----------------------Variables-----------------------

        //Serialized Variables
        [SerializeField] PlayerVoiceConfig config;

        //Private Variables
        AudioSource voice;
        Player player;
        float timeSinceLastPainScream;

        //-------------------Unity Methods-------------------
        private void Awake()
        {
            voice = GetComponent<AudioSource>();
            player = GetComponentInParent<Player>();
        }
        private void Update()
        {
            timeSinceLastPainScream += Time.deltaTime;

            bool underwater = player.Alive ? player.MouthIsUnderwater : player.Ragdoll.MouthIsUnderwater;
            voice.outputAudioMixerGroup = underwater ? config.MixerUnderwater : config.MixerDefault;
        }

        //-------------------Public Methods-------------------
        /// <summary>
        /// Immediately stop all stop playing the player voice.
        /// </summary>
        public void Stop()
        {
            voice.CancelVolumeFade();
            voice.Stop();
            voice.volume = 1f;
        }

        /// <summary>
        /// Play a randomized clip of the given type.
        /// </summary>
        public void Play(VoiceType voiceType)
        {
            //Get a clip of the given type.
            AudioClip clip = config.GetRandomClip(voiceType);

            switch (voiceType)
            {
                case VoiceType.NooooScreamLong:
                    if (voice.isPlaying && config.VoiceClipIsNonInterruptable(voice.clip))
                        return;

                    voice.FadeVolume(1f, 0f, config.LongScreamVolumeFalloffTime);
                    break;
                case VoiceType.ImpactOof:
                case VoiceType.Pain:
                    if (timeSinceLastPainScream < config.MinTimeBetweenPainScreams)
                        return;

                    timeSinceLastPainScream = 0f;
                    break;
            }

            //Don't play anything if we're currently playing an uninterruptible vocalization.
            if (voice.isPlaying && voiceType != VoiceType.Death && config.VoiceClipIsNonInterruptable(voice.clip))
            {
                return;
            }

            //If we get a valid clip, play it.
            if (clip != null)
            {
                voice.Stop();

                voice.clip = clip;
                voice.volume = 1f;
                voice.pitch = config.GetRandomPitch();

                voice.Play();
            }
        }

        public void Impact(float speed)
        {
            if (speed < config.CollisionSpeedThreshold_OomfVoiceSound)
                return;

            Play(VoiceType.ImpactOof);
        }

        //--------------------Interfaces---------------------
        void IWorldResettable.OnWorldReset()
        {
            Stop();
            timeSinceLastPainScream = config.MinTimeBetweenPainScreams;
        }
    }
}
