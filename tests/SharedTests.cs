using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SBM.Shared;
using SBM.Shared.Interfaces;
using SBM.Shared.Level;
using SBM.Shared.Save;
using SBM.Shared.Utilities;
using Torviza.SaveFile;
using Tests.Shared;
using UnityEngine;
using Xunit;
using static Tests.Shared.SharedRig;

namespace Tests
{
    public class TestGameManager : GameManager
    {
        public GameModeType Mode = GameModeType.None;
        protected override GameModeType GameModeType => Mode;
        public void Score(Team team, int score) => SetTeamScore(team, score);
        public void End() => EndRound();
    }

    public class SharedTests
    {
        private static TestGameManager Round(Action<GameManagerConfig> configure)
        {
            RegisterPlayerPrefabs();
            return NewGameManager<TestGameManager>(configure);
        }

        [Fact]
        public void RoundGoesFromResetThroughCountdownToTheTimerRunningOut()
        {
            Start();
            SpawnPoint(-2);
            SpawnPoint(2);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            var states = new List<RoundState>();
            var gm = Round(c =>
            {
                c.RoundAutostartsAfterReset = true;
                c.RoundStartDelay = 0.5f;
                c.TimerEnabledOnRoundStart = true;
                c.TimerCountType = TimerCount.Down;
                c.TimerDefaultValue = 1f;
                c.EndRoundAtTimerZero = true;
            });
            gm.OnRoundStateSet += states.Add;

            Frames(2);
            var player = Player.GetByNumber(1);
            Assert.NotNull(player);
            Assert.Equal(new[] { RoundState.Reset, RoundState.Starting }, states);
            Assert.True(player.Chest.Rigidbody.isKinematic);
            Assert.False(player.Input.enabled);
            Assert.Equal(0.73f, player.transform.position.y, 3);

            Seconds(0.6f);
            Assert.Equal(RoundState.Started, gm.RoundState);
            Assert.False(player.Chest.Rigidbody.isKinematic);
            Assert.True(player.Input.enabled);
            Assert.InRange(gm.TimerSeconds, 0.5f, 0.99f);

            Seconds(1.1f);
            Assert.Equal(0f, gm.TimerSeconds);
            Assert.Equal(new[] { RoundState.Reset, RoundState.Starting, RoundState.Started, RoundState.Ending, RoundState.Ended }, states);
            Assert.False(player.Input.enabled);
        }

        [Fact]
        public void ResetDuringTheCountdownStartsTheRoundAgain()
        {
            Start();
            SpawnPoint(0);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            var gm = Round(c => { c.RoundAutostartsAfterReset = true; c.RoundStartDelay = 0.5f; });
            Frames(2);
            Assert.Equal(RoundState.Starting, gm.RoundState);

            gm.ResetRound();
            Seconds(1f);
            Assert.Equal(1, gm.ResetCount);
            Assert.Equal(RoundState.Started, gm.RoundState);
        }

        [Fact]
        public void DeathsTakeLivesRespawnPlayersAndTheLastOneStandingWins()
        {
            Start();
            SpawnPoint(-3);
            SpawnPoint(3);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            PlayerRoster.RegisterLocalPlayer(2, 1);
            var gm = Round(c =>
            {
                c.RoundAutostartsAfterReset = true;
                c.AutoRespawn = true;
                c.LivesEnabled = true;
                c.MaxPlayerLives = 2;
                c.PlayerRespawnDelay = 0.5f;
                c.RagdollDespawnDelay = 0.2f;
                c.EndRoundOnLastManStanding = true;
                c.RoundEndDelay = 0.1f;
            });
            Frames(3);
            var p1 = Player.GetByNumber(1);
            var p2 = Player.GetByNumber(2);
            var lives = new List<(int, int)>();
            gm.OnPlayerLivesChanged += (p, l) => lives.Add((p.Number, l));
            Seconds(0.3f);

            p1.Kill(DeathType.Falling);
            Assert.False(p1.Alive);
            Assert.Equal(1, gm.GetPlayerLives(1));
            Seconds(0.7f);
            Assert.True(p1.Alive);
            Assert.Equal(1, p1.DeathCount);

            Seconds(0.3f);
            p1.Kill(DeathType.Drowning);
            Assert.Equal(new[] { (1, 1), (1, 0) }, lives);
            Assert.Same(p2, gm.Winner);
            Assert.Equal(RoundState.Ending, gm.RoundState);
            Seconds(1f);
            Assert.False(p1.Alive);
            Assert.Equal(RoundState.Ended, gm.RoundState);
        }

