/*
 * Tracks which badges the player has earned for each story level, stored as four parallel bool
 * arrays indexed by level number minus one. Unlock and RemoveBadge write through SetBadgeUnlocked
 * and raise events, while IsUnlocked reads the same slots. Count totals the earned badges, and the
 * two lock checks compare that total with a level's or world's requirement.
 */
using System;
using UnityEngine;
using SBM.Shared.Level;

namespace SBM.Shared.Save
{
    [System.Serializable]
    public class Badges
    {
        public event Action<Badge> OnBadgeUnlocked;
        public event Action<Badge> OnBadgeRemoved;

        [SerializeField]
        bool[] completion;
        [SerializeField]
        bool[] coopCompletion;
        [SerializeField]
        bool[] carrot;
        [SerializeField]
        bool[] timeAttack;

        /// <summary>
        /// Each array gets one slot per story level, so a badge whose level number falls outside 1
        /// to StoryLevelCount throws when it is read or written.
        /// </summary>
        public Badges()
        {
            var levelCount = LevelSystem.StoryLevelCount;
            completion = new bool[levelCount];
            coopCompletion = new bool[levelCount];
            carrot = new bool[levelCount];
            timeAttack = new bool[levelCount];
        }

        /// <summary>
        /// Recomputed on every read by walking all story levels; coop completion badges are not
        /// counted. Example: level 1 with completion and carrot and level 2 with completion only
        /// gives 3.
        /// </summary>
        public int Count
        {
            get
            {
                var count = 0;
                for (int i = 0; i < LevelSystem.StoryLevelCount; i++)
                {
                    var level = LevelSystem.GetStoryLevel(i + 1);
                    if (IsUnlocked(level.CompletionBadge))
                        count++;
                    if (IsUnlocked(level.CarrotBadge))
                        count++;
                    if (IsUnlocked(level.TimeAttackBadge))
                        count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Maps a level number to a zero-based slot, so level 1 uses index 0; a badge type not
        /// listed here changes nothing.
        /// </summary>
        void SetBadgeUnlocked(Badge badge, bool unlocked)
        {
            switch (badge.Type)
            {
                case BadgeType.Completion:
                    completion[badge.Level.Number - 1] = unlocked;
                    break;
                case BadgeType.CoopCompletion:
                    coopCompletion[badge.Level.Number - 1] = unlocked;
                    break;
                case BadgeType.Carrot:
                    carrot[badge.Level.Number - 1] = unlocked;
                    break;
                case BadgeType.TimeAttack:
                    timeAttack[badge.Level.Number - 1] = unlocked;
                    break;
            }
        }

        /// <summary>
        /// The previous state is read before writing, so unlocking a badge that is already held
        /// raises no event.
        /// </summary>
        public void Unlock(Badge badge)
        {
            bool wasUnlocked = IsUnlocked(badge);
            SetBadgeUnlocked(badge, true);
            if (!wasUnlocked)
                OnBadgeUnlocked?.Invoke(badge);
        }

        /// <summary>
        /// The event is raised whether or not the badge was unlocked before.
        /// </summary>
        public void RemoveBadge(Badge badge)
        {
            SetBadgeUnlocked(badge, false);
            OnBadgeRemoved?.Invoke(badge);
        }

        /// <summary>
        /// Badge types without an array report false.
        /// </summary>
        public bool IsUnlocked(Badge badge)
        {
            var num = badge.Level.Number - 1;
            return badge.Type switch
            {
                BadgeType.Completion => completion[num],
                BadgeType.CoopCompletion => coopCompletion[num],
                BadgeType.Carrot => carrot[num],
                BadgeType.TimeAttack => timeAttack[num],
                _ => false
            };
        }

        /// <summary>
        /// The world check runs first, so a level in a locked world stays locked whatever its own
        /// requirement. Example: requirement 5 with Count 4 is locked.
        /// </summary>
        public bool LevelIsLocked(StoryLevel level)
        {
            if (WorldIsLocked(level.World))
                return true;
            return Count < level.BadgeUnlockRequirement;
        }

        public bool WorldIsLocked(World world)
        {
            // Worlds past the highest playable index stay locked no matter how many badges are
            // earned.
            if (world.Index > LevelSystem.MaxPlayableWorldIndex)
                return true;
            return Count < world.BadgeUnlockRequirement;
        }
    }

    /// <summary>
    /// A value type pairing a story level with a badge type; it is the key used by every Badges
    /// lookup.
    /// </summary>
    public struct Badge
    {
        public StoryLevel Level;
        public BadgeType Type;

        public Badge(StoryLevel level, BadgeType type)
        {
            Level = level;
            Type = type;
        }

        /// <summary>
        /// Resolves the level from its 1-based story number.
        /// </summary>
        public Badge(int storyLevelNumber, BadgeType type)
        {
            Level = LevelSystem.GetStoryLevel(storyLevelNumber);
            Type = type;
        }
    }
}
