/*
 * Write-only switch that turns the input of the roster's players on or off, and only while the
 * round is started; with localPlayersOnly set, the players of remote profiles are left alone.
 */
using SBM.Shared;
using System.Collections.ObjectModel;
using UnityEngine;

namespace SBM.UI.Game
{
    public class UIPlayersInputEnabler : MonoBehaviour
    {
        [SerializeField]
        private bool localPlayersOnly = false;

        public bool PlayerInputEnabled
        {
            set
            {
                // Outside a started round the value is dropped, not stored for later.
                if(GameManager.Instance.RoundState != RoundState.Started)
                {
                    return;
                }

                ReadOnlyCollection<PlayerRoster.Profile> profiles = PlayerRoster.Profiles;
                for (int i = 0; i < profiles.Count; i++)
                {
                    PlayerRoster.Profile profile = profiles[i];
                    Player player = Player.GetByNumber(profile.PlayerNumber);

                    if (!localPlayersOnly || profile.IsLocal)
                    {
                        player.Input.enabled = value;
                    }
                }
            }
        }
    }
}
