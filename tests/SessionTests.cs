/*
 * Exercises the game's networked session: the first test starts two game processes through Peers
 * and checks the lines each printed, while the others run in this process and move network data
 * through RoundTrip, writing one NetworkData into a byte buffer and reading it into a second
 * instance. These checks cover rosters, change requests, badges and UI data. Every in-process test
 * calls Start first, so it begins from a freshly booted engine with nothing carried over from the
 * test before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SBM.Shared;
using SBM.Shared.Level;
using SBM.Shared.Networking.Data;
using SBM.Shared.Networking.Tests;
using SBM.Shared.Save;
using Tests.Session;
using Torviza.Networking;
using UnityEngine;
using Xunit;
using static Tests.Shared.SharedRig;

namespace Tests
{
    public class SessionTests
    {
        /// <summary>
        /// Writes sent into a 1024-byte buffer from offset 0, then points the same serializer back
        /// at offset 0 so the read starts where the write began. It returns received so a caller
        /// can use the filled instance inline.
        /// </summary>
        private static T RoundTrip<T>(T sent, T received) where T : NetworkData
        {
            var ser = new Serializer();
            var bytes = new byte[1024];
            ser.SetTarget(bytes, 0);
            ((ISerializer)ser).Serialize(sent);
            ser.SetTarget(bytes, 0);
            ((IDeserializer)ser).Deserialize(received);
            return received;
        }

        [Fact]
        public void TwoGamesShareRosterSceneRoundScoreAndBadgesInASession()
        {
            using var peers = new Peers();
            // The second argument is Assert.True's failure message, so a failed handshake shows
            // everything both processes printed.
            Assert.True(peers.HostAndJoin(SessionPeer.Program, 90000, out var host, out var peer), peers.All);
            // The host granted the peer's request for player 2 on the peer's device 1; both see the same roster.
            Assert.Equal("ROSTER 1L0 2R1", peers.Said(host, "ROSTER "));
            // Each roster entry reads as number, L or R for local or remote, then device index.
            // The host registered player 1 on device 0, and the peer asked for 2 on device 1, so
            // the same roster looks mirrored from each side.
            Assert.Equal("ROSTER 1R0 2L1", peers.Said(peer, "ROSTER "));
            Assert.Equal("SCENE Level", peers.Said(peer, "SCENE "));
            Assert.Equal("ROUND Started", peers.Said(peer, "ROUND "));
            Assert.Equal("SCORE 2", peers.Said(peer, "SCORE "));
            Assert.Equal("DEATH Drowning", peers.Said(peer, "DEATH "));
            // Each side prints the badges it sees on the other user; the host unlocked level 3's
            // and the peer level 7's, so each reports the other's number.
            Assert.Equal("BADGES 7", peers.Said(host, "BADGES "));
            Assert.Equal("BADGES 3", peers.Said(peer, "BADGES "));
            // Once apart, each keeps only its own players.
            Assert.Equal("ENDED 1", peers.Said(host, "ENDED "));
            Assert.Equal("ENDED 1", peers.Said(peer, "ENDED "));
            // The events that the game's UI listens to.
            Assert.Superset(new HashSet<string> { "hosted", "ready", "ManualDisconnection0" }, peers.Said(host, "EVENTS ").Split(' ').ToHashSet());
            // hostScene1 is the host's target scene index, with Level at build index 1. The
            // trailing 0 in ManualDisconnection0 is the remote user count read inside the
            // disconnect event.
            Assert.Superset(new HashSet<string> { "joined", "readyHost", "hostScene1", "ManualDisconnection0" }, peers.Said(peer, "EVENTS ").Split(' ').ToHashSet());
            // The host raised hosted instead, so joined must not appear in its events.
            Assert.DoesNotContain("joined", peers.Said(host, "EVENTS "));
        }

        [Fact]
        public void PlayersDataTestRoundTripsAPlayersStateThroughItsBuffer()
        {
            Start();
            Audio(out _, out _);
            RegisterPlayerPrefabs();
            PlayerRoster.RegisterLocalPlayer(1, 0);
            var player = Player.Generate(1);
            Seconds(0.3f);
            // Tick 9, roll -1 and grabbing are the values the output record is checked against
            // below.
            player.PhysicsInput = new PlayerPhysicsInput { ExecutionTickNumber = 9, RollAmount = -1f, Grabbing = true };
            player.RecordPrePhysicsInput();
            player.Legs.BreakRightLeg();
            // Killing by burning gives one death, a death type and a dead state to carry across.
            player.Kill(DeathType.Burning);

            var test = new GameObject("PlayersDataTest").AddComponent<PlayersDataTest>();
            var input = Get<PlayersData>(test, "input");
            input.SceneIndex = 3;
            input.PhysicsSessionId = 7;
            input.Write(player);
            // After one frame the output field must hold what was written into input, as the
            // asserts below check.
            Frames(1);

            var output = Get<PlayersData>(test, "output");
            Assert.Equal(3, output.SceneIndex);
            Assert.Equal(7, (ushort)output.PhysicsSessionId);
            Assert.Equal(1, output.Count);
            var data = output[0];
            Assert.Equal(1, data.Number);
            Assert.False(data.Alive);
            Assert.Equal(1, data.DeathCount);
            Assert.Equal(DeathType.Burning, data.LastDeathType);
            Assert.True(data.LegIsBrokenR);
            Assert.False(data.LegIsBrokenL);
            Assert.Equal(9u, data.LastPhysicsInput.ExecutionTickNumber);
            Assert.Equal(-1f, data.LastPhysicsInput.RollAmount);
            Assert.True(data.LastPhysicsInput.Grabbing);
            Assert.False(data.LastPhysicsInput.LegsExtended);
        }

        [Fact]
        public void TargetSceneIndexTestShowsTheSceneSystemsIndices()
        {
            // Boot is build index 0 and Level 1, so after loading Level the current index is 1.
            Start("Boot", "Level");
            var test = new GameObject("TargetSceneIndexTest").AddComponent<TargetSceneIndexTest>();
            SceneSystem.LoadScene("Level");
            Frames(2);
            Assert.Equal(1, Get<int>(test, "currentSceneIndex"));
            // Setting only the target changes targetSceneIndex; currentSceneIndex stays 1.
            SceneSystem.TargetSceneIndex = 0;
            Frames(1);
            Assert.Equal(0, Get<int>(test, "targetSceneIndex"));
            Assert.Equal(1, Get<int>(test, "currentSceneIndex"));
        }

        [Fact]
        public void RosterRequestsAreQueuedOnceForOwnPlayersAndDroppedWhenSatisfiedOrTaken()
        {
            Start();
            var other = new NetworkUserId(999);
            // Player 3 belongs to another user, so requests touching 3 are not ours to make.
            PlayerRoster.Register(new PlayerRoster.Profile(3, 0, 0, Team.Blue, other));
            var roster = ScriptableObject.CreateInstance<PlayerRosterData>();
            // The duplicate request for 2 is queued once. The request for 3 is dropped because 3
            // is taken, and so are the deregister and team change of 3 below, which leaves [2, 4].
            roster.RequestRegisterPlayer(2, 0, 1);
            roster.RequestRegisterPlayer(2, 0, 1);
            roster.RequestRegisterPlayer(4, 1, 2);
            roster.RequestRegisterPlayer(3, 1, 2);
            roster.RequestDeregisterPlayer(3);
            roster.RequestPlayerTeamChange(3, Team.Red);
            Assert.Equal(new[] { 2, 4 }, roster.ChangeRequests.Select(r => r.PlayerNumber));

            // Puts the current roster into the data, so the round trip carries entry 3 along with
            // the queued requests.
            roster.WriteCurrentRoster();
            var received = RoundTrip(roster, ScriptableObject.CreateInstance<PlayerRosterData>());
            var entry = Assert.Single(received.RosterEntries);
            Assert.Equal((3, Team.Blue, other), (entry.PlayerNumber, entry.Team, entry.NetworkUserId));
            Assert.Equal(new[] { (2, 0, 1), (4, 1, 2) }, received.ChangeRequests.Select(r => (r.PlayerNumber, r.LocalPlayerIndex, r.InputDeviceIndex)));

            // The host grants 2 to us and gives 4 to another user.
            PlayerRoster.RegisterLocalPlayer(2, 1);
            PlayerRoster.Register(new PlayerRoster.Profile(4, 1, 0, Team.Red, other));
            // 2 is now our own, so that request is satisfied; 4 went to another user; both
            // requests are dropped.
            roster.RefreshChangeRequests();
            Assert.Empty(roster.ChangeRequests);
        }

        [Fact]
        public void HostGrantsOnlyWhatAMemberAsksForItsOwnPlayers()
        {
            Start();
            NetworkUserId member = new NetworkUserId(5), third = new NetworkUserId(6);
            // At the member: player 3 is its own; it asks for 2, and to move 3 to blue and let it go.
            PlayerRoster.RegisterLocalPlayer(3, 0);
            var asked = ScriptableObject.CreateInstance<PlayerRosterData>();
            asked.RequestRegisterPlayer(2, 1, 1);
            asked.RequestPlayerTeamChange(3, Team.Blue);
            asked.RequestDeregisterPlayer(3);
            PlayerRoster.Clear();

            // At the host, 3 has gone to a third user meanwhile.
            PlayerRoster.Register(new PlayerRoster.Profile(3, 0, 0, Team.Red, third));
            // ApplyChangeRequests is private static, so it is reached by reflection and given the
            // member's id and the round-tripped requests.
            typeof(SBM.Shared.Networking.NetworkSystem).GetMethod("ApplyChangeRequests", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { member, RoundTrip(asked, ScriptableObject.CreateInstance<PlayerRosterData>()) });
            var granted = PlayerRoster.GetProfile(2);
            Assert.Equal((member, 1, 1, Team.Blue), (granted.NetworkUserId, granted.LocalPlayerIndex, granted.InputDeviceIndex, granted.Team));
            var kept = PlayerRoster.GetProfile(3);
            // 3 stays with the third user on red, because the member's team change and deregister
            // apply only to its own players.
            Assert.Equal((third, Team.Red), (kept.NetworkUserId, kept.Team));
        }

        [Fact]
        public void BadgeDataOnlyAddsBadgesAndUIDataTellsOfChanges()
        {
            Start();
            var sent = ScriptableObject.CreateInstance<BadgeData>();
            sent.SetBadges(new Badges());
            sent.Badges.Unlock(LevelSystem.GetStoryLevel(1).CompletionBadge);
            sent.Badges.Unlock(LevelSystem.GetStoryLevel(50).TimeAttackBadge);
            var received = ScriptableObject.CreateInstance<BadgeData>();
            received.SetBadges(new Badges());
            received.Badges.Unlock(LevelSystem.GetStoryLevel(20).CarrotBadge);
            var unlocked = new List<Badge>();
            received.Badges.OnBadgeUnlocked += unlocked.Add;
            // Two identical round trips: the unlock event must fire once per new badge, and the
            // carrot badge already held must survive, giving 3 in all.
            RoundTrip(sent, received);
            RoundTrip(sent, received);
            Assert.Equal(new[] { LevelSystem.GetStoryLevel(1).CompletionBadge, LevelSystem.GetStoryLevel(50).TimeAttackBadge }, unlocked);
            Assert.True(received.Badges.IsUnlocked(LevelSystem.GetStoryLevel(20).CarrotBadge));
            Assert.Equal(3, received.Badges.Count);

            var ui = ScriptableObject.CreateInstance<UIData>();
            int changes = 0;
            ui.OnChanged += () => changes++;
            var selection = ScriptableObject.CreateInstance<UIData>();
            selection.SelectionIndex = 2;
            RoundTrip(selection, ui);
            // The same selection arriving twice raises OnChanged only once, and State stays null
            // because it was never set.
            RoundTrip(selection, ui);
            Assert.Equal(1, changes);
            Assert.Equal(2, ui.SelectionIndex);
            Assert.Null(ui.State);
        }
    }
}
