/*
 * Exposes starting and stopping the shared music player as parameterless methods that
 * inspector-wired events can call.
 */
using SBM.Shared.Audio;
using UnityEngine;

namespace SBM.UI.Components
{
    public class UIMusicControl : MonoBehaviour
    {
        public void PlayMusic() => AudioSystem.Music.Play();
        public void StopMusic() => AudioSystem.Music.Stop();
    }
}
