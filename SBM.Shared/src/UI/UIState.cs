using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace SBM.Shared.UI
{
    /// <summary>
    /// States are loaded from the "UI/State" Resources folder. An asset stored elsewhere gets no
    /// Id, and GetById cannot return it.
    /// </summary>
    [CreateAssetMenu(fileName = "UIState", menuName = "Super Bunny Man/UI/UIState")]
    public class UIState : ScriptableObject
    {
        /// <summary>
        /// Gets called when the GlobalState-field is set to a different reference.
        /// </summary>
        public static event System.Action<UIState> OnGlobalStateChanged;

        /// <summary>
        /// A list of all-states in the game.
        /// </summary>
        static List<UIState> all = new List<UIState>();

        /// <summary>
        /// The global-state.
        /// </summary>
        static UIState globalState;

        /// <summary>
        /// Loads all states and resets the global-state.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void OnGameLoad()
        {
            // Load all UIStates from the assets
            all = Resources.LoadAll<UIState>("UI/State").ToList();
            // Ordering by name keeps Ids stable for a fixed set of assets. Adding or renaming an
            // asset can shift the Ids of every asset after it.
            all = all.OrderBy(u => u.name).ToList();

            // Go through the list and set Id:s accordingly
            for (int i = 0; i < all.Count; i++)
                all[i].Id = i;

            // Set global state to nothing
            SetGlobalState(null);
        }

        /// <summary>
        /// The identification index.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Sets the current instance as the global-state.
        /// </summary>
        public void SetAsGlobalState() => SetGlobalState(this);

        /// <summary>
        /// Sets the target state as the global-state.
        /// </summary>
        internal static void SetGlobalState(UIState state)
        {
            var prev = globalState;
            globalState = state;
            // Assigning the state that is already global raises no event.
            if (prev != globalState)
            {
                Debug.Log($"UIState.GlobalState set to: {(globalState != null? globalState.name : "NULL")}");
                // Handlers receive null when the state is cleared, as happens at load.
                OnGlobalStateChanged?.Invoke(state);
            }
        }

        /// <summary>
        /// Get the global-state.
        /// </summary>
        public static UIState GetGlobalState() => globalState;

        /// <summary>
        /// Returns a UI state matching the state id.
        /// </summary>
        public static UIState GetById(int id)
        {
            // Linear search. Returns null for any id with no loaded state, including negative ids.
            for (int i = 0; i < all.Count; i++)
            {
                var state = all[i];
                if (state.Id == id)
                    return state;
            }
            return null;
        }
    }
}
