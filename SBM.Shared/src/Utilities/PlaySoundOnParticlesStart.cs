/*
 * Watches a particle system and, once it is seen playing, plays an audio source after delay
 * seconds at a random pitch, once per world reset. A world reset clears that state and stops the
 * audio.
 */
using System;
using SBM.Shared.Interfaces;
using UnityEngine;

namespace SBM.Shared.Utilities
{
    public class PlaySoundOnParticlesStart : MonoBehaviour, IWorldResettable
    {
        [SerializeField] private float audioPitchMin = 0.9f;
        [SerializeField] private float audioPitchMax = 1.1f;

        [SerializeField] private AudioSource audioSource;
        [SerializeField] private ParticleSystem ps;
        [SerializeField] private float delay;

        private bool triggered;
        private bool played;
        private float delayElapsed;

        private void LateUpdate()
        {
            // triggered latches, so the sound still plays if the particles stop before the delay
            // has run out.
            if (!triggered && ps.isPlaying)
            {
                triggered = true;
            }

            if (triggered && !played)
            {
                // Time accumulates one frame per LateUpdate; with delay 0.5 at 60 fps the sound
                // starts about 31 frames after the particles were first seen, and a delay of 0
                // plays in the same frame.
                if (delayElapsed >= delay)
                {
                    // Float Random.Range includes both ends, so with the defaults the pitch lies
                    // between 0.9 and 1.1.
                    audioSource.pitch = UnityEngine.Random.Range(audioPitchMin, audioPitchMax);
                    audioSource.Play();
                    played = true;
                }
                else
                {
                    delayElapsed += Time.deltaTime;
                }
            }
        }

        void IWorldResettable.OnWorldReset()
        {
            triggered = false;
            played = false;
            delayElapsed = 0f;
            audioSource.Stop();
        }
    }
}
