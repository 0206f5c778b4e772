/*
 * Connects a scene's GameManager to inspector-wired UnityEvents. Awake finds the manager and
 * subscribes to its round, timer, score and pause events, plus the static Player death event. Each
 * handler forwards to the matching UnityEvent, splitting round states and teams into separate
 * events. The public methods go the other way and drive the manager. They depend on the reference
 * Awake stored, so they only work after Awake has run.
 */
using UnityEngine;
using UnityEngine.Events;

using SBM.Shared;

namespace SBM.UI.Game
{
  [System.Serializable]
  public class TeamScoreEvent : UnityEvent<int> { }

  [System.Serializable]
  public class PlayerDeathEvent : UnityEvent<int> { }

  public class UIGameManagerEvents : MonoBehaviour
  {
    [Header("Events")]
    [SerializeField]
    private UnityEvent onRoundReset;
    [SerializeField]
    private UnityEvent onRoundStarting;
    [SerializeField]
    private UnityEvent onRoundStart;
    [SerializeField]
    private UnityEvent onRoundEnding;
    [SerializeField]
    private UnityEvent onRoundEnd;

    [SerializeField]
    private UnityEvent onTimerStarted;
    [SerializeField]
    private UnityEvent onTimerStopped;

    [SerializeField]
    private TeamScoreEvent onRedTeamScoreChanged;
    [SerializeField]
    private TeamScoreEvent onBlueTeamScoreChanged;
    [SerializeField]
    private PlayerDeathEvent onPlayerDeath;

    [SerializeField]
    private UnityEvent onGamePaused;
    [SerializeField]
    private UnityEvent onGameResumed;

    private GameManager gameManager = null;

    private void Awake()
    {
      // Takes whichever active GameManager Unity finds first, so the scene needs one active when
      // Awake runs; every later subscription and public method uses this reference.
      gameManager = Object.FindObjectOfType<GameManager>();
      gameManager.OnRoundStateSet += OnRoundStateSet;

      gameManager.OnTimerStarted += OnTimerStarted;
      gameManager.OnTimerStopped += OnTimerStopped;

      gameManager.OnTeamScoreChanged += OnTeamScoreChanged;

      gameManager.OnPaused += OnPaused;
      gameManager.OnResumed += OnResumed;

      // Player.OnDeath is static and outlives this component, which is why OnDestroy removes this
      // handler even when no manager was found.
      Player.OnDeath += OnPlayerLivesChanged;
    }

    private void OnDestroy()
    {
      // Unity's overloaded null check is also true when the manager has already been destroyed,
      // and then its unsubscriptions are skipped.
      if (gameManager != null)
      {
        gameManager.OnRoundStateSet -= OnRoundStateSet;

        gameManager.OnTimerStarted -= OnTimerStarted;
        gameManager.OnTimerStopped -= OnTimerStopped;

        gameManager.OnTeamScoreChanged -= OnTeamScoreChanged;

        gameManager.OnPaused -= OnPaused;
        gameManager.OnResumed -= OnResumed;
      }

      Player.OnDeath -= OnPlayerLivesChanged;
    }

    private void OnRoundStateSet(RoundState state)
    {
      // Any RoundState other than these five raises no event.
      switch (state)
      {
        case RoundState.Reset:
          onRoundReset?.Invoke();
          break;
        case RoundState.Starting:
          onRoundStarting?.Invoke();
          break;
        case RoundState.Started:
          onRoundStart?.Invoke();
          break;
        case RoundState.Ending:
          onRoundEnding?.Invoke();
          break;
        case RoundState.Ended:
          onRoundEnd?.Invoke();
          break;
      }
    }

    private void OnTimerStarted()
    {
      onTimerStarted?.Invoke();
    }

    private void OnTimerStopped()
    {
      onTimerStopped?.Invoke();
    }

    private void OnTeamScoreChanged(Team team, int score)
    {
      // Only Red and Blue have events, so scores for any other team are dropped.
      switch (team)
      {
        case Team.Red:
          onRedTeamScoreChanged?.Invoke(score);
          break;
        case Team.Blue:
          onBlueTeamScoreChanged?.Invoke(score);
          break;
      }
    }

    private void OnPlayerLivesChanged(Player player, DeathType deathType)
    {
      // The cast requires every dying Player to be a PlayerBody, or it throws; listeners get only
      // the player's Number, not the death type.
      onPlayerDeath?.Invoke(((PlayerBody)player).Number);
    }

    private void OnPaused()
    {
      onGamePaused?.Invoke();
    }

    private void OnResumed()
    {
      onGameResumed?.Invoke();
    }

    public void SetGamePaused(bool paused)
    {
      gameManager.SetGamePaused(paused, true);
    }

    public void SetPausingEnabled(bool pausingEnabled)
    {
      gameManager.PausingEnabled = pausingEnabled;
    }

    public void ResetGameRound()
    {
      gameManager.ResetRound(true, 0);
    }
  }
}
