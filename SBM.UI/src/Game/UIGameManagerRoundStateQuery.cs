/*
 * Lets Inspector-wired callers request the GameManager's current round state and passes it to a
 * RoundStateEvent. Optional filtering makes the response fire only for listed states.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Game
{
    public class UIGameManagerRoundStateQuery : MonoBehaviour
    {
        [SerializeField]
        private bool onlyRespondWhenRoundStateIs = false;
        [SerializeField]
        private Shared.RoundState[] roundState = null;

        [SerializeField]
        private RoundStateEvent response = default;

        public void Query()
        {
            Shared.RoundState currentRoundState = Shared.GameManager.Instance.RoundState;

            bool shouldRespond = true;
            if (onlyRespondWhenRoundStateIs)
            {                
                // With filtering on, the response starts off and turns on at the first listed
                // state that matches, so an empty list never responds.
                shouldRespond = false;

                for (int i = 0; i < roundState.Length; i++)
                {
                    if (roundState[i] == currentRoundState)
                    {
                        shouldRespond = true;
                        break;
                    }
                }
            }

            if (shouldRespond)
            {
                response?.Invoke(currentRoundState);
            }
        }

        /// <summary>
        /// Concrete subclass so Unity can serialize a UnityEvent that carries a RoundState.
        /// </summary>
        [System.Serializable]
        public class RoundStateEvent : UnityEvent<Shared.RoundState>
        {
        }
    }
}
