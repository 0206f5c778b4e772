using UnityEngine;

namespace Torviza.Utilities
{
    /// <summary>
    /// Loops a curve of uniform local scale against time.
    /// </summary>
    public class ScaleVsTime : MonoBehaviour
    {
        [SerializeField]
        private AnimationCurve TimeVsScale;
        [SerializeField]
        private bool UseUnscaledDeltaTime;

        private float elapsed;

        private void Update()
        {
            elapsed += (UseUnscaledDeltaTime) ? Time.unscaledDeltaTime : Time.deltaTime;
            // Once elapsed passes Duration(), it restarts at zero, dropping any overshoot.
            elapsed = elapsed > TimeVsScale.Duration() ? 0 : elapsed;
            transform.localScale = Vector3.one * TimeVsScale.Evaluate(elapsed);
        }
    }
}
