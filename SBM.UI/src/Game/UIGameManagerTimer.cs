/*
 * Shows the GameManager's round timer every frame and slides the text in or out as the round
 * starts, ends or resets. Start finds the GameManager up the hierarchy, subscribes to its
 * round-state changes and applies the current state at once, so a timer created mid-round shows
 * correctly.
 */
using Torviza.Utilities;
using SBM.Shared;
using SBM.UI.Utilities.Transitioner;
using UnityEngine;
using UnityEngine.UI;

namespace SBM.UI.Game
{
    [RequireComponent(typeof(Text))]
    public class UIGameManagerTimer : MonoBehaviour
    {
        [SerializeField]
        private bool displayAsSeconds = default;

        private UITransitioner transitioner;
        private GameManager gm;
        private Text text;

        void Start()
        {
            text = GetComponent<Text>();
            transitioner = GetComponent<UITransitioner>();

            gm = GetComponentInParent<GameManager>();
            gm.OnRoundStateSet += OnRoundStateChanged;
            // Applies the current state now instead of waiting for the next change.
            OnRoundStateChanged(gm.RoundState);
        }

        void OnDestroy()
        {
            if (gm != null)
                gm.OnRoundStateSet -= OnRoundStateChanged;
        }

        private void OnRoundStateChanged(RoundState state)
        {
            // States other than Reset, Started and Ended leave the transition untouched.
            switch (state)
            {
                case RoundState.Reset:
                    transitioner.Hide();
                    break;
                case RoundState.Started:
                    transitioner.TransitionInFrom(Direction.Top);
                    break;
                case RoundState.Ended:
                    transitioner.TransitionOutTo(Direction.Top);
                    break;
            }
        }

        void LateUpdate()
        {
            int milliseconds = gm.TimerMilliseconds;

            if (displayAsSeconds)
            {
                // Truncates toward zero, so 2999 ms shows as 2.
                int seconds = (int)(milliseconds / 1000f);
                text.text = seconds.ToString();
            }
            else
            {
                text.text = TimeConverter.GetStopwatchString(milliseconds);
            }
        }
    }
}
