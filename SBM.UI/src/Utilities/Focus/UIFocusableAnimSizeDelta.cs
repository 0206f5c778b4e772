/*
 * Grows a RectTransform's sizeDelta by a pixel amount as the focus animation progresses.
 */
using UnityEngine;
using Torviza.Utilities;

namespace SBM.UI.Utilities.Focus
{
    [RequireComponent(typeof(RectTransform))]
    public class UIFocusableAnimSizeDelta : UIFocusableAnim
    {
        [SerializeField] private Vector2 sizeChangePixels = new Vector2(5f, 5f);

        private RectTransform rt;
        private Vector3 initialSize;

        /// <summary>
        /// Takes the starting size once, so any resize made elsewhere after Awake is overwritten by
        /// the animation.
        /// </summary>
        private void Awake()
        {
            rt = GetComponent<RectTransform>();
            initialSize = rt.sizeDelta;
        }

        /// <summary>
        /// At t = 1 the size is the start plus sizeChangePixels. Example: (100, 40) becomes (105,
        /// 45).
        /// </summary>
        protected override void OnAnimUpdate(float t)
        {
            rt.sizeDelta = new Vector2(
                Mathfx.Hermite(initialSize.x, initialSize.x+sizeChangePixels.x, t),
                Mathfx.Hermite(initialSize.y, initialSize.y+sizeChangePixels.y, t)
                );
        }
    }
}
