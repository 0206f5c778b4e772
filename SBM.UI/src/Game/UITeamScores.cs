/*
 * Keeps a two-sided team scoreboard in sync with the GameManager: each side's score, color and
 * member icons. Scores change through OnTeamScoreChanged and pulse up or down compared with the
 * last shown value. Refresh rebuilds everything on round reset, on player respawn and on any
 * roster event. Refresh reads the current scores into the prevScore fields first, so its own
 * SetTeamScoreText calls do not pulse.
 */
using SBM.Shared;
using SBM.UI.Scaler;
using SBM.UI.Components;
using UnityEngine;
using UnityEngine.UI;

namespace SBM.UI.Game
{
    public class UITeamScores : MonoBehaviour
    {
        [SerializeField]
        private Text leftTeamScoreText = default;
        [SerializeField]
        private Text rightTeamScoreText = default;
        [SerializeField]
        private Image leftTeamImage = default;
        [SerializeField]
        private Image rightTeamImage = default;
        [SerializeField]
        private UISpacingLerper leftTeamPlayers = default;
        [SerializeField]
        private UISpacingLerper rightTeamPlayers = default;
        /// <summary>
        /// Parent for the icons of players on neither side.
        /// </summary>
        [SerializeField]
        private Transform hiddenPlayersTransform = default;
        /// <summary>
        /// Indexed by player number minus one.
        /// </summary>
        [SerializeField]
        private Transform[] playerIcons = default;

        private int prevScoreLeftTeam;
        private int prevScoreRightTeam;
        private GameManager gm;

        /// <summary>
        /// Becomes true after the first Refresh snaps both icon rows into place; later refreshes do
        /// not snap.
        /// </summary>
        private bool firstRun;

        void Start()
        {
            // The GameManager is taken from the root object. Without one, the component still
            // listens to player and roster events, but every Refresh returns early.
            gm = transform.root.GetComponent<GameManager>();
            if (gm != null)
            {
                gm.OnTeamScoreChanged += SetTeamScoreText;
                gm.OnRoundStateSet += OnRoundStateSet;
            }
            Player.OnRespawn += OnPlayerRespawned;
            PlayerRoster.OnRosterEvent += OnPlayerRosterEvent;

            if (gm == null)
            {
                return;
            }

            // The initial text is set directly, without pulsing.
            leftTeamScoreText.text = gm.GetTeamScore(GameManager.Instance.LeftTeam).ToString();
            rightTeamScoreText.text = gm.GetTeamScore(GameManager.Instance.RightTeam).ToString();

            Refresh();
        }

        private void OnDestroy()
        {
            if(gm != null)
            {
                gm.OnTeamScoreChanged -= SetTeamScoreText;
                gm.OnRoundStateSet -= OnRoundStateSet;
            }
            Player.OnRespawn -= OnPlayerRespawned;
            PlayerRoster.OnRosterEvent -= OnPlayerRosterEvent;
        }

        /// <summary>
        /// Only Reset triggers a full refresh; other states are ignored.
        /// </summary>
        void OnRoundStateSet(RoundState state)
        {
            if (state == RoundState.Reset)
            {
                Refresh();
            }
        }

        private void OnPlayerRespawned(Player player)
        {
            Refresh();
        }

        void OnPlayerRosterEvent(PlayerRoster.Event rEvent, PlayerRoster.Profile profile)
        {
            Refresh();
        }

        private void Refresh()
        {
            if (gm == null)
            {
                return;
            }

            Team leftTeam = gm.LeftTeam;
            Team rightTeam = gm.RightTeam;

            // Stored before SetTeamScoreText so that score equals prevScore and no pulse plays.
            prevScoreLeftTeam = gm.GetTeamScore(leftTeam);
            prevScoreRightTeam = gm.GetTeamScore(rightTeam);

            SetTeamScoreText(leftTeam, prevScoreLeftTeam);
            SetTeamScoreText(rightTeam, prevScoreRightTeam);

            // Teams other than red and blue stay white.
            Color leftTeamColor = Color.white;
            switch (leftTeam)
            {
                case Team.Red:
                    leftTeamColor = Shared.UI.UITheme.Color_Team_Red;
                    break;
                case Team.Blue:
                    leftTeamColor = Shared.UI.UITheme.Color_Team_Blue;
                    break;
            }

            leftTeamImage.color = leftTeamColor;

            Color rightTeamColor = Color.white;
            switch (rightTeam)
            {
                case Team.Red:
                    rightTeamColor = Shared.UI.UITheme.Color_Team_Red;
                    break;
                case Team.Blue:
                    rightTeamColor = Shared.UI.UITheme.Color_Team_Blue;
                    break;
            }
            
            rightTeamImage.color = rightTeamColor;

            //Now deal with the player icons.

            //First, move all icons to the hidden place.
            for (int i = 0; i < playerIcons.Length; i++)
            {
                // SetParent with one argument keeps each icon's world position when it moves.
                playerIcons[i].SetParent(hiddenPlayersTransform);
            }

            //Then move the left team icons to the left.
            int blueTeamSize = PlayerRoster.GetTeamSize(leftTeam);
            // Each member's 1-based PlayerNumber picks its icon, so player 3 uses playerIcons[2].
            for (int i = 0; i < blueTeamSize; i++)
            {
                PlayerRoster.Profile profile = PlayerRoster.GetTeamMember(leftTeam, i);
                playerIcons[profile.PlayerNumber - 1].SetParent(leftTeamPlayers.transform);
            }

            //Then move the right team icons to the right.
            int redTeamSize = PlayerRoster.GetTeamSize(rightTeam);
            // Same for the right side; a player on neither team keeps its icon under the hidden
            // parent.
            for (int i = 0; i < redTeamSize; i++)
            {
                PlayerRoster.Profile profile = PlayerRoster.GetTeamMember(rightTeam, i);
                playerIcons[profile.PlayerNumber - 1].SetParent(rightTeamPlayers.transform);
            }

            //Resync the spacing.
            if (!firstRun)
            {
                // Only the first Refresh snaps icons to their final spacing; later ones leave
                // positioning to the UISpacingLerper components.
                firstRun = true;
                leftTeamPlayers.ApplyFinalTargetPositions();
                rightTeamPlayers.ApplyFinalTargetPositions();

                
            }
        }

        private void SetTeamScoreText(Team team, int score)
        {
            // Reads the singleton again on every score change, replacing the gm found at Start.
            gm = GameManager.Instance;
            if (gm == null)
            {
                return;
            }

            Text text = null;
            // Nullable, and comparisons with a null int? are false, so no pulse plays unless a
            // side matched.
            int? prevScore = null;
            if (team == gm.LeftTeam)
            {
                text = leftTeamScoreText;
                prevScore = prevScoreLeftTeam;
            }
            if (team == gm.RightTeam)
            {
                text = rightTeamScoreText;
                prevScore = prevScoreRightTeam;
            }

            if (text != null)
            {
                text.text = score.ToString();

                UIScaler scaler = text.GetComponent<UIScaler>();
                // For example, shown 2 and new 3 gives a positive pulse, new 1 gives a negative
                // one, and an equal score gives no pulse.
                if(score > prevScore)
                {
                    scaler.PositivePulse();
                }
                if(score < prevScore)
                {
                    scaler.NegativePulse();
                }
            }

            // Stored after the text so the next change is compared with this score.
            if (team == gm.LeftTeam)
                prevScoreLeftTeam = score;
            if (team == gm.RightTeam)
                prevScoreRightTeam = score;
        }
    }
}