        [Fact]
        public void TeamScoreReachingTheLimitEndsTheRoundForThatTeam()
        {
            Start();
            SpawnPoint(-2);
            SpawnPoint(2);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            PlayerRoster.RegisterLocalPlayer(2, 1);
            Assert.Equal(Team.Blue, PlayerRoster.GetProfile(2).Team);
            var gm = Round(c =>
            {
                c.RoundAutostartsAfterReset = true;
                c.TeamsEnabled = true;
                c.ScoreLimit = 2;
                c.EndRoundOnScoreLimit = true;
                c.TeamWinsBy = GameManagerConfig.WinningTeamType.ScoreHitsLimit;
            });
            Frames(3);
            Assert.NotEqual(gm.LeftTeam, gm.RightTeam);
            var headband = Player.GetByNumber(2).GetComponentInChildren<PlayerHeadband>().GetComponent<MeshRenderer>();
            Assert.True(headband.enabled);

            var scores = new List<(Team, int)>();
            gm.OnTeamScoreChanged += (t, s) => scores.Add((t, s));
            gm.Score(Team.Blue, 1);
            gm.Score(Team.Red, 1);
            Assert.Null(gm.WinningTeam);
            gm.Score(Team.Blue, 2);
            Assert.Equal(Team.Blue, gm.WinningTeam);
            Assert.Equal(RoundState.Ending, gm.RoundState);
            gm.Score(Team.Red, 2);
            Assert.Equal(3, scores.Count);
        }

        [Fact]
        public void RosterChangesGenerateAndRemovePlayersMidRound()
        {
            Start();
            SpawnPoint(-2);
            SpawnPoint(2);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            var gm = Round(c => { c.RoundAutostartsAfterReset = true; c.MaxPlayerLives = 3; });
            Frames(3);
            Assert.Equal(RoundState.Started, gm.RoundState);

            PlayerRoster.RegisterLocalPlayer(3, 2);
            var p3 = Player.GetByNumber(3);
            Assert.NotNull(p3);
            Assert.Equal(3, gm.GetPlayerLives(3));
            Assert.True(p3.Input.enabled);
            Assert.Equal(new[] { 1, 3 }, PlayerRoster.Profiles.Select(p => p.PlayerNumber));

            PlayerRoster.Deregister(3);
            Frames(1);
            Assert.Null(Player.GetByNumber(3));
            Assert.Equal(0, gm.GetPlayerLives(3));
            Assert.Equal(1, Player.Count);
        }

        [Fact]
        public void RosterKeepsOneProfilePerNumberInOrderAndTellsOfChanges()
        {
            Start();
            var events = new List<(PlayerRoster.Event, int)>();
            PlayerRoster.OnRosterEvent += (e, p) => events.Add((e, p.PlayerNumber));
            PlayerRoster.RegisterLocalPlayer(2, 1);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            PlayerRoster.RegisterLocalPlayer(2, 3);
            Assert.Equal(new[] { 1, 2 }, PlayerRoster.Profiles.Select(p => p.PlayerNumber));
            Assert.Equal(1, PlayerRoster.GetByInputDeviceIndex(1).PlayerNumber);
            Assert.Null(PlayerRoster.GetByInputDeviceIndex(3));
            Assert.Equal(2, PlayerRoster.LocalPlayerCount);
            Assert.Equal(0, PlayerRoster.RemotePlayerCount);
            Assert.Throws<ArgumentOutOfRangeException>(() => PlayerRoster.RegisterLocalPlayer(5, 0));

            var p2 = PlayerRoster.GetProfile(2);
            p2.Team = Team.Red;
            p2.Team = Team.Red;
            Assert.Equal(2, PlayerRoster.GetTeamSize(Team.Red));
            Assert.Same(p2, PlayerRoster.GetTeamMember(Team.Red, 1));
            PlayerRoster.Clear();
            Assert.Empty(PlayerRoster.Profiles);
            Assert.Equal(new[]
            {
                (PlayerRoster.Event.Registered, 2), (PlayerRoster.Event.Registered, 1), (PlayerRoster.Event.ProfileModified, 2),
                (PlayerRoster.Event.Deregistered, 2), (PlayerRoster.Event.Deregistered, 1),
            }, events);
        }

