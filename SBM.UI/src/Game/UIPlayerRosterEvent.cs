/*
 * Turns static PlayerRoster events into two UnityEvents wired in the Inspector, one for
 * registration and one for deregistration. Each carries the player number and fires only while the
 * component is enabled.
 */
using SBM.Shared;
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Game
{
    public class UIPlayerRosterEvent : MonoBehaviour
    {
        [SerializeField]
        private PlayerNumberEvent onPlayerRegistered = default;
        [SerializeField]
        private PlayerNumberEvent onPlayerDeregistered = default;

        private void OnEnable()
        {
            PlayerRoster.OnRosterEvent += OnPlayerRosterEvent;
        }

        private void OnDisable()
        {
            PlayerRoster.OnRosterEvent -= OnPlayerRosterEvent;
        }

        void OnPlayerRosterEvent(PlayerRoster.Event rEvent, PlayerRoster.Profile profile)
        {
            // The profile's number is read for every event, including the kinds the switch
            // ignores.
            int number = profile.PlayerNumber;
            switch (rEvent)
            {
                case PlayerRoster.Event.Registered:
                    onPlayerRegistered?.Invoke(number);
                    break;
                case PlayerRoster.Event.Deregistered:
                    onPlayerDeregistered?.Invoke(number);
                    break;
            }
        }

        /// <summary>
        /// Concrete subclass so Unity can serialize a UnityEvent with an int argument.
        /// </summary>
        [System.Serializable]
        public class PlayerNumberEvent : UnityEvent<int> { }
    }
}
