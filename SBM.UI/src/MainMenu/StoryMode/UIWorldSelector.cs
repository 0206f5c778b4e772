/*
 * Stores the chosen story world and raises events for it. onWorldSelected always fires first, then
 * exactly one of: locked locally, locked by the remote player, or unlocked. The local lock comes
 * from the saved badges. When network co-op is ready, the first remote user's badges are also
 * checked, and a local lock takes precedence over a remote one. The last-played and by-level
 * helpers work out a world index and pass it to SetSelectedWorldIndex.
 */
using UnityEngine.Events;
using UnityEngine;
using SBM.Shared.Save;
using SBM.Shared.Networking;
using SBM.Shared.Level;

namespace SBM.UI.MainMenu.StoryMode
{
    public class UIWorldSelector : MonoBehaviour
    {
        [SerializeField, Header("Events")] private WorldIndexSelectedEvent onWorldSelected;
        [SerializeField] private WorldIndexSelectedEvent onLastPlayedWorldSelected;
        [SerializeField] private UnityEvent onSelectedWorldIsLockedLocally;
        [SerializeField] private WorldLockedByPlayerEvent onSelectedWorldIsLockedByRemotePlayer;
        [SerializeField] private UnityEvent onSelectedWorldIsUnlocked;
        [SerializeField, Header("Runtime")] private int selectedWorldIndex;

        public void SetSelectedWorldIndex(int index)
        {
            selectedWorldIndex = index;
            onWorldSelected?.Invoke(index);

            World world = LevelSystem.GetWorld(index);
            bool lockedLocally = SaveSystem.Story.Badges.WorldIsLocked(world);
            bool lockedByRemotePlayer = false;
            if (NetworkSystem.IsReadyForCoop)
            {
                Badges badges = NetworkSystem.GetUserBadges(NetworkSystem.GetRemoteUserId(0));
                // If no badges are known for the remote user, the world is not treated as locked
                // by them.
                lockedByRemotePlayer = badges != null ? badges.WorldIsLocked(world) : false;
            }

            if (lockedLocally)
            {
                onSelectedWorldIsLockedLocally?.Invoke();
            }
            else if (lockedByRemotePlayer)
            {
                // The event receives 2 when this side is host and 1 otherwise.
                int playerNumber = NetworkSystem.IsHost ? 2 : 1;
                onSelectedWorldIsLockedByRemotePlayer?.Invoke(playerNumber);
            }
            else
            {
                onSelectedWorldIsUnlocked?.Invoke();
            }
        }

        public void SetSelectedWorldIndexByLevel(int levelNumber)
        {
            var level = LevelSystem.GetStoryLevel(levelNumber);
            SetSelectedWorldIndex(level.World.Index);
        }

        public void SetSelectedWorldIndexAsLastPlayed()
        {
            int index = SaveSystem.Story.LastPlayedLevel.World.Index;
            // Raised before the normal selection events so listeners can prepare before
            // onWorldSelected.
            onLastPlayedWorldSelected?.Invoke(index);
            SetSelectedWorldIndex(index);
        }
    }

    /// <summary>
    /// Concrete serializable subclasses so these int events can be set up in the Inspector.
    /// </summary>
    [System.Serializable]
    public class WorldIndexSelectedEvent : UnityEvent<int> { }

    [System.Serializable]
    public class WorldLockedByPlayerEvent : UnityEvent<int> { }
}
