/*
 * Loops a horizontal stretch: each frame the X scale becomes the starting X scale times the
 * curve's value at the elapsed time, while Y and Z keep their starting values.
 */
using UnityEngine;
using Torviza.Utilities;

namespace SBM.Objects.Common.Cloud
{
    public class Cloud : MonoBehaviour
    {
        [SerializeField] private AnimationCurve ScaleXVsTime;
        private float duration;
        private float elapsed;
        private Vector3 initialScale;

        private void Start()
        {
            initialScale = transform.localScale;
            duration = ScaleXVsTime.Duration();
        }

        private void Update()
        {
            elapsed += Time.deltaTime;
            // The timer wraps at the curve length so the stretch repeats. Any overshoot is
            // dropped: with duration 2, an elapsed time of 2.03 restarts at 0, not 0.03.
            if (elapsed >= duration)
            {
                elapsed = 0;
            }

            transform.localScale = new Vector3(initialScale.x * ScaleXVsTime.Evaluate(elapsed), initialScale.y, initialScale.z);
        }
    }
}
