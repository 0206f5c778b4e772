/*
 * Holds the six kinds of network data received for one user, each in its own slot with a flag
 * recording whether it has arrived. Set routes an incoming object to its slot by runtime type and
 * raises the flag, and HasBeenSet answers by the generic type. The getters expose the current
 * objects, which stay null until received unless the constructor was told to create them.
 */
using Torviza.Networking;
using SBM.Shared.Networking.Data;
using System;
using UnityEngine;

namespace SBM.Shared.Networking
{
    [Serializable]
    public class NetworkUserData
    {     
        [SerializeField] private PlayerRosterData playerRoster;
        [SerializeField] private SceneData scene;
        [SerializeField] private BadgeData badge;
        [SerializeField] private PlayersData players;
        [SerializeField] private GameData game;
        [SerializeField] private UIData ui;

        /// <summary>
        /// Only Set changes these flags, and only to true.
        /// </summary>
        private bool hasBeenSet_PlayerRoster;
        private bool hasBeenSet_Scene;
        private bool hasBeenSet_Badge;
        private bool hasBeenSet_Players;
        private bool hasBeenSet_Game;
        private bool hasBeenSet_UI;

        public PlayerRosterData PlayerRoster => playerRoster;
        public SceneData Scene => scene;
        public BadgeData Badge => badge;
        public PlayersData Players => players;
        public GameData Game => game;
        public UIData UI => ui;

        #region Constructors
        #region Default constructor
        /// <summary>
        /// With false, fresh instances are created for all six slots, but the flags stay false, so
        /// HasBeenSet still reports that nothing has been received.
        /// </summary>
        public NetworkUserData(bool dataEmptyOnStart = true)
        {
            if (!dataEmptyOnStart)
            {
                playerRoster = ScriptableObject.CreateInstance<PlayerRosterData>();
                scene = ScriptableObject.CreateInstance<SceneData>();
                badge = ScriptableObject.CreateInstance<BadgeData>();
                players = ScriptableObject.CreateInstance<PlayersData>();
                game = ScriptableObject.CreateInstance<GameData>();
                ui = ScriptableObject.CreateInstance<UIData>();
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Returns <see langword="true"/> if the passed in data has been received.
        /// </summary>
        public bool HasBeenSet<T>() where T : NetworkData
        {
            // Compares types exactly with ==.
            if (typeof(T) ==  typeof(PlayerRosterData)) { return hasBeenSet_PlayerRoster; }
            else if (typeof(T) == typeof(SceneData)) { return hasBeenSet_Scene; }
            else if (typeof(T) == typeof(BadgeData)) { return hasBeenSet_Badge; }
            else if (typeof(T) == typeof(PlayersData)) { return hasBeenSet_Players; }
            else if (typeof(T) == typeof(GameData)) { return hasBeenSet_Game; }
            else if (typeof(T) == typeof(UIData)) { return hasBeenSet_UI; }

            // if we can't match the data type just assume it's not in there
            return false;
        }

        /// <summary>
        /// Sets the appropriate data and records the entry once.
        /// </summary>
        public void Set(NetworkData nd)
        {
            // The first matching check wins and returns. An object of any other type is ignored
            // without error and sets no flag. Each call replaces the slot, so the latest object
            // received for a type is the one kept.
            if (nd is PlayerRosterData playerRosterData)
            {
                playerRoster = playerRosterData;
                hasBeenSet_PlayerRoster = true;
                return;
            }

            if (nd is SceneData sceneData)
            {
                scene = sceneData;
                hasBeenSet_Scene = true;
                return;
            }

            if (nd is BadgeData badgeData)
            {
                badge = badgeData;
                hasBeenSet_Badge = true;
                return;
            }

            if (nd is PlayersData playersData)
            {
                players = playersData;
                hasBeenSet_Players = true;
                return;
            }

            if (nd is GameData gameData)
            {
                game = gameData;
                hasBeenSet_Game = true;
                return;
            }

            if (nd is UIData uiData)
            {
                ui = uiData;
                hasBeenSet_UI = true;
                return;
            }
        }
    }
}
