using UnityEngine;

namespace SBM.UI.Utilities.Transitioner
{
    /// <summary>
    /// Does a transition In on Start, from the specified direction, calling the onTransition_InStart event.
    /// </summary>
    [RequireComponent(typeof(UITransitioner))]
    public class UITransitionInOnStart : MonoBehaviour
    {
        [SerializeField]
        private Direction direction = default;

        private void Start()
        {
            GetComponent<UITransitioner>().TransitionInFrom(direction);
        }
    }
}
