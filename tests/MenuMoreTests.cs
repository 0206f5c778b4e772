/*
 * Checks several menu and story components on their own: the carrot event raised by the wormhole,
 * the reaction to a remote player's scene state, the sliding world models, and the controls
 * settings page. Each test boots the engine itself and builds only the objects that the
 * component's named fields point to, setting those fields through the rig's Add. It then drives
 * the component by direct calls, sent messages or stepped frames, and checks the visible result.
 */
using SBM.Objects.Common.Wormhole;
using SBM.Shared;
using SBM.Shared.Networking;
using SBM.UI.Components;
using SBM.UI.Components.Networking;
using SBM.UI.Game.StoryMode;
using SBM.UI.MainMenu.StoryMode;
using SBM.UI.MainMenu.Settings;
using SBM.Shared.Input;
using SBM.UI.Utilities.Focus;
using Torviza.Networking;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using Xunit;
using static Tests.Menu.MenuRig;
using static Tests.Objects.ObjectsRig;
using static Tests.Shared.SharedRig;

namespace Tests
{
    public class MenuMoreTests
    {
        [Fact]
        public void CarrotSuckedIntoTheWormholeRaisesTheCarrotEvent()
        {
            // Start, not MenuStart, because this test needs no menu keys or UI sounds.
            Start();
            var wormhole = Wormhole();
            var carrot = Carrot(new Vector3(1, 0, 0));
            // The carrot gets a model child with a mesh, a renderer and a WormholeSuckable, the
            // same parts the ragdoll models carry in the launch tests.
            var model = new GameObject("Model");
            model.transform.SetParent(carrot.transform, false);
            model.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            model.AddComponent<MeshRenderer>();
            model.AddComponent<WormholeSuckable>();
            var ui = new GameObject("CarrotEvent").AddComponent<UICarrotEvent>();
            var sucked = Count(ui, "OnCarrotSuckedIntoWormhole");
            // 0.3 s passes before the trigger is sent by hand. The event must fire exactly once
            // for the one carrot.
            Seconds(0.3f);

            wormhole.SendMessage("OnTriggerEnter", carrot.GetComponent<Collider>());
            Assert.Equal(1, sucked());
        }

        [Fact]
        public void StorySceneStateResponseFollowsARemoteUserOnlyToALaterScene()
        {
            // Level_2 is loaded locally, so the local scene index is 2 in this four-scene list.
            MenuStart("Menu", "Level_1", "Level_2", "Level_3");
            SceneSystem.LoadScene("Level_2");
            Frames(2);
            var root = Canvas();
            var fader = Tests.UI.UIRig.Fader(root);
            var response = Add<UIStorySceneStateResponse>(Node("Response", root), ("screenFader", fader));
            var responder = Node("Responder", root).AddComponent<UINetworkEventResponder>();
            // The responder's mismatch event is wired to the response here; nothing else connects
            // them.
            Get<SceneStateEvent>(responder, "onSceneStateDoesNotMatchRemoteUser").AddListener(response.OnSceneStateDoesNotMatchRemoteUser);
            Frames(1);

            // A remote user on scene 1 targeting scene 1 is behind the local Level_2, and no fade
            // starts. A remote user on scene 2 targeting scene 3 is ahead, and the fader starts
            // fading out to a scene.
            UI.UIRig.Raise("OnRemoteUserSceneStateConflict", new NetworkUserId(7), new NetworkUserInfo(1, false, true), new SceneState { CurrentSceneIndex = 1, TargetSceneIndex = 1 });
            Assert.False(fader.FadingOutToScene);
            UI.UIRig.Raise("OnRemoteUserSceneStateConflict", new NetworkUserId(7), new NetworkUserInfo(1, false, true), new SceneState { CurrentSceneIndex = 2, TargetSceneIndex = 3 });
            Assert.True(fader.FadingOutToScene);
        }

