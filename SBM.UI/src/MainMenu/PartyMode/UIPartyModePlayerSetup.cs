/*
 * Handles the four party-mode player slots: adding a local player by pressing a button on a free
 * input device, and removing local players. Submitting on an empty slot freezes its button and
 * enters binding mode. Update then polls devices 0–3, and the player is registered directly
 * offline or on the host, or through a request to the host on a client. Removal works the same
 * way, directly or by request. Roster events end binding, unfreeze buttons and refresh the buttons
 * and texts, so the UI always follows the roster rather than local assumptions.
 */
using UnityEngine;
using SBM.Shared;
using SBM.Shared.Networking;
using SBM.Shared.Input;
using SBM.Shared.Audio;
using SBM.UI.Components;
using SBM.UI.Utilities.Focus;

namespace SBM.UI.MainMenu.PartyMode
{
  public class UIPartyModePlayerSetup : MonoBehaviour
  {
    [SerializeField]
    private UIPlayerName[] playerNames = new UIPlayerName[0];
    [SerializeField]
    private UIFocusable[] addRemovePlayerButtons = new UIFocusable[0];

    [Header("Runtime")]
    [SerializeField]
    private int targetPlayerNumber = -1;
    [SerializeField]
    private bool bindingPlayerToInputDevice = false;
    /// <summary>
    /// Set after a request to the host is sent; blocks new submits and cancels until a roster event
    /// or EndBindingPlayerToInputDevice clears it.
    /// </summary>
    [SerializeField]
    private bool waitingForHostApproval = false;

    [Header("Debug")]
    [SerializeField]
    private bool debug = false;
    [SerializeField]
    private bool debugIsNetworkHost = false;

    /// <summary>
    /// Runtime state is reset on every enable, so a binding left over from an earlier visit never
    /// carries over.
    /// </summary>
    void OnEnable()
    {
      PlayerRoster.OnRosterEvent += OnPlayerRosterEvent;

      targetPlayerNumber = -1;
      bindingPlayerToInputDevice = false;
      waitingForHostApproval = false;

      RefreshButtons();
      RefreshTexts();
    }

    void OnDisable()
    {
      PlayerRoster.OnRosterEvent -= OnPlayerRosterEvent;

      // Ending the binding also unfreezes the slot button if the menu closes mid-binding.
      EndBindingPlayerToInputDevice();
    }

    void Update()
    {
      if (bindingPlayerToInputDevice)
      {
        // Devices 0–3 are polled every frame while binding; the first free device that presses a
        // button claims the slot.
        for (int i = 0; i < 4; i++)
        {
          // Check if there is already a player with this input device index (which means it's local):
          if (PlayerRoster.GetByInputDeviceIndex(i) == null)
          {
            // If the start button was pressed on this device:
            if (InputSystem.GetAnyInputFromDevice(i, InputValueType.ButtonDown))
            {
              // If in a network session, this needs to be handled the host:
              if (NetworkSystem.IsInSession && !NetworkSystem.IsHost)
              {
                // Sends only one request per wait; the flag stays set until the host's roster
                // change or the end of binding clears it.
                if (!waitingForHostApproval)
                {
                  NetworkSystem.RequestPlayerRegistration(
                    targetPlayerNumber,                 // The player number we want to register
                    PlayerRoster.LocalPlayerCount // The local player index on that device
                  , i                             // The input device index
                  );
                  waitingForHostApproval = true;
                }
              }
              // Otherwise, register the new player immediately:
              else
              {
                // Registration raises the Registered roster event, and OnPlayerRosterEvent then
                // ends binding for the target slot.
                PlayerRoster.RegisterLocalPlayer(
                    targetPlayerNumber,             // The player number we want to register
                    i                               // The input device index
                  );
              }
            }

            // This check sits inside the per-device loop, so it runs once for each free device;
            // after the first cancel ends binding, later EndBindingPlayerToInputDevice calls
            // return early.
            if (InputSystem.GetInputFromAny(SBM.Shared.Input.InputType.MenuCancel, InputValueType.ButtonDown) > 0)
            {
              if (waitingForHostApproval)
              {
                // Don't allow the cancel button here (not ideal)
                return;
              }
              AudioSystem.PlaySoundEffect(SoundEffect.Cancel);
              EndBindingPlayerToInputDevice();
            }
          }
        }
      }
    }

    private void OnPlayerRosterEvent(PlayerRoster.Event rEvent, PlayerRoster.Profile profile)
    {
      // The submit sound plays for any registration, local or remote, but binding ends only when
      // the registered number is the slot being bound.
      if (rEvent == PlayerRoster.Event.Registered)
      {
        AudioSystem.PlaySoundEffect(SoundEffect.Submit);
        if (bindingPlayerToInputDevice && targetPlayerNumber == profile.PlayerNumber)
        {
          EndBindingPlayerToInputDevice();
        }
      }
      if (rEvent == PlayerRoster.Event.Deregistered)
      {
        // A deregistration of the target slot is the host's answer to a removal, so the button is
        // unfrozen and the wait cleared.
        if (targetPlayerNumber == profile.PlayerNumber)
        {
          SetSelectedButtonFrozen(false);
          waitingForHostApproval = false;
        }
      }

      RefreshButtons();
      RefreshTexts();
    }

