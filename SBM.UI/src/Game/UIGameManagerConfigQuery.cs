/*
 * Sends three yes/no settings of the nearest GameManager (teams, lives, timer on round start) to
 * UnityEvents, either when asked or on every enable if queryOnEnable is set.
 */
using SBM.Shared;
using UnityEngine;

namespace SBM.UI.Game
{
  public class UIGameManagerConfigQuery : MonoBehaviour
  {
    [System.Serializable]
    public class GameManagerConfigEvent : UnityEngine.Events.UnityEvent<bool> { }

    [SerializeField]
    private bool queryOnEnable;
    [SerializeField]
    private GameManagerConfigEvent teamsEnabled;
    [SerializeField]
    private GameManagerConfigEvent livesEnabled;
    [SerializeField]
    private GameManagerConfigEvent timerEnabledOnRoundStart;

    private void OnEnable()
    {
      if (queryOnEnable)
      {
        Query();
      }
    }

    public void Query()
    {
      // Searches this object and its parents, inactive ones included, and uses the first match, so
      // a GameManager must exist up the hierarchy or indexing the empty array throws.
      var gm = gameObject.GetComponentsInParent<GameManager>(true)[0];
      teamsEnabled?.Invoke(gm.TeamsEnabled);
      livesEnabled?.Invoke(gm.LivesEnabled);
      timerEnabledOnRoundStart?.Invoke(gm.TimerEnabledOnRoundStart);
    }
  }
}
