/*
 * Drives the controls settings page for up to four players. It lets the user pick a player, shows
 * each action's binding, starts remaps, assigns a joystick, toggles vibration and restores
 * defaults. Awake gathers the remapper rows and subscribes to InputSystem and vibration events,
 * and OnDestroy removes the same handlers. The player number is 1-based for display and is
 * converted to 0-based for InputSystem and settings. A 0.1 s cooldown after the mapper goes idle
 * blocks focus input and new remaps.
 */
using UnityEngine;
using UnityEngine.UI;
using SBM.Shared.Input;
using SBM.UI.Utilities.Focus;
using System.Linq;
using Torviza.Settings;
using SBM.Shared.Audio;

namespace SBM.UI.MainMenu.Settings
{
    public class UISettingsControls : MonoBehaviour
    {
        [SerializeField] private Text[] texts_PlayerIndex;
        [SerializeField] private Text text_AssignedJoystick;
        [SerializeField] private Text text_Instructions;
        [SerializeField] private Text text_ControllerVibration_ON;
        [SerializeField] private Text text_ControllerVibration_OFF;
        [SerializeField] private UIInputActionRemapper remapper_kb_restart;
        [SerializeField] private UIFocusable button_PrevPlayer;
        [SerializeField] private UIFocusable button_NextPlayer;

        /// <summary>
        /// 1-based player number, kept within 1..4 by SetPlayerNumber.
        /// </summary>
        private int selectedPlayerIndex = 1;

        private UIInputActionRemapper currentRemapper;
        private UIInputActionRemapper[] remappers;
        private UIInputActionRemapper[] joystickRemappers;

        /// <summary>
        /// Seconds since the mapper last became idle. It starts at 0, so the cooldown is also
        /// active for the first 0.1 s after the page loads.
        /// </summary>
        private float remapCooldownElapsed;
        private const float RemapCooldown = 0.1f;
        private bool IsInCooldown => remapCooldownElapsed < RemapCooldown;

        private void Awake()
        {
            remappers = GetComponentsInChildren<UIInputActionRemapper>(true);
            // The joystick rows are the ones whose SubmitAllowed follows whether the selected
            // player has a joystick.
            joystickRemappers = remappers.Where(b => b.ControllerType == InputDeviceType.Joystick).ToArray();
            // Subscribes to every controller's vibration setting; the handler refreshes the labels
            // no matter which controller raised it.
            for (int i = 0; i < Torviza.Settings.Settings.Controllers.Count; ++i)
            {
                Torviza.Settings.Settings.Controllers[i].Vibration.OnChanged += OnJoystickVibrationSettingChanged;
            }
            InputSystem.OnJoystickConnected += OnJoystickChanged;
            InputSystem.OnJoystickDisconnected += OnJoystickChanged;
            InputSystem.OnJoystickAssigned += OnJoystickAssigned;
            InputSystem.OnActionRemapEnded += OnActionRemapEnded;
        }

        private void Start()
        {
            SetPlayerNumber(1);
            RefreshTexts();
            RefreshJoystickThings();
        }

        private void OnDestroy()
        {
            for (int i = 0; i < Torviza.Settings.Settings.Controllers.Count; ++i)
            {
                Torviza.Settings.Settings.Controllers[i].Vibration.OnChanged -= OnJoystickVibrationSettingChanged;
            }
            InputSystem.OnJoystickConnected -= OnJoystickChanged;
            InputSystem.OnJoystickDisconnected -= OnJoystickChanged;
            InputSystem.OnJoystickAssigned -= OnJoystickAssigned;
            InputSystem.OnActionRemapEnded -= OnActionRemapEnded;
        }

        private void Update()
        {
            // Time only accumulates up to the threshold and resets to zero while a remap or other
            // mapper work is in progress.
            if (InputSystem.MapperIsIdle)
            {
                if (remapCooldownElapsed < RemapCooldown)
                {
                    remapCooldownElapsed += Time.unscaledDeltaTime;
                }
            }
            else
            {
                remapCooldownElapsed = 0f;
            }

            // Every frame, the focused element ignores input while remapping, assigning a joystick
            // or in cooldown, so menu navigation cannot act on those presses.
            UIFocusable.FocusedObject.InputEnabled = InputSystem.MapperIsIdle && !InputSystem.AssigningJoystick && !IsInCooldown;

            // Escape cancels both an active remap and a joystick assignment if both are in
            // progress in the same frame.
            if (InputSystem.GetKeyboardKeyDown(KeyCode.Escape))
            {
                if (InputSystem.RemappingAction && currentRemapper != null)
                {
                    InputSystem.EndActionRemap();
                    Debug.Log("REMAPPING CANCELLED!");
                    AudioSystem.PlaySoundEffect(SoundEffect.Cancel);
                }

                if (InputSystem.AssigningJoystick)
                {
                    InputSystem.CancelJoystickAssignment();
                    AudioSystem.PlaySoundEffect(SoundEffect.Cancel);
                    text_Instructions.gameObject.SetActive(false);
                }
            }
        }

        private void OnJoystickChanged()
        {
            bool joyPresent = InputSystem.PlayerHasJoystick(selectedPlayerIndex - 1);
            // IsInCooldown stays true throughout an active remap, because Update resets the
            // elapsed time while the mapper is busy. This therefore cancels a joystick remap whose
            // player has just lost their joystick.
            if (currentRemapper != null && !joyPresent && currentRemapper.ControllerType == InputDeviceType.Joystick && IsInCooldown)
            {
                InputSystem.EndActionRemap();
                Debug.Log("REMAPPING CANCELLED!");
            }

            RefreshJoystickThings();
        }

