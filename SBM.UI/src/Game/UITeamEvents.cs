/*
 * Raises onTeamsUnbalanced when, in a team game, a player leaves and either red or blue is left
 * with no members.
 */
using SBM.Shared;
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Game
{
    public class UITeamEvents : MonoBehaviour
    {
        [SerializeField]
        private UnityEvent onTeamsUnbalanced = default;

        private void Awake()
        {
            // Subscribed from Awake to OnDestroy, so events are handled even while the component
            // is disabled.
            PlayerRoster.OnRosterEvent += OnPlayerRosterEvent;
        }

        private void OnDestroy()
        {
            PlayerRoster.OnRosterEvent -= OnPlayerRosterEvent;
        }

        void OnPlayerRosterEvent(PlayerRoster.Event rEvent, PlayerRoster.Profile profile)
        {
            if (!GameManager.Instance.TeamsEnabled)
                return;

            if (rEvent == PlayerRoster.Event.Deregistered)
            {
                int redTeamSize = PlayerRoster.GetTeamSize(Team.Red);
                int blueTeamSize = PlayerRoster.GetTeamSize(Team.Blue);

                // For example, red 2 and blue 0 after a departure fires the event; red 1 and blue
                // 1 does not.
                if (redTeamSize == 0 || blueTeamSize == 0)
                {
                    onTeamsUnbalanced?.Invoke();
                }
            }
        }
    }
}
