/*
 * Base for focus-driven animations. Each frame it moves a 0..1 progress value up while the
 * inherited conditions hold and down while they do not, then passes it to OnAnimUpdate.
 */
using UnityEngine;
using Torviza.Utilities;
using SoftMasking;

namespace SBM.UI.Utilities.Focus
{
    public abstract class UIFocusableAnim : UIFocusableConditionHandler
    {
        [Header("Animation")]
        [SerializeField] private float duration;

        private float response_t;

        private void Update()
        {
            bool met = ConditionsMet();
            // With duration 0.2 the rate is 5 per second, so a full ramp takes 0.2 s of unscaled
            // time in either direction.
            float riseFactor = 1/duration;
            float riseRate = (met ? 1f : -1f) * riseFactor * Time.unscaledDeltaTime;
            response_t = UnityEngine.Mathf.Clamp01(response_t + riseRate);
            // Called every frame, including when progress rests at 0 or 1.
            OnAnimUpdate(response_t);
        }

        protected virtual void OnAnimUpdate(float t) { }
    }
}
