/*
 * Moves a row of world models shown through this object's camera. Worlds sit 5 units apart along
 * X, and the row slides vertically between a shown and a hidden height. X and Y moves run as
 * separate coroutines, so a world change and a show/hide can animate together; a new move on an
 * axis stops the old one. The camera is switched off when the row is hidden and back on when it
 * slides in.
 */
using System.Collections;
using UnityEngine;
using Torviza.Utilities;
using SBM.Shared.Utilities;

namespace SBM.UI.MainMenu.StoryMode
{
    public class UIStoryWorldModels : MonoBehaviour
    {
        [SerializeField] private Transform worldModels;
        [SerializeField] private float showHideDuration = 0.6f;
        [SerializeField] private float moveDuration = 0.3f;

        /// <summary>
        /// Gathered in Awake, including inactive children, and toggled together by
        /// EnableScaleAnimations.
        /// </summary>
        private ScaleVsTime[] scaleAnims;

        /// <summary>
        /// Handle for the running move on each axis, kept so the next move on that axis can stop it
        /// first.
        /// </summary>
        private Coroutine cLerpPos_x;
        private Coroutine cLerpPos_y;

        /// <summary>
        /// World n sits at X = -5n; for example, world index 2 is at X = -10.
        /// </summary>
        private const float ModelSeparation = 5f;
        private const float YPosWhenShown = -0.65f;
        private const float YPosWhenHidden = 4.35f;

        private Camera c;
        /// <summary>
        /// Looked up on demand so the property still works if used before Awake has run.
        /// </summary>
        private Camera Camera
        {
            get
            {
                if (c == null)
                {
                    c = GetComponent<Camera>();
                }
                return c;
            }
        }

        private void Awake()
        {
            c = GetComponent<Camera>();
            scaleAnims = GetComponentsInChildren<ScaleVsTime>(true);
        }

        private void SetXPos(float x)
        {
            var pos = worldModels.localPosition;
            // Only X changes; Y and Z are kept.
            pos = new Vector3(x, pos.y, pos.z);
            worldModels.localPosition = pos;
        }

        private void SetYPos(float y)
        {
            var pos = worldModels.localPosition;
            pos = new Vector3(pos.x, y, pos.z);
            worldModels.localPosition = pos;
        }

        private void LerpLocalPosOnAxis(Axis axis, float start, float end, float duration)
        {
            // Local coroutine that captures the axis, endpoints and duration of this call.
            IEnumerator LerpPos()
            {
                float timeElapsed = 0;
                // Uses unscaled time, so moves run even with timeScale at 0. With a duration of 0
                // the loop never runs and the position is not changed.
                while (timeElapsed < duration)
                {
                    timeElapsed += Time.unscaledDeltaTime;
                    // Clamped, so the last step evaluates at exactly t = 1 even if the frame
                    // overshoots the duration.
                    float t = Mathf.Clamp01(timeElapsed / duration);
                    float v = Mathfx.Berp(start, end, t);
                    switch (axis)
                    {
                        case Axis.X:
                            SetXPos(v);
                            break;
                        case Axis.Y:
                            SetYPos(v);
                            break;
                    }
                    yield return new WaitForEndOfFrame();
                }

                // Turns the camera off only after a Y move that ends at or above the hidden
                // height. A move stopped early by a newer one never reaches this check.
                if (axis == Axis.Y && worldModels.localPosition.y >= YPosWhenHidden)
                {
                    Camera.enabled = false;
                }
            }

            switch (axis)
            {
                case Axis.X:
                    if (cLerpPos_x != null)
                    {
                        StopCoroutine(cLerpPos_x);
                    }
                    cLerpPos_x = StartCoroutine(LerpPos());
                    break;
                case Axis.Y:
                    if (cLerpPos_y != null)
                    {
                        StopCoroutine(cLerpPos_y);
                    }
                    cLerpPos_y = StartCoroutine(LerpPos());
                    break;
            }
        }

        public void Hide()
        {
            // Instant hide with no animation; it also leaves the camera off, which
            // SetTargetWorldIndex then treats as a reason to snap.
            Camera.enabled = false;
            SetYPos(YPosWhenHidden);
        }

        public void LerpIn()
        {
            LerpLocalPosOnAxis(Axis.Y, YPosWhenHidden, YPosWhenShown, showHideDuration);
            // The camera is enabled at once so the slide-in is visible from its first frame.
            Camera.enabled = true;
        }

        public void LerpOut()
        {
            LerpLocalPosOnAxis(Axis.Y, YPosWhenShown, YPosWhenHidden, showHideDuration);
        }

        public void SetWorldIndexImmediate(int index)
        {
            float targetXPos = index * -ModelSeparation;
            SetXPos(targetXPos);
        }

        public void SetTargetWorldIndex(int index)
        {
            // Coroutines cannot start on an inactive object, so the position snaps instead.
            if (!gameObject.activeInHierarchy)
            {
                SetWorldIndexImmediate(index);
                return;
            }

            float targetXPos = index * -ModelSeparation;
            // While the camera is off nothing is seen, so the position snaps instead of animating.
            if (!Camera.enabled)
            {
                SetXPos(targetXPos);
            }
            else
            {
                var currentPos = worldModels.localPosition;
                // Starts from the current X, so an interrupted move continues smoothly from where
                // it stopped.
                LerpLocalPosOnAxis(Axis.X, currentPos.x, targetXPos, moveDuration);
            }
        }

        public void EnableScaleAnimations(bool enable)
        {
            foreach (var a in scaleAnims)
            {
                a.enabled = enable;
            }
        }

        private enum Axis
        {
            X,
            Y
        }
    }
}
