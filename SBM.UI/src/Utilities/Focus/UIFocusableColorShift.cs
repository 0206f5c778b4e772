/*
 * Sets the sibling UIColorTarget's shift factor to the configured value while the conditions hold,
 * and to 0 otherwise. The color target then eases toward the result.
 */
using UnityEngine;
using UnityEngine.Events;

using SBM.UI.Utilities.Color;

namespace SBM.UI.Utilities.Focus
{
    [RequireComponent(typeof(UIColorTarget))]
    public class UIFocusableColorShift : UIFocusableConditionHandler
    {
        [Header("Color shift")]
        [SerializeField] private float shiftFactor;

        private UIColorTarget colorTargeter;

        private void Awake()
        {
            colorTargeter = GetComponent<UIColorTarget>();
        }
        
        private void Update()
        {
            colorTargeter.ShiftFactor = (ConditionsMet()) ? shiftFactor : 0f;
        }
    }
}
