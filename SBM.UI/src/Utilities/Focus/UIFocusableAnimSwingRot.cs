/*
 * Swings a RectTransform around the Z axis while the focus animation is active.
 */
using UnityEngine;

namespace SBM.UI.Utilities.Focus
{
    public class UIFocusableAnimSwingRot : UIFocusableAnim
    {
        [SerializeField] private float rotRate;
        [SerializeField] private float swingAngle;
        [SerializeField] private float centerAngle;

        private float elapsed;
        private Quaternion targetRot;

        private RectTransform rt;

        private void Awake()
        {
            rt = GetComponent<RectTransform>();
        }

        /// <summary>
        /// rotRate is in swing cycles per second: 0.5 gives one full back-and-forth every 2 s. The
        /// amplitude scales with t. The phase keeps advancing at t = 0, so the swing resumes
        /// mid-cycle. The value sets the world rotation, not the local one.
        /// </summary>
        protected override void OnAnimUpdate(float t)
        {
            elapsed += (Time.unscaledDeltaTime * rotRate);
            float angle = centerAngle + (swingAngle * t * UnityEngine.Mathf.Sin(elapsed * 2 * Mathf.PI));
            rt.rotation = Quaternion.Euler(0, 0, angle);
        }
    }
}