        [Fact]
        public void BadgesAndRecordsSavedInOneRunAreReadInTheNext()
        {
            Start();
            var levels = new GameObject("LevelSystem").AddComponent<LevelSystem>();
            string dir = Application.persistentDataPath;
            File.Delete(Path.Combine(dir, "SBM_SaveData.sav"));
            ResetSaveSystem();

            var story = SaveSystem.Story;
            var level3 = LevelSystem.GetStoryLevel(3);
            story.Badges.Unlock(level3.CompletionBadge);
            story.Badges.Unlock(level3.CoopCompletionBadge);
            story.Badges.Unlock(LevelSystem.GetStoryLevel(4).TimeAttackBadge);
            story.SetTimeRecord(level3, 4321);
            story.LastPlayedLevel = level3;
            SaveSystem.Save();

            // the next start reads the same file anew
            ResetSaveSystem();
            var next = SaveSystem.Story;
            Assert.NotSame(story, next);
            Assert.True(next.Badges.IsUnlocked(level3.CompletionBadge));
            Assert.True(next.Badges.IsUnlocked(level3.CoopCompletionBadge));
            Assert.True(next.Badges.IsUnlocked(LevelSystem.GetStoryLevel(4).TimeAttackBadge));
            Assert.False(next.Badges.IsUnlocked(level3.CarrotBadge));
            Assert.Equal(2, next.Badges.Count);
            Assert.Equal(4321, next.GetTimeRecord(level3));
            Assert.Equal(-1, next.GetTimeRecord(LevelSystem.GetStoryLevel(5)));
            Assert.Same(level3, next.LastPlayedLevel);

            next.Badges.RemoveBadge(level3.CompletionBadge);
            SaveSystem.Save();
            ResetSaveSystem();
            Assert.False(SaveSystem.Story.Badges.IsUnlocked(level3.CompletionBadge));
        }

        [Fact]
        public void AnOldSaveIsBackedUpAndOldSettingsMoveToTheSettingsStore()
        {
            Start();
            new GameObject("LevelSystem").AddComponent<LevelSystem>();
            string dir = Application.persistentDataPath;
            foreach (var f in Directory.GetFiles(dir, "SBM_*")) File.Delete(f);
            File.WriteAllText(Path.Combine(dir, "SBM_SaveData.sav"), "{\"Data\":{\"LevelData.1.BadgeUnlocked_Completion\":\"True\"}}");
            var old = new SaveFile(dir, "SBM_Settings.set");
            old.WriteValue("Settings.VolumeMusic", 35);
            old.WriteValue("Settings.ControllerVibrationP2", false);
            old.Save();
            File.WriteAllText(Path.Combine(dir, "SBM_Settings.set"), File.ReadAllText(Path.Combine(dir, "SBM_Settings.set")));
            ResetSaveSystem();

            Assert.True(SaveSystem.Story.Badges.IsUnlocked(LevelSystem.GetStoryLevel(1).CompletionBadge));
            Assert.Single(Directory.GetFiles(dir, "SBM_SaveData_UPGRADE_BACKUP_*"));
            Assert.NotNull(new SaveFile(dir, "SBM_SaveData.sav").GetVersion());
            Assert.False(File.Exists(Path.Combine(dir, "SBM_Settings.set")));
            Assert.Equal(35, Torviza.Settings.Settings.Audio.MusicVolume.GetValue());
            Assert.False(Torviza.Settings.Settings.Controllers[1].Vibration.GetValue());
        }

