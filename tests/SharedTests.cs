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
using static Tests.UI.UIRig;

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
        private static TestGameManager Round(Action<GameManagerConfig> configure, GameModeType mode = GameModeType.None)
        {
            Audio(out _, out _);
            RegisterPlayerPrefabs();
            return NewGameManager<TestGameManager>(configure, gm => gm.Mode = mode);
        }

        private static TestGameManager OnePlayerRound(Action<GameManagerConfig> configure)
        {
            SpawnPoint(0);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            return Round(configure);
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
            var gm = OnePlayerRound(c => { c.RoundAutostartsAfterReset = true; c.RoundStartDelay = 0.5f; });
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
            Assert.Equal(RoundState.Ended, gm.RoundState);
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

            var at = p3.transform.position;
            PlayerRoster.Deregister(3);
            Frames(1);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), ps => ps.name.StartsWith("Particles_RagdollDespawn") && ps.transform.position == at);
            Assert.Null(Player.GetByNumber(3));
            Assert.Equal(0, gm.GetPlayerLives(3));
            Assert.Equal(1, Player.Count);

            // a second manager destroys itself and leaves the round's players be
            NewGameManager<TestGameManager>(c => { });
            Frames(1);
            Assert.True(GameManager.Exists);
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
            Assert.Equal(2, PlayerRoster.GetByInputDeviceIndex(1).PlayerNumber);
            Assert.Null(PlayerRoster.GetByInputDeviceIndex(3));
            Assert.Equal(2, PlayerRoster.LocalPlayerCount);
            Assert.Equal(0, PlayerRoster.RemotePlayerCount);
            Assert.Throws<ArgumentOutOfRangeException>(() => PlayerRoster.RegisterLocalPlayer(5, 0));

            var p2 = PlayerRoster.GetProfile(2);
            Assert.Equal((Team.Red, Team.Blue), (p2.Team, PlayerRoster.GetProfile(1).Team));
            p2.Team = Team.Blue;
            p2.Team = Team.Blue;
            Assert.Equal(2, PlayerRoster.GetTeamSize(Team.Blue));
            Assert.Same(p2, PlayerRoster.GetTeamMember(Team.Blue, 1));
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
            Levels();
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
            Levels();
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
        [Fact]
        public void BadgeCountsUnlockWorldsAndLevels()
        {
            Start();
            Levels();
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
            Assert.True(badges.WorldIsLocked(LevelSystem.GetStoryLevel(11).World));
            Assert.True(badges.WorldIsLocked(LevelSystem.GetStoryLevel(41).World));
            badges.RemoveBadge(level2.CompletionBadge);
            Assert.True(badges.LevelIsLocked(level2));
        }

        [Fact]
        public void PauseStopsTimeAndRestartWaitsHalfASecondAfterResuming()
        {
            Start();
            Keys();
            var gm = OnePlayerRound(c => { c.RoundAutostartsAfterReset = true; c.AllowRoundResetButton = true; });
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
            var gm = OnePlayerRound(c => c.RoundAutostartsAfterReset = true);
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
            var gm = OnePlayerRound(c => c.RoundAutostartsAfterReset = true);
            Frames(3);
            var player = Player.GetByNumber(1);
            var ground = new GameObject("Ground");
            ground.transform.position = player.transform.position;
            ground.AddComponent<BoxCollider>().size = new Vector3(6, 6, 6);
            var kickable = ground.AddComponent<KickCounter>();
            player.Chest.Rigidbody.useGravity = false;
            Seconds(0.2f);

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
            var gm = OnePlayerRound(c => c.RoundAutostartsAfterReset = true);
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
            var gm = OnePlayerRound(c => { c.RoundAutostartsAfterReset = true; c.AutoRespawn = true; c.RagdollDespawnDelay = 0.2f; c.PlayerRespawnDelay = 5f; });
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
            var gm = OnePlayerRound(c => c.RoundAutostartsAfterReset = true);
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

            var head = player.Head.transform.position;
            spike.SendMessage("OnCollisionEnter", new Collision(player.Head.Collider, Vector3.down * 5, default, new ContactPoint(head, Vector3.up, spike.GetComponent<Collider>(), player.Head.Collider)));
            Assert.Equal(1, impalements);
            Assert.False(player.Alive);
            Assert.Equal(DeathType.Impalement, player.LastDeathType);
            Assert.Single(spike.GetComponents<FixedJoint>());

            impaler.ResetImpaler();
            Frames(1);
            Assert.Empty(spike.GetComponents<FixedJoint>());
        }

        [Fact]
        public void LoadingALevelSceneMakesItCurrentAndSavesItAsLastPlayed()
        {
            Start("Menu", "Level_7", "Deathmatch_2");
            Levels();
            FreshSave();
            var events = new List<(SceneEvent, string)>();
            SceneSystem.OnSceneEvent += (e, scene) => events.Add((e, scene.name));
            Level loaded = null;
            LevelSystem.OnLevelLoaded += l => loaded = l;

            SceneSystem.LoadScene("Level_7");
            Frames(2);
            Assert.Same(LevelSystem.GetStoryLevel(7), loaded);
            Assert.Same(LevelSystem.GetStoryLevel(7), LevelSystem.CurrentStoryLevel);
            Assert.Equal(new[] { (SceneEvent.UnloadStart, "Menu"), (SceneEvent.UnloadComplete, "Menu"), (SceneEvent.LoadStart, "Level_7"), (SceneEvent.LoadComplete, "Level_7") }, events);
            Assert.Equal("Menu", SceneSystem.PreviousSceneName);
            Assert.False(SceneSystem.Loading);
            Assert.True(SceneSystem.GetState() == new SceneState { CurrentSceneIndex = 1, TargetSceneIndex = 1 });
            Assert.Equal(7, new SaveFile(Application.persistentDataPath, "SBM_SaveData.sav").ReadValue<int>("PlayerData.LastPlayedStoryLevel"));
            Assert.Equal(8, LevelSystem.NextStoryLevel.Number);
            Assert.Equal(1, LevelSystem.GetStoryLevel(17).World.Index);

            SceneSystem.TargetSceneIndex = 2;
            SceneSystem.LoadTargetScene();
            Frames(2);
            Assert.Equal(GameModeType.Deathmatch, LevelSystem.CurrentPartyModeLevel.ModeType);
            Assert.Null(LevelSystem.CurrentStoryLevel);
        }

        [Fact]
        public void ASongPlaysItsIntroOnceThenLoopsTheRestOnTheBeat()
        {
            Start();
            var audio = Audio(out var music, out _);
            var song = new SBM.Shared.Audio.Song { IntroLength = 2f, AudioClip = AudioClip.Create("Song", 441000, 1, 44100, false) };
            var beats = new List<int>();
            SBM.Shared.Audio.AudioSystem.Music.OnBeat += beats.Add;
            SBM.Shared.Audio.AudioSystem.ScheduleSong(song, playIntro: true);
            Frames(1);
            Assert.True(music.isPlaying);
            Assert.Same(song.AudioClip, music.clip);
            Assert.InRange(music.time, 0f, 0.1f);

            Seconds(1.1f);
            Assert.Equal(new[] { 1, 2, 3 }, beats);
            Assert.InRange(SBM.Shared.Audio.AudioSystem.Music.GetAnim_T(2f), 0.25f, 0.3f);
            Seconds(9.5f);
            Assert.InRange(music.time, 2f, 3f);

            SBM.Shared.Audio.AudioSystem.FadeOutMusicVolume();
            Seconds(0.6f);
            Assert.Equal(0f, music.volume);
            SBM.Shared.Audio.AudioSystem.Music.OnBeat -= beats.Add;
        }

        [Fact]
        public void VolumeSettingsSetTheMixersAttenuation()
        {
            Start();
            Torviza.Settings.Settings.Audio.MusicVolume.Set(25);
            var audio = Audio(out _, out var mixer);
            Frames(1);
            Assert.Equal(-40f, MixerValue(mixer, "VolumeMusic"), 3);
            Torviza.Settings.Settings.Audio.SoundVolume.Set(100);
            Assert.Equal(0f, MixerValue(mixer, "VolumeSound"), 3);
            Assert.Equal(0.25f, SBM.Shared.Audio.AudioSystem.AttenuationToVol(-40f), 3);
        }

        [Fact]
        public void ClipsAtAPositionUseThePooledSourcesAndFreeThemWhenDone()
        {
            Start();
            Audio(out _, out _);
            Frames(1);
            var clip = AudioClip.Create("Bang", 4410, 1, 44100, false);
            SBM.Shared.Audio.AudioSystem.PlayClipAtPosition(clip, new Vector3(3, 1, 0), 0.5f);
            var playing = UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(a => a.clip == clip).ToList();
            Assert.Single(playing);
            Assert.True(playing[0].isPlaying);
            Assert.Equal(new Vector3(3, 1, 0), playing[0].transform.position);
            Assert.Equal(0.75f, playing[0].spatialBlend);
            Assert.Equal("mixerSoundDefault", playing[0].outputAudioMixerGroup.name);
            Seconds(0.2f);
            Assert.False(playing[0].gameObject.activeSelf);
        }

        [Fact]
        public void ASceneLoadRoutesItsSoundsAndPausingMutesTheListener()
        {
            Start("Menu", "Arena");
            Keys();
            Audio(out var music, out _);
            EngineHost.RegisterScene("Arena", () =>
            {
                new GameObject("Birds").AddComponent<AudioSource>();
                SpawnPoint(0);
                NewGameManager<TestGameManager>(c => c.RoundAutostartsAfterReset = true);
            });
            RegisterPlayerPrefabs();
            Frames(1);
            SceneSystem.LoadScene("Arena");
            Frames(2);
            var birds = GameObject.Find("Birds").GetComponent<AudioSource>();
            Assert.Equal("mixerSoundDefault", birds.outputAudioMixerGroup.name);
            Assert.Equal(0.75f, birds.spatialBlend);
            Assert.NotEqual(0.75f, music.spatialBlend);

            GameManager.Instance.SetGamePaused(true);
            Assert.True(AudioListener.pause);
            GameManager.Instance.SetGamePaused(false);
            Assert.False(AudioListener.pause);
        }

        [Fact]
        public void TheTrackingCameraFramesTheTargetsAndWidensWhenNobodyLives()
        {
            Start();
            var go = new GameObject("Camera");
            var cam = go.AddComponent<Camera>();
            cam.aspect = 16f / 9f;
            var tracking = go.AddComponent<SBM.Shared.Cameras.TrackingCamera>();
            Set(tracking, "FastestTargetSpeedVsSmoothDampTime", new AnimationCurve(new Keyframe(0, 0.1f), new Keyframe(100, 0.1f)));
            Set(tracking, "FOV_LerpSpeed", 10f);
            foreach (var x in new[] { -4f, 4f })
            {
                var parent = new GameObject("Target");
                parent.transform.position = new Vector3(x, 2, 0);
                new GameObject("CameraTarget").AddComponent<SBM.Shared.Cameras.CameraTarget>().transform.SetParent(parent.transform, false);
            }
            Seconds(3f);
            Assert.Equal(0f, go.transform.position.x, 1);
            Assert.Equal(2f, go.transform.position.y, 1);
            Assert.Equal(-2.5f * 8f / cam.aspect / 2f, go.transform.position.z, 1);
            Assert.True(cam.fieldOfView < 55f);
        }

        [Fact]
        public void TheMenuCameraMovesToItsTargetAndSwaysWithTheMusic()
        {
            Start();
            Audio(out var music, out _);
            var go = new GameObject("MenuCamera");
            go.SetActive(false);
            var cam = go.AddComponent<Camera>();
            go.AddComponent<AmplifyOcclusionEffect>();
            var menuCamera = go.AddComponent<SBM.Shared.Cameras.MenuCamera>();
            Set(menuCamera, "posLerpEnabled", true);
            Set(menuCamera, "posLerpRate", 10f);
            Set(menuCamera, "posSwayMusicBars", 1f);
            Set(menuCamera, "targetFov", 40f);
            Set(menuCamera, "fovRate", 10f);
            go.SetActive(true);
            var target = new GameObject("Target").AddComponent<SBM.Shared.Cameras.MenuCameraTarget>();
            target.transform.position = new Vector3(5, 1, -3);
            Torviza.Settings.Settings.Graphics.AmbientOcclusion.Set(false);
            Frames(1);
            Assert.False(go.GetComponent<AmplifyOcclusionEffect>().enabled);

            menuCamera.SetTarget(target);
            Seconds(2f);
            Assert.True(Vector3.Distance(target.PosTarget, go.transform.position) < 0.01f);
            Assert.Equal(40f, cam.fieldOfView, 1);
        }

        [Fact]
        public void TheFreeCameraFliesOnTheSystemPlayersAxesAndOverridesTheOthers()
        {
            Start();
            Rewired.ReInput.Reset();
            Rewired.ReInput.players.SystemPlayer.controllers.maps.AddDefaultMap("Default", Rewired.ControllerType.Keyboard, ("MoveX", "L"));
            var go = new GameObject("Camera");
            go.SetActive(false);
            go.AddComponent<Camera>();
            var tracking = go.AddComponent<SBM.Shared.Cameras.TrackingCamera>();
            var free = go.AddComponent<SBM.Shared.Cameras.ManualCameraControl>();
            free.moveAcceleration = 1f;
            free.maxMoveSpeed = 2f;
            Set(free, "overriddenScripts", new MonoBehaviour[] { tracking });
            go.SetActive(true);
            Assert.False(tracking.enabled);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            Input.SetKey(KeyCode.L, true);
            Seconds(1f);
            Assert.True(go.transform.position.x > 1f);
            free.enabled = false;
            Assert.True(tracking.enabled);
            Input.SetKey(KeyCode.L, false);
        }

        [Fact]
        public void UIStatesGetIdsInNameOrderAndOneIsGlobal()
        {
            EngineHost.Reset();
            var b = ScriptableObject.CreateInstance<SBM.Shared.UI.UIState>();
            b.name = "B";
            var a = ScriptableObject.CreateInstance<SBM.Shared.UI.UIState>();
            a.name = "A";
            EngineHost.RegisterResource("UI/State/B", b);
            EngineHost.RegisterResource("UI/State/A", a);
            EngineHost.SetBuildScenes("Test");
            EngineHost.Boot();
            Assert.Equal(0, a.Id);
            Assert.Same(b, SBM.Shared.UI.UIState.GetById(1));
            Assert.Null(SBM.Shared.UI.UIState.GetById(-1));
            var changes = new List<SBM.Shared.UI.UIState>();
            SBM.Shared.UI.UIState.OnGlobalStateChanged += changes.Add;
            b.SetAsGlobalState();
            b.SetAsGlobalState();
            Assert.Same(b, SBM.Shared.UI.UIState.GetGlobalState());
            Assert.Single(changes);
            SBM.Shared.UI.UIState.OnGlobalStateChanged -= changes.Add;

            var selections = new List<int>();
            SBM.Shared.UI.UISelectionIndex.OnChanged += selections.Add;
            SBM.Shared.UI.UISelectionIndex.Set(2);
            SBM.Shared.UI.UISelectionIndex.Set(2);
            SBM.Shared.UI.UISelectionIndex.OnChanged -= selections.Add;
            Assert.Equal(new[] { 2 }, selections);

            var color = ScriptableObject.CreateInstance<SBM.Shared.UI.Assets.ColorAsset>();
            Set(color, "color", Color.red);
            var palette = ScriptableObject.CreateInstance<SBM.Shared.UI.Assets.ColorAssetPalette>();
            Set(palette, "palette", new[] { color });
            Assert.Equal(Color.red, palette.GetColor(0));
        }

        [Fact]
        public void ParticlePoolsHandOutFreeSystemsAndTakeThemBackOnReset()
        {
            Start();
            var prefab = new GameObject("Sparks");
            prefab.SetActive(false);
            prefab.AddComponent<ParticleSystem>();
            var pool = ParticleSystemPool.GetPool(prefab, 2);
            Assert.Same(pool, ParticleSystemPool.GetPool(prefab, 5));
            Assert.True(pool.GetNextAvailable(out var first));
            Assert.True(pool.GetNextAvailable(out var second));
            Assert.NotSame(first, second);
            Assert.False(pool.GetNextAvailable(out _));

            var holder = new GameObject("Holder");
            second.transform.SetParent(holder.transform);
            second.Play();
            second.DetachFromParent();
            Assert.Null(second.transform.parent);
            Assert.False(second.main.loop);
            Assert.False(second.emission.enabled);

            WorldResetHandler.ScanForResettables();
            WorldResetHandler.ResetWorld();
            Assert.False(first.gameObject.activeSelf);
            Assert.Same(pool.transform, second.transform.parent);
            Assert.True(pool.GetNextAvailable(out _));
        }

        [Fact]
        public void OneShotEffectsFireOnceUntilTheWorldResets()
        {
            Start();
            var go = new GameObject("Bush");
            go.SetActive(false);
            var ps = go.AddComponent<ParticleSystem>();
            var trigger = go.AddComponent<PlayParticlesOnTriggerEnter>();
            Set(trigger, "ThresholdSpeed", 2f);
            Set(trigger, "particleSystems", new[] { ps });
            var sound = go.AddComponent<PlaySoundOnParticlesStart>();
            var rustle = go.AddComponent<AudioSource>();
            rustle.clip = Clip("Rustle");
            Set(sound, "audioSource", rustle);
            Set(sound, "ps", ps);
            Set(sound, "delay", 0.1f);
            go.SetActive(true);
            var ball = new GameObject("Ball");
            var ballCollider = ball.AddComponent<SphereCollider>();
            var rb = ball.AddComponent<Rigidbody>();
            rb.useGravity = false;

            rb.velocity = Vector3.right;
            go.SendMessage("OnTriggerEnter", ballCollider);
            Assert.False(ps.isPlaying);
            rb.velocity = Vector3.right * 3;
            go.SendMessage("OnTriggerEnter", ballCollider);
            Assert.True(ps.isPlaying);
            Frames(2);
            Assert.False(rustle.isPlaying);
            Seconds(0.2f);
            Assert.True(rustle.isPlaying);

            ps.Stop();
            go.SendMessage("OnTriggerEnter", ballCollider);
            Frames(1);
            Assert.False(ps.isPlaying);
            WorldResetHandler.ScanForResettables();
            WorldResetHandler.ResetWorld();
            Assert.False(rustle.isPlaying);
            go.SendMessage("OnTriggerEnter", ballCollider);
            Assert.True(ps.isPlaying);

            var mover = new GameObject("Log");
            mover.SetActive(false);
            var splash = mover.AddComponent<ParticleSystem>();
            var moveTrigger = mover.AddComponent<PlayParticlesOnRigidbodyMovement>();
            var logRb = mover.AddComponent<Rigidbody>();
            logRb.useGravity = false;
            Set(moveTrigger, "rb", logRb);
            Set(moveTrigger, "thresholdSpeed", 1f);
            Set(moveTrigger, "particleSystems", new[] { splash });
            mover.SetActive(true);
            Frames(2);
            Assert.False(splash.isPlaying);
            logRb.velocity = Vector3.up * 2;
            Frames(2);
            Assert.True(splash.isPlaying);
        }

        [Fact]
        public void KinematicHelpersHoldBodiesAfterAResetUntilTimeOrAHit()
        {
            Start();
            var crate = new GameObject("Crate");
            var crateRb = crate.AddComponent<Rigidbody>();
            crate.AddComponent<KinematicOnWorldReset>();
            var rock = new GameObject("Rock");
            var rockRb = rock.AddComponent<Rigidbody>();
            rock.AddComponent<KinematicUntilCollisionEntered>();
            Frames(1);
            WorldResetHandler.ScanForResettables();
            WorldResetHandler.ResetWorld();
            Assert.True(crateRb.isKinematic);
            Assert.True(rockRb.isKinematic);

            Seconds(0.6f);
            Assert.False(crateRb.isKinematic);
            Assert.True(rockRb.isKinematic);
            rock.SendMessage("OnCollisionEnter", new Collision(crate.AddComponent<BoxCollider>()));
            Assert.False(rockRb.isKinematic);
        }

        [Fact]
        public void WorldResetReachesScannedAndRegisteredObjectsButSkipsDestroyedOnes()
        {
            Start();
            var keptObject = new GameObject("Kept");
            keptObject.transform.position = new Vector3(1, 2, 3);
            var kept = keptObject.AddComponent<ResettableTransform>();
            var removed = new GameObject("Removed").AddComponent<KinematicOnWorldReset>();
            var rb = removed.gameObject.AddComponent<Rigidbody>();
            var late = new GameObject("Late");
            Frames(1);
            WorldResetHandler.ScanForResettables();
            UnityEngine.Object.Destroy(removed.gameObject);
            Frames(1);
            var registered = late.AddComponent<ResettableTransform>();
            late.transform.position = new Vector3(5, 0, 0);
            kept.transform.position = Vector3.zero;

            WorldResetHandler.ResetWorld();
            Assert.Equal(new Vector3(1, 2, 3), kept.transform.position);
            Assert.Equal(Vector3.zero, late.transform.position);

            var go = new GameObject("Hidden");
            go.AddComponent<DeactivateOnAwake>();
            Assert.False(go.activeSelf);
            go.SetActive(true);
            Assert.True(go.activeSelf);

            // An item picked up after the level started (after the round's scan) goes at the round's reset.
            Example.Content.Jetpack();
            var gm = OnePlayerRound(c => c.RoundAutostartsAfterReset = true);
            Frames(2);
            var jetpack = PrefabHandler.GetPrefab("Prefabs/Items/ItemWearable_Jetpack").GetComponent<SBM.Objects.Items.ItemWearable>();
            jetpack.ItemOwner = Player.GetByNumber(1);
            gm.ResetRound();
            Frames(1);
            Assert.True(jetpack == null);
        }

        [Fact]
        public void ObjectPoolsHandOutInactiveInstancesOnly()
        {
            Start();
            var boulder = new GameObject("Boulder");
            boulder.SetActive(false);
            var pool = new GameObject("Spawner").AddComponent<SBM.Shared.Utilities.Pool.ObjectPool>();
            pool.Prefab = boulder;
            pool.PoolSize = 2;
            pool.Populate();
            var a = pool.GetNextAvailable();
            var b = pool.GetNextAvailable();
            Assert.NotNull(b);
            Assert.NotSame(a, b);
            Assert.Null(pool.GetNextAvailable());
            pool.Clear();
            Assert.False(a.activeSelf);
            Assert.Same(a, pool.GetNextAvailable());

            var items = new SBM.Shared.Utilities.Pool.Pool<Counter>();
            var item = items.GetNew();
            items.ReturnToPool(item);
            items.ReturnToPool(item);
            Assert.Same(item, items.GetNew());
            Assert.NotSame(item, items.GetNew());
        }

        public class Counter : SBM.Shared.Utilities.Pool.IPoolable { public void Clear() { } }

        [Fact]
        public void VolumeFadesRunInRealTimeAndCanBeCancelled()
        {
            Start();
            var source = new GameObject("Voice").AddComponent<AudioSource>();
            source.volume = 1f;
            source.FadeVolume(0f, 1f);
            Time.timeScale = 0f;
            Seconds(0.5f);
            Assert.InRange(source.volume, 0.4f, 0.6f);
            source.CancelVolumeFade();
            Seconds(0.5f);
            Assert.InRange(source.volume, 0.4f, 0.6f);
            source.FadeVolume(0.2f, 1f, 0.2f);
            Seconds(0.3f);
            Assert.Equal(1f, source.volume);
            Time.timeScale = 1f;
        }

        [Fact]
        public void TimersCountUpOrDownAndTellOfStartAndStopOnce()
        {
            var timer = new Timer();
            int started = 0, stopped = 0;
            timer.OnTimerStarted += () => started++;
            timer.OnTimerStopped += () => stopped++;
            timer.Update(1f);
            Assert.Equal(0f, timer.Seconds);
            timer.Start();
            timer.Start();
            timer.Update(1.5f);
            Assert.Equal(1500, timer.Milliseconds);

            timer.Type = TimerCount.Down;
            timer.Update(1f);
            Assert.Equal(0.5f, timer.Seconds, 3);
            timer.Update(1f);
            Assert.Equal(0f, timer.Seconds);
            timer.Stop();
            Assert.Equal((1, 1), (started, stopped));
        }

        [Fact]
        public void PrefabsAreHandedOutAsNewInstances()
        {
            Start();
            var prefab = new GameObject("Egg");
            prefab.SetActive(false);
            EngineHost.RegisterResource("Prefabs/Level/EasterEgg", prefab);
            var a = PrefabHandler.GetPrefab("Prefabs/Level/EasterEgg");
            var b = PrefabHandler.GetPrefab("Prefabs/Level/EasterEgg", new Vector3(1, 2, 3), Quaternion.identity);
            Assert.NotSame(a, b);
            Assert.NotSame(prefab, a);
            Assert.Equal(new Vector3(1, 2, 3), b.transform.position);
            Assert.Equal("Egg", PrefabHandler.GetPrefab(prefab).name);
            Assert.Throws<ArgumentException>(() => PrefabHandler.GetPrefab("Prefabs/None"));
        }

        [Fact]
        public void CloudDiagnosticsNameTheMissingReference()
        {
            Start();
            var ex = Assert.Throws<SBM.Shared.Utilities.CloudDiagnosticsHelper.CloudDiagnosticsHelperException>(() =>
                SBM.Shared.Utilities.CloudDiagnosticsHelper.CloudDiagnostics.ExceptionPinpointer.InspectIfNull(null, "door", 22, "ISSUE #998"));
            Assert.Equal("door is NULL (at line 22) - ISSUE #998", ex.Message);
            SBM.Shared.Utilities.CloudDiagnosticsHelper.CloudDiagnostics.ExceptionPinpointer.InspectIfNull(new GameObject("Door"), "door", 22);
        }

        [Fact]
        public void TheEndingCutsceneLightsTheSceneAndReturnsToTheMenu()
        {
            Start("Ending", "Menu");
            RenderSettings.ambientLight = new Color(0.5f, 0.5f, 0.5f, 1f);
            var asset = ScriptableObject.CreateInstance<SBM.Shared.EndingCutscene.EnvironmentLightingAsset>();
            asset.lightingAmbientColor = Color.blue;
            var playable = asset.CreatePlayable(UnityEngine.Playables.PlayableGraph.Create(), null);
            var behaviour = ((UnityEngine.Playables.ScriptPlayable<SBM.Shared.EndingCutscene.EnvironmentLightingBehaviour>)playable).GetBehaviour();
            behaviour.ProcessFrame(playable, new UnityEngine.Playables.FrameData(), null);
            Assert.Equal(Color.blue, RenderSettings.ambientLight);
            behaviour.OnPlayableDestroy(playable);
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), RenderSettings.ambientLight);

            Torviza.Settings.Settings.Audio.MusicVolume.Set(50);
            Audio(out var music, out var mixer);
            music.clip = AudioClip.Create("Finale", 441000, 1, 44100, false);
            music.Play();
            Frames(1);
            var cutscene = new GameObject("Cutscene").AddComponent<SBM.Shared.EndingCutscene.EndingCutscene>();
            Frames(1);
            Assert.False(music.isPlaying);
            Assert.Equal(0f, MixerValue(mixer, "VolumeMusic"));
            cutscene.LoadMenuScene();
            Frames(1);
            Assert.Equal("Menu", SceneSystem.CurrentScene.name);
        }

        [Fact]
        public void SpawnPointsAreOrderedLeftToRightAndOnlyFreeOnesAreUsed()
        {
            Start();
            SpawnPoint(3);
            SpawnPoint(-1);
            SpawnPoint(1);
            Assert.Equal(new[] { -1f, 1f, 3f }, Enumerable.Range(0, PlayerSpawnPoint.Count).Select(i => PlayerSpawnPoint.GetByIndex(i).x));
            var wall = new GameObject("Wall");
            wall.transform.position = new Vector3(3, 1, 0);
            wall.AddComponent<BoxCollider>();
            var crate = new GameObject("Crate");
            crate.transform.position = new Vector3(1, 1, 0);
            crate.AddComponent<BoxCollider>();
            crate.AddComponent<Rigidbody>();
            for (int i = 0; i < 20; i++)
            {
                Assert.NotEqual(1f, PlayerSpawnPoint.GetRandomAvailable().Value.x);
            }
            UnityEngine.Object.DestroyImmediate(crate);
            Assert.Contains(1f, Enumerable.Range(0, 40).Select(_ => PlayerSpawnPoint.GetRandomAvailable().Value.x));
        }

        [Fact]
        public void PartyRoundResetsAreReportedToAnalytics()
        {
            Start();
            SpawnPoint(0);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            var logs = new List<string>();
            Application.logMessageReceived += Log;
            void Log(string message, string stack, LogType type) => logs.Add(message);
            new GameObject("Analytics").AddComponent<AnalyticsSystem>();
            var gm = Round(c => c.RoundAutostartsAfterReset = true, GameModeType.Deathmatch);
            Frames(3);
            Application.logMessageReceived -= Log;
            Assert.Equal(GameModeType.Deathmatch, GameMode.Current);
            Assert.Contains(logs, l => l.Contains("PartyModeRoundInfo") && l.Contains("GameMode=Deathmatch") && l.Contains("LocalPlayerCount=1"));
        }

        [Fact]
        public void PlayersWearTheirColourAndBloodFollowsItsSetting()
        {
            Start();
            SpawnPoint(-1);
            SpawnPoint(1);
            Torviza.Settings.Settings.Custom.InitializeCustomSetting("Blood", "blood", true);
            ((Torviza.Settings.Setting<bool>)Torviza.Settings.Settings.Custom.Get("blood")).Set(false);
            PlayerRoster.RegisterLocalPlayer(1, 0);
            PlayerRoster.RegisterLocalPlayer(2, 1);
            var gm = Round(c => c.RoundAutostartsAfterReset = true);
            Frames(3);
            var p2 = Player.GetByNumber(2);
            Assert.Equal(PlayerColors.GetPlayerColor(2), p2.GetComponentInChildren<SkinnedMeshRenderer>().materials[2].color);
            Assert.NotEqual(PlayerColors.GetPlayerColor(1), PlayerColors.GetPlayerColor(2));
            Assert.False(p2.GetComponentInChildren<Blood>().GetComponent<ParticleSystemRenderer>().enabled);
            Assert.False(p2.GetComponentInChildren<PlayerHeadband>().GetComponent<MeshRenderer>().enabled);
            p2.ShowTeamHeadband();
            Assert.True(p2.GetComponentInChildren<PlayerHeadband>().GetComponent<MeshRenderer>().enabled);
        }

        [Fact]
        public void TheVoicePicksAFreshClipAndKeepsPainScreamsApart()
        {
            Start();
            var gm = OnePlayerRound(c => c.RoundAutostartsAfterReset = true);
            Frames(3);
            var player = Player.GetByNumber(1);
            var source = player.Voice.GetComponent<AudioSource>();

            player.Voice.Play(VoiceType.JumpSuccess);
            var first = source.clip;
            player.Voice.Play(VoiceType.JumpSuccess);
            Assert.NotSame(first, source.clip);

            player.Voice.Play(VoiceType.Pain);
            var pain = source.clip;
            Seconds(0.2f);
            player.Voice.Play(VoiceType.Pain);
            Assert.Same(pain, source.clip);
            player.Voice.Play(VoiceType.JumpFail);
            Assert.Same(pain, source.clip);
            player.Voice.Play(VoiceType.Death);
            Assert.StartsWith("clipsDeath", source.clip.name);
            player.Voice.Stop();
            Assert.False(source.isPlaying);
        }

        [Fact]
        public void ARecordedRunPlaysBackAsTheTimeAttackGhost()
        {
            Environment.SetEnvironmentVariable("STANDIN_IS_EDITOR", "1");
            try
            {
                Start("Boot", "Level_3");
                Levels();
                Audio(out _, out _);
                RegisterPlayerPrefabs();
                Directory.CreateDirectory("Assets/Resources/Replays");
                FreshSave();
                var level = LevelSystem.GetStoryLevel(3);
                SaveSystem.Story.Badges.Unlock(level.CompletionBadge);
                SaveSystem.Story.Badges.Unlock(level.CarrotBadge);
                PlayerRoster.RegisterLocalPlayer(1, 0);
                bool withGhost = false;
                EngineHost.RegisterScene("Level_3", () =>
                {
                    SpawnPoint(0);
                    NewGameManager<TestGameManager>(c => { c.RoundAutostartsAfterReset = true; c.RoundStartDelay = 0.1f; c.TimerEnabledOnRoundStart = true; });
                    if (withGhost) Ghost();
                });

                SceneSystem.LoadScene("Level_3");
                Frames(1);
                var recorder = Player.GetByNumber(1).gameObject.AddComponent<TimeAttackGhostRecorder>();
                recorder.RecordingEnabled = true;
                Seconds(0.6f);
                ((TestGameManager)GameManager.Instance).End();
                var bytes = File.ReadAllBytes("Assets/Resources/Replays/TimeAttack_3.bytes");
                int frames = bytes.Length / (13 * 40);
                Assert.Equal(0, bytes.Length % (13 * 40));
                Assert.InRange(frames, 20, 30);
                // the chest is the first block: its last frame is where the run ended
                int last = (frames - 1) * 40;
                var end = new Vector3(BitConverter.ToSingle(bytes, last), BitConverter.ToSingle(bytes, last + 4), BitConverter.ToSingle(bytes, last + 8));
                Assert.True(end.y < -0.2f);

                EngineHost.RegisterResource("Replays/TimeAttack_3", new TextAsset(bytes));
                withGhost = true;
                SceneSystem.LoadScene("Level_3");
                Frames(2);
                var ghost = TimeAttackGhost.Instance;
                var renderer = ghost.GetComponentInChildren<SkinnedMeshRenderer>();
                Assert.False(renderer.enabled);
                Seconds(0.2f);
                Assert.True(renderer.enabled);
                Seconds(1f);
                Assert.Equal(end, ghost.T_Chest.transform.position);
                Assert.False(renderer.enabled);
            }
            finally
            {
                Environment.SetEnvironmentVariable("STANDIN_IS_EDITOR", null);
            }
        }

        /// <summary>The ghost as a level scene holds it: a player model whose 13 parts replay recorded transforms.</summary>
        private static TimeAttackGhost Ghost()
        {
            var go = new GameObject("TimeAttackGhost");
            go.SetActive(false);
            var ghost = go.AddComponent<TimeAttackGhost>();
            var model = go.AddComponent<SkinnedMeshRenderer>();
            model.materials = new[] { new Material((Shader)null) };
            model.enabled = false;
            Set(ghost, "meshRenderer", model);
            foreach (var part in new[] { "T_Chest", "T_Head", "T_Ears", "T_Arm_Upper_L", "T_Arm_Upper_R", "T_Arm_Lower_L", "T_Arm_Lower_R", "T_Hips", "T_Tail", "T_Thigh_L", "T_Thigh_R", "T_Shin_L", "T_Shin_R" })
            {
                var child = new GameObject(part);
                child.transform.SetParent(go.transform, false);
                Set(ghost, part, child.AddComponent<Torviza.Utilities.TransformRecordPlayer>());
            }
            go.SetActive(true);
            return ghost;
        }

        [Fact]
        public void EditorDebugComponentsRegisterPlayersBleedThemAndReportNulls()
        {
            Environment.SetEnvironmentVariable("STANDIN_IS_EDITOR", "1");
            try
            {
                Start();
                SpawnPoint(-1);
                SpawnPoint(1);
                var gm = Round(c => c.RoundAutostartsAfterReset = true);
                var go = new GameObject("Debug");
                go.SetActive(false);
                var register = go.AddComponent<DebugRegisterPlayerOnStart>();
                Set(register, "registerP1", true);
                Set(register, "registerP3", true);
                Set(register, "playerTeams", new[] { Team.Blue, Team.Red, Team.Red, Team.Blue });
                go.SetActive(true);
                Frames(3);
                Assert.Equal(new[] { 1, 3 }, PlayerRoster.Profiles.Select(p => p.PlayerNumber));
                Assert.Equal(Team.Blue, PlayerRoster.GetProfile(1).Team);
                Assert.NotNull(Player.GetByNumber(3));

                Seconds(0.2f);
                var head = Player.GetByNumber(1).Head;
                var bleeder = new GameObject("Bleeder").AddComponent<SBM.Shared.Tests.PlayerBleedTest>();
                Set(bleeder, "count", 5);
                Set(bleeder, "speed", 2f);
                bleeder.transform.position = head.transform.position;
                Frames(2);
                Assert.Equal(5, head.Body.GetComponentInChildren<Blood>().GetComponent<ParticleSystem>().particleCount);

                var logs = new List<string>();
                Application.logMessageReceived += Log;
                void Log(string message, string stack, LogType type) { if (type == LogType.Exception) logs.Add(message); }
                var check = new GameObject("Check").AddComponent<SBM.Shared.Utilities.CloudDiagnosticsHelper.Tests.CloudDiagnosticsHelperTest>();
                Set(check, "throwExc", true);
                Set(check, "checkB", true);
                Frames(1);
                Application.logMessageReceived -= Log;
                Assert.Single(logs);
                Assert.Contains("nullCheckB is NULL (at line 25) - ISSUE #999", logs[0]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("STANDIN_IS_EDITOR", null);
            }
        }

        [Fact]
        public void KicksPushTheGivenBodyAndDisturbedSurfacesSprayPooledParticles()
        {
            Start();
            var segment = new GameObject("Segment");
            var rb = segment.AddComponent<Rigidbody>();
            rb.useGravity = false;
            var push = segment.AddComponent<AddForceOnKicked>();
            push.Force = 4f;
            var kicker = new GameObject("Kicker");
            ((IKickable)push).OnKicked(kicker, segment.transform.position, Vector3.down, Vector3.up, 0.5f);
            Frames(1);
            Assert.Equal(new Vector3(0, -2, 0), rb.velocity);

            var dust = new GameObject("Dust");
            dust.SetActive(false);
            dust.AddComponent<ParticleSystem>();
            var sand = new GameObject("Sand");
            sand.SetActive(false);
            var disturbed = sand.AddComponent<SpawnParticlesOnDisturbed>();
            Set(disturbed, "particlesPrefab", dust);
            Set(disturbed, "poolSize", 2);
            sand.SetActive(true);
            Frames(1);
            disturbed.Disturb(new Vector3(1, 0, 0), Vector3.up);
            disturbed.Disturb(new Vector3(2, 0, 0), Vector3.up);
            var playing = UnityEngine.Object.FindObjectsOfType<ParticleSystem>().Where(p => p.isPlaying).ToList();
            Assert.Single(playing);
            Assert.Equal(new Vector3(1, 0, 0), playing[0].transform.position);
            Seconds(0.2f);
            disturbed.Disturb(new Vector3(3, 0, 0), Vector3.up);
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<ParticleSystem>().Count(p => p.isPlaying));
        }
    }
}
