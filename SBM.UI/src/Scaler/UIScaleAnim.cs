/*
 * Loops two animation curves to animate the object's local scale. Each frame, unscaled time
 * advances a separate clock per axis, and each clock wraps to zero once it passes its curve's
 * length. The two curve values, scaled by ScaleFactor, are added to the scale captured at Start or
 * to zero.
 */
using SBM.Shared;
using UnityEngine;
using Torviza.Utilities;

namespace SBM.UI.Scaler
{
    public class UIScaleAnim : MonoBehaviour
    {
        [SerializeField]
        AnimationCurve TimeVsScaleX;

        [SerializeField]
        AnimationCurve TimeVsScaleY;

        [SerializeField]
        bool MaintainAspectRatio;

        [SerializeField]
        bool disableX;

        [SerializeField]
        bool disableY;

        [SerializeField]
        float ScaleFactor = 1.0f;

        [SerializeField]
        bool AddToStartingScale = true;

        [SerializeField]
        Vector3 startingScale;

        float elapsedX;
        float elapsedY;

        void Start()
        {
            // Captures the editor-set scale that the curve offsets are added to.
            startingScale = transform.localScale;
        }

        // Update is called once per frame
        void Update()
        {
            elapsedX += Time.unscaledDeltaTime;
            elapsedY += Time.unscaledDeltaTime;

            // Wraps each clock on its own, so the X and Y curves can have different lengths.
            if (elapsedX > TimeVsScaleX.Duration()) elapsedX = 0;
            if (elapsedY > TimeVsScaleY.Duration()) elapsedY = 0;

            float scaleX = disableX ? 0 : TimeVsScaleX.Evaluate(elapsedX);
            float scaleY = disableY ? 0 : TimeVsScaleY.Evaluate(elapsedY);
            // Y copies X, even when disableY is set.
            if (MaintainAspectRatio) scaleY = scaleX;

            // Example: startingScale (1,1,1), curve values 0.2 and 0.1 and ScaleFactor 2 give
            // (1.4,1.2,1). Z keeps its starting value, or 0 when AddToStartingScale is off.
            transform.localScale = (AddToStartingScale ? startingScale : Vector3.zero) + new Vector3(scaleX, scaleY) * ScaleFactor;
        }
    }
}