        /// <summary>A restart of the program: the save system's static state is made anew on first use.</summary>
        private static void ResetSaveSystem()
        {
            typeof(SaveSystem).GetField("initialized", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
        }

        [Fact]
        public void BadgeCountsUnlockWorldsAndLevels()
        {
            Start();
            var levels = new GameObject("LevelSystem").AddComponent<LevelSystem>();
            var badges = new Badges();
            var unlocked = new List<Badge>();
            badges.OnBadgeUnlocked += unlocked.Add;
            var level2 = LevelSystem.GetStoryLevel(2);
            Assert.True(badges.LevelIsLocked(level2));
            badges.Unlock(level2.CompletionBadge);
            badges.Unlock(level2.CompletionBadge);
            badges.Unlock(level2.CoopCompletionBadge);
            Assert.Equal(2, unlocked.Count);
            Assert.Equal(1, badges.Count);
            Assert.False(badges.LevelIsLocked(level2));
            Assert.True(badges.LevelIsLocked(LevelSystem.GetStoryLevel(3)));
        }

        [Fact]
        public void PauseStopsTimeAndRestartWaitsHalfASecondAfterResuming()
        {
            Start();
            Keys();
            SpawnPoint(0);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            var gm = Round(c => { c.RoundAutostartsAfterReset = true; c.AllowRoundResetButton = true; });
            Frames(3);
            int paused = 0;
            gm.OnPaused += () => paused++;

            Tap(KeyCode.Escape);
            Assert.True(gm.IsPaused);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(1, paused);
            Tap(KeyCode.R);
            Assert.Equal(0, gm.ResetCount);

            gm.SetGamePaused(false);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(1, gm.ResumeCount);
            Tap(KeyCode.R);
            Assert.Equal(0, gm.ResetCount);
            Seconds(0.6f);
            Tap(KeyCode.R);
            Frames(1);
            Assert.Equal(1, gm.ResetCount);
        }

        [Fact]
        public void PlayerInputIsIgnoredAfterRespawnUntilJumpIsReleased()
        {
            Start();
            Keys();
            SpawnPoint(0);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            var gm = Round(c => c.RoundAutostartsAfterReset = true);
            Input.SetKey(KeyCode.Space, true);
            Input.SetKey(KeyCode.D, true);
            Frames(5);
            var player = Player.GetByNumber(1);
            Assert.False(player.Input.GetButton_Jump());
            Assert.Equal(0f, player.Input.GetAxis_Roll());

            Input.SetKey(KeyCode.Space, false);
            Frames(2);
            Assert.Equal(1f, player.Input.GetAxis_Roll());
            Assert.Equal(1f, player.PhysicsInput.RollAmount);
            Input.SetKey(KeyCode.Space, true);
            Frames(1);
            Assert.True(player.Input.GetButtonDown_Jump());
            Assert.True(player.PhysicsInput.LegsExtended);

            var bytes = new byte[16];
            var ser = new Torviza.Networking.Serializer();
            ser.SetTarget(bytes, 0);
            ((Torviza.Networking.ISerializer)ser).Serialize(player.PhysicsInput);
            Assert.Equal(9, ser.Index);
            var copy = new PlayerPhysicsInput();
            ser.SetTarget(bytes, 0);
            ((Torviza.Networking.IDeserializer)ser).Deserialize(ref copy);
            Assert.Equal(player.PhysicsInput, copy);
        }

        [Fact]
        public void JumpingOffTheGroundPushesTheChestAndKicksWhatTheFeetTouch()
        {
            Start();
            Keys();
            SpawnPoint(0);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            var gm = Round(c => c.RoundAutostartsAfterReset = true);
            Frames(3);
            var player = Player.GetByNumber(1);
            var ground = new GameObject("Ground");
            ground.transform.position = player.transform.position;
            ground.AddComponent<BoxCollider>().size = new Vector3(6, 6, 6);
            var kickable = ground.AddComponent<KickCounter>();
            player.Chest.Rigidbody.useGravity = false;

            Hold(KeyCode.Space, 3);
            Assert.Equal(2, kickable.Kicks);
            Assert.True(Vector3.Dot(player.Chest.Rigidbody.velocity, player.transform.up) > 1f);

            // a suppressor under the feet cancels the jump force, not the kick
            player.Chest.Rigidbody.velocity = Vector3.zero;
            ground.AddComponent<SuppressPlayerJumpForce>();
            Seconds(0.2f);
            Hold(KeyCode.Space, 3);
            Assert.Equal(4, kickable.Kicks);
            Assert.True(player.Chest.Rigidbody.velocity.magnitude < 0.5f);
        }

        [Fact]
        public void GrabbingHoldsWhatIsBetweenTheHandsUntilReleased()
        {
            Start();
            Keys();
            SpawnPoint(0);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            var gm = Round(c => c.RoundAutostartsAfterReset = true);
            Frames(3);
            var player = Player.GetByNumber(1);
            var box = new GameObject("Crate");
            box.transform.position = player.ArmLowerL.transform.position;
            box.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
            box.AddComponent<Rigidbody>().useGravity = false;
            var grabbable = box.AddComponent<GrabModifier>();
            grabbable.CanBeGrabbed = true;

            Input.SetKey(KeyCode.G, true);
            Frames(3);
            Assert.True(player.Arms.GetGrabbedRigidbody(out var held));
            Assert.Same(box.GetComponent<Rigidbody>(), held);
            Assert.Contains(player, grabbable.GrabbingPlayers);

            grabbable.CanBeGrabbed = false;
            Frames(2);
            Assert.False(player.Arms.GetGrabbedRigidbody(out _));
            Assert.Empty(grabbable.GrabbingPlayers);
            Input.SetKey(KeyCode.G, false);
        }

        [Fact]
        public void DeathSwapsInTheRagdollWhichDespawnsLater()
        {
            Start();
            SpawnPoint(0);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            var gm = Round(c => { c.RoundAutostartsAfterReset = true; c.AutoRespawn = true; c.RagdollDespawnDelay = 0.2f; c.PlayerRespawnDelay = 5f; });
            Frames(3);
            var player = Player.GetByNumber(1);
            player.transform.position = new Vector3(1, 2, 0);
            DeathType? died = null;
            Player.OnDeath += (p, d) => died = d;
            Seconds(0.3f);

            ((IOutOfBoundsResponse)player).OutOfBoundsResponse();
            Assert.Equal(DeathType.Falling, died);
            Assert.False(player.Alive);
            Assert.Equal(player.transform.position, player.Ragdoll.transform.position);
            Assert.False(player.Ragdoll.Chest.Rigidbody.isKinematic);
            Assert.True(player.Chest.Rigidbody.isKinematic);
            Assert.Equal(Torviza.Utilities.LayerHelper.LayerHelper.HiddenLayer, player.gameObject.layer);

            Seconds(1.5f);
            Assert.Equal(Torviza.Utilities.LayerHelper.LayerHelper.HiddenLayer, player.Ragdoll.gameObject.layer);
            Assert.Equal(Vector3.one, player.Ragdoll.transform.localScale);
        }

        [Fact]
        public void ASpikeImpalesTheHeadAndKillsThePlayer()
        {
            Start();
            SpawnPoint(0);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            var gm = Round(c => c.RoundAutostartsAfterReset = true);
            Frames(3);
            Seconds(0.3f);
            var player = Player.GetByNumber(1);
            var spike = new GameObject("Spike");
            var rb = spike.AddComponent<Rigidbody>();
            spike.AddComponent<CapsuleCollider>();
            var impaler = spike.AddComponent<Impaler>();
            spike.transform.position = player.Head.transform.position - Vector3.down;
            int impalements = 0;
            impaler.OnImpalement += () => impalements++;
            rb.velocity = new Vector3(0, -5, 0);

            spike.SendMessage("OnCollisionEnter", new Collision(player.Head.Collider, new[] { player.Head.transform.position }));
            Assert.Equal(1, impalements);
            Assert.False(player.Alive);
            Assert.Equal(DeathType.Impalement, player.LastDeathType);
            Assert.Single(spike.GetComponents<FixedJoint>());

            impaler.ResetImpaler();
            Frames(1);
            Assert.Empty(spike.GetComponents<FixedJoint>());
        }
    }
}
