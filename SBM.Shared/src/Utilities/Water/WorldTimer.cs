using System;
using UnityEngine;

namespace SBM.Shared.Utilities.Water
{
    /// <summary>
    /// Counts world (scaled) time and raises OnRollover each time Duration has passed.
    /// </summary>
    public class WorldTimer
    {
        public float Duration { get; set; }
        public event Action OnRollover;

        private float elapsed;

        public void Update()
        {
            elapsed += Time.deltaTime;
            if (elapsed >= Duration)
            {
                elapsed = 0;
                OnRollover?.Invoke();
            }
        }

        public void Reset()
        {
            elapsed = 0;
        }
    }
}
