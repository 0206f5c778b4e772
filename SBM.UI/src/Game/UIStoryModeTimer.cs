/*
 * Shows the GameManager's timer as a stopwatch string every frame and blinks it while any player
 * is dead. The blink toggles the Text's visibility every 0.3 seconds of unscaled time, so it keeps
 * its pace when timeScale is reduced or zero.
 */
using SBM.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace SBM.UI.Game
{
    [RequireComponent(typeof(Text))]
    public class UIStoryModeTimer : MonoBehaviour
    {
        [SerializeField]
        private Text text = default;
        [SerializeField]
        private int timerMilliseconds = default;

        private GameManager gameManager;

        private const float TimerFlashPeriod = 0.3f;
        private float timerTextFlashElapsed;

        void OnValidate()
        {
            // In the editor, previews the serialized timerMilliseconds without blinking.
            if (!Application.isPlaying)
            {
                UpdateText(timerMilliseconds, 0);
            }
        }

        private void Awake()
        {
            gameManager = GetComponentInParent<GameManager>();
            text = GetComponent<Text>();
        }
        
        void LateUpdate()
        {
            timerMilliseconds = gameManager.TimerMilliseconds;

            UpdateText(timerMilliseconds, Player.DeadPlayerCount);
        }

        private void UpdateText(int timerValue, int deadPlayerCount)
        {
            text.text = Torviza.Utilities.TimeConverter.GetStopwatchString(timerValue);

            if (deadPlayerCount > 0)
            {
                // For example, once 0.3 s has built up the text switches from shown to hidden, and
                // back again after another 0.3 s.
                timerTextFlashElapsed += Time.unscaledDeltaTime;

                if (timerTextFlashElapsed >= TimerFlashPeriod)
                {
                    timerTextFlashElapsed = 0f;
                    text.enabled = !text.enabled;
                }
            }
            else
            {
                // Made visible as soon as no player is dead, so it cannot stay hidden partway
                // through a blink.
                text.enabled = true;
            }
        }
    }
}
