/*
 * Fires responses set in the Inspector based on the current and previous game mode. Query raises
 * onPreQuery first and then checks every case in order, so several cases can fire in one call. It
 * runs on enable if queryOnEnabled is set, and on each GameMode.OnChanged while enabled if
 * queryOnGameModeChanged is set.
 */
using SBM.Shared;
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Game
{
    public class UIGameModeQuery : MonoBehaviour
    {
        [SerializeField]
        private bool queryOnEnabled = false;
        [SerializeField]
        private bool queryOnGameModeChanged = false;

        [SerializeField]
        private UnityEvent onPreQuery = default;

        [SerializeField]
        private GameModeQuery[] cases = default;

        private void OnEnable()
        {
            // Subscribes whenever the component is enabled, whatever queryOnGameModeChanged says;
            // the handler checks the flag.
            GameMode.OnChanged += OnGameModeChanged;

            if (queryOnEnabled)
            {
                Query();
            }
        }

        private void OnDisable()
        {
            GameMode.OnChanged -= OnGameModeChanged;
        }

        private void OnGameModeChanged()
        {
            if (queryOnGameModeChanged)
            {
                Query();
            }
        }

        public void Query()
        {
            // Runs before any case, even when no case matches.
            onPreQuery?.Invoke();

            GameModeType currentGameMode = GameMode.Current;
            GameModeType previousGameMode = GameMode.Previous;

            GameModeQuery modeQuery = null;
            GameModeType queryGameModeType;
            // Each case compares its mode with the current mode, the previous mode or either one.
            // With Either, the response fires only once even when both match.
            for (int i = 0; i < cases.Length; i++)
            {
                modeQuery = cases[i];

                if (modeQuery.CurrentOrPrevious == GameModeQuery.GameModeTime.Current)
                {
                    queryGameModeType = currentGameMode;
                    if (modeQuery.GameMode == queryGameModeType)
                    {
                        modeQuery.Response?.Invoke();
                    }
                }

                if (modeQuery.CurrentOrPrevious == GameModeQuery.GameModeTime.Previous)
                {
                    queryGameModeType = previousGameMode;
                    if (modeQuery.GameMode == queryGameModeType)
                    {
                        modeQuery.Response?.Invoke();
                    }
                }

                if (modeQuery.CurrentOrPrevious == GameModeQuery.GameModeTime.Either)
                {
                    if ((modeQuery.GameMode == currentGameMode) || (modeQuery.GameMode == previousGameMode))
                    {
                        modeQuery.Response?.Invoke();
                    }
                }
            }
        }

        [System.Serializable]
        public class GameModeQuery
        {
            [SerializeField]
            public GameModeTime CurrentOrPrevious = GameModeTime.Current;
            [SerializeField]
            public GameModeType GameMode = default;
            [SerializeField]
            public UnityEvent Response = default;

            /// <summary>
            /// Serialized as these integers, so changing a value changes the meaning of saved
            /// cases.
            /// </summary>
            [System.Serializable]
            public enum GameModeTime
            {
                Current = 0, Previous = 1, Either = 2
            }
        }
    }
}