        private void OnJoystickAssigned(int playerIndex)
        {
            RefreshJoystickThings();
            text_Instructions.gameObject.SetActive(false);
            AudioSystem.PlaySoundEffect(SoundEffect.Submit);
        }

        /// <summary>
        /// The string argument is not used; the labels show only the new value.
        /// </summary>
        private void OnJoystickVibrationSettingChanged(bool vibration, string a)
        {
            text_ControllerVibration_ON.gameObject.SetActive(vibration);
            text_ControllerVibration_OFF.gameObject.SetActive(!vibration);
        }

        private void OnActionRemapEnded()
        {
            // Clearing this stops Escape and disconnect handling from treating a remap as active.
            // RefreshTexts then replaces the "???" placeholder with the real binding.
            currentRemapper = null;
            RefreshTexts();
            text_Instructions.gameObject.SetActive(false);
        }

        private void RefreshJoystickThings()
        {
            string joyName = InputSystem.GetJoystickName(selectedPlayerIndex - 1);
            // A null name means no joystick is assigned to the player.
            text_AssignedJoystick.text = joyName ?? "None";
            bool joyPresent = InputSystem.PlayerHasJoystick(selectedPlayerIndex - 1);
            foreach (var r in joystickRemappers)
            {
                // Joystick rows cannot be submitted while the selected player has no joystick.
                r.Focusable.SubmitAllowed = joyPresent;
            }
            RefreshTexts();
        }

        public void BeginActionRemap(UIInputActionRemapper remapper)
        {
            // Ignores requests during the cooldown, including the moment right after a previous
            // remap ends.
            if (remapCooldownElapsed < RemapCooldown)
            {
                return;
            }

            currentRemapper = remapper;
            // Placeholder shown until the remap ends and RefreshTexts writes the new binding.
            remapper.Text = "???";
            switch (remapper.ControllerType)
            {
                case InputDeviceType.Keyboard:
                    text_Instructions.text = "Press a keyboard button...";
                    break;
                case InputDeviceType.Joystick:
                    text_Instructions.text = "Press a joystick axis/button...";
                    break;
            }
            text_Instructions.gameObject.SetActive(true);
            // selectedPlayerIndex is already within 1..4, so the clamp only keeps the 0-based
            // index within 0..3.
            InputSystem.BeginActionRemap(Mathf.Clamp(selectedPlayerIndex - 1, 0, 3), remapper.ActionName, remapper.ControllerType);
        }

        public void RefreshTexts()
        {
            foreach (var r in remappers)
            {
                int playerIndex = selectedPlayerIndex;
                // The keyboard restart row always shows player 1's binding. With player 3
                // selected, the other rows query index 2 but this one queries index 0.
                if (r == remapper_kb_restart)
                {
                    playerIndex = 1;
                }

                // An action with no binding shows as empty text.
                r.Text = InputSystem.GetActionMapAssignment(playerIndex - 1, r.ControllerType, r.ActionName) ?? "";
            }
        }

        public void SetPlayerNumber(int playerNumber)
        {
            // Out-of-range numbers clamp: NextPlayer at player 4 asks for 5 and stays on 4. The
            // prev and next buttons are disabled at the ends.
            selectedPlayerIndex = Mathf.Clamp(playerNumber, 1, 4);

            button_PrevPlayer.SubmitAllowed = selectedPlayerIndex > 1;
            button_NextPlayer.SubmitAllowed = selectedPlayerIndex < 4;
            // The restart row can only be remapped while player 1 is selected, matching the fixed
            // player index used in RefreshTexts.
            remapper_kb_restart.Focusable.SubmitAllowed = selectedPlayerIndex == 1;

            RefreshTexts();
            foreach (var t in texts_PlayerIndex)
            {
                t.gameObject.SetActive(false);
            }

            // texts_PlayerIndex needs an entry for each of the four players; only the selected one
            // stays visible.
            texts_PlayerIndex[selectedPlayerIndex - 1].gameObject.SetActive(true);

            bool vibration = Torviza.Settings.Settings.Controllers[selectedPlayerIndex - 1].Vibration.GetValue();
            text_ControllerVibration_ON.gameObject.SetActive(vibration);
            text_ControllerVibration_OFF.gameObject.SetActive(!vibration);

            RefreshJoystickThings();
        }

        public void NextPlayer()
        {
            SetPlayerNumber(selectedPlayerIndex + 1);
        }

        public void PrevPlayer()
        {
            SetPlayerNumber(selectedPlayerIndex - 1);
        }

        public void AssignJoystick()
        {
            text_Instructions.text = "Press any joystick button...\n";
            text_Instructions.gameObject.SetActive(true);
            // The instructions are hidden again by OnJoystickAssigned or by Escape in Update.
            InputSystem.BeginJoystickAssignment(selectedPlayerIndex - 1);
        }

        public void ToggleVibration()
        {
            Setting<bool> vibration = Torviza.Settings.Settings.Controllers[selectedPlayerIndex - 1].Vibration;
            bool v = !vibration.GetValue();
            vibration.Set(v);

            // A short test vibration plays on the selected player's controller only when vibration
            // is turned on.
            if (v)
            {
                InputSystem.VibrateController(selectedPlayerIndex - 1, 1f, 0.15f, 1f, 0.15f);
            }
        }

        public void RestoreDefaults()
        {
            InputSystem.RestoreDefaults();
            RefreshTexts();
        }
    }
}
