/*
 * Bobs the object vertically around the y captured at Start and leaves x and z untouched. Each
 * frame the curve is evaluated at elapsed / Duration, a 0–1 fraction of the loop, and the result
 * is added to that y. Elapsed snaps to 0 on reaching Duration; with Duration 2 and 0.5 s elapsed,
 * the curve is read at 0.25.
 */
using UnityEngine;

namespace Torviza.Utilities
{
    public class FloatBetweenPoints : MonoBehaviour
    {
        [SerializeField]
        private AnimationCurve HeightVsTime;

        [SerializeField]
        private float Duration;

        private float elapsed = 0;
        private float startHeight;

        private void Start()
        {
            startHeight = transform.position.y;
        }

        private void Update()
        {
            elapsed += Time.deltaTime;
            if (elapsed >= Duration)
            {
                elapsed = 0;
            }
            this.transform.position = new Vector3(
                transform.position.x,
                startHeight + HeightVsTime.Evaluate(elapsed / Duration),
                transform.position.z);
        }
    }
}
