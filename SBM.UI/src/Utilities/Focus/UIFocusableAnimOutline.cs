/*
 * Blends an Outline's color and offset between the unfocused and focused settings using the
 * animation progress.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Torviza.Utilities;
using SoftMasking;

namespace SBM.UI.Utilities.Focus
{
    [RequireComponent(typeof(Outline))]
    public class UIFocusableAnimOutline : UIFocusableAnim
    {
        [Serializable]
        public class OutlineProperties
        {
            public UnityEngine.Color EffectColor;
            public Vector2 EffectDistance;

            /// <summary>
            /// Defaults are a black outline offset by (1, 1).
            /// </summary>
            public OutlineProperties()
            {
                EffectColor = UnityEngine.Color.black;
                EffectDistance = new Vector2(1, 1);
            }
        }

        [SerializeField] private OutlineProperties outlineWhenFocused;
        [SerializeField] private OutlineProperties outlineWhenUnfocused;

        private Outline outline;
        private Image image;
        private bool applyJaggedEdgeFix;
        /// <summary>
        /// The fix is enabled only when this GameObject has an Image together with either a Mask or
        /// a SoftMask. The check runs once, so components added later are not seen.
        /// </summary>
        private void Awake()
        {
            outline = GetComponent<Outline>();
            image = GetComponent<Image>();
            bool isUsingMaskedScroller = GetComponent<Mask>() != null || GetComponent<SoftMask>() != null;
            if (image != null && isUsingMaskedScroller)
                applyJaggedEdgeFix = true;
        }

        /// <summary>
        /// At t = 0 the outline uses the unfocused values and at t = 1 the focused ones. With the
        /// fix enabled, the Image color follows the outline color.
        /// </summary>
        protected override void OnAnimUpdate(float t)
        {
            outline.effectColor    = Mathfx.Hermite(outlineWhenUnfocused.EffectColor, outlineWhenFocused.EffectColor, t);
            outline.effectDistance = Mathfx.Hermite(outlineWhenUnfocused.EffectDistance, outlineWhenFocused.EffectDistance, t);

            if (applyJaggedEdgeFix)
            {
                image.color = outline.effectColor;
            }
        }
    }
}
