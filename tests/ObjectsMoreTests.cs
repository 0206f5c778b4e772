/*
 * Tests of menu and item objects driven through real engine frames: rollerskates attached to their
 * owner's thighs, particle systems stopped by a world reset, a ragdoll head turning to its look
 * target, player-colour tinting, and a dancer following music bars. Each test calls Start, builds
 * its objects inactive, fills private fields through Set, activates them, and then advances time
 * with Frames or Seconds before asserting. NewDance assembles a Dance whose moves each have their
 * own IK paths. The last test times its dancer by moving the audio clip's playback position.
 */
using System.Collections.Generic;
using System.Linq;
using SBM.Objects.Common.Particles;
using SBM.Objects.Items;
using SBM.Objects.Menu.Ragdoll;
using SBM.Shared;
using Torviza.Utilities;
using UnityEngine;
using Xunit;
using Tests.Objects;
using static Tests.Objects.ObjectsRig;
using static Tests.Shared.SharedRig;

namespace Tests
{
    public class ObjectsMoreTests
    {
        [Fact]
        public void RollerskatesGoOnTheThighsOfTheirOwnerAndLeaveWithTheItem()
        {
            Start();
            Round<ObjectsGameManager>(c => c.RoundAutostartsAfterReset = true);
            var player = Player.GetByNumber(1);
            // The skates are wired while inactive. Only their two child models are set, and those
            // hang under the item until an owner is assigned.
            var go = new GameObject("ItemWearable_Rollerskates");
            go.SetActive(false);
            var skates = go.AddComponent<ItemWearableRollerskates>();
            skates.WearingBodyPart = BodyPartType.Hips;
            var left = Child(go.transform, "Skate_L");
            var right = Child(go.transform, "Skate_R");
            Set(skates, "Rollerskate_L", left);
            Set(skates, "Rollerskate_R", right);
            go.SetActive(true);
            // Assigning the owner moves each skate under the matching thigh collider of the
            // player, even though WearingBodyPart says hips.
            skates.ItemOwner = player;
            Assert.Equal(player.GetBodyPartCollider(BodyPartType.ThighL).transform, left.transform.parent);
            Assert.Equal(player.GetBodyPartCollider(BodyPartType.ThighR).transform, right.transform.parent);

            // Destroy is deferred to the end of the frame, so two frames pass before the check.
            // The skates, now children of the thighs, are expected to go with the item, and
            // Unity's == null reports destroyed objects as null.
            UnityEngine.Object.Destroy(go);
            Frames(2);
            Assert.True(left == null && right == null);
        }

        [Fact]
        public void ParticlesStopAndClearOnWorldReset()
        {
            Start();
            // Emit adds three particles at once and five frames run with the system playing, so
            // both checks start out true.
            var ps = Particles("Sparks");
            ps.gameObject.AddComponent<StopParticleSystemOnWorldReset>();
            ps.Play();
            ps.Emit(3);
            Frames(5);
            Assert.True(ps.isPlaying);
            Assert.True(ps.particleCount > 0);
            // The scan must run after the component is added, or ResetWorld would not reach it.
            // The reset then stops and clears the system within the same call.
            WorldResetHandler.ScanForResettables();
            WorldResetHandler.ResetWorld();
            Assert.False(ps.isPlaying);
            Assert.Equal(0, ps.particleCount);
        }

        [Fact]
        public void RagdollHeadTurnsTowardItsRandomLookTarget()
        {
            Start();
            var go = new GameObject("Ragdoll");
            go.SetActive(false);
            var head = Child(go.transform, "Head", new Vector3(0, 1, 0));
            var movement = go.AddComponent<RagdollHeadMovement>();
            Set(movement, "RagdollHead", head);
            // Min and max are equal, so the random look target is always (2, 0, -2) and the
            // outcome is deterministic.
            Set(movement, "MinHeadLookTargetPos", new Vector3(2, 0, -2));
            Set(movement, "MaxHeadLookTargetPos", new Vector3(2, 0, -2));
            go.SetActive(true);
            // Half a second gives the head time to turn toward the target.
            Seconds(0.5f);
            // x along up, z along -forward: the target is (0, 2, 2), up and ahead of the head at (0, 1, 0).
            Assert.True(Vector3.Angle(head.transform.forward, new Vector3(0, 1, 2)) < 1f);
        }

        [Fact]
        public void SetPlayerColorTintsItsRendererInThePlayersColor()
        {
            Start();
            var go = new GameObject("MenuRagdoll");
            go.SetActive(false);
            var renderer = go.AddComponent<MeshRenderer>();
            // Two materials with only index 1 tinted, so the untouched slot 0 shows the colour did
            // not spread.
            renderer.materials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
            var tint = go.AddComponent<SetPlayerColor>();
            Set(tint, "playerNumber", 2);
            Set(tint, "rendererToColor", renderer);
            Set(tint, "materialIndex", 1);
            go.SetActive(true);
            Assert.Equal(PlayerColors.GetPlayerColor(2), renderer.materials[1].color);
            Assert.NotEqual(PlayerColors.GetPlayerColor(2), renderer.materials[0].color);
        }

