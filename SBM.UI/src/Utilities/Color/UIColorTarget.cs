/*
 * Keeps a UI Graphic's color easing toward a target color that is brightened or darkened by a
 * shift factor. SetTargetColor only records the target, and Update moves the Graphic part of the
 * way there each frame using unscaled time. SetColorImmediate applies the shifted color at once.
 * On an inactive object, where Update does not run, SetTargetColor falls back to SetColorImmediate
 * so the change still shows.
 */
using UnityEngine;
using UnityEngine.UI;
using Torviza.Utilities;

namespace SBM.UI.Utilities.Color
{
    [RequireComponent(typeof(Graphic))]
    public class UIColorTarget : UIColorTargetable
    {
        /// <summary>
        /// Multiplied by unscaled frame time to give the Hermite factor, so the easing speed does
        /// not depend on Time.timeScale.
        /// </summary>
        [SerializeField] private float lerpRate = 15f;

        [Header("Runtime")]
        [SerializeField] private UnityEngine.Color targetColor;
        [SerializeField] private float shiftFactor;
        [SerializeField] private UnityEngine.Color targetColorFinal;

        public float ShiftFactor
        {
            get => shiftFactor;
            set => shiftFactor = value;
        }

        /// <summary>
        /// Runs in the editor. It takes the Graphic's current color as the starting target so that
        /// entering play mode does not fade the Graphic away from the color set in the inspector.
        /// </summary>
        private void OnValidate()
        {
            if (TryGetComponent<Graphic>(out var graphic))
            {
                UnityEngine.Color original = graphic.color;
                targetColor = original;
                targetColorFinal = CalculateFinalColor();
            }
        }

        void Update()
        {
            targetColorFinal = CalculateFinalColor();

            if (TryGetComponent<Graphic>(out var graphic))
            {
                graphic.color = Mathfx.Hermite(graphic.color, targetColorFinal, lerpRate * Time.unscaledDeltaTime);
            }
        }

        /// <summary>
        /// Scales RGB by (1 + shiftFactor), clamps each channel to 0..1 and leaves alpha alone.
        /// Example: target (0.5, 0.4, 0.2, 1) with shiftFactor 0.5 gives (0.75, 0.6, 0.3, 1), and
        /// shiftFactor -1 gives opaque black.
        /// </summary>
        private UnityEngine.Color CalculateFinalColor()
        {
            float shift = 1f + shiftFactor;
            float r = UnityEngine.Mathf.Clamp01(targetColor.r * shift);
            float g = UnityEngine.Mathf.Clamp01(targetColor.g * shift);
            float b = UnityEngine.Mathf.Clamp01(targetColor.b * shift);
            float a = targetColor.a;
            return new UnityEngine.Color(r, g, b, a);
        }

        public override void SetColorImmediate(UnityEngine.Color color)
        {
            targetColor = color;
            targetColorFinal = CalculateFinalColor();
            
            if (TryGetComponent<Graphic>(out var graphic))
            {
                graphic.color = targetColorFinal;
            }
        }

        public override void SetTargetColor(UnityEngine.Color color)
        {
            // Inactive objects get no Update calls, so a recorded target would not take effect
            // until the object is reactivated.
            if (!gameObject.activeInHierarchy)
            {
                SetColorImmediate(color);
                return;
            }
            targetColor = color;
        }
    }
}
