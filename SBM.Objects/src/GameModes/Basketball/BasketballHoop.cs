using SBM.Shared;
using SBM.Shared.Interfaces;
using System;
using UnityEngine;

namespace SBM.Objects.GameModes.Basketball
{
    public class BasketballHoop : MonoBehaviour, IWorldResettable
    {
        private const float ScoringDistance = 0.25f;
        private const float UnderneathScoringResetDistance = 1f;

        [Header("Hoop Components")]
        [SerializeField] private Transform hoop;
        [SerializeField] private Transform pole;
        [SerializeField] private Transform poleBase;
        [SerializeField] private bool hidePole;
        [SerializeField] private bool hidePoleBase;

        [Header("Hoop Effects")]
        [SerializeField] private GameObject ScoreParticles_A;
        [SerializeField] private GameObject ScoreParticles_B;

        [SerializeField] private AudioClip SE_ScoreBuzzer;

        private Basketball ball;
        private float ballDistance;
        private float ballDistance_prev;
        private bool ballIsAboveHoop;
        private bool ballDistanceCooldown;
        private AudioSource audioSource;

        [Header("Runtime")]
        [SerializeField] private Team team;
        public Team Team => this.team;

        public event Action OnBallEntered;

        private void OnValidate()
        {
            this.pole.gameObject.SetActive(!this.hidePole);
            this.poleBase.gameObject.SetActive(!this.hidePole && !this.hidePoleBase);
        }

        private void OnDrawGizmos()
        {
            if (this.ball != null)
            {
                Gizmos.color = Color.blue;
                var hoopPosition = this.hoop.position;
                Gizmos.DrawWireSphere(hoopPosition, ScoringDistance);

                Gizmos.color = this.ballDistanceCooldown ? Color.red : Color.green;
                Gizmos.DrawLine(hoopPosition, this.ball.transform.position);
            }
        }

        private void Start()
        {
            this.audioSource = GetComponent<AudioSource>();
            this.ball = FindObjectOfType<Basketball>();
        }

        private void FixedUpdate()
        {
            // find the ball location relative to the hoop
            var ballPosition = this.ball.transform.position;
            var hoopPosition = this.hoop.position;

            this.ballDistance = Vector3.Distance(hoopPosition, ballPosition);
            this.ballIsAboveHoop = ballPosition.y > hoopPosition.y;

            // ball crossed the scoring distance, moving towards the hoop
            bool ballCrossedTriggerDistanceTowardsHoop = this.ballDistance < ScoringDistance && this.ballDistance_prev >= ScoringDistance;

            // ball crossed the scoring distance, moving away from the hoop
            bool ballCrossedTriggerDistanceAwayFromHoop =
                (this.ballDistance >= ScoringDistance && this.ballDistance_prev < ScoringDistance);

            // this section contains the cooldown to allow for a slight variance in Y position so the ball doesn't
            // trigger multiple times as it intersects the shot cancellation area
            if (this.ballDistanceCooldown)
            {
                // if the distance has changed enough since the last ball, cancel the cooldown and allow scoring again
                if (this.ballDistance > UnderneathScoringResetDistance)
                    this.ballDistanceCooldown = false;
            }
            else if (ballCrossedTriggerDistanceTowardsHoop && !this.ballIsAboveHoop)
            {
                // ball moved closer towards hoop, from below, disable scoring
                this.ballDistanceCooldown = true;
            }
            else if (ballCrossedTriggerDistanceTowardsHoop && this.ballIsAboveHoop)
            {
                // successful ball placement, increment the score
                switch (this.team)
                {
                    case Team.Red:
                        this.ScoreParticles_A.SetActive(false);
                        this.ScoreParticles_A.SetActive(true);
                        break;

                    case Team.Blue:
                        this.ScoreParticles_B.SetActive(false);
                        this.ScoreParticles_B.SetActive(true);
                        break;
                }

                this.audioSource.PlayOneShot(this.SE_ScoreBuzzer);

                this.OnBallEntered?.Invoke();
            }

            // update distance
            this.ballDistance_prev = this.ballDistance;
        }

        void IWorldResettable.OnWorldReset()
        {
            this.team = transform.position.x < 0f ? GameManager.Instance.LeftTeam : GameManager.Instance.RightTeam;
        }
    }
}
