using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace SBM.Shared
{
    /// <summary>
    /// Holds all the PlayerVoice related options and data. Create an instance of this class via the Project window,
    /// then drag that asset onto the PlayerVoice component, which belongs to the Player prefab.
    /// </summary>
    [CreateAssetMenu(fileName = "PlayerVoiceConfig", menuName = "Super Bunny Man/PlayerVoiceConfig", order = 0)]
    public class PlayerVoiceConfig : ScriptableObject
    {
        //Serialized Variables
        [Header("Parameters")]
        [SerializeField] float minPitch;
        [SerializeField] float maxPitch;
        [SerializeField] float longScreamVolumeFalloffTime = 1.4f;

        [SerializeField] float minTimeBetweenPainScreams = 0.5f;
        [SerializeField] float collisionSpeedThreshold_OomfVoiceSound = 12f;

        [Header("Mixers")]
        [SerializeField] AudioMixerGroup mixerDefault;
        [SerializeField] AudioMixerGroup mixerUnderwater;

        [Header("Clips")]
        [SerializeField] List<AudioClip> clipsJumpFail;
        [SerializeField] List<AudioClip> clipsJumpSuccess;
        [SerializeField] List<AudioClip> clipsDeath;
        [SerializeField] List<AudioClip> clipsPain;
        [SerializeField] List<AudioClip> clipsPainExtreme;
        [SerializeField] List<AudioClip> clipsNoooScreamShort;
        [SerializeField] List<AudioClip> clipsNoooScreamLong;
        [SerializeField] List<AudioClip> clipsImpactOof;

        //Private Variables
        static List<AudioClip> randomPool = new List<AudioClip>();
        static int prevRandomClip_JumpFail = 0;
        static int prevRandomClip_JumpSuccess = 0;
        static int prevRandomClip_JumpDeath = 0;
        static int prevRandomClip_JumpPain = 0;
        static int prevRandomClip_JumpPainExtreme = 0;
        static int prevRandomClip_NoooScreamShort = 0;
        static int prevRandomClip_NoooScreamLong = 0;
        static int prevRandomClip_ImpactOof = 0;

        //--------------------Getters/Setters--------------------
        public float LongScreamVolumeFalloffTime => longScreamVolumeFalloffTime;
        public float MinTimeBetweenPainScreams => minTimeBetweenPainScreams;
        public float CollisionSpeedThreshold_OomfVoiceSound => collisionSpeedThreshold_OomfVoiceSound;
        public AudioMixerGroup MixerDefault => mixerDefault;
        public AudioMixerGroup MixerUnderwater => mixerUnderwater;

        //--------------------Public Methods--------------------
        /// <summary>
        /// Returns a random clip of the given type.
        /// </summary>
        public AudioClip GetRandomClip(VoiceType voiceType)
        {
            //Rebuild the random pool by using the clips from the corresponding clip list.
            randomPool.Clear();

            List<AudioClip> clips = null;
            switch (voiceType)
            {
                case VoiceType.JumpFail: clips = clipsJumpFail; break;
                case VoiceType.JumpSuccess: clips = clipsJumpSuccess; break;
                case VoiceType.ImpactOof: clips = clipsImpactOof; break;
                case VoiceType.NooooScreamShort: clips = clipsNoooScreamShort; break;
                case VoiceType.NooooScreamLong: clips = clipsNoooScreamLong; break;
                case VoiceType.Pain: clips = clipsPain; break;
                case VoiceType.PainExtreme: clips = clipsPainExtreme; break;
                case VoiceType.Death: clips = clipsDeath; break;
            }

            randomPool.AddRange(clips);

            //If there's more than one clip to choose from, don't let the same clip be chosen twice in a row.
            //Remove the clip that was previously played, then pick a new random clip from the remaining pool.
            if (randomPool.Count > 1) 
            {
                int prevRandomClip = 0;
                switch (voiceType)
                {
                    case VoiceType.JumpFail: prevRandomClip = prevRandomClip_JumpFail; break;
                    case VoiceType.JumpSuccess: prevRandomClip = prevRandomClip_JumpSuccess; break;
                    case VoiceType.ImpactOof: prevRandomClip = prevRandomClip_ImpactOof; break;
                    case VoiceType.NooooScreamShort: prevRandomClip = prevRandomClip_NoooScreamShort; break;
                    case VoiceType.NooooScreamLong: prevRandomClip = prevRandomClip_NoooScreamLong; break;
                    case VoiceType.Pain: prevRandomClip = prevRandomClip_JumpPain; break;
                    case VoiceType.PainExtreme: prevRandomClip = prevRandomClip_JumpPainExtreme; break;
                    case VoiceType.Death: prevRandomClip = prevRandomClip_JumpDeath; break;
                }

                randomPool.RemoveAt(prevRandomClip);
            }  

            //Get a random clip.
            if (randomPool.Count == 0) return null;
            AudioClip c = randomPool[Random.Range(0, randomPool.Count)];

            //Save the clip index so we can make sure it's not selected next time.
            int clipIndex = clips.IndexOf(c);
            switch (voiceType)
            {
                case VoiceType.JumpFail: prevRandomClip_JumpFail = clipIndex;  break;
                case VoiceType.JumpSuccess: prevRandomClip_JumpSuccess = clipIndex; break;
                case VoiceType.ImpactOof: prevRandomClip_ImpactOof = clipIndex;  break;
                case VoiceType.NooooScreamShort: prevRandomClip_NoooScreamShort = clipIndex; break;
                case VoiceType.NooooScreamLong: prevRandomClip_NoooScreamLong = clipIndex; break;
                case VoiceType.Pain: prevRandomClip_JumpPain = clipIndex; break;
                case VoiceType.PainExtreme: prevRandomClip_JumpPainExtreme = clipIndex; break;
                case VoiceType.Death: prevRandomClip_JumpDeath = clipIndex; break;
            }

            return c;
        }

        /// <summary>
        /// Returns a random pitch usable for a player voice.
        /// </summary>
        public float GetRandomPitch()
        {
            return Random.Range(minPitch, maxPitch);
        }

        /// <summary>
        /// Returns true if the given clip is considered important, and should not be interrupted.
        /// </summary>
        public bool VoiceClipIsNonInterruptable(AudioClip c)
        {
            return clipsDeath.Contains(c) ||
                   clipsPain.Contains(c) ||
                   clipsPainExtreme.Contains(c) ||
                   clipsNoooScreamShort.Contains(c) ||
                   clipsNoooScreamLong.Contains(c) ||
                   clipsImpactOof.Contains(c);
        }
    }
}
