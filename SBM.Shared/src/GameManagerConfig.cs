/*
 * Holds rule values for lives, delays, rounds, the timer, modifiers, respawning and teams, grouped
 * under inspector headers; nothing here reads them.
 */
using System;
using SBM.Shared.Utilities;
using UnityEngine;

namespace SBM.Shared
{
    /// <summary>
    /// The attribute lets Unity show and save this plain class when it sits in a component field.
    /// The initializers are only defaults for new instances, because saved inspector values replace
    /// them.
    /// </summary>
    [Serializable]
    public class GameManagerConfig
    {
        [SerializeField] public int MaxPlayerLives = 1;
        [SerializeField] public float PlayerRespawnDelay = 3f;
        [SerializeField] public float RagdollDespawnDelay = 2f;
        
        [Header("Round")]
        [SerializeField] public bool AllowRoundResetButton;
        [SerializeField] public bool RoundAutostartsAfterReset;
        [SerializeField] public float RoundStartDelay;
        [SerializeField] public float RoundEndDelay;

        [Header("Timer")]
        [SerializeField] public bool TimerEnabledOnRoundStart;
        [SerializeField] public TimerCount TimerCountType;
        [SerializeField] public float TimerDefaultValue;
        [SerializeField] public bool EndRoundAtTimerZero;
        
        [Header("Modifiers")]
        [SerializeField] public bool CrunchyNecks;
        [SerializeField] public bool SweatyHands;
        
        [Header("Respawning")]
        [SerializeField] public bool AutoRespawn;
        [SerializeField] public bool LivesEnabled; 
        [SerializeField] public bool EndRoundOnLastManStanding;

        [Header("Teams")]
        [SerializeField] public bool TeamsEnabled;
        [SerializeField] public WinningTeamType TeamWinsBy;
        [SerializeField] public int ScoreLimit;
        [SerializeField] public bool EndRoundOnScoreLimit;
        [SerializeField] public int DefaultScore;

        /// <summary>
        /// Unity stores enum fields by their number, so reordering or inserting members shifts the
        /// choice already saved in scenes and assets.
        /// </summary>
        [Serializable]
        public enum WinningTeamType
        {
            ScoreHitsLimit,
            OtherTeamScoreHitsLimit,
            HighestScoreOnRoundEnd,
            LowestScoreOnRoundEnd
        }
    }
}
