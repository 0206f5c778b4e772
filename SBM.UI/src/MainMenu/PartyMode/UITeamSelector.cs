/*
 * Places player slots 1–4 under red, blue or no-team containers with team colours, and refreshes
 * whenever the roster changes. Team changes come from UI events that carry an input device index.
 * They run as one coroutine per player: a host (or offline play) applies the change directly, and
 * a client sends a request and polls for up to one second. In a one-versus-one roster, a host that
 * switches one player swaps everybody, so neither team ends up empty.
 */
using SBM.Shared;
using SBM.Shared.Audio;
using SBM.Shared.Networking;
using SBM.Shared.Input;
using SBM.UI.Components;
using SBM.UI.Utilities.Color;
using SBM.UI.Utilities.Focus;
using UnityEngine;

namespace SBM.UI.MainMenu.PartyMode
{
  public class UITeamSelector : MonoBehaviour
  {
    [SerializeField]
    private Transform noTeam = null;
    [SerializeField]
    private UISpacingLerper redTeam = null;
    [SerializeField]
    private UISpacingLerper blueTeam = null;
    [SerializeField]
    private UIColorTarget[] players = new UIColorTarget[0];

    /// <summary>
    /// One coroutine per player number, indexed by number minus one.
    /// </summary>
    private Coroutine[] cPlayerTeamSwap = null;

    private void Awake()
    {
      cPlayerTeamSwap = new Coroutine[4];
    }

    private void OnEnable()
    {
      // The first refresh snaps positions and colours instead of animating.
      Refresh(true);
      PlayerRoster.OnRosterEvent += OnPlayerRosterEvent;
    }

    private void OnDisable()
    {
      PlayerRoster.OnRosterEvent -= OnPlayerRosterEvent;
    }

    private void OnPlayerRosterEvent(PlayerRoster.Event rEvent, PlayerRoster.Profile profile)
    {
      Refresh();
    }

    private void Refresh(bool immediately = false)
    {
      for (int i = 0; i < players.Length; i++)
      {
        var slot = players[i];

        // Slot index i belongs to player number i+1; slots without a profile are hidden under
        // noTeam.
        var profile = PlayerRoster.GetProfile(i + 1);
        var profileIsNull = profile == null;

        if (!profileIsNull)
        {
          switch (profile.Team)
          {
            case Team.Red:
              slot.transform.SetParent(redTeam.transform);
              break;
            case Team.Blue:
              slot.transform.SetParent(blueTeam.transform);
              break;
          }
        }
        else
        {
          slot.transform.SetParent(noTeam);
        }

        slot.gameObject.SetActive(!profileIsNull);
      }

      // Without this the spacing lerpers move slots gradually toward their new places.
      if (immediately)
      {
        redTeam.ApplyFinalTargetPositions();
        blueTeam.ApplyFinalTargetPositions();
      }

      for (int i = 0; i < players.Length; i++)
      {
        var slot = players[i];

        var profile = PlayerRoster.GetProfile(i + 1);
        if (profile != null)
        {
          // Teams other than Red and Blue get default(Color), which is transparent black.
          var teamColor = default(Color);
          switch (profile.Team)
          {
            case Team.Red:
              teamColor = Shared.UI.UITheme.Color_Team_Red;
              break;
            case Team.Blue:
              teamColor = Shared.UI.UITheme.Color_Team_Blue;
              break;
          }

          if (immediately)
          {
            slot.SetColorImmediate(teamColor);
          }
          else
          {
            slot.SetTargetColor(teamColor);
          }
        }
      }
    }

    private void BeginTeamChange(PlayerRoster.Profile profile, Team team)
    {
      var playerNumber = profile.PlayerNumber;

      int index = playerNumber - 1;
      // Starting a new change for the same player cancels any swap still in progress.
      if (cPlayerTeamSwap[index] != null)
      {
        StopCoroutine(cPlayerTeamSwap[index]);
      }
      cPlayerTeamSwap[index] = StartCoroutine(SwapTeam());

      System.Collections.IEnumerator SwapTeam()
      {
        if (profile.Team == team)
        {
          AudioSystem.PlaySoundEffect(SoundEffect.Invalid);
          yield break;
        }

        bool isHost = !NetworkSystem.IsInSession || NetworkSystem.IsHost;

        // One-versus-one case: the host flips every profile's team, so red P1 picking blue leaves
        // P1 blue and P2 red; the assignment below then repeats P1's new team.
        if (PlayerRoster.GetTeamSize(Team.Red) == 1 && PlayerRoster.GetTeamSize(Team.Blue) == 1)
        {
          // Auto-switch the other player to the opposite team:
          if (isHost)
          {
            for (int i = 0; i < PlayerRoster.Profiles.Count; i++)
            {
              var pl = PlayerRoster.Profiles[i];
              switch (pl.Team)
              {
                case Team.Red:
                  pl.Team = Team.Blue;
                  break;
                case Team.Blue:
                  pl.Team = Team.Red;
                  break;
              }
            }
          }
        }
        else
        {
          // Otherwise a player can't leave a team with one or fewer members, e.g. the lone red
          // player when blue has two.
          if (PlayerRoster.GetTeamSize(profile.Team) <= 1)
          {
            AudioSystem.PlaySoundEffect(SoundEffect.Invalid);
            yield break;
          }
        }

        if (isHost)
        {
          profile.Team = team;
          AudioSystem.PlaySoundEffect(SoundEffect.Move);
        }
        else
        {
          NetworkSystem.RequestPlayerTeamChange(playerNumber, team);
          float elapsed = 0;
          // Unscaled time lets the one-second wait run even with timeScale at 0; a timeout ends
          // silently with no sound.
          while (true)
          {
            if (profile.Team == team)
            {
              AudioSystem.PlaySoundEffect(SoundEffect.Move);
              yield break;
            }

            elapsed += Time.unscaledDeltaTime;
            if (elapsed >= 1.0f) // One second timeout
            {
              Debug.Log("UITeamSelector: Team-change request timed out!");
              yield break;
            }
            yield return new WaitForEndOfFrame();
          }
        }
      }
    }

    private void SetTeamForPlayerWithInputDeviceIndex(int inputDeviceIndex, Team team)
    {
      var player = PlayerRoster.GetByInputDeviceIndex(inputDeviceIndex);
      if (player != null)
      {
        // Remote players can't be moved from this machine.
        if (player.IsRemote)
        {
          return;
        }
        BeginTeamChange(player, team);
      }
    }

    // Called by UINav event in function wrapper:
    public void SetRedTeam_ForPlayerWithInputDeviceIndex(int inputDeviceIndex)
    {
      SetTeamForPlayerWithInputDeviceIndex(inputDeviceIndex, Team.Red);
    }

    // Called by UINav event in function wrapper:
    public void SetBlueTeam_ForPlayerWithInputDeviceIndex(int inputDeviceIndex)
    {
      SetTeamForPlayerWithInputDeviceIndex(inputDeviceIndex, Team.Blue);
    }
  }
}
