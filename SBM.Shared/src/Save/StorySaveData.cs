/*
 * Stores story-mode progress in a save file under string keys: a time in milliseconds and four
 * badge flags per level, plus the last played story level. On construction it reads every story
 * level's badge flags into a Badges collection, then subscribes to that collection's unlock and
 * remove events so later changes write a true flag or delete the key. Key strings are built once
 * per level in a static table and looked up by level number and key kind. Time records and the
 * last played level go straight to the file on each call.
 */
using System;
using Torviza.SaveFile;
using SBM.Shared.Level;
using UnityEngine;

namespace SBM.Shared.Save
{
    public class StorySaveData
    {
        /// <summary>
        /// Member names are interpolated into the stored key strings, so renaming a member changes
        /// the key and values saved under the old name are no longer found.
        /// </summary>
        private enum LevelDataKeyType
        {
            TimeRecord_ms,
            BadgeUnlocked_Completion,
            BadgeUnlocked_TimeAttack,
            BadgeUnlocked_Carrot,
            BadgeUnlocked_CoopCompletion,
        }

        private static class Keys
        {
            private static readonly string[] Level_TimeRecord_ms;
            private static readonly string[] Level_BadgeUnlocked_Completion;
            private static readonly string[] Level_BadgeUnlocked_CoopCompletion;
            private static readonly string[] Level_BadgeUnlocked_Carrot;
            private static readonly string[] Level_BadgeUnlocked_TimeAttack;

            /// <summary>
            /// Builds every key string once, where index i holds level number i + 1; for example,
            /// index 0 gives "LevelData.1.TimeRecord_ms".
            /// </summary>
            static Keys()
            {
                Level_TimeRecord_ms=                new string[LevelSystem.StoryLevelCount];
                Level_BadgeUnlocked_Completion=     new string[LevelSystem.StoryLevelCount];
                Level_BadgeUnlocked_CoopCompletion= new string[LevelSystem.StoryLevelCount];
                Level_BadgeUnlocked_Carrot=         new string[LevelSystem.StoryLevelCount];
                Level_BadgeUnlocked_TimeAttack=     new string[LevelSystem.StoryLevelCount];

                for (int i = 0; i < LevelSystem.StoryLevelCount; i++)
                {
                    int levelNumber = i + 1;
                    Level_TimeRecord_ms[i]=                  $"LevelData.{levelNumber}.{LevelDataKeyType.TimeRecord_ms}";
                    Level_BadgeUnlocked_Completion[i]=       $"LevelData.{levelNumber}.{LevelDataKeyType.BadgeUnlocked_Completion}";
                    Level_BadgeUnlocked_CoopCompletion[i]=   $"LevelData.{levelNumber}.{LevelDataKeyType.BadgeUnlocked_CoopCompletion}";
                    Level_BadgeUnlocked_Carrot[i]=           $"LevelData.{levelNumber}.{LevelDataKeyType.BadgeUnlocked_Carrot}";
                    Level_BadgeUnlocked_TimeAttack[i]=       $"LevelData.{levelNumber}.{LevelDataKeyType.BadgeUnlocked_TimeAttack}";
                }
            }

            public const string PlayerData_LastPlayedStoryLevel = "PlayerData.LastPlayedStoryLevel";

            /// <summary>
            /// Turns the level number into an array index by subtracting one, so a level numbered
            /// outside 1..StoryLevelCount throws IndexOutOfRangeException; a key kind with no case
            /// returns null.
            /// </summary>
            public static string Get(StoryLevel level, LevelDataKeyType keyType)
            {
                int levelIndex = level.Number - 1;
                switch (keyType)
                {
                    case LevelDataKeyType.TimeRecord_ms:
                        return Level_TimeRecord_ms[levelIndex];
                    case LevelDataKeyType.BadgeUnlocked_Completion:
                        return Level_BadgeUnlocked_Completion[levelIndex];
                    case LevelDataKeyType.BadgeUnlocked_CoopCompletion:
                        return Level_BadgeUnlocked_CoopCompletion[levelIndex];
                    case LevelDataKeyType.BadgeUnlocked_Carrot:
                        return Level_BadgeUnlocked_Carrot[levelIndex];
                    case LevelDataKeyType.BadgeUnlocked_TimeAttack:
                        return Level_BadgeUnlocked_TimeAttack[levelIndex];
                }
                return null;
            }
        }
        
        /// <summary>
        /// The single backing store that the badge handlers, the time record methods and
        /// LastPlayedLevel all read and write.
        /// </summary>
        private readonly SaveFile file;

        /// <summary>
        /// Filled from the file at construction; afterwards its unlock and remove events keep the
        /// file in step with it.
        /// </summary>
        public readonly Badges Badges;