    public void OnAddRemovePlayerButton_Submit(int playerNumber)
    {
      // No-op if we're binding a player to an input device.
      if (bindingPlayerToInputDevice)
      {
        return;
      }

      // No-op if we're waiting for the host to approve our change:
      if (waitingForHostApproval)
      {
        return;
      }

      // The button is frozen before the roster is checked; an occupied local slot is unfrozen
      // again by the Deregistered event.
      targetPlayerNumber = playerNumber;
      SetSelectedButtonFrozen(true);

      var profile = PlayerRoster.GetProfile(playerNumber);
      if (profile != null)
      {
        // Can't de-register someone else:
        if (profile.IsRemote)
        {
          return;
        }

        // If in a session as a remote client, make the request through the network:
        if (NetworkSystem.IsInSession && !NetworkSystem.IsHost)
        {
          if (!waitingForHostApproval)
          {
            NetworkSystem.RequestPlayerDeregistration(playerNumber);
          }
        }
        // Otherwise, de-register immediately:
        else
        {
          // Deregister raises the Deregistered event, which unfreezes the button and refreshes the
          // UI.
          PlayerRoster.Deregister(playerNumber);
        }
      }
      else
      {
        // An empty slot enters binding mode; Update finishes it once a free device is pressed.
        bindingPlayerToInputDevice = true;
      }

      RefreshTexts();
    }

    public void OnAddRemovePlayerButton_Cancel(int playerNumber)
    {
      if (waitingForHostApproval)
      {
        return;
      }

      // Cancel only ends binding when it comes from the slot being bound.
      if (bindingPlayerToInputDevice && targetPlayerNumber == playerNumber)
      {
        EndBindingPlayerToInputDevice();
      }
    }

    private void SetSelectedButtonFrozen(bool frozen)
    {
      // Buttons are indexed by player number minus one (player 2 uses index 1), so
      // targetPlayerNumber must be 1 or more here.
      var button = addRemovePlayerButtons[targetPlayerNumber - 1];
      button.InputEnabled = !frozen; // Don't want to call button.SetInteractable as it will run UINav colorblock code...
      button.NavigationEnabled = !frozen;
      // Input, navigation and cancel pass-through are all turned off, so focus stays locked on
      // this button until it is unfrozen.
      button.PassCancelToParent = !frozen;
    }

    public void EndBindingPlayerToInputDevice()
    {
      if (!bindingPlayerToInputDevice)
      {
        return;
      }

      SetSelectedButtonFrozen(false);

      this.targetPlayerNumber = -1;
      this.bindingPlayerToInputDevice = false;
      waitingForHostApproval = false;

      RefreshTexts();
    }

    #region Private Methods

    /// <summary>
    /// Hides the slot owned by the device-0 player, hides slots held by remote players, and shows
    /// every empty slot.
    /// </summary>
    private void RefreshButtons()
    {
      var profile = PlayerRoster.GetByInputDeviceIndex(0);
      for (int i = 0; i < addRemovePlayerButtons.Length; i++)
      {
        var playerNumber = i + 1;
        var addRemoveButton = addRemovePlayerButtons[i];
        // For example, if device 0's player is number 1, the button at index 0 is hidden.
        if (profile != null && profile.PlayerNumber == playerNumber)
        {
          addRemoveButton.gameObject.SetActive(false);
          continue;
        }

        if (PlayerRoster.PlayerIsRegistered(playerNumber))
        {
          var player = PlayerRoster.GetProfile(playerNumber);
          var isSelectedButton = addRemoveButton.IsFocused;
          addRemoveButton.gameObject.SetActive(player.IsLocal);

          // A focused button that becomes hidden passes focus downward so navigation isn't lost,
          // and any binding on that slot is ended.
          if (player.IsRemote && isSelectedButton)
          {
            addRemoveButton.PassFocusToNearby(UINav.Down);
            if (bindingPlayerToInputDevice && playerNumber == targetPlayerNumber)
            {
              EndBindingPlayerToInputDevice();
            }
          }
        }
        else
        {
          addRemoveButton.gameObject.SetActive(true);
        }
      }
    }

    private void RefreshTexts()
    {
      // Assumes both arrays have at least four entries.
      for (int i = 0; i < 4; i++)
      {
        var playerNumber = i + 1;
        bool registered = PlayerRoster.PlayerIsRegistered(playerNumber);
        var text = addRemovePlayerButtons[i].GetComponentInChildren<UnityEngine.UI.Text>();
        // "+" means add, "-" means remove; the "?" set below overrides both while that slot is
        // binding.
        text.text = registered ? "-" : "+";
        if (bindingPlayerToInputDevice && targetPlayerNumber == playerNumber)
        {
          text.text = "?";
        }
      }

      for (int i = 0; i < 4; i++)
      {
        var playerNumber = i + 1;
        bool registered = PlayerRoster.PlayerIsRegistered(playerNumber);
        var playerName = playerNames[i];
        if (registered)
        {
          playerName.Refresh();
        }
        else
        {
          playerName.OverrideText("---");
        }
        // Checked after the registration branch, so "Press start" wins for the slot being bound.
        if (bindingPlayerToInputDevice && targetPlayerNumber == playerNumber)
        {
          playerName.OverrideText("Press start");
        }
      }
    }

    #endregion
  }
}
