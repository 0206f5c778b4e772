/*
 * In the editor only, registers the local players ticked in the inspector, gives each registered
 * profile its team from the array, and then resets the round. In a build the component removes
 * itself.
 */
using UnityEngine;

namespace SBM.Shared
{
    public class DebugRegisterPlayerOnStart : MonoBehaviour
    {
        [SerializeField] private bool registerP1;
        [SerializeField] private bool registerP2;
        [SerializeField] private bool registerP3;
        [SerializeField] private bool registerP4;

        [SerializeField] private Team[] playerTeams = new Team[4];

        private void Start()
        {
            if (!Application.isEditor)
            {
                Destroy(this);
                return;
            }
            
            if (registerP1)
            {
                PlayerRoster.RegisterLocalPlayer(1, 0);
            }

            if (registerP2)
            {
                PlayerRoster.RegisterLocalPlayer(2, 1);
            }

            if (registerP3)
            {
                PlayerRoster.RegisterLocalPlayer(3, 2);
            }

            if (registerP4)
            {
                PlayerRoster.RegisterLocalPlayer(4, 3);
            }

            // Profile numbers start at 1, so playerTeams[0] goes to player 1. Numbers with no
            // profile are skipped, and the loop reaches only as many players as the array has
            // entries.
            for (int i = 0; i < playerTeams.Length; i++)
            {
                var player = PlayerRoster.GetProfile(i + 1);
                if (player != null) player.Team = playerTeams[i];
            }

            GameManager.Instance.ResetRound(false, 0f);
        }
    }
}