        /// <summary>
        /// Builds a Dance under parent with one DanceSequence per move. Move i gets its own IKPaths
        /// whose four limb paths each run from local (0, i, 0) to (1, i, 0), so a hand following
        /// move i sweeps along x at height i. With the stage at the origin, those are also world
        /// positions. Each tuple gives the move's length in bars, whether it plays backwards, and
        /// the face shown during it.
        /// </summary>
        private static Dance NewDance(Transform parent, string name, bool jumping, params (float bars, bool reverse, SuperBunnyManExpression face)[] moves)
        {
            var dance = Child(parent, name).AddComponent<Dance>();
            var sequences = new List<DanceSequence>();
            for (int i = 0; i < moves.Length; i++)
            {
                var paths = Child(dance.transform, "Paths" + i).AddComponent<IKPaths>();
                foreach (var limb in new[] { "hand_L", "hand_R", "elbow_L", "elbow_R" })
                {
                    var path = new IKPaths.IKPath();
                    Set(path, "start", Child(paths.transform, limb + "Start", new Vector3(0, i, 0)).transform);
                    Set(path, "end", Child(paths.transform, limb + "End", new Vector3(1, i, 0)).transform);
                    Set(paths, limb, path);
                }
                var sequence = new DanceSequence();
                Set(sequence, "armsIKPaths", paths);
                Set(sequence, "durationMusicBars", moves[i].bars);
                Set(sequence, "reverse", moves[i].reverse);
                Set(sequence, "faceExpression", moves[i].face);
                sequences.Add(sequence);
            }
            Set(dance, "sequences", sequences);
            Set(dance, "includesJumping", jumping);
            return dance;
        }

        [Fact]
        public void DancerFollowsTheSequenceOfTheBarWithItsHandsFaceAndJumpUntilSuckedIn()
        {
            Start();
            var music = new GameObject("Music");
            var source = music.AddComponent<AudioSource>();
            // A 20-second mono clip at 44100 Hz that loops. At 120 beats per minute and 4 beats
            // per bar, one bar lasts 2 s, so the song holds ten bars.
            source.clip = AudioClip.Create("Song", 44100 * 20, 1, 44100, false);
            source.loop = true;
            var time = music.AddComponent<SBM.Shared.Audio.MusicTime.MusicTimeSourceFromAudioSource>();
            Set(time, "source", source);
            Set(time, "beatsPerMinute", 120f);
            Set(time, "beatsPerBar", 4);

            var root = new GameObject("Stage");
            var go = Child(root.transform, "Dancer");
            go.SetActive(false);
            Set(go.AddComponent<RagdollDancer>(), "doHeadMovements", false);
            var arms = go.AddComponent<ArmsIKController>();
            var hand = Child(go.transform, "IKH_Hand_L").transform;
            Set(arms, "IKH_Hand_L", hand);
            Set(arms, "IKH_Hand_R", Child(go.transform, "IKH_Hand_R").transform);
            Set(arms, "IKH_Elbow_L", Child(go.transform, "IKH_Elbow_L").transform);
            Set(arms, "IKH_Elbow_R", Child(go.transform, "IKH_Elbow_R").transform);
            // A huge smoothing speed lets the IK handles reach their targets within the two frames
            // each check waits.
            Set(arms, "smoothDampMaxSpeed", 1e6f);
            var face = Child(go.transform, "Face");
            // The face renderer gets five fresh Standard materials for PlayerFace to work on.
            face.AddComponent<SkinnedMeshRenderer>().materials = new Material[5].Select(_ => new Material(Shader.Find("Standard"))).ToArray();
            var playerFace = face.AddComponent<PlayerFace>();
            var controller = go.AddComponent<DanceController>();
            // Main has two one-bar moves: WTF played forwards, then Scream played backwards. Panic
            // has a single Scared move and no jumping.
            Set(controller, "danceMain", NewDance(root.transform, "Main", true, (1f, false, SuperBunnyManExpression.WTF), (1f, true, SuperBunnyManExpression.Scream)));
            Set(controller, "dancePanic", NewDance(root.transform, "Panic", false, (1f, false, SuperBunnyManExpression.Scared)));
            // The jump goes from 0 at the start of the bar to 1 at its end, and lasts one bar.
            Set(controller, "jumpDanceAnim", Curve(0, 0, 1, 1));
            Set(controller, "jumpAnimDurationInBars", 1f);
            Set(controller, "musicTimeSource", time);
            go.SetActive(true);
            source.Play();

            source.time = 1f; // half of the first bar
            Frames(2);
            Assert.Equal(SuperBunnyManExpression.WTF, playerFace.Expression);
            // Halfway through move 0, the left hand sits halfway along its path at (0.5, 0, 0).
            // The jump curve at half a bar puts the dancer about 0.5 high.
            Assert.True(Vector3.Distance(hand.position, new Vector3(0.5f, 0, 0)) < 0.05f);
            Assert.InRange(go.transform.localPosition.y, 0.45f, 0.55f);

            source.time = 2.5f; // a quarter into the second bar, which runs backwards
            Frames(2);
            Assert.Equal(SuperBunnyManExpression.Scream, playerFace.Expression);
            // Because the move is reversed, a quarter into the bar means three quarters along the
            // path. The hand's x is eased with Mathfx.Hermite at 0.75, on move 1's line at y = 1.
            Assert.True(Vector3.Distance(hand.position, new Vector3(Mathfx.Hermite(0f, 1f, 0.75f), 1, 0)) < 0.05f);

            // Switching to the panic dance changes the face within two frames.
            controller.SetDanceMove(DanceType.Panic);
            Frames(2);
            Assert.Equal(SuperBunnyManExpression.Scared, playerFace.Expression);
            ((SBM.Shared.Interfaces.IWormholeSuckable)controller).OnSuckInStart();
            Frames(1); // the arms take the paths the controller set a frame before
            var held = hand.position;
            // Jumping the music back to bar 1 would move a dancing hand. After the suck-in starts,
            // the hand must stay within 0.02 of where it was.
            source.time = 1f;
            Frames(2);
            Assert.True(Vector3.Distance(held, hand.position) < 0.02f);
        }
    }
}
