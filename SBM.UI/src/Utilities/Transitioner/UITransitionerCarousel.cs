using UnityEngine;

namespace SBM.UI.Utilities.Transitioner
{
    /// <summary>
    /// A collection of UITransitioners that alternate between 2+ subitems (ie. a carousel of UI elements that you can
    /// flip through, showing a single target item at a time).
    /// </summary>
    public class UITransitionerCarousel : MonoBehaviour
    {
        [SerializeField]
        private UITransitioner[] transitioners;

        private int currentIndex;


        // Debug
        [Header("Debug")]
        [SerializeField]
        private bool debug;
        [SerializeField]
        private int debugSetIndexTo;
        [SerializeField]
        private bool debugSetIndexNow;

        private void Update()
        {
            if (Application.isEditor && debug)
            {
                if (debugSetIndexNow)
                {
                    debugSetIndexNow = false;
                    SetIndex(debugSetIndexTo);
                }
            }
        }

        /// <summary>
        /// Shows the specified index, hiding all others.
        /// </summary>
        /// <param name="index"></param>
        public void SetIndex(int index)
        {
            var currentTransitioner = transitioners[currentIndex];
            var targetTransitioner = transitioners[index];

            if (!gameObject.activeInHierarchy)
            {
                currentTransitioner.Hide();
                targetTransitioner.Show();
            }
            else
            {
                if (index > currentIndex)
                {
                    currentTransitioner.Transition_Out_To_Left();
                    targetTransitioner.Transition_In_From_Right();
                }

                if (index < currentIndex)
                {
                    currentTransitioner.Transition_Out_To_Right();
                    targetTransitioner.Transition_In_From_Left();
                }
            }

            currentIndex = index;
        }
    }
}
