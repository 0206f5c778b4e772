/*
 * Wraps the Rewired input library behind a game-facing API: each InputType is turned into a
 * Rewired action name through a fixed table and read for a given player index as a button state or
 * an axis value. One MonoBehaviour instance is found on demand. It sets up the shared InputMapper
 * and subscribes to controller connect and disconnect events in Awake, and releases both in
 * OnDestroy. Joystick assignment takes two steps: BeginJoystickAssignment sets static flags, then
 * Update polls every joystick until a button press gives that joystick to the chosen player.
 * Action remapping likewise starts in BeginActionRemap and finishes in EndActionRemap, which saves
 * bindings through the PlayerPrefs data store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using Rewired.Data;
using UnityEngine;

namespace SBM.Shared.Input
{
    [Serializable]
    public struct ControllerVibrationEvent
    {
        /// <summary>
        /// Left and right motor values are kept apart, and being readonly they are fixed once the
        /// constructor has run.
        /// </summary>
        public readonly float Level_L, Level_R, Duration_L, Duration_R;

        public ControllerVibrationEvent(float levelL, float levelR, float durationL, float durationR)
        {
            Level_L = levelL;
            Level_R = levelR;
            Duration_L = durationL;
            Duration_R = durationR;
        }
    }

    [Serializable]
    public enum InputDeviceType
    {
        /// <summary>
        /// Each member takes the numeric value of the matching Rewired ControllerType, so casting
        /// back with (ControllerType)deviceType, as GetActionMapAssignment and BeginActionRemap do,
        /// gives the same controller kind.
        /// </summary>
        Keyboard = ControllerType.Keyboard,
        Mouse = ControllerType.Mouse,
        Joystick = ControllerType.Joystick,
        Custom = ControllerType.Custom
    }

    [Serializable]
    public enum InputType
    {
        MenuSubmit,
        MenuCancel,
        MenuUp,
        MenuDown,
        MenuLeft,
        MenuRight,
        RollLeft,
        RollRight,
        Jump,
        Grab,
        Pause,
        Restart
    }

    [Serializable]
    public enum InputValueType
    {
        ButtonHeld,
        ButtonDown,
        ButtonUp,
        AxisValue
    }

    /// <summary>
    /// Central manager for all input functionality.
    /// </summary>
    public class InputSystem : MonoBehaviour
    {
        private static InputSystem instance;

        public static event Action OnJoystickConnected, OnJoystickDisconnected;
        public static event Action<int> OnJoystickAssigned;

        public static InputSystem Instance
        {
            get
            {
                // Covers access before Awake has set the field; Unity's == null is also true for a
                // destroyed component, and FindObjectOfType gives null when none exists in the
                // scene.
                if (instance == null)
                {
                    instance = (InputSystem)FindObjectOfType(typeof(InputSystem));
                }

                return instance;
            }
        }
        public static UserDataStore_PlayerPrefs UserDataStorePlayerPrefs
        {
            get
            {
                // Looked up on every access, so the data store component must sit on the same
                // GameObject as the InputSystem instance.
                return Instance.GetComponent<UserDataStore_PlayerPrefs>();
            }
        }
        public static bool AssigningJoystick { get; private set; }

        /// <summary>
        /// The strings must match action names defined in the Rewired input data, since GetInput
        /// queries players by these names.
        /// </summary>
        private static Dictionary<InputType, string> inputActionNames = new()
        {
            { InputType.MenuSubmit, "Menu_Submit" },
            { InputType.MenuCancel, "Menu_Cancel" },
            { InputType.MenuUp, "Menu_Up" },
            { InputType.MenuDown, "Menu_Down" },
            { InputType.MenuLeft, "Menu_Left" },
            { InputType.MenuRight, "Menu_Right" },
            { InputType.RollLeft, "RollLeft" },
            { InputType.RollRight, "RollRight" },
            { InputType.Jump, "Jump" },
            { InputType.Grab, "Grab" },
            { InputType.Pause, "Pause" },
            { InputType.Restart, "Restart" }
        };

        /// <summary>
        /// RestoreDefaults resets this many players, ids 0 through 3.
        /// </summary>
        public const int MaxInputProfiles = 4;

        public static readonly bool[] VibrationSetting = new[] { true, true, true, true };
        
        /// <summary>
        /// Shared by every remap; listeners attached in BeginActionRemap stay until EndActionRemap
        /// or OnDestroy removes them.
        /// </summary>
        private static InputMapper mapper;

        private static int assigningJoystickToPlayerIndex;
        /// <summary>
        /// Reset to zero by BeginJoystickAssignment and increased by frame time in Update while an
        /// assignment is pending.
        /// </summary>
        private static float joystickAssignmentCooldownElapsed = 0f;
        /// <summary>
        /// Both properties read mapper without a null check, so they throw before Awake assigns it
        /// or after OnDestroy clears it.
        /// </summary>
        public static bool RemappingAction => mapper.status == InputMapper.Status.Listening;

        public static event Action OnActionRemapEnded;

        public static bool MapperIsIdle => mapper.status == InputMapper.Status.Idle;

        private void Awake()
        {
            // Replaces whatever the Instance getter may have found earlier, so the most recently
            // awakened component is the one used.
            instance = this;
            mapper = InputMapper.Default;

            ReInput.ControllerConnectedEvent += CallbackJoystickConnected;
            ReInput.ControllerPreDisconnectEvent += CallbackJoystickPreDisconnect;
            ReInput.ControllerDisconnectedEvent += CallbackJoystickDisconnected;
        }
        private void OnDestroy()
        {
            mapper?.RemoveAllEventListeners();
            mapper = null;

            ReInput.ControllerConnectedEvent -= CallbackJoystickConnected;
            ReInput.ControllerPreDisconnectEvent -= CallbackJoystickPreDisconnect;
            ReInput.ControllerDisconnectedEvent -= CallbackJoystickDisconnected;
        }

        private void Update()
        {
            if (AssigningJoystick)
            {
                // At 60 frames per second, about 30 frames pass before polling begins.
                joystickAssignmentCooldownElapsed += Time.deltaTime;
                
                // Make sure user has let go of any previous joystick buttons
                if (joystickAssignmentCooldownElapsed < 0.5f) return;
                
                // Check for a joystick button being pressed and then assign the joystick
                for (int i = 0; i < ReInput.controllers.Joysticks.Count; i++)
                {
                    var joy = ReInput.controllers.Joysticks[i];
                    
                    if (joy.GetAnyButtonDown())
                    {
                        Player player = ReInput.players.GetPlayer(assigningJoystickToPlayerIndex);
                        
                        // Copying to an array first means the loop walks a snapshot rather than
                        // the collection RemoveController changes.
                        var joysticks = player.controllers.Joysticks.ToArray();
                        
                        foreach (Joystick playerJoystick in joysticks)
                        {
                            player.controllers.RemoveController(ControllerType.Joystick, playerJoystick.id);
                        }
                        
                        // The true argument has Rewired take this joystick away from any other
                        // player that held it, so a joystick belongs to one player at a time.
                        player.controllers.AddController(ControllerType.Joystick, joy.id, true);
            
                        // The new assignment is saved before the flag is cleared; the break means
                        // only the first joystick in the list with a button down is taken.
                        UserDataStorePlayerPrefs.Save();
                        AssigningJoystick = false;
                        OnJoystickAssigned?.Invoke(assigningJoystickToPlayerIndex);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reloads saved maps for a newly connected joystick, either for each player already
        /// holding it or, if no player does, for all players, before notifying listeners.
        /// </summary>
        private void CallbackJoystickConnected(ControllerStatusChangedEventArgs args)
        {
            // Load the joystick's config data
            if (ReInput.controllers.IsControllerAssigned(args.controllerType, args.controllerId)) // joystick was previously assigned to a Player
            {
                // Reassignment of the joystick is automatic, but the joystick has not loaded the Player's maps yet. Need to load them now:
                foreach (Player p in ReInput.players.AllPlayers)
                {
                    if (p.controllers.ContainsController(args.controllerType, args.controllerId))
                        ReInput.userDataStore.LoadControllerData(p.id, args.controllerType, args.controllerId);
                }
                
            }
            else // joystick not assigned to a Player
            {
                // Load and apply the joystick's maps for all Players since it isn't used by anybody
                ReInput.userDataStore.LoadControllerData(args.controllerType, args.controllerId);
            }
            
            OnJoystickConnected?.Invoke();
        }

        private void CallbackJoystickPreDisconnect(ControllerStatusChangedEventArgs args)
        {
            
        }
        private void CallbackJoystickDisconnected(ControllerStatusChangedEventArgs args)
        {
            // Raised for any controller disconnect, with no information about which controller or
            // player.
            OnJoystickDisconnected?.Invoke();
        }

        /// <summary>
        /// Returns 0 until Rewired is ready. inputDeviceIndex is the Rewired player id; for example
        /// Jump with ButtonDown returns 1 only on the frame the button is pressed, then 0 while it
        /// is held.
        /// </summary>
        public static float GetInput(InputType type, InputValueType valueType, int inputDeviceIndex)
        {
            if (!ReInput.isReady) return 0f;
            
            var player = ReInput.players.GetPlayer(inputDeviceIndex);
            var rewiredActionName = inputActionNames[type];
            float returnValue = 0;
            
            switch (valueType)
            {
                case InputValueType.ButtonHeld:
                    returnValue = player.GetButton(rewiredActionName) ? 1 : 0;
                    break;
                case InputValueType.ButtonDown:
                    returnValue = player.GetButtonDown(rewiredActionName) ? 1 : 0;
                    break;
                case InputValueType.ButtonUp:
                    returnValue = player.GetButtonUp(rewiredActionName) ? 1 : 0;
                    break;
                case InputValueType.AxisValue:
                    returnValue = player.GetAxis(rewiredActionName);
                    break;
            }

            return returnValue;
        }
        
        /// <summary>
        /// Checks players in id order and returns the first value above zero; an axis reading of -1
        /// is passed over, so with every player at zero or below the result is 0.
        /// </summary>
        public static float GetInputFromAny(InputType type, InputValueType valueType)
        {
            if (!ReInput.isReady) return 0f;
            
            for (int i = 0; i < ReInput.players.playerCount; i++)
            {
                var input = GetInput(type, valueType, i);
                if (input > 0)
                    return input;
            }
            
            return 0f;
        }

        /// <summary>
        /// Tries every InputType with the given value kind; with AxisValue only positive axis
        /// readings count as input.
        /// </summary>
        public static bool GetAnyInputFromDevice(int inputDeviceIndex, InputValueType valueType)
        {
            if (!ReInput.isReady) return false;

            foreach (InputType inputType in Enum.GetValues(typeof(InputType)))
            {
                if (GetInput(inputType, valueType, inputDeviceIndex) > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Nothing happens if the game settings entry for this index has vibration turned off;
        /// otherwise motor 0 gets the left values and motor 1 the right.
        /// </summary>
        public static void VibrateController(int inputDeviceIndex, float level_L, float duration_L, float level_R,
            float duration_R)
        {
            if (!Torviza.Settings.Settings.Controllers[inputDeviceIndex].Vibration.GetValue())
                return;
                
            var player = ReInput.players.GetPlayer(inputDeviceIndex);
            player.SetVibration(0, level_L, duration_L);
            player.SetVibration(1, level_R, duration_R);
        }

        public static bool GetKeyboardKeyDown(KeyCode keyCode)
        {
            return ReInput.controllers.Keyboard.GetKeyDown(keyCode);
        }

        public static bool PlayerHasJoystick(int playerIndex)
        {
            // True when the player holds at least one joystick; GetJoystickName below returns null
            // in the case where this is false.
            return ReInput.players.GetPlayer(playerIndex).controllers.joystickCount > 0;
        }
        public static string GetJoystickName(int playerIndex)
        {
            return ReInput.players.GetPlayer(playerIndex).controllers.Joysticks.FirstOrDefault()?.name;
        }

        public static string GetActionMapAssignment(int playerIndex, InputDeviceType deviceType, string actionName)
        {
            // Searches the first "Game" category map for the device type and returns the element's
            // identifier name, such as a key or button name, or null if the map or binding is
            // absent.
            var actionMap = ReInput.players.GetPlayer(playerIndex).controllers.maps
                .GetAllMapsInCategory("Game", (ControllerType)deviceType).FirstOrDefault()
                ?.GetFirstElementMapWithAction(actionName, true);
            
            return actionMap?.elementIdentifierName;
        }
        
        public static void BeginJoystickAssignment(int playerIndex)
        {
            // Resetting the timer makes every assignment wait the full half second again; Update
            // completes the flow, or CancelJoystickAssignment ends it.
            joystickAssignmentCooldownElapsed = 0f;
            assigningJoystickToPlayerIndex = playerIndex;
            AssigningJoystick = true;
            Debug.Log("InputSystem: Beginning joystick assignment...");
        }

        public static void CancelJoystickAssignment()
        {
            // Leaves the player's current joysticks untouched.
            AssigningJoystick = false;
            Debug.Log("InputSystem: Joystick assignment cancelled.");
        }
        
        public static void BeginActionRemap(int playerIndex, string actionName, InputDeviceType deviceType)
        {
            // Uses the first "Game" category map for the device type; with no such map, map is
            // null and the next line throws.
            var map = ReInput.players.GetPlayer(playerIndex).controllers.maps.GetAllMapsInCategory("Game", (ControllerType)deviceType).FirstOrDefault();
            // The current binding is passed as actionElementMapToReplace, so the captured input
            // replaces it instead of adding a second binding.
            ActionElementMap aemToRemove = map.GetFirstElementMapWithAction(actionName, false);
                    
            var context = new InputMapper.Context()
            {
                actionName = actionName,
                controllerMap = map,
                actionRange = AxisRange.Full,
                actionElementMapToReplace = aemToRemove,
            };
                    
            mapper.options.allowKeyboardKeysWithModifiers = false;
            // Options are set on the shared mapper, so they stay in effect for every later remap
            // as well.
            mapper.options.isElementAllowedCallback = delegate(ControllerPollingInfo info)
            {
                // Exclude keyboard keys we don't want to be set

                if (info.controllerType == ControllerType.Keyboard)
                {
                    if (info.keyboardKey == KeyCode.Escape) // Escape key reserved for pause system
                        return false;

                    if (info.keyboardKey == KeyCode.SysReq || info.keyboardKey == KeyCode.Print) // Don't set "print" key
                        return false;
                        
                    if (info.keyboardKey == KeyCode.LeftWindows || info.keyboardKey == KeyCode.RightWindows) // Don't set "windows" key
                        return false;
                        
                    if (info.keyboardKey == KeyCode.LeftCommand || info.keyboardKey == KeyCode.RightCommand) // Don't set "command" key
                        return false;
                        
                    if (info.keyboardKey == KeyCode.LeftAlt || info.keyboardKey == KeyCode.RightAlt) // Don't set "alt" key
                        return false;
                        
                    if (info.keyboardKey == KeyCode.LeftControl || info.keyboardKey == KeyCode.RightControl) // Don't set "control" key
                        return false;
                }
                        
                return true;
            };
                    
            // Handlers are added again on each call; EndActionRemap's RemoveAllEventListeners
            // clears them so they do not pile up across remaps.
            mapper.InputMappedEvent += (imed) =>
            {
                if ((mapper.status & InputMapper.Status.Success) == InputMapper.Status.Idle)
                    return;
                        
                Debug.Log($"InputSystem: Action remapped successfully.");
                EndActionRemap();
            };
                    
            mapper.ConflictFoundEvent += (data) => // we don't care if it's a conflict, so we will just force it to succeed with a replacement always
            {
                var conflictingAem = data.conflicts[0];
                // Answering Replace lets the mapper remove the conflicting binding in favour of
                // the new one.
                data.responseCallback(InputMapper.ConflictResponse.Replace);

                Debug.Log($"InputSystem: Action remap conflict: Same as (GAME) action element: {conflictingAem.action.name}. Replacing existing.");
                        
                // Already replacing, so give up the action remap and restart input mapper
                EndActionRemap();
            };
                    
            Debug.Log("InputSystem: Starting action-remap...");
            mapper.Start(context);
        }
        
        public static void EndActionRemap()
        {
            // Stop is only called while listening, since this method also runs from inside the
            // mapper's own events.
            if (mapper.status == InputMapper.Status.Listening)
            {
                mapper.Stop();
            }
                    
            // Removes the handlers that BeginActionRemap attached, then saves the bindings and
            // notifies listeners.
            mapper.RemoveAllEventListeners();

            UserDataStorePlayerPrefs.Save();
            OnActionRemapEnded?.Invoke();
        }
        
        public static void RestoreDefaults()
        {
            // Resets keyboard and joystick maps for each of the first MaxInputProfiles players;
            // mouse maps are left as they are, and Rewired must define at least that many players.
            for (int i = 0; i < MaxInputProfiles; i++)
            {
                ReInput.players.GetPlayer(i).controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
                ReInput.players.GetPlayer(i).controllers.maps.LoadDefaultMaps(ControllerType.Joystick);
            }
            
            UserDataStorePlayerPrefs.Save();   
        }
    }
}
