/*
 * Builds the end-of-round screen once per round: it moves player slots under a winners or losers
 * parent and writes a localized victory line. Update watches the GameManager's round state. On the
 * first frame in Ended it takes the team path or the single-player path, and leaving Ended clears
 * winnerHasBeenSet so the next round shows again. Debug fields let OnValidate drive the same two
 * setters from the Inspector.
 */
using SBM.Shared;
using SBM.Shared.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace SBM.UI.Game
{
    public class UIRoundWinnerHandler : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField]
        private Text winnerText = default;
        /// <summary>
        /// Player slots indexed by player number minus one, so players[0] is player 1.
        /// </summary>
        [SerializeField]
        private Transform[] players = default;
        [SerializeField]
        private Transform winners = default;
        [SerializeField]
        private Transform losers = default;

        /// <summary>
        /// Stops the screen from being rebuilt on every frame of Ended.
        /// </summary>
        private bool winnerHasBeenSet;

        [Header("Localization")]
        [SerializeField]
        private LocalizedString locString_playerNumber = default;
        /// <summary>
        /// Each *_replaceStr is the token in the matching localized string that is replaced with a
        /// number, a name or a team label.
        /// </summary>
        [SerializeField]
        private string locString_playerNumber_replaceStr = default;
        [SerializeField]
        private LocalizedString locString_playerNameWins = default;
        [SerializeField]
        private string locString_playerNameWins_replaceStr = default;
        [SerializeField]
        private LocalizedString locString_xTeamWins = default;
        [SerializeField]
        private string locString_xTeamWins_replaceStr = default;
        [SerializeField]
        private LocalizedString locString_teamRed = default;
        [SerializeField]
        private LocalizedString locString_teamBlue = default;
        [SerializeField]
        private LocalizedString locString_Draw = default;

        [Header("Debug")]
        [SerializeField]
        private bool debugUpdateWinnerUI = default;
        [SerializeField]
        private bool debugIsInNetworkSession = default;
        [SerializeField]
        private bool debugWinnerIsATeam = default;
        [SerializeField]
        private Team debugWinningTeam = default;
        [SerializeField]
        private bool debugWinningTeamDraw = default;
        [SerializeField]
        private List<int> debugWinningTeamPlayers = default;
        [SerializeField, Range(1,4)]
        private int debugWinningPlayer = default;
        [SerializeField]
        private string debugWinningPlayerName = default;
        /// <summary>
        /// Works as a one-shot button: OnValidate clears it and debugUpdateWinnerUI, then sets the
        /// layout back to player 1 winning.
        /// </summary>
        [SerializeField]
        private bool debugResetWinnerUINow = default;

        private void OnValidate()
        {
            if (!debugUpdateWinnerUI)
                return;

            if (debugWinnerIsATeam)
            {
                // A draw is represented as a null team, so debugWinningTeamDraw passes null.
                SetWinningTeam(debugWinningTeamDraw ? null : new Team?(debugWinningTeam), debugWinningTeamPlayers);
            }
            else
            {
                SetWinningPlayer(debugWinningPlayer, debugWinningPlayerName);
            }

            if (debugResetWinnerUINow)
            {
                debugResetWinnerUINow = false;
                debugUpdateWinnerUI = false;
                SetWinningPlayer(1, "Player 1");
            }
        }

        private void Update()
        {
            GameManager gm = GameManager.Instance;

            if (gm.RoundState == RoundState.Ended)
            {
                if (!winnerHasBeenSet)
                {
                    if (gm.TeamsEnabled)
                    {
                        List<int> winnerPlayerNumbers = new List<int>();
                        // Profiles are looked up by number, 1 to players.Length; a number with no
                        // profile is skipped.
                        for (int i = 0; i < players.Length; i++)
                        {
                            PlayerRoster.Profile profile = PlayerRoster.GetProfile(i + 1);
                            if (profile != null)
                            {                                
                                if (profile.Team == gm.WinningTeam)
                                {
                                    winnerPlayerNumbers.Add(profile.PlayerNumber);
                                }
                            }
                        }

                        SetWinningTeam(gm.WinningTeam, winnerPlayerNumbers);
                    }
                    else
                    {
                        int playerNumber = gm.Winner.Number;
                        string playerName = "";
                        // In a network session the roster username is shown. Locally the localized
                        // player label is shown with its token replaced by the number, for example
                        // "2".
                        if (Shared.Networking.NetworkSystem.IsInSession || debugIsInNetworkSession)
                        {
                            playerName = PlayerRoster.GetProfile(playerNumber).Username;
                        }
                        else
                        {
                            playerName = locString_playerNumber.GetLocalizedString().Replace(locString_playerNumber_replaceStr, playerNumber.ToString());
                        }

                        SetWinningPlayer(playerNumber, playerName);
                    }

                    // Set after either path, so this block runs once until the state leaves Ended.
                    winnerHasBeenSet = true;
                }
            }
            else
            {
                winnerHasBeenSet = false;
            }
        }

        void SetWinningPlayer(int playerNumber, string playerName)
        {
            // Only the slot whose 1-based index equals playerNumber moves to winners; every other
            // slot goes to losers.
            for (int i = 0; i < players.Length; i++)
            {
                bool isWinner = ((i + 1) == playerNumber);
                // worldPositionStays false keeps each slot's local layout values instead of its
                // world position.
                players[i].SetParent(isWinner ? winners : losers, false);
            }
            
            // Snaps the winners row to its final spacing at once.
            winners.GetComponent<Components.UISpacingLerper>().ApplyFinalTargetPositions();

            winnerText.text = locString_playerNameWins.GetLocalizedString().Replace(locString_playerNameWins_replaceStr, playerName);
        }

        void SetWinningTeam(Team? winnerTeam, List<int> winnerPlayerNumbers)
        {
            // A null team means a draw: the draw text is shown and every slot is placed among the
            // winners.
            bool draw = !winnerTeam.HasValue;

            if (draw)
            {
                winnerText.text = locString_Draw.GetLocalizedString();
            }
            else
            {
                string winTeamStr = (winnerTeam == Team.Red) ? locString_teamRed.GetLocalizedString() : locString_teamBlue.GetLocalizedString();
                Color winTeamColor = (winnerTeam == Team.Red) ? UITheme.Color_Team_Red : UITheme.Color_Team_Blue;
                // Wraps the localized team name in a rich-text color tag of the form
                // <color=#RRGGBB>name</color> before substituting it into the "team wins"
                // template.
                winTeamStr = "<color=#" + ColorUtility.ToHtmlStringRGB(winTeamColor) + ">" + winTeamStr + "</color>";

                string winnerTeamText = locString_xTeamWins.GetLocalizedString().Replace(locString_xTeamWins_replaceStr, winTeamStr);
                winnerText.text = winnerTeamText;
            }

            for (int i = 0; i < players.Length; i++)
            {
                // winnerPlayerNumbers holds 1-based numbers, matching slot index i + 1.
                bool isWinner = draw || winnerPlayerNumbers.Contains(i + 1);
                players[i].SetParent(isWinner ? winners : losers, false);
            }

            winners.GetComponent<Components.UISpacingLerper>().ApplyFinalTargetPositions();
        }
    }
}
