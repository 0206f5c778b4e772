/*
 * Tracks which party-mode level is selected and starts the transition into it. The selection is
 * mirrored into the shared UISelectionIndex, so it is restored on enable and follows outside
 * changes. A game-mode change that makes the current level locked resets the selection to 0.
 * Transitions fade the screen out to the chosen scene, and on clients the host's differing target
 * scene overrides the local choice.
 */
using Torviza.Networking;
using UnityEngine;
using UnityEngine.Events;
using SBM.Shared;
using SBM.Shared.Input;
using SBM.Shared.Networking;
using SBM.Shared.UI;
using SBM.UI.Utilities.Focus;
using SBM.UI.Components;

namespace SBM.UI.MainMenu.PartyMode
{
  public class UIPartyModeLevels : MonoBehaviour
  {
    [System.Serializable]
    public class IndexEvent : UnityEvent<int> { }

    [SerializeField]
    private int selectedLevelIndex = 0;
    [SerializeField]
    private IndexEvent onLevelIndexSelected;
    [SerializeField]
    private UnityEvent onTransitionOutToLevel;

    private ScreenFader screenFader = null;

    [Header("PartyModeData")]
    [SerializeField]
    private PartyModeData partyModeData = null;

    void Awake()
    {
      // Searches the whole hierarchy under the root, inactive objects included, so the fader may
      // live anywhere in this UI tree.
      screenFader = transform.root.GetComponentInChildren<ScreenFader>(true);
    }

    void OnEnable()
    {
      UISelectionIndex.OnChanged += OnUISelectionIndexChanged;
      GameMode.OnChanged += OnGameModeChanged;
      // Restores the shared selection on each enable and notifies listeners straight away.
      SelectLevelIndex(UISelectionIndex.Get());
    }

    void OnDisable()
    {
      UISelectionIndex.OnChanged -= OnUISelectionIndexChanged;
      GameMode.OnChanged -= OnGameModeChanged;
    }

    private void OnGameModeChanged()
    {
      // Index 0 is the fallback whenever the chosen level is locked for the new mode.
      if (partyModeData.LevelIsLocked(GameMode.Current, selectedLevelIndex))
      {
        SelectLevelIndex(0);
      }
    }

    private void OnUISelectionIndexChanged(int selectionIndex)
    {
      SelectLevelIndex(selectionIndex);
    }

    public void SelectLevelIndex(int index)
    {
      selectedLevelIndex = index;

      UISelectionIndex.Set(index);

      onLevelIndexSelected?.Invoke(selectedLevelIndex);
    }

    public void TransitionOutToLevel()
    {
      // Ignored while a fade runs, so repeated submits don't start a second scene load.
      if (screenFader.IsFading)
      {
        return;
      }

      var sceneName = partyModeData.GetSceneName(GameMode.Current, this.selectedLevelIndex);

      // If we are in a session but there's nobody else to load with us, end the session first:
      if (NetworkSystem.IsInSession && NetworkSystem.IsHost && NetworkSystem.RemoteUserCount <= 0)
      {
        NetworkSystem.EndSession();
        Debug.Log("Ended network session before starting party mode level (there were no remote users!).");
      }

      screenFader.FadeOutToScene(sceneName);

      onTransitionOutToLevel?.Invoke();
    }

    public void TransitionOutToScene(int sceneBuildIndex)
    {
      screenFader.FadeOutToScene(sceneBuildIndex);
      onTransitionOutToLevel?.Invoke();
    }

    public void OnSceneStateDoesNotMatchRemoteUser(NetworkUserInfo info, SceneState sceneState)
    {
      // Only the host's scene state is followed; mismatches reported by other users are ignored.
      if (!info.IsHost)
      {
        return;
      }

      // A different target scene index on the host makes this client fade to that scene too.
      if (sceneState.TargetSceneIndex != SceneSystem.TargetSceneIndex)
      {
        TransitionOutToScene(sceneState.TargetSceneIndex);
      }
    }
  }
}
