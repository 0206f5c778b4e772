// Stand-in for Rewired's ReInput: the players, controllers and user data store of the input plug-in.
// How a run drives it (stand-in-only members):
//   ReInput.Reset()                       fresh players 0-3 and the system player, no joysticks, mapper idle, keys released.
//   player.controllers.maps.AddDefaultMap("Game", ControllerType.Keyboard, ("Jump", "Space"), ...)
//                                         defines a player's default map (action name -> element name; keyboard
//                                         elements are KeyCode names) and gives the player a copy of it.
//   Input.SetKey(KeyCode, bool)           presses or releases a key of the keyboard (UnityEngine.Input stand-in).
//   ReInput.ConnectJoystick(name)         plugs in a joystick: given to the player saved for it, else to the first of
//                                         players 0-3 without one; ReInput.DisconnectJoystick(joystick) unplugs it.
//   joystick.SetButton(name, bool), joystick.SetAxis(name, value)   the joystick's element states.
//   joystick.GetVibration(motor)          the motor level the game set, 0 once its duration has passed.
// Actions are read through the player's maps over its controllers; a change shows as Down/Up until the end of the
// next frame. A listening InputMapper polls the elements each frame and maps the first one pressed.
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired.Data;
using UnityEngine;

namespace Rewired
{
    public static partial class ReInput
    {
        public static bool isReady => true;
        public static PlayerHelper players { get; private set; }
        public static ControllerHelper controllers { get; private set; }
        public static UserDataStore_PlayerPrefs userDataStore { get; internal set; }

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent, ControllerPreDisconnectEvent, ControllerDisconnectedEvent;

        private static int nextJoystickId;

        static ReInput() => Reset();

        public static void Reset()
        {
            players = new PlayerHelper();
            controllers = new ControllerHelper();
            userDataStore = null;
            nextJoystickId = 0;
            ControllerConnectedEvent = ControllerPreDisconnectEvent = ControllerDisconnectedEvent = null;
            InputMapper.Default.Stop();
            InputMapper.Default.RemoveAllEventListeners();
            foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
                if (UnityEngine.Input.GetKey(key)) UnityEngine.Input.SetKey(key, false);
        }

        public static Joystick ConnectJoystick(string name)
        {
            var joystick = new Joystick(nextJoystickId++, name);
            controllers.joysticks.Add(joystick);
            var owner = userDataStore?.FindSavedOwner(joystick)
                ?? players.AllPlayers.FirstOrDefault(p => p.id >= 0 && p.controllers.joystickCount == 0);
            owner?.controllers.AddController(ControllerType.Joystick, joystick.id, true);
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(ControllerType.Joystick, joystick.id));
            return joystick;
        }

        public static void DisconnectJoystick(Joystick joystick)
        {
            var args = new ControllerStatusChangedEventArgs(ControllerType.Joystick, joystick.id);
            ControllerPreDisconnectEvent?.Invoke(args);
            foreach (var p in players.AllPlayers) p.controllers.RemoveController(ControllerType.Joystick, joystick.id);
            controllers.joysticks.Remove(joystick);
            ControllerDisconnectedEvent?.Invoke(args);
        }

        public partial class PlayerHelper
        {
            private readonly List<Player> all = new();

            internal PlayerHelper()
            {
                for (int i = 0; i < 4; i++) all.Add(new Player(i));
                SystemPlayer = new Player(-1);
                all.Add(SystemPlayer);
            }

            public Player SystemPlayer { get; }
            public IList<Player> AllPlayers => all.AsReadOnly();
            public int playerCount => all.Count - 1;
            public Player GetPlayer(int playerId) => all.FirstOrDefault(p => p.id == playerId);
        }

        public partial class ControllerHelper
        {
            internal readonly List<Joystick> joysticks = new();

            public Keyboard Keyboard { get; } = new Keyboard();
            public IList<Joystick> Joysticks => joysticks.AsReadOnly();

            public bool IsControllerAssigned(ControllerType controllerType, int controllerId) =>
                players.AllPlayers.Any(p => p.controllers.ContainsController(controllerType, controllerId));
        }
    }
}
