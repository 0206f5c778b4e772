using SBM.Shared.Audio;
using UnityEngine;


namespace SBM.Shared.Audio
{
    [System.Serializable]
    public struct Song
    {
        public float IntroLength;
        public AudioClip AudioClip;
    }
}


namespace SBM.Shared.Audio
{
    public class MainMenuMusic : MonoBehaviour
    {
        [SerializeField]
        private Song mainMenuSong;


        void Start()
        {
            // if the game was just booted up, start with the intro of the song
            var previousScene = SceneSystem.PreviousSceneName;
            var introBegins = previousScene == "Intro" || string.IsNullOrEmpty(previousScene);

            AudioSystem.ScheduleSong(mainMenuSong, introBegins);
        }
    }
}
