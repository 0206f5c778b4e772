/*
 * Registers developer console commands that inspect and change game state at runtime. Each entry
 * in the commands array binds a console alias to one of the static handlers below. Start hands the
 * whole array to the DevConsole singleton, then switches the console off in builds that are
 * neither the editor nor a debug build. The handlers keep no state of their own. Each one reads or
 * changes shared global state: time scale, gravity, scenes, the network session, story badges in
 * the save, audio settings, players, the manual camera control, fires and the replay recorder.
 * Some handlers report bad input to the console log, while others return silently.
 */
using Torviza.Networking;
using Torviza.Settings;
using SBM.Objects.Items;
using SBM.Shared;
using SBM.Shared.Cameras;
using SBM.Shared.Interfaces;
using SBM.Shared.Level;
using SBM.Shared.Networking;
using SBM.Shared.Save;
using SBM.Shared.Utilities;
using SBM.Shared.Utilities.Fire;
using SBM.UI.Components;
using SickDev.CommandSystem;
using SickDev.DevConsole;
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SBM.Debug
{
    /// <summary>
    /// Implements IWorldResettable so that a world reset can rewind the replay recorder. The
    /// handlers are static, so they only need this instance for registration in Start.
    /// </summary>
    public class DebugConsoleCommands : MonoBehaviour, IWorldResettable
    {
        /// <summary>
        /// Holds one command per alias. Some aliases appear twice. Each camera tuning alias pairs a
        /// no-argument command, which logs the current values, with a three-float command that sets
        /// them. debugCamera_MoveInLocalSpace pairs a logging command with a bool setter. The
        /// replay aliases use hyphens, while their handler names use underscores or camel case.
        /// </summary>
        Command[] commands = new Command[]
        {
            new ActionCommand<float>(setTimeScale) { alias="setTimeScale" },
            new ActionCommand<float>(setGravity) { alias="setGravity" },
            new ActionCommand<string>(destroy) { alias="destroy" },
            new ActionCommand<string>(loadScene) { alias="loadScene" },
            new ActionCommand<string>(fadeOutToScene) { alias="fadeOutToScene" },
            new ActionCommand(reloadScene) { alias="reloadScene" },
            new ActionCommand(host) { alias="host" },
            new ActionCommand<bool>(timeoutEnabled) { alias="timeoutEnabled" },
            new ActionCommand<int>(inviteDevUser) { alias="inviteDevUser" },
            new ActionCommand(inviteAllDevUsers) { alias="inviteAllDevUsers" },
            new ActionCommand(disconnect) { alias="disconnect" },
            new ActionCommand<int>(loadLevel) { alias="loadLevel" },
            new ActionCommand(nextLevel) { alias="nextLevel" },
            new ActionCommand(previousLevel) { alias="previousLevel" },
            new ActionCommand(skipLevel) { alias="skipLevel" },
            new ActionCommand<int>(awardBadgeCompletion) { alias="awardBadgeCompletion" },
            new ActionCommand<int>(awardBadgeCarrot) { alias="awardBadgeCarrot" },
            new ActionCommand<int>(awardBadgeTimeAttack) { alias="awardBadgeTimeAttack" },
            new ActionCommand<int>(awardBadgesForLevel) { alias="awardBadgesForLevel" },
            new ActionCommand<int>(removeBadgeCompletion) { alias="removeBadgeCompletion" },
            new ActionCommand<int>(removeBadgeCarrot) { alias="removeBadgeCarrot" },
            new ActionCommand<int>(removeBadgeTimeAttack) { alias="removeBadgeTimeAttack" },
            new ActionCommand<int>(removeBadgesForLevel) { alias="removeBadgesForLevel" },
            new ActionCommand(awardAllBadges) { alias="awardAllBadges" },
            new ActionCommand<int>(setBadgeCount) { alias="setBadgeCount" },
            new ActionCommand<int>(setMusicVolume) { alias="setMusicVolume" },
            new ActionCommand<int>(setSoundVolume) { alias="setSoundVolume" },
            new ActionCommand<int>(setPlayerSpawnCount) { alias="setPlayerSpawnCount" },
            new ActionCommand<int>(setPlayerLives) { alias="setPlayerLives" },
            new ActionCommand<int>(togglePlayerInvincibility) { alias="togglePlayerInvincibility" },
            new ActionCommand<bool>(jetpacks) { alias="jetpacks" },
            new ActionCommand(debugUpdateNetworkPhysics) { alias="debugUpdateNetworkPhysics" },
            new ActionCommand<bool>(debugCamera_Enabled) { alias="debugCamera_Enabled" },
            new ActionCommand(debugCamera_Movement) { alias="debugCamera_Movement" },
            new ActionCommand<float, float, float>(debugCamera_Movement) { alias="debugCamera_Movement" },
            new ActionCommand(debugCamera_PitchYaw) { alias="debugCamera_PitchYaw" },
            new ActionCommand<float, float, float>(debugCamera_PitchYaw) { alias="debugCamera_PitchYaw" },
            new ActionCommand(debugCamera_Roll) { alias="debugCamera_Roll" },
            new ActionCommand<float, float, float>(debugCamera_Roll) { alias="debugCamera_Roll" },
            new ActionCommand(debugCamera_Fov) { alias="debugCamera_Fov" },
            new ActionCommand<float, float, float>(debugCamera_Fov) { alias="debugCamera_Fov" },
            new ActionCommand(debugCamera_MoveInLocalSpace) { alias="debugCamera_MoveInLocalSpace" },
            new ActionCommand<bool>(debugCamera_MoveInLocalSpace) { alias="debugCamera_MoveInLocalSpace" },
            new ActionCommand(toggleUI) { alias="toggleUI" },
            new ActionCommand(setSpawnPointsToPlayerPositions) { alias="setSpawnPointsToPlayerPositions" },
            new ActionCommand(extinguishFires) { alias="extinguishFires" },
            new ActionCommand<int>(ignitePlayer) { alias="ignitePlayer" },
            new ActionCommand(replayRecord) { alias="replay-record" },
            new ActionCommand(replayPlay) { alias="replay-play" },
            new ActionCommand(replayPause) { alias="replay-pause" },
            new ActionCommand(replayStop) { alias="replay-stop" },
            new ActionCommand(replayRestart) { alias="replay-restart" },
            new ActionCommand<int, bool>(replay_record_player) { alias="replay-record-player" },
            new ActionCommand<int, bool>(replay_playback_player) { alias="replay-playback-player" },
            new ActionCommand<int, bool>(replay_record_playerInput) { alias="replay-record-playerInput" },
            new ActionCommand<int, bool>(replay_playback_playerInput) { alias="replay-playback-playerInput" },
            new ActionCommand<int, bool>(replay_record_playerPhysics) { alias="replay-record-playerPhysics" },
            new ActionCommand<int, bool>(replay_playback_playerPhysics) { alias="replay-playback-playerPhysics" },
            new ActionCommand<bool>(replay_recordCamera) { alias="replay-record-camera" },
            new ActionCommand<bool>(replay_playbackCamera) { alias="replay-playback-camera" },
            new ActionCommand<string>(replaySaveToFile) { alias="replay-saveToFile" },
            new ActionCommand<string>(replayLoadFromFile) { alias="replay-loadFromFile" },
            new ActionCommand<bool>(replayLoopPlayback) { alias="replay-loop" },
            new ActionCommand(replayReset) { alias="replay-reset" },
            new ActionCommand<int, int>(setPlayerColor) { alias="setPlayerColor" },
            new ActionCommand<int, string>(setPlayerFaceExpression) { alias="setPlayerFaceExpression" },
            new ActionCommand<int, int, int>(setCameraBackgroundColor) { alias="setCameraBackgroundColor" },
        };

        /// <summary>
        /// Registers the commands first and only then may disable the console. In a release player
        /// the commands are therefore still added, but the console holding them is turned off.
        /// </summary>
        void Start()
        {
            DevConsole.singleton.AddCommands(commands);

            if (!Application.isEditor && !UnityEngine.Debug.isDebugBuild)
                DevConsole.singleton.enabled = false;
        }

        /// <summary>
        /// Rewinds the replay to frame 0 on every world reset, but only when a recorder exists.
        /// Without the Exists check, a reset in a scene with no recorder would call into it anyway.
        /// </summary>
        void IWorldResettable.OnWorldReset()
        {
            if (ReplayRecorder.Exists)
                ReplayRecorder.SetFrame(0);
        }

        #region Time.timeScale

        /// <summary>
        /// The value goes to Time.timeScale unchecked. For example, 0.5 halves game speed and 0
        /// freezes scaled time.
        /// </summary>
        static void setTimeScale(float factor)
        {
            Time.timeScale = factor;
            // Formats with the invariant culture, so the log shows a dot as the decimal separator
            // whatever the machine locale.
            DevConsole.singleton.Log("Time.timeScale set to " + factor.ToString(CultureInfo.InvariantCulture));
        }

        #endregion
        #region Physics.gravity

        /// <summary>
        /// Scales a fixed downward vector of 9.81 per second squared, so the argument reads in
        /// multiples of G. For example, 0.5 gives (0, -4.905, 0) and a negative factor points
        /// gravity upward.
        /// </summary>
        static void setGravity(float factor)
        {
            Physics.gravity = factor * new Vector3(0, -9.81f, 0);
            DevConsole.singleton.Log("Physics.gravity set to " + factor.ToString(CultureInfo.InvariantCulture) + " G");
        }

        #endregion

        #region Destroy Object

        static void destroy(string name)
        {
            // GameObject.Find only returns active objects with this exact name. When several share
            // the name, one of them is destroyed.
            GameObject obj = GameObject.Find(name);
            if (obj != null)
            {
                Destroy(obj);
                DevConsole.singleton.Log("Destroyed " + name);
            }
            else
                DevConsole.singleton.Log(name + " does not exist. Cannot destroy.");
        }

        #endregion
        #region Scene Management

        /// <summary>
        /// Only loads a scene whose file name matches one listed in the build settings, so a typo
        /// is reported instead of being passed to SceneSystem.
        /// </summary>
        static void loadScene(string sceneName)
        {
            bool sceneInBuildSettings = false;
            // Compares the file name without folder or extension. For example,
            // "Assets/Scenes/Level_3.unity" matches the argument "Level_3". The string comparison
            // is case-sensitive, and the loop stops at the first match.
            for (int sceneIndex = 0, countScenesInBuild = SceneManager.sceneCountInBuildSettings; sceneIndex < countScenesInBuild; sceneIndex++)
            {
                var scenePath = SceneUtility.GetScenePathByBuildIndex(sceneIndex);
                var sceneNameInBuild = System.IO.Path.GetFileNameWithoutExtension(scenePath);
                if (sceneNameInBuild == sceneName)
                {
                    sceneInBuildSettings = true;
                    break;
                }
            }

            if (!sceneInBuildSettings)
            {
                DevConsole.singleton.Log("Scene " + sceneName + " does not exist in Build settings.");
                return;
            }

            SceneSystem.LoadScene(sceneName);
        }
        static void fadeOutToScene(string sceneName)
        {
            // FindObjectOfType with true also searches inactive objects, so a fader that is
            // currently hidden is still found.
            FindObjectOfType<ScreenFader>(true).FadeOutToScene(sceneName);
        }
        static void reloadScene()
        {
            // Goes through loadScene, so reloading also passes the build-settings check and is
            // reported if the current scene is not listed.
            loadScene(SceneSystem.CurrentScene.name);
        }

        #endregion
        #region Networking

        static void host()
        {
            // Repeats the build guard from Start, so hosting is refused silently in release
            // players even if the command is reached.
            if (!Application.isEditor && !UnityEngine.Debug.isDebugBuild)
                return;

            // Opens an invite-only session sized for the full roster.
            NetworkSystem.HostSession(PlayerRoster.MAX_PLAYERS, SessionAccess.InviteOnly);
        }
        static void timeoutEnabled(bool enabled)
        {
            NetworkSystem.TimeoutEnabled = enabled;
        }
        static void inviteDevUser(int devUserIndex = 0)
        {
            NetworkSystem.InviteDevUser(devUserIndex);
        }
        static void inviteAllDevUsers()
        {
            // Loops MAX_PLAYERS times but passes index plus one, so dev users 1 through
            // MAX_PLAYERS are invited and user 0 is not.
            for (int devUserIndex = 0; devUserIndex < PlayerRoster.MAX_PLAYERS; devUserIndex++)
                inviteDevUser(devUserIndex + 1);
        }
        static void disconnect()
        {
            NetworkSystem.EndSession();
        }

        #endregion

        #region Level Management

        /// <summary>
        /// Accepts 0 through StoryLevelCount inclusive and ignores anything else silently.
        /// </summary>
        static void loadLevel(int levelIndex)
        {
            if (levelIndex < 0 || levelIndex > LevelSystem.StoryLevelCount)
                return;

            // Level 0 stands for the menu scene, and any other number n maps to the scene named
            // "Level_n". For example, 4 becomes "Level_4".
            var sceneToLoad = levelIndex == 0 ? "Menu" : "Level_" + levelIndex;
            loadScene(sceneToLoad);
        }
        static void nextLevel()
        {
            // Passes the number of the story level that LevelSystem reports as next, so
            // loadLevel's range check still applies to it.
            loadLevel(LevelSystem.NextStoryLevel.Number);
        }
        static void previousLevel()
        {
            loadLevel(LevelSystem.PreviousStoryLevel.Number);
        }
        static void skipLevel()
        {
            // Awards the badges for the current level before leaving it, so the save already holds
            // them when the next scene loads.
            awardAllBadges();
            nextLevel();
        }
        /// <summary>
        /// Rejects level numbers outside 1 through StoryLevelCount, then resolves the number to its
        /// StoryLevel and unlocks one badge of the given type.
        /// </summary>
        static void awardBadge(int levelNumber, BadgeType badgeType)
        {
            if (levelNumber < 1 || levelNumber > LevelSystem.StoryLevelCount)
                return;

            var level = LevelSystem.GetStoryLevel(levelNumber);

            SaveSystem.Story.Badges.Unlock(new Badge()
            {
                Level = level,
                Type = badgeType,
            });
            // Saves after every single badge, so awardBadgesForLevel writes the save three times.
            SaveSystem.Save();
        }
        static void awardBadgeCompletion(int levelNumber)
        {
            awardBadge(levelNumber, BadgeType.Completion);
        }
        static void awardBadgeCarrot(int levelNumber)
        {
            awardBadge(levelNumber, BadgeType.Carrot);
        }
        static void awardBadgeTimeAttack(int levelNumber)
        {
            awardBadge(levelNumber, BadgeType.TimeAttack);
        }
        /// <summary>
        /// Awards completion, time attack and carrot badges in turn. Each of the three calls checks
        /// the level number and saves separately.
        /// </summary>
        static void awardBadgesForLevel(int levelNumber)
        {
            awardBadgeCompletion(levelNumber);
            awardBadgeTimeAttack(levelNumber);
            awardBadgeCarrot(levelNumber);
        }
        /// <summary>
        /// Mirrors awardBadge: the same range check, the same level lookup and a save after each
        /// removal.
        /// </summary>
        static void removeBadge(int levelNumber, BadgeType badgeType)
        {
            if (levelNumber < 1 || levelNumber > LevelSystem.StoryLevelCount)
                return;

            var level = LevelSystem.GetStoryLevel(levelNumber);

            SaveSystem.Story.Badges.RemoveBadge(new Badge()
            {
                Level = level,
                Type = badgeType,
            });

            SaveSystem.Save();
        }
        /// <summary>
        /// Removes both the solo and the co-op completion badge, while awardBadgeCompletion only
        /// grants the solo one.
        /// </summary>
        static void removeBadgeCompletion(int levelNumber)
        {
            removeBadge(levelNumber, BadgeType.Completion);
            removeBadge(levelNumber, BadgeType.CoopCompletion);
        }
        static void removeBadgeTimeAttack(int levelNumber)
        {
            removeBadge(levelNumber, BadgeType.TimeAttack);
        }
        static void removeBadgeCarrot(int levelNumber)
        {
            removeBadge(levelNumber, BadgeType.Carrot);
        }
        /// <summary>
        /// The completion step removes two badge types here, so this clears four badge types for
        /// the level in total.
        /// </summary>
        static void removeBadgesForLevel(int levelNumber)
        {
            removeBadgeCompletion(levelNumber);
            removeBadgeTimeAttack(levelNumber);
            removeBadgeCarrot(levelNumber);
        }
        /// <summary>
        /// Works only on the level that is currently loaded, not on every level. The level is cast
        /// to StoryLevel with as, and all three unlocks are followed by a single save.
        /// </summary>
        static void awardAllBadges()
        {
            SaveSystem.Story.Badges.Unlock(new Badge()
            {
                Level = LevelSystem.CurrentLevel as StoryLevel,
                Type = BadgeType.Completion,
            });
            SaveSystem.Story.Badges.Unlock(new Badge()
            {
                Level = LevelSystem.CurrentLevel as StoryLevel,
                Type = BadgeType.Carrot,
            });
            SaveSystem.Story.Badges.Unlock(new Badge()
            {
                Level = LevelSystem.CurrentLevel as StoryLevel,
                Type = BadgeType.TimeAttack,
            });
            SaveSystem.Save();
        }
        /// <summary>
        /// Rebuilds the badge set so that a given number of badges is awarded, filling levels in
        /// order from level 1.
        /// </summary>
        static void setBadgeCount(int count)
        {
            // Clamps to 0 through four times the story level count. A count of 0, including any
            // negative input, returns before anything is removed, so the existing badges stay
            // untouched.
            count = Mathf.Clamp(count, 0, LevelSystem.StoryLevelCount * 4);
            if (count == 0)
                return;

            // Counts the declared BadgeType names. The loop below casts each index from 0 up to
            // that count to BadgeType.
            var badgeTypes = Enum.GetNames(typeof(BadgeType)).Length;

            // Clears every badge type on every level. Levels are 1-based in Badge, hence level +
            // 1.
            for (var level = 0; level < LevelSystem.StoryLevelCount; level++)
                for (var badgeType = 0; badgeType < badgeTypes; badgeType++)
                    SaveSystem.Story.Badges.RemoveBadge(new Badge(level + 1, (BadgeType)badgeType));

            var levelNumber = 1;
            // Each level is filled as three counted steps: completion (solo and co-op together
            // count as one), then carrot, then time attack. For example, a count of 5 gives level
            // 1 all three steps and level 2 its completion and carrot badges.
            for (var awardedBadges = 0; awardedBadges < count;)
            {
                SaveSystem.Story.Badges.Unlock(new Badge(levelNumber, BadgeType.Completion));
                SaveSystem.Story.Badges.Unlock(new Badge(levelNumber, BadgeType.CoopCompletion));
                awardedBadges++;
                // The checks after each step stop mid-level once the count is reached, so
                // levelNumber only advances after a level's full set.
                if (awardedBadges >= count) break;

                SaveSystem.Story.Badges.Unlock(new Badge(levelNumber, BadgeType.Carrot));
                awardedBadges++;
                if (awardedBadges >= count) break;

                SaveSystem.Story.Badges.Unlock(new Badge(levelNumber, BadgeType.TimeAttack));
                awardedBadges++;
                if (awardedBadges >= count) break;

                levelNumber++;
            }

            // Saves once, after all the removals and unlocks.
            SaveSystem.Save();
        }

        #endregion
        #region Audio Settings

        static void setMusicVolume(int volume)
        {
            // Clamps to 0 through 100 before storing. For example, 150 is stored as 100 and -5 as
            // 0.
            volume = Mathf.Clamp(volume, 0, 100);
            Settings.Audio.MusicVolume.Set(volume);
        }
        static void setSoundVolume(int volume)
        {
            // Uses the same 0 through 100 clamp as the music volume.
            volume = Mathf.Clamp(volume, 0, 100);
            Settings.Audio.SoundVolume.Set(volume);
        }

        #endregion

        #region Player Spawning

        /// <summary>
        /// Replaces the roster with count local players. The count is not clamped here, and 0
        /// leaves the roster empty.
        /// </summary>
        static void setPlayerSpawnCount(int count)
        {
            PlayerRoster.Clear();

            // Registers player number i + 1 with second argument i, so numbers run 1 through
            // count.
            for (var i = 0; i < count; i++)
                PlayerRoster.RegisterLocalPlayer(i + 1, i);

            // Regenerates the players from the new roster, then resets the round so the new set of
            // players takes effect.
            Player.RegenerateAll();

            GameManager.Instance.ResetRound(true, 0f);
        }
        static void setPlayerLives(int lives)
        {
            // Sets lives for every possible player number from 1 to MAX_PLAYERS, not just the
            // players currently spawned.
            for (int playerNumber = 1; playerNumber <= PlayerRoster.MAX_PLAYERS; playerNumber++)
                GameManager.Instance.SetPlayerLives(playerNumber, lives);
        }

        #endregion
        #region Player Invincibility

        static void togglePlayerInvincibility(int playerNumber)
        {
            // Player numbers are 1-based here, unlike the 0-based GetByIndex used elsewhere in
            // this class.
            var player = Player.GetByNumber(playerNumber);
            if (player == null)
            {
                DevConsole.singleton.Log($"Player number {playerNumber} does not exist.");
                return;
            }

            // Flips the current state and logs the result. Running the command twice on the same
            // player returns them to where they started.
            player.IsInvincible = !player.IsInvincible;
            DevConsole.singleton.Log($"Player {playerNumber} is {(player.IsInvincible ? "now" : "no longer")} invincible.");
        }

        #endregion

        #region Jetpacks

        /// <summary>
        /// True gives every player a jetpack with infinite fuel, and false destroys every jetpack
        /// found under each player.
        /// </summary>
        static void jetpacks(bool enabled)
        {
            if (enabled)
            {
                for (var i = 0; i < Player.Count; i++)
                {
                    var player = Player.GetByIndex(i);
                    // Reuses a jetpack the player already wears. Only when none is found does it
                    // take the component from the prefab that PrefabHandler returns for this path.
                    var jetpack = player.GetComponentInChildren<ItemWearableJetpack>();
                    if (jetpack == null)
                        jetpack = PrefabHandler.GetPrefab("Prefabs/Items/ItemWearable_Jetpack").GetComponent<ItemWearableJetpack>();

                    jetpack.InfiniteFuel = true;
                    // Assigns the player as the jetpack's ItemOwner after turning on infinite
                    // fuel.
                    jetpack.ItemOwner = player;
                }
            }
            else
            {
                for (var i = 0; i < Player.Count; i++)
                {
                    var player = Player.GetByIndex(i);
                    var jetpack = player.GetComponentInChildren<ItemWearableJetpack>();
                    // Players without a jetpack are skipped. Otherwise the jetpack's whole
                    // GameObject is destroyed, not just the component.
                    if (jetpack != null)
                        Destroy(jetpack.gameObject);
                }
            }
        }

        #endregion

        #region Debug Visuals

        static void debugUpdateNetworkPhysics()
        {
            // Only ever sets the flag to true. No command in this class turns it back off.
            NetworkSystem.NetworkPhysicsLocalDebugMode = true;
        }

        #endregion

        #region Camera State

        static void debugCamera_Enabled(bool enabled)
        {
            // Searches inactive objects too, so a disabled camera control can be found and
            // re-enabled. With no control in the scene, the command does nothing.
            var cameraControl = FindObjectOfType<ManualCameraControl>(true);
            if (cameraControl != null)
                cameraControl.enabled = enabled;
        }

        #region Movement

        /// <summary>
        /// Overwrites all three movement tuning values at once. There is no form that changes a
        /// single value.
        /// </summary>
        static void debugCamera_Movement(float maxSpeed, float acceleration, float drag)
        {
            var cameraControl = FindObjectOfType<ManualCameraControl>(true);
            if (cameraControl == null)
                return;

            cameraControl.maxMoveSpeed = maxSpeed;
            cameraControl.moveAcceleration = acceleration;
            cameraControl.movementDrag = drag;
        }
        /// <summary>
        /// The no-argument form of the alias logs the current values through Unity's log instead of
        /// DevConsole.
        /// </summary>
        static void debugCamera_Movement()
        {
            var cameraControl = FindObjectOfType<ManualCameraControl>(true);
            if (cameraControl == null)
                return;

            UnityEngine.Debug.Log($"maxMoveSpeed = {cameraControl.maxMoveSpeed}, moveAcceleration = {cameraControl.moveAcceleration}, movementDrag = {cameraControl.movementDrag}");
        }

        #endregion
        #region Rotation

        #region Pitch & Yaw

        /// <summary>
        /// Works like the movement setter, but for the pitch and yaw speed, acceleration and drag.
        /// </summary>
        static void debugCamera_PitchYaw(float maxSpeed, float acceleration, float drag)
        {
            var cameraControl = FindObjectOfType<ManualCameraControl>(true);
            if (cameraControl == null)
                return;

            cameraControl.maxPitchYawSpeed = maxSpeed;
            cameraControl.pitchYawAcceleration = acceleration;
            cameraControl.pitchYawDrag = drag;
        }
        static void debugCamera_PitchYaw()
        {
            var cameraControl = FindObjectOfType<ManualCameraControl>(true);
            if (cameraControl == null)
                return;

            UnityEngine.Debug.Log($"maxPitchYawSpeed = {cameraControl.maxPitchYawSpeed}, pitchYawAcceleration = {cameraControl.pitchYawAcceleration}, pitchYawDrag = {cameraControl.pitchYawDrag}");
        }

        #endregion
        #region Roll

        /// <summary>
        /// Works like the movement setter, but for the roll speed, acceleration and drag.
        /// </summary>
        static void debugCamera_Roll(float maxSpeed, float acceleration, float drag)
        {
            var cameraControl = FindObjectOfType<ManualCameraControl>(true);
            if (cameraControl == null)
                return;

            cameraControl.maxRollSpeed = maxSpeed;
            cameraControl.rollAcceleration = acceleration;
            cameraControl.rollDrag = drag;
        }
        static void debugCamera_Roll()
        {
            var cameraControl = FindObjectOfType<ManualCameraControl>(true);
            if (cameraControl == null)
                return;

            UnityEngine.Debug.Log($"maxRollSpeed = {cameraControl.maxRollSpeed}, rollAcceleration = {cameraControl.rollAcceleration}, rollDrag = {cameraControl.rollDrag}");
        }

        #endregion

        #endregion
        #region FOV

        /// <summary>
        /// Works like the movement setter, but for the field-of-view change speed, acceleration and
        /// drag.
        /// </summary>
        static void debugCamera_Fov(float maxSpeed, float acceleration, float drag)
        {
            var cameraControl = FindObjectOfType<ManualCameraControl>(true);
            if (cameraControl == null)
                return;

            cameraControl.maxFovSpeed = maxSpeed;
            cameraControl.fovAcceleration = acceleration;
            cameraControl.fovDrag = drag;
        }
        static void debugCamera_Fov()
        {
            var cameraControl = FindObjectOfType<ManualCameraControl>(true);
            if (cameraControl == null)
                return;

            UnityEngine.Debug.Log($"maxFovSpeed = {cameraControl.maxFovSpeed}, fovAcceleration = {cameraControl.fovAcceleration}, fovDrag = {cameraControl.fovDrag}");
        }

        #endregion
        #region MoveInLocalSpace

        /// <summary>
        /// Sets whether the camera control moves in local space. As with the other camera commands,
        /// it returns silently when no control exists.
        /// </summary>
        static void debugCamera_MoveInLocalSpace(bool moveInLocalSpace)
        {
            var cameraControl = FindObjectOfType<ManualCameraControl>(true);
            if (cameraControl == null)
                return;

            cameraControl.moveInLocalSpace = moveInLocalSpace;
        }
        static void debugCamera_MoveInLocalSpace()
        {
            var cameraControl = FindObjectOfType<ManualCameraControl>(true);
            if (cameraControl == null)
                return;

            UnityEngine.Debug.Log($"moveInLocalSpace = {cameraControl.moveInLocalSpace}");
        }

        #endregion

        #endregion

        static void toggleUI()
        {
            // Among canvases on the layer named "UI", picks the one with the highest sibling
            // index. Sibling index is only measured within each canvas's own parent.
            var topmostCanvas = (from c in FindObjectsOfType<Canvas>()
                                 orderby c.transform.GetSiblingIndex() descending
                                 where LayerMask.LayerToName(c.gameObject.layer) == "UI"
                                 select c).FirstOrDefault();

            if (topmostCanvas == null)
                return;

            // Toggles only the Canvas component, so the GameObject and its scripts stay active
            // while the canvas stops drawing.
            topmostCanvas.enabled = !topmostCanvas.enabled;
        }

        static void setSpawnPointsToPlayerPositions()
        {
            // Pairs spawn points and players by position in their arrays, stopping at whichever
            // runs out first. The order of spawn points depends on FindObjectsOfType.
            var spawnPoints = FindObjectsOfType<PlayerSpawnPoint>();
            for (var i = 0; i < spawnPoints.Length && i < Player.Count; i++)
            {
                var player = Player.GetByIndex(i);
                if (player == null) continue;

                var playerPos = player.transform.position;
                // Rounds to whole units, and converting the Vector2 sets z to 0. For example, a
                // player at (3.6, -1.2, 5) moves its spawn point to (4, -1, 0).
                spawnPoints[i].transform.position = new Vector2(Mathf.RoundToInt(playerPos.x), Mathf.RoundToInt(playerPos.y));
            }
        }

        static void extinguishFires()
        {
            // Leaves permanent fires burning and extinguishes every other fire.
            foreach (var fire in (from f in FindObjectsOfType<Fire>() where !f.IsPermanent select f))
                fire.Extinguish(true);

            // Also resets BurnFactor on every burnable material to 0.
            foreach (var obj in FindObjectsOfType<BurnableMaterial>())
                obj.BurnFactor = 0;
        }
        static void ignitePlayer(int playerNumber)
        {
            // Looks the player up by 1-based number and logs when no such player exists.
            var playerToIgnite = Player.GetByNumber(playerNumber);

            if (playerToIgnite == null)
            {
                DevConsole.singleton.Log($"Player {playerNumber} not found");
                return;
            }

            // Burns the hips collider at that collider's own position, passing fixed values to
            // Fire.BurnCollider.
            var playerCollider = playerToIgnite.GetBodyPartCollider(BodyPartType.Hips);
            Fire.BurnCollider(playerCollider, playerCollider.transform.position, 10000, 0.1f);
        }

        static void setPlayerColor(int playerNumber, int colorNumber)
        {
            // Color numbers share the 1 through MAX_PLAYERS range with player numbers. For
            // example, "setPlayerColor 2 1" gives player 2 the color of player number 1.
            if (playerNumber < 1 || playerNumber > PlayerRoster.MAX_PLAYERS || colorNumber < 1 || colorNumber > PlayerRoster.MAX_PLAYERS)
            {
                DevConsole.singleton.Log($"Player number and color number must be between 1 and {PlayerRoster.MAX_PLAYERS}");
                return;
            }

            var playerToColor = Player.GetByNumber(playerNumber);

            if (playerToColor == null)
            {
                DevConsole.singleton.Log($"Player {playerNumber} not found");
                return;
            }

            var playerColor = PlayerColors.GetPlayerColor(colorNumber);
            playerToColor.SetColor(playerColor);
        }

        static void setPlayerFaceExpression(int playerNumber, string expressionStr)
        {
            if (playerNumber < 1 || playerNumber > PlayerRoster.MAX_PLAYERS)
            {
                DevConsole.singleton.Log($"Player number must be between 1 and {PlayerRoster.MAX_PLAYERS}");
                return;
            }

            // Parses without regard to case. Enum.TryParse also accepts numeric strings, so a
            // number may pass this check as well as a name.
            if (!Enum.TryParse(expressionStr, true, out SuperBunnyManExpression expression))
            {
                DevConsole.singleton.Log("SBM face expression '" + expressionStr + "' not found!");
                return;
            }

            var playerToColor = Player.GetByNumber(playerNumber);

            if (playerToColor == null)
            {
                DevConsole.singleton.Log($"Player {playerNumber} not found.");
                return;
            }

            // Applies only to a living player and silently skips a dead one. The expression is set
            // on both the player and its ragdoll.
            if (playerToColor.Alive)
            {
                playerToColor.SetFaceExpression(expression);
                playerToColor.Ragdoll.SetFaceExpression(expression);
            }
        }

        static void setCameraBackgroundColor(int r, int g, int b)
        {
            var cam = Camera.main;

            if (cam == null)
            {
                DevConsole.singleton.Log("Main camera not found");
                return;
            }

            // Takes channels on a 0 to 255 scale and divides each by 255 without clamping. For
            // example, (255, 128, 0) gives about (1, 0.502, 0).
            var color = new Color(r / 255f, g / 255f, b / 255f);
            cam.backgroundColor = color;
        }

        #region Replay

        /// <summary>
        /// Record and play both call Begin. The RecordEnabled flag set just before decides which
        /// mode Begin runs in.
        /// </summary>
        static void replayRecord()
        {
            ReplayRecorder.RecordEnabled = true;
            ReplayRecorder.Begin();
        }

        static void replayPlay()
        {
            ReplayRecorder.RecordEnabled = false;
            ReplayRecorder.Begin();
        }

        /// <summary>
        /// Ends without rewinding, so the next Begin resumes from the current frame.
        /// </summary>
        static void replayPause()
        {
            ReplayRecorder.End();
        }

        /// <summary>
        /// Ends and then rewinds to frame 0, so the next Begin starts from the beginning.
        /// </summary>
        static void replayStop()
        {
            ReplayRecorder.End();
            ReplayRecorder.SetFrame(0);
        }

        static void replayRestart()
        {
            // Rewinds before starting and keeps whichever mode RecordEnabled is already in.
            ReplayRecorder.SetFrame(0);
            ReplayRecorder.Begin();
        }

        static void replaySaveToFile(string filename)
        {
            ReplayRecorder.SaveReplayToFile(filename);
        }

        static void replayLoadFromFile(string filename)
        {
            ReplayRecorder.LoadReplayFromFile(filename);
        }

        #region Playback Configuration

        static void replayLoopPlayback(bool loop)
        {
            ReplayRecorder.LoopPlayback = loop;
        }

        static void replayReset()
        {
            ReplayRecorder.Reset();
        }

        /// <summary>
        /// Applies the same record flag to both the input and the rigidbody recording for the
        /// player.
        /// </summary>
        static void replay_record_player(int playerNumber, bool recordEnabled)
        {
            replay_record_playerInput(playerNumber, recordEnabled);
            replay_record_playerPhysics(playerNumber, recordEnabled);
        }

        /// <summary>
        /// Applies the same playback flag to both the input and the rigidbody playback for the
        /// player.
        /// </summary>
        static void replay_playback_player(int playerNumber, bool playbackEnabled)
        {
            replay_playback_playerInput(playerNumber, playbackEnabled);
            replay_playback_playerPhysics(playerNumber, playbackEnabled);
        }

        static void replay_record_playerInput(int playerNumber, bool recordEnabled)
        {
            // Reads the current config, changes one flag and writes it back, so the player's other
            // replay flags are kept. The "playerInput" aliases map to the physics-input flags.
            var config = ReplayRecorder.GetPlayerReplayConfig(playerNumber);
            config.recordPhysicsInput = recordEnabled;
            ReplayRecorder.SetPlayerReplayConfig(playerNumber, config);
        }

        static void replay_playback_playerInput(int playerNumber, bool playbackEnabled)
        {
            var config = ReplayRecorder.GetPlayerReplayConfig(playerNumber);
            config.playbackPhysicsInput = playbackEnabled;
            ReplayRecorder.SetPlayerReplayConfig(playerNumber, config);
        }

        static void replay_record_playerPhysics(int playerNumber, bool recordEnabled)
        {
            // Uses the same read, change and write-back pattern. The "playerPhysics" aliases map
            // to the rigidbody flags.
            var config = ReplayRecorder.GetPlayerReplayConfig(playerNumber);
            config.recordRigidbodies = recordEnabled;
            ReplayRecorder.SetPlayerReplayConfig(playerNumber, config);
        }

        static void replay_playback_playerPhysics(int playerNumber, bool playbackEnabled)
        {
            var config = ReplayRecorder.GetPlayerReplayConfig(playerNumber);
            config.playbackRigidbodies = playbackEnabled;
            ReplayRecorder.SetPlayerReplayConfig(playerNumber, config);
        }

        static void replay_recordCamera(bool recordEnabled)
        {
            // Changes only the record flag of the camera config and assigns the whole config back
            // through the property.
            var config = ReplayRecorder.CameraConfig;
            config.record = recordEnabled;
            ReplayRecorder.CameraConfig = config;
        }

        static void replay_playbackCamera(bool playbackEnabled)
        {
            // Changes only the playback flag of the camera config, using the same write-back as
            // the record command.
            var config = ReplayRecorder.CameraConfig;
            config.playback = playbackEnabled;
            ReplayRecorder.CameraConfig = config;
        }

        #endregion

        #endregion
    }
}