        public StorySaveData(SaveFile file)
        {
            this.file = file;
            Badges = new Badges();
            // Level numbers run from 1 through StoryLevelCount inclusive, and each level's four
            // badges are checked one by one.
            for (int i = 1; i <= LevelSystem.StoryLevelCount; i++)
            {
                StoryLevel level = LevelSystem.GetStoryLevel(i);
                if (IsBadgeUnlocked(level.CompletionBadge))
                {
                    Badges.Unlock(level.CompletionBadge);
                }

                if (IsBadgeUnlocked(level.CoopCompletionBadge))
                {
                    Badges.Unlock(level.CoopCompletionBadge);
                }

                if (IsBadgeUnlocked(level.CarrotBadge))
                {
                    Badges.Unlock(level.CarrotBadge);
                }

                if (IsBadgeUnlocked(level.TimeAttackBadge))
                {
                    Badges.Unlock(level.TimeAttackBadge);
                }
            }

            // The handlers are attached only after the initial load, so the Unlock calls above do
            // not trigger these writes.
            Badges.OnBadgeUnlocked += badge =>
            {
                string key = GetSaveFileKeyForBadge(badge);
                file.WriteValue(key, true);
            };
            
            Badges.OnBadgeRemoved += badge =>
            {
                string key = GetSaveFileKeyForBadge(badge);
                file.RemoveValue(key);
            };

            // Local function that uses the constructor's file parameter; a badge type that matches
            // no case falls back to the completion key kind.
            bool IsBadgeUnlocked(Badge badge)
            {
                var keyType = LevelDataKeyType.BadgeUnlocked_Completion;
                switch (badge.Type)
                {
                    case BadgeType.Completion:
                        keyType = LevelDataKeyType.BadgeUnlocked_Completion;
                        break;
                    case BadgeType.CoopCompletion:
                        keyType = LevelDataKeyType.BadgeUnlocked_CoopCompletion;
                        break;
                    case BadgeType.Carrot:
                        keyType = LevelDataKeyType.BadgeUnlocked_Carrot;
                        break;
                    case BadgeType.TimeAttack:
                        keyType = LevelDataKeyType.BadgeUnlocked_TimeAttack;
                        break;
                }
                
                string key = Keys.Get(badge.Level, keyType);
                // A missing key counts as locked, and checking ContainsKey first means ReadValue
                // runs only for keys that are stored.
                return file.ContainsKey(key) && file.ReadValue<bool>(key);
            }
        }

        /// <summary>
        /// Maps a badge to its flag key from its level and type; a badge type that matches no case
        /// yields an empty string.
        /// </summary>
        private string GetSaveFileKeyForBadge(Badge badge)
        {
            StoryLevel level = badge.Level;
            string key = "";

            switch (badge.Type)
            {
                case BadgeType.Completion:
                    key = Keys.Get(level, LevelDataKeyType.BadgeUnlocked_Completion);
                    break;
                case BadgeType.CoopCompletion:
                    key = Keys.Get(level, LevelDataKeyType.BadgeUnlocked_CoopCompletion);
                    break;
                case BadgeType.Carrot:
                    key = Keys.Get(level, LevelDataKeyType.BadgeUnlocked_Carrot);
                    break;
                case BadgeType.TimeAttack:
                    key = Keys.Get(level, LevelDataKeyType.BadgeUnlocked_TimeAttack);
                    break;
            }

            return key;
        }

        public StoryLevel LastPlayedLevel
        {
            get
            {
                if (file.ContainsKey(Keys.PlayerData_LastPlayedStoryLevel))
                {
                    // The stored number is clamped before lookup: for example, a stored 0 gives
                    // level 1, and a stored value above StoryLevelCount gives the last level.
                    return LevelSystem.GetStoryLevel(
                        Mathf.Clamp(
                            file.ReadValue<int>(Keys.PlayerData_LastPlayedStoryLevel), 
                            1, 
                            LevelSystem.StoryLevelCount));
                }

                // With no stored value, the getter writes level 1 as the default, so reading this
                // property can change the file.
                file.WriteValue(Keys.PlayerData_LastPlayedStoryLevel, 1);
                return LevelSystem.GetStoryLevel(1);
            }
            set
            {
                // Clamped the same way as in the getter, so only numbers from 1 to StoryLevelCount
                // are ever written.
                int levelNumber = Mathf.Clamp(value.Number, 1, LevelSystem.StoryLevelCount);
                file.WriteValue(Keys.PlayerData_LastPlayedStoryLevel, levelNumber);
            }
        }

        /// <summary>
        /// Overwrites any stored value without comparing it, so the caller decides whether the new
        /// time beats the old one.
        /// </summary>
        public void SetTimeRecord(StoryLevel level, int newRecord_ms)
        {
            string key = Keys.Get(level, LevelDataKeyType.TimeRecord_ms);
            file.WriteValue(key, newRecord_ms);
        }

        public int GetTimeRecord(StoryLevel level)
        {
            string key = Keys.Get(level, LevelDataKeyType.TimeRecord_ms);
            // Returns -1 when no record exists for the level.
            return file.ContainsKey(key) ? file.ReadValue<int>(key) : -1;
        }
    }
}