        [Fact]
        public void WorldModelsSlideInToTheChosenWorldAndOutWithTheirCamera()
        {
            MenuStart();
            var go = new GameObject("WorldCamera");
            var camera = go.AddComponent<Camera>();
            var models = new GameObject("Models").transform;
            // The World1 scale animator sits under the camera object, so
            // EnableScaleAnimations(false) is expected to switch it off.
            var scale = new GameObject("World1").AddComponent<Torviza.Utilities.ScaleVsTime>();
            scale.transform.SetParent(go.transform, false);
            var ui = Add<UIStoryWorldModels>(go, ("worldModels", models));
            // Hide turns the camera off before any slide.
            ui.Hide();
            Assert.False(camera.enabled);

            // Lerping in towards world index 2 for 0.7 s turns the camera on and brings the models
            // to x -10, y -0.65.
            ui.LerpIn();
            ui.SetTargetWorldIndex(2);
            ui.EnableScaleAnimations(false);
            Seconds(0.7f);
            Assert.True(camera.enabled);
            Assert.Equal(-10f, models.localPosition.x, 3);
            Assert.Equal(-0.65f, models.localPosition.y, 3);
            Assert.False(scale.enabled);
            // Lerping out changes only y, moving it five units up from -0.65 to 4.35, and turns
            // the camera off again.
            ui.LerpOut();
            Seconds(0.7f);
            Assert.Equal(4.35f, models.localPosition.y, 3);
            Assert.False(camera.enabled);
        }

        [Fact]
        public void ControlsSettingsRemapTheSelectedPlayersKeysAndToggleVibration()
        {
            MenuStart();
            // Adds a Game map for each player. Player 0 jumps on Space, the others on W, and
            // everyone restarts on R, so switching players changes only the jump label.
            for (int i = 0; i < 4; i++)
                Rewired.ReInput.players.GetPlayer(i).controllers.maps.AddDefaultMap("Game", Rewired.ControllerType.Keyboard, ("Jump", i == 0 ? "Space" : "W"), ("Restart", "R"));
            var root = Canvas();
            var go = Node("Controls", root);
            // The page stays inactive while its remappers and settings component are added, and it
            // is activated only after every field is set.
            go.SetActive(false);
            UIInputActionRemapper Remapper(string action)
            {
                // Each remapper gets its own focusable and a child Text, which is what its label
                // reads from.
                var r = Add<UIInputActionRemapper>(Node(action, go.transform), ("actionName", action), ("controllerType", InputDeviceType.Keyboard));
                r.gameObject.AddComponent<UIFocusable>();
                Node("Label", r.transform).AddComponent<Text>();
                return r;
            }
            Text Label(string name) => Node(name, root).AddComponent<Text>();
            var jump = Remapper("Jump");
            var restart = Remapper("Restart");
            var on = Label("On");
            var instructions = Label("Instructions");
            var ui = Add<UISettingsControls>(go, ("texts_PlayerIndex", new[] { Label("P1"), Label("P2"), Label("P3"), Label("P4") }), ("text_AssignedJoystick", Label("Joystick")),
                ("text_Instructions", instructions), ("text_ControllerVibration_ON", on), ("text_ControllerVibration_OFF", Label("Off")),
                ("remapper_kb_restart", restart), ("button_PrevPlayer", Focusable("Prev", root)), ("button_NextPlayer", Focusable("Next", root)));
            go.SetActive(true);
            jump.Focusable.Focus();
            Frames(6);
            // Six frames after focusing, the page shows player 0's keys.
            Assert.Equal(("Space", "R"), (jump.Text, restart.Text));

            // After NextPlayer the labels show player index 1's keys, and submitting on the
            // restart remapper is blocked.
            ui.NextPlayer();
            Assert.Equal(("W", "R"), (jump.Text, restart.Text));
            Assert.False(restart.Focusable.SubmitAllowed);
            // Starting a remap shows ??? and the instructions. The next key tapped, J, becomes
            // player index 1's keyboard Jump assignment and hides the instructions.
            ui.BeginActionRemap(jump);
            Assert.Equal("???", jump.Text);
            Assert.True(instructions.gameObject.activeSelf);
            Frames(1);
            Tap(KeyCode.J);
            Assert.Equal("J", jump.Text);
            Assert.False(instructions.gameObject.activeSelf);
            Assert.Equal("J", InputSystem.GetActionMapAssignment(1, InputDeviceType.Keyboard, "Jump"));

            // Toggling twice restores the starting vibration state. Wiping the prefs afterwards
            // leaves no saved remap or setting behind.
            bool vibration = on.gameObject.activeSelf;
            ui.ToggleVibration();
            Assert.Equal(!vibration, on.gameObject.activeSelf);
            ui.ToggleVibration();
            PlayerPrefs.DeleteAll();
        }
    }
}
