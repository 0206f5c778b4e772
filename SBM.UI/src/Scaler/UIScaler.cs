/*
 * Scales a RectTransform in two ways. Each frame Update eases the scale toward a target: a
 * beat-driven size taken from the music when music scaling is active, and 1 otherwise. Short pulse
 * coroutines, started by submit events of an assigned UIFocusable, by the enable flags or by
 * public calls, take over the scale while they run. The isPulsating flag makes Update skip its
 * easing for the length of a pulse. Pulses are measured against the scale captured in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SBM.Shared;
using SBM.Shared.Audio;
using SBM.UI.Utilities.Focus;
using System;
using System.Collections;
using Torviza.Utilities;

namespace SBM.UI.Scaler
{
    public class UIScaler : MonoBehaviour
    {
        /* Scale with music */
        const float MusicAnimScaleAmplitude = 0.1f;
        const float MusicAnimBars = 0.5f;
        const float ScaleWithMusicOnLerpRate = 20f;
        const float ScaleWithMusicOffLerpRate = 5f;

        [Header("Target Scale")]
        [SerializeField]
        public Vector2 TargetScale = Vector2.one;

        /// <summary>
        /// These are defaults; while scaleWithMusic is on, Update overwrites TargetScale and both
        /// rates every frame.
        /// </summary>
        [SerializeField]
        public float LerpRateToTarget = ScaleWithMusicOnLerpRate;

        [SerializeField]
        public float LerpRateToDefault = ScaleWithMusicOffLerpRate;

        [Header("Music")]
        [SerializeField]
        public bool scaleWithMusic = true;
        public bool ScaleWithMusic { get => scaleWithMusic; set => scaleWithMusic = value; }

        /* Scale with UIFocusable */

        [Header("Scale with UIFocusable")]
        [SerializeField]
        private UIFocusable focusable;

        [SerializeField]
        private bool onlyWhenFocused;

        [SerializeField]
        private bool pulsateOnSubmitSuccess = true;

        [SerializeField]
        private bool pulsateOnSubmitFailed = true;

        /// <summary>
        /// A successful submit grows the element to 1.2 times its default scale over 0.15 s; a
        /// failed one shrinks it to 0.9 times over 0.2 s.
        /// </summary>
        private static readonly PulseParameters SubmitSuccessPulse = new PulseParameters(1.2f, 0.15f);
        private static readonly PulseParameters SubmitFailedPulse = new PulseParameters(0.9f, 0.2f);

        [Serializable]
        public struct PulseParameters
        {
            public float Scale;

            public float Duration;

            public PulseParameters(float scale, float duration)
            {
                Scale = scale;
                Duration = duration;
            }
        }

        Coroutine cPulsating;
        bool isPulsating;

        [Header("Pulse on enable")]
        [SerializeField]
        bool positivePulseOnEnable;

        [SerializeField]
        bool negativePulseOnEnable;

        RectTransform rt;
        Vector3 defaultScale;

        void Awake()
        {
            rt = GetComponent<RectTransform>();

            defaultScale = rt.localScale;

            // Subscribed in Awake and unsubscribed in OnDestroy, so the subscription lasts for the
            // component's whole lifetime.
            if (focusable != null)
            {
                focusable.Subscribe_SubmitEvent(OnFocusableSubmitted);
            }            
        }

        private void OnEnable()
        {
            // If both flags are set, the negative pulse stops the positive one, because Pulsate
            // cancels any running pulse.
            if (positivePulseOnEnable) PositivePulse();
            if (negativePulseOnEnable) NegativePulse();
        }

        private void OnDisable()
        {
            // Unity stops this object's coroutines when it is disabled, so the flags are reset
            // here. Without this, Update would stay frozen after the component is enabled again.
            isPulsating = false;
            cPulsating = null;
        }

        void OnDestroy()
        {
            if (focusable != null)
            {
                focusable.Unsubscribe_SubmitEvent(OnFocusableSubmitted);
            }
        }

        void Update()
        {
            // While a pulse is running, its coroutine owns the scale.
            if (isPulsating) return;

            bool useTarget = false;

            if (scaleWithMusic)
            {
                bool parseMusic = scaleWithMusic;

                if (scaleWithMusic && onlyWhenFocused)
                {
                    parseMusic = focusable.IsFocused;
                }

                // With scaleWithMusic off, useTarget stays false, so the element always eases back
                // to 1 at LerpRateToDefault.
                TargetScale = Vector2.one;
                LerpRateToTarget = ScaleWithMusicOnLerpRate;
                LerpRateToDefault = ScaleWithMusicOffLerpRate;

                useTarget = parseMusic;

                if (parseMusic)
                {
                    float t = AudioSystem.Music.GetAnim_T(MusicAnimBars);
                    // Example: t = 0.5 gives a target of 1 + 0.1 × 0.5 = 1.05.
                    TargetScale = (1.0f + (MusicAnimScaleAmplitude * t)) * Vector2.one;
                }
            }

            // The lerp factor is the rate times the frame time. For example, 20 × 0.016 s closes
            // about 32% of the remaining gap per frame, giving a quick approach toward the beat
            // and a slower return to 1.
            var lr = (useTarget) ? LerpRateToTarget : LerpRateToDefault;
            var tScale = (useTarget) ? TargetScale : Vector2.one;

            rt.localScale = Vector2.Lerp(rt.localScale, tScale, lr * Time.unscaledDeltaTime);
        }

        void OnFocusableSubmitted(bool success)
        {
            if (success && pulsateOnSubmitSuccess)
            {
                Pulsate(SubmitSuccessPulse.Scale, SubmitSuccessPulse.Duration);
            }

            if (!success && pulsateOnSubmitFailed)
            {
                Pulsate(SubmitFailedPulse.Scale, SubmitFailedPulse.Duration);
            }
        }

        public void Pulsate(float peakScale, float duration)
        {
            // A new pulse cancels the old one and starts from the current scale, so the size does
            // not jump.
            if (cPulsating != null)
            {
                StopCoroutine(cPulsating);
            }
            
            cPulsating = StartCoroutine(Pulsating(peakScale, duration));
        }

        void Pulsate(PulseParameters pulse)
        {
            Pulsate(pulse.Scale, pulse.Duration);
        }

        IEnumerator Pulsating(float peakScale, float duration)
        {
            isPulsating = true;

            var startScale = rt.localScale;
            // The peak is relative to the Awake-time scale, not to the current scale.
            var endScale = peakScale * defaultScale;

            float elapsed = 0f;

            // Runs at least one frame and ends on the first frame where elapsed reaches duration.
            // For example, 0.15 s at 60 fps takes about nine frames.
            do
            {
                elapsed += Time.unscaledDeltaTime;

                float alpha = elapsed / duration;

                rt.localScale = Mathfx.Pulse(Mathfx.Interpolation.SmootherStep, Mathfx.Interpolation.Hermite, startScale, endScale, alpha);

                yield return new WaitForEndOfFrame();
            }
            while (elapsed < duration);

            // Clears the flag so that Update resumes its easing from wherever the pulse ended.
            isPulsating = false;
            cPulsating = null;
        }

        public void PositivePulse()
        {
            Pulsate(SubmitSuccessPulse);
        }

        public void NegativePulse()
        {
            Pulsate(SubmitFailedPulse);
        }

        [ContextMenu("Assign parent as focusable")]
        public void AssignParentAsFocusable()
        {
            // Available from the inspector's context menu; takes the UIFocusable from the direct
            // parent.
            focusable = transform.parent.GetComponent<UIFocusable>();
        }
    }
}
