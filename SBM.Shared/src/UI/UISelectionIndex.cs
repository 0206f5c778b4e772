using UnityEngine;

namespace SBM.Shared.UI
{
    public static class UISelectionIndex
    {
        /// <summary>
        /// Gets called when the selection-index changes.
        /// <para/>
        /// Int32 Arguments: [1] => New selection-index.
        /// </summary>
        public static event System.Action<int> OnChanged;

        /// <summary>
        /// The current index of the force-selection.
        /// </summary>
        static int index;

        /// <summary>
        /// Resets the selection-index when the game loads.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void OnGameLoad()
        {
            // Reset at load, so a value from an earlier play session is not carried over.
            index = 0;
        }

        /// <summary>
        /// Get the current selection-index.
        /// </summary>
        public static int Get() => index;

        /// <summary>
        /// Set the current selection-index.
        /// </summary>
        public static void Set(int selectionIndex)
        {
            var prev = index;
            index = selectionIndex;
            // Setting the current value again neither logs nor raises OnChanged.
            if (prev != index)
            {
                Debug.Log($"UISelectionIndex changed to: {selectionIndex}");
                OnChanged?.Invoke(index);
            }
        }
    }
}
