// Stand-in for Rewired's UserDataStore_PlayerPrefs: keeps each player's keyboard and joystick bindings and joystick
// assignments in PlayerPrefs; loads the bindings when it wakes and when the game asks for a controller's data.
using System;
using System.Linq;
using UnityEngine;

namespace Rewired.Data
{
    public partial class UserDataStore_PlayerPrefs : MonoBehaviour
    {
        /// <summary>
        /// Only keyboard and joystick maps are stored by this stub. Rewired's PlayerPrefs store
        /// also saves mouse maps.
        /// </summary>
        private static readonly ControllerType[] saved = { ControllerType.Keyboard, ControllerType.Joystick };

        private void Awake()
        {
            ReInput.userDataStore = this;
            foreach (var p in ReInput.players.AllPlayers)
                foreach (var type in saved) Load(p, type);
        }

        public void Save()
        {
            foreach (var p in ReInput.players.AllPlayers)
            {
                foreach (var type in saved)
                    PlayerPrefs.SetString(MapKey(p, type), string.Join("\n", p.controllers.maps.list.Where(m => m.controllerType == type)
                        .SelectMany(m => m.elementMaps.Select(a => $"{m.categoryName}\t{a.actionName}\t{a.elementIdentifierName}"))));
                PlayerPrefs.SetString(JoystickKey(p), string.Join("\n", p.controllers.Joysticks.Select(j => j.name)));
            }
            PlayerPrefs.Save();
        }

        /// <summary>
        /// controllerId is ignored here, so every saved map of that type is reloaded for the
        /// player. Rewired's store loads the data of the one controller named.
        /// </summary>
        public void LoadControllerData(int playerId, ControllerType controllerType, int controllerId) =>
            Load(ReInput.players.GetPlayer(playerId), controllerType);

        public void LoadControllerData(ControllerType controllerType, int controllerId)
        {
            foreach (var p in ReInput.players.AllPlayers) Load(p, controllerType);
        }

        internal Player FindSavedOwner(Joystick joystick) => ReInput.players.AllPlayers.FirstOrDefault(p =>
            PlayerPrefs.GetString(JoystickKey(p)).Split('\n').Contains(joystick.name) && p.controllers.Joysticks.All(j => j.name != joystick.name));

        private static string MapKey(Player p, ControllerType type) => $"Rewired.Player{p.id}.{type}Maps";
        private static string JoystickKey(Player p) => $"Rewired.Player{p.id}.Joysticks";

        private static void Load(Player p, ControllerType type)
        {
            if (!PlayerPrefs.HasKey(MapKey(p, type))) return;
            var maps = p.controllers.maps.list.Where(m => m.controllerType == type).ToList();
            foreach (var m in maps) m.elementMaps.Clear();
            foreach (var line in PlayerPrefs.GetString(MapKey(p, type)).Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                var f = line.Split('\t');
                var map = maps.FirstOrDefault(m => m.categoryName == f[0]);
                if (map == null)
                {
                    maps.Add(map = new ControllerMap(f[0], type));
                    p.controllers.maps.list.Add(map);
                }
                map.elementMaps.Add(new ActionElementMap(f[1], f[2]));
            }
        }
    }
}
