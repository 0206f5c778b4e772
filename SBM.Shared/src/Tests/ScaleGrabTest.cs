/*
 * Loops an animation curve over time and applies its value as a uniform local scale.
 */
using UnityEngine;
using Torviza.Utilities;

namespace SBM.Shared.Tests
{
    public class ScaleGrabTest : MonoBehaviour
    {
        [SerializeField]
        AnimationCurve ScaleVsTime;

        float elapsed;

        private void Update()
        {
            elapsed += Time.deltaTime;
            // Resetting to zero rather than subtracting drops the leftover time past the curve's
            // end.
            if (elapsed >= ScaleVsTime.Duration())
                elapsed = 0;

            transform.localScale = Vector3.one * ScaleVsTime.Evaluate(elapsed);
        }
    }
}
