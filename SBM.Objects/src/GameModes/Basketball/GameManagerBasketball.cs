/*
 * Runs the basketball mode on top of GameManager, finding the two hoops and the ball on wake and
 * chaining their events into a scoring loop. When a hoop reports the ball, OnBallEnteredHoop adds
 * a point (host or offline only) and despawns the ball. The ball's OnDespawned then calls
 * OnBallDespawned, which respawns it after a delay unless the round is over or a score limit has
 * been hit. Round resets respawn the ball at once.
 */
using SBM.Objects.Common.Carrot;
using SBM.Shared;
using SBM.Shared.Networking;
using System.Linq;
using UnityEngine;

namespace SBM.Objects.GameModes.Basketball
{
    public class GameManagerBasketball : GameManager
    {
        protected override GameModeType GameModeType => GameModeType.Basketball;

        private Basketball ball;
        private BasketballHoop hoopL;
        private BasketballHoop hoopR;

        [Header("Ball Spawning")]
        [SerializeField] private float BallRespawnDelayAfterScoring = 1f;

        public new static bool Exists => GameManager.Exists
            && GameManager.Instance is GameManagerBasketball;

        protected override void Awake()
        {
            base.Awake();

            // Find hoops and assign hoop methods
            var hoops = UnityEngine.Object.FindObjectsOfType<BasketballHoop>()
                .OrderBy(h => h.transform.position.x).ToList();

            // Leftmost hoop is the left hoop; rightmost is the right hoop
            this.hoopL = hoops.First();
            // Ordering by x makes the first hoop the leftmost; with no hoops First throws, and
            // with one hoop both fields refer to it.
            this.hoopR = hoops.Last();

            this.hoopL.OnBallEntered += () => this.OnBallEnteredHoop(this.hoopL);
            this.hoopR.OnBallEntered += () => this.OnBallEnteredHoop(this.hoopR);

            // Find ball and assign resets
            this.ball = UnityEngine.Object.FindObjectOfType<Basketball>();
            this.ball.OnDespawned += this.OnBallDespawned;
        }

        protected override void OnRoundReset()
        {
            this.ball.Respawn(0);
        }

        private void OnBallDespawned()
        {
            int rScore = this.GetTeamScore(Team.Blue);
            int lScore = this.GetTeamScore(Team.Red);

            // Only an exact match with the limit ends the round here.
            bool endRound = rScore == this.config.ScoreLimit || lScore == this.config.ScoreLimit;

            // if game round ended
            if (this.RoundState != RoundState.Ended && this.RoundState != RoundState.Restarting && !endRound)
                this.ball.Respawn(this.BallRespawnDelayAfterScoring);
        }

        private void OnBallEnteredHoop(BasketballHoop hoop)
        {
            if (RoundState.Ended == RoundState)
                return;

            // only the host (or an offline game) updates the score
            if (!NetworkSystem.IsInSession || NetworkSystem.IsHost)
            {
                var oldScore = GetTeamScore(hoop.Team);
                SetTeamScore(hoop.Team, oldScore + 1);
            }

            this.ball.Despawn();
        }
    }
}
