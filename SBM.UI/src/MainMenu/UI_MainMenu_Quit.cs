/*
 * Quits the application after a short goodbye. QuitGame starts the sequence only once: it plays
 * the cancel sound, fades the music and the screen, waits three seconds and then quits.
 */
using SBM.Shared;
using SBM.Shared.Audio;
using SBM.UI.Components;
using System.Collections;
using System.Globalization;
using UnityEngine;

namespace SBM.UI.MainMenu
{
    public class UI_MainMenu_Quit : MonoBehaviour
    {
        private bool quitting = false;
        const float QuitTime = 3f;

        public void QuitGame()
        {
            // The flag is never reset, so further clicks during the fade are ignored.
            if (quitting)
            {
                return;
            }
            this.quitting = true;

            StartCoroutine(QuitGameSequence());
        }

        IEnumerator QuitGameSequence()
        {
            AudioSystem.PlaySoundEffect(SoundEffect.Cancel);
            AudioSystem.FadeOutMusicVolume();
            // The search starts at the root and includes inactive children.
            transform.root.GetComponentInChildren<ScreenFader>(true).FadeOut();
            yield return new WaitForSeconds(QuitTime);
            Debug.Log("Quitting application at " + Time.realtimeSinceStartup.ToString(CultureInfo.InvariantCulture));
            Application.Quit();
        }
    }
}
