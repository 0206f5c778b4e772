/*
 * Keeps the current game mode in static state, records the one before it, and raises OnChanged
 * only when a different value is set.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace SBM.Shared
{
    public static class GameMode
    {
        [Serializable]
        public class GameModeEvent : UnityEvent<GameModeType> { }

        public static event Action OnChanged;
        private static GameModeType current;
        
        public static GameModeType Current
        {
            get => current;
            set
            {
                if (value != current)
                {
                    Previous = current;
                    current = value;
                
                    OnChanged?.Invoke();
                }
            }
        }

        public static GameModeType Previous { get; private set; }

        /// <summary>
        /// Runs at play start so a new session begins at None even if static state survives. It
        /// writes the fields directly, so OnChanged is not raised.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void ClearOnLoad()
        {
            current = GameModeType.None;
            Previous = GameModeType.None;
        }
    }
}
