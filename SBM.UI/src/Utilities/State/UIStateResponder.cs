using SBM.Shared.UI;
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Utilities.State
{
    /// <summary>
    /// Responds to UIState queries - either queries submitted on a per-instance basis, or by querying the global state.
    /// Responders can also respond to updates as they happen, allowing UI to respond in real-time to state changes.
    /// </summary>
    public class UIStateResponder : MonoBehaviour
    {
        [SerializeField]
        private bool queryGlobalStateOnStart;
        [SerializeField]
        private bool queryGlobalStateOnEnable;
        [SerializeField]
        private bool respondToLiveUpdates;

        [Header("Conditional responses")]
        [SerializeField]
        private UIStateResponse[] responses;

        [Header("Default response")]
        [SerializeField]
        private bool useDefaultOnUnmatchedQuery;
        [SerializeField]
        private UnityEvent defaultResponse;

        [Header("After query")]
        [SerializeField]
        private UnityEvent onPostQuery;

        private void OnEnable()
        {
            UIState.OnGlobalStateChanged += OnGlobalStateChanged;
            if (queryGlobalStateOnEnable)
            {
                Query(UIState.GetGlobalState());
            }
        }

        private void OnDisable()
        {
            UIState.OnGlobalStateChanged -= OnGlobalStateChanged;
        }

        private void Start()
        {
            if (queryGlobalStateOnStart)
            {
                QueryGlobalState();
            }
        }

        private void OnGlobalStateChanged(UIState globalState)
        {
            if (respondToLiveUpdates)
            {
                Query(globalState);
            }
        }

        /// <summary>
        /// Query this UIStateResponder for the specified UIState.
        /// </summary>
        /// <param name="state"></param>
        public void Query(UIState state)
        {
            bool foundResponse = false;
            foreach (var response in responses)
            {

                if (response.Target == state)
                {
                    response.DoResponse();
                    foundResponse = true;
                }
            }

            if (!foundResponse && useDefaultOnUnmatchedQuery)
            {
                defaultResponse?.Invoke();
            }

            onPostQuery?.Invoke();
        }

        /// <summary>
        /// Query this UIStateResponder using the current global state.
        /// </summary>
        public void QueryGlobalState()
        {
            Query(UIState.GetGlobalState());
        }
    }

    [System.Serializable]
    public class UIStateResponse
    {
        [SerializeField]
        private UIState whenStateIs;
        [SerializeField]
        private UnityEvent doThis;

        public UIState Target => whenStateIs;

        public void DoResponse()
        {
            doThis?.Invoke();
        }
    }
}
