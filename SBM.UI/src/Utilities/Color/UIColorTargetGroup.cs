/*
 * Forwards every color call to each color target in a serialized array, so several graphics can be
 * driven as one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SBM.UI.Utilities.Color
{
    public class UIColorTargetGroup : UIColorTargetable
    {
        [SerializeField] protected UIColorTargetable[] group;

        public override void SetColorImmediate(UnityEngine.Color newColor)
        {
            foreach (UIColorTargetable it in group)
            {
                it.SetColorImmediate(newColor);
            }
        }

        public override void SetTargetColor(UnityEngine.Color color)
        {
            foreach (UIColorTargetable it in group)
            {
                it.SetTargetColor(color);
            }
        }
    }
}
