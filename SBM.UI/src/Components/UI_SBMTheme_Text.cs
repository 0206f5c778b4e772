/*
 * Gives the Text on this object a black outline and a black drop shadow sized from its font size,
 * and forces the colour to white unless AllowCustomColor is set. It runs in Awake and can be rerun
 * from the context menu.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SBM.UI.Components
{
    /// <summary>
    /// Applies text-properties and effects to a text component.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class UI_SBMTheme_Text : MonoBehaviour
    {
        [SerializeField] private bool AllowCustomColor;

        private Text text;
        private Outline outline;
        private Shadow shadow;

        private const float OutlineEffectDistanceFactor = 0.015f;
        private const float ShadowEffectDistanceFactor = 0.03f;
        private void Awake()
        {
            ApplyTextEffects();
        }

        [ContextMenu("Apply text effects")]
        public void ApplyTextEffects()
        {
            this.text = this.GetComponent<Text>();

            // In Unity UI, Outline derives from Shadow, so this also finds any existing outlines.
            // Removing all of them first keeps repeated runs from stacking effects.
            Shadow[] shadows = this.GetComponents<Shadow>();
            foreach (Shadow shadow in shadows)
            {
                DestroyImmediate(shadow);
            }

            this.shadow = this.gameObject.AddComponent<Shadow>();
            outline = this.gameObject.AddComponent<Outline>();

            int FontSize = text.fontSize;

            this.outline.effectColor = new Color(0, 0, 0, 1);
            // For a font size of 40, the outline offset is 0.6 on each axis and the shadow offset
            // is (1.2, -1.2), which is right and down.
            this.outline.effectDistance = FontSize * OutlineEffectDistanceFactor * Vector2.one;

            this.shadow.effectColor = new Color(0, 0, 0, 1);
            this.shadow.effectDistance = FontSize * ShadowEffectDistanceFactor * ( Vector2.right - Vector2.up );

            if(!AllowCustomColor)
            {
                this.text.color = Color.white;
            }
        }
    }
}
