/*
 * Drives the story menu's launch animation from start to finish. A shared builder assembles two
 * ragdoll dancers with their dance and arm-IK rigs, a closed wormhole two units below the origin,
 * and a fast fader. Each test then starts the transition to a level and steps engine time. It
 * checks the ragdolls' positions and physics state, the wormhole, and the scene that ends up
 * loaded. The wormhole and fader sit in static fields so the tests can reach them after the
 * builder returns, and every builder call replaces them. Each test runs the builder, then one
 * frame, before starting the launch.
 */
using System.Collections.Generic;
using SBM.Objects.Common.Wormhole;
using SBM.Objects.Menu.Ragdoll;
using SBM.Shared;
using SBM.UI.Components;
using SBM.UI.MainMenu.StoryMode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Menu.MenuRig;
using static Tests.Objects.ObjectsRig;
using static Tests.Shared.SharedRig;

namespace Tests
{
    public class MenuLaunchTests
    {
        /// <summary>
        /// Replaced by every Stage call. The tests read it to check its open, closed and sucking
        /// states, and to send it trigger messages by hand.
        /// </summary>
        private static Wormhole wormhole;
        /// <summary>
        /// Fader with a 0.05 s fade, also replaced by every Stage call. The cancel test waits on
        /// its FadingOutToScene flag and on its deactivation.
        /// </summary>
        private static ScreenFader fader;

        /// <summary>The story menu's launch stage: two ragdoll dancers, the closed wormhole below them and the fader.</summary>
        private static UIStoryModeRagdolls Stage(params string[] scenes)
        {
            // Boots first because MenuStart resets input and wipes saved prefs. The order of the
            // scene names sets the build indices that the TargetSceneIndex assertions rely on.
            MenuStart(scenes);
            EngineHost.SetLayerName(8, "Hidden");
            // A 0.05 s fade keeps the final fade to the level short, so the frame-bounded waits
            // reach the level scene quickly.
            fader = Tests.UI.UIRig.Fader(Canvas(), ("fadeDuration", 0.05f));
            // openOnEnable is cleared while the wormhole is inactive, and only then is the
            // wormhole enabled again. This way enabling does not open it, and it stays closed
            // until a launch opens it.
            wormhole = Wormhole();
            wormhole.gameObject.SetActive(false);
            Set(wormhole, "openOnEnable", false);
            wormhole.gameObject.SetActive(true);
            // Placed two units below the stage origin, so a released ragdoll falls towards it. The
            // first test checks that the ragdoll has dropped below y = -0.01.
            wormhole.transform.position = new Vector3(0, -2, 0);

            var stage = new GameObject("Ragdolls").transform;
            var paths = Child(stage, "Paths").AddComponent<IKPaths>();
            // Each of the four arm limbs gets a path with a start child and an end child, the end
            // created with Vector3.up. Both dances share this one IKPaths.
            foreach (var limb in new[] { "hand_L", "hand_R", "elbow_L", "elbow_R" })
            {
                var path = new IKPaths.IKPath();
                Set(path, "start", Child(paths.transform, limb + "Start").transform);
                Set(path, "end", Child(paths.transform, limb + "End", Vector3.up).transform);
                Set(paths, limb, path);
            }
            // Builds a dance with one sequence, one music bar long, on the shared arm paths. The
            // jumping flag is the only difference between the main dance and the panic dance.
            Dance NewDance(string name, bool jumping)
            {
                var dance = Child(stage, name).AddComponent<Dance>();
                var sequence = new DanceSequence();
                Set(sequence, "armsIKPaths", paths);
                Set(sequence, "durationMusicBars", 1f);
                Set(dance, "sequences", new List<DanceSequence> { sequence });
                Set(dance, "includesJumping", jumping);
                return dance;
            }
            var main = NewDance("Main", true);
            var panic = NewDance("Panic", false);
            // Both ragdolls are built the same way. The tests treat index 0 as the one that rises
            // alone in single player, and index 1 as the co-op partner that otherwise stays
            // hidden.
            var ragdolls = new RagdollDancer[2];
            for (int i = 0; i < 2; i++)
            {
                var go = Child(stage, "Ragdoll" + i);
                // Deactivated before its components go on. Add<T> restores this inactive state
                // after setting the fields, so both ragdolls leave Stage hidden until a launch
                // shows them.
                go.SetActive(false);
                go.AddComponent<BoxCollider>();
                go.AddComponent<Rigidbody>();
                go.AddComponent<AudioSource>();
                var head = Child(go.transform, "Head");
                head.AddComponent<Rigidbody>();
                var model = Child(go.transform, "Model");
                // Five materials with null shaders are assigned before the face and suckable
                // components are added to the same model.
                model.AddComponent<SkinnedMeshRenderer>().materials = new[] { new Material((Shader)null), new Material((Shader)null), new Material((Shader)null), new Material((Shader)null), new Material((Shader)null) };
                model.AddComponent<PlayerFace>();
                model.AddComponent<WormholeSuckable>();
                // The torso is the root's rigidbody and box collider, and the head is the child
                // rigidbody. The tests read these back through Torso and TorsoCollider.
                ragdolls[i] = Add<RagdollDancer>(go, ("head", head.GetComponent<Rigidbody>()), ("torso", go.GetComponent<Rigidbody>()),
                    ("torsoCollider", go.GetComponent<Collider>()), ("RagdollHead", head), ("voiceConfig", VoiceConfig()));
                var arms = go.AddComponent<ArmsIKController>();
                foreach (var handle in new[] { "IKH_Hand_L", "IKH_Hand_R", "IKH_Elbow_L", "IKH_Elbow_R" })
                    Set(arms, handle, Child(go.transform, handle).transform);
                Set(arms, "smoothDampMaxSpeed", 100f);
                Add<DanceController>(go, ("danceMain", main), ("dancePanic", panic), ("jumpDanceAnim", Curve(0, 0, 1, 0.1f)), ("jumpAnimDurationInBars", 1f));
            }
            // SinglePlayerLerpTarget_X of 0.1 is the x the first test expects the lone ragdoll to
            // reach. The height curve runs from -1 to 0, and the cancel test expects a reset
            // ragdoll back at local y = -1.
            return Add<UIStoryModeRagdolls>(stage.gameObject, ("ragdolls", ragdolls), ("SinglePlayerLerpTarget_X", 0.1f),
                ("VerticalHeightVsLerpTime", Curve(0, -1, 0.4f, 0)), ("wormhole", wormhole));
        }

