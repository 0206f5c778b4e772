/*
 * Base that tests a list of focus conditions against UIFocusable states, either all of them or any
 * of them. Subclasses call ConditionsMet every frame to drive their effects.
 */
using System;
using UnityEngine;

namespace SBM.UI.Utilities.Focus
{
    [RequireComponent(typeof(UIFocusable))]
    public class UIFocusableConditionHandler : MonoBehaviour
    {
        [Header("Conditions")]
        [SerializeField] protected ConditionMetWhen conditionsMetWhen;
        [SerializeField] protected Condition[] conditions;

        /// <summary>
        /// A null array gives false. An empty array gives true under All, because no condition
        /// fails, and false under Any.
        /// </summary>
        protected bool ConditionsMet()
        {
            if (conditions == null)
                return false;

            switch (conditionsMetWhen)
            {
                case ConditionMetWhen.All:
                    foreach (Condition c in conditions)
                        if (!c.IsMet()) return false;
                    return true;

                case ConditionMetWhen.Any:
                    foreach (Condition c in conditions)
                        if (c.IsMet()) return true;
                    return false;
            }
            return false;
        }

        [ContextMenu("Get own focusable")]
        public void AssignToOwnFocusable()
        {
            conditions = new Condition[1];
            conditions[0] = new Condition
            {
                Focusable = GetComponent<UIFocusable>()
            };
        }

        [Serializable]
        public class Condition 
        {
            public UIFocusable Focusable;
            public ConditionType AnimateWhen;

            /// <summary>
            /// Reads the referenced focusable directly, so Focusable must be assigned.
            /// </summary>
            public bool IsMet()
            {
                switch (AnimateWhen)
                {
                    case ConditionType.Focused:         return Focusable.IsFocused;
                    case ConditionType.NotFocused:      return !Focusable.IsFocused;
                    case ConditionType.InputEnabled:    return Focusable.InputEnabled;
                    case ConditionType.InputDisabled:   return !Focusable.InputEnabled;
                    case ConditionType.SubmitEnabled:   return Focusable.SubmitEnabled;
                    case ConditionType.SubmitDisabled:  return !Focusable.SubmitEnabled;
                    case ConditionType.SubmitAllowed:   return Focusable.SubmitAllowed;
                    case ConditionType.SubmitDisallowed:return !Focusable.SubmitAllowed;
                }
                return false;
            }
        }

        [Serializable]
        protected enum ConditionMetWhen
        {
            All, Any
        }
        [Serializable]
        public enum ConditionType
        {
            Focused, NotFocused, 
            InputEnabled, InputDisabled,
            SubmitEnabled, SubmitDisabled,
            SubmitAllowed, SubmitDisallowed,
        }
    }
}
