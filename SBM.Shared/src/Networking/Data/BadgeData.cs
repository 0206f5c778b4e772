using Torviza.Networking;
using UnityEngine;
using SBM.Shared.Save;
using SBM.Shared.Level;

namespace SBM.Shared.Networking.Data
{
    [System.Serializable]
    public class BadgeData : NetworkData
    {
        [SerializeField] private Badges badges;

        public Badges Badges => badges;

        public void SetBadges(Badges b) { badges = b; }

        #region Network functionality
        // this only serializes badges related to story levels, not control challenge things
        // b/c we don't care about those if another person has those badges
        // and also we'll never need that within the scope of our game lol

        protected override void Serialize(ISerializer ser)
        {
            // Bit i of each mask stands for story level i + 1. For example, with levels 1 and 3
            // completed, completedLevels ends as binary 101, which is 5. A ulong has 64 bits, so
            // the masks can carry up to 64 story levels.
            ulong completedLevels = 0;
            ulong foundAllCarrotsLevels = 0;
            ulong timeAttackLevels = 0;

            for (int i = 0; i < LevelSystem.StoryLevelCount; i++)
            {
                var level = LevelSystem.GetStoryLevel(i + 1);
                ulong bit = 1UL << i;

                if (badges.IsUnlocked(level.CompletionBadge)) { completedLevels |= bit; }
                if (badges.IsUnlocked(level.CarrotBadge)) { foundAllCarrotsLevels |= bit; }
                if (badges.IsUnlocked(level.TimeAttackBadge)) { timeAttackLevels |= bit; }
            }

            ser.Write(completedLevels);
            ser.Write(foundAllCarrotsLevels);
            ser.Write(timeAttackLevels);
        }

        protected override void Deserialize(IDeserializer deser)
        {
            if (badges == null) { badges = new(); }

            // The three masks must be read in the same order that Serialize wrote them.
            ulong completedLevels = deser.Read<ulong>();
            ulong foundAllCarrotsLevels = deser.Read<ulong>();
            ulong timeAttackLevels = deser.Read<ulong>();

            for (int i = 0; i < LevelSystem.StoryLevelCount; i++)
            {
                var level = LevelSystem.GetStoryLevel(i + 1);

                // Received bits only ever unlock. A badge already unlocked in this Badges object
                // stays unlocked even if its bit is clear.
                if (((completedLevels >> i) & 1) != 0) { badges.Unlock(level.CompletionBadge); }
                if (((foundAllCarrotsLevels >> i) & 1) != 0) { badges.Unlock(level.CarrotBadge); } 
                if (((timeAttackLevels >> i) & 1) != 0) { badges.Unlock(level.TimeAttackBadge); }
            }
        }
        #endregion
    }
}