        [Fact]
        public void LaunchRaisesTheRagdollOpensTheWormholeDropsItInAndFadesToTheLevel()
        {
            // With four scenes, Level_2 is build index 3, so launching level 2 targets index 3 at
            // once.
            var ui = Stage("Logo", "Menu", "Level_1", "Level_2");
            var ragdoll = Get<RagdollDancer[]>(ui, "ragdolls");
            // One frame lets the stage's components start before the launch begins.
            Frames(1);
            ui.BeginAnim_TransitionOutToLevel(2);
            Assert.Equal(3, SceneSystem.TargetSceneIndex);
            // Half a second in, the lone ragdoll is at x 0.1 and the co-op ragdoll is still
            // hidden. The torso is still kinematic while the body sways away from the fixed
            // 330/0/270 pose.
            Seconds(0.5f);
            Assert.Equal(new Vector3(0.1f, 0, 0), ragdoll[0].transform.localPosition);
            Assert.False(ragdoll[1].gameObject.activeSelf);
            Assert.True(ragdoll[0].Torso.isKinematic);
            Assert.True(Quaternion.Angle(Quaternion.Euler(330, 0, 270), ragdoll[0].transform.localRotation) > 5f); // swaying

            // The torso turning non-kinematic marks the drop, and the wormhole must already be
            // open by then.
            Until(() => !ragdoll[0].Torso.isKinematic);
            Assert.True(wormhole.IsOpen);
            // Two frames of falling take the ragdoll below the origin, towards the wormhole at y
            // -2.
            Frames(2);
            Assert.True(ragdoll[0].transform.position.y < -0.01f);
            // The trigger is sent directly instead of waiting for physics contact. It starts the
            // suck-in, and the fade to Level_2 follows.
            wormhole.SendMessage("OnTriggerEnter", ragdoll[0].TorsoCollider);
            Assert.True(wormhole.IsSuckingIn);
            Until(() => SceneManager.GetActiveScene().name == "Level_2");
        }

        [Fact]
        public void CancelSinksARisingRagdollAndResetsOneInTheWormholeWithoutLoadingTheLevel()
        {
            // With two scenes, Level_1 is build index 1.
            var ui = Stage("Menu", "Level_1");
            var ragdoll = Get<RagdollDancer[]>(ui, "ragdolls")[0];
            Frames(1);
            ui.BeginAnim_TransitionOutToLevel(1);
            Seconds(0.2f);
            // Cancelling 0.2 s into the rise does not hide the ragdoll at once: it is still active
            // 0.2 s later and gone after a further 0.3 s, with the wormhole closed again.
            ui.Cancel_TransitionOutToLevel();
            Seconds(0.2f);
            Assert.True(ragdoll.gameObject.activeSelf);
            Seconds(0.3f);
            Assert.False(ragdoll.gameObject.activeSelf);
            Assert.True(wormhole.IsClosed);

            // A second launch on the same stage runs until the ragdoll is in the wormhole and the
            // fade to the scene has begun. Cancelling at that point hides the ragdoll immediately
            // and puts it back at y -1. The fader then finishes and deactivates while the active
            // scene stays Menu.
            ui.BeginAnim_TransitionOutToLevel(1);
            Until(() => !ragdoll.Torso.isKinematic);
            wormhole.SendMessage("OnTriggerEnter", ragdoll.TorsoCollider);
            Until(() => fader.FadingOutToScene);
            ui.Cancel_TransitionOutToLevel();
            Assert.False(ragdoll.gameObject.activeSelf);
            Assert.Equal(-1f, ragdoll.transform.localPosition.y);
            Until(() => !fader.gameObject.activeSelf);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void CoopLaunchRaisesBothRagdollsToTheirPlacesAndDropsTheSecondFirst()
        {
            var ui = Stage();
            // Co-op mode is set after the stage is built but before the launch starts.
            GameMode.Current = GameModeType.CoopStory;
            var ragdolls = Get<RagdollDancer[]>(ui, "ragdolls");
            Frames(1);
            ui.BeginAnim_TransitionOutToLevel(1);
            Seconds(0.5f);
            // In co-op the two ragdolls rise to x -0.6 and 0.5 instead of the single-player 0.1.
            Assert.Equal((-0.6f, 0.5f), (ragdolls[0].transform.localPosition.x, ragdolls[1].transform.localPosition.x));
            // The second ragdoll drops first. The first is still kinematic at that moment and
            // drops within the next 0.4 s.
            Until(() => !ragdolls[1].Torso.isKinematic);
            Assert.True(ragdolls[0].Torso.isKinematic);
            Seconds(0.4f);
            Assert.False(ragdolls[0].Torso.isKinematic);
        }
    }
}
