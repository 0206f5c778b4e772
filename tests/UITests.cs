using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SBM.Shared;
using SBM.Shared.Level;
using SBM.Shared.Save;
using SBM.UI.Components;
using SBM.UI.Components.Networking;
using SBM.UI.Components.PlayerIcon;
using SBM.UI.Scaler;
using SBM.UI.Utilities.Focus;
using SBM.UI.Utilities.Transitioner;
using Torviza.Networking;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Shared.SharedRig;
using static Tests.UI.UIRig;

namespace Tests
{
    public class UITests
    {
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            ["Go"] = "GO!", ["PlayerX"] = "Player {n}", ["Ping"] = "Ping", ["Colon"] = ": ",
            ["TimedOut"] = "{name} timed out", ["Left"] = "{name} left", ["TimingOut"] = "Reconnecting... {s}",
        };

        /// <summary>Frames in real time (fades run on the clock) until the condition holds.</summary>
        private static void Until(Func<bool> condition, float seconds = 3f)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(2);
                EngineHost.Frame(Step);
            }
        }

        private static void Boot(params string[] scenes)
        {
            PlayerRoster.Clear();
            EngineHost.SetBuildScenes(scenes);
            EngineHost.Boot();
        }

        [Fact]
        public void TheLogoFadesByItsCurveThenTheMenuLoads()
        {
            EngineHost.Reset();
            Image image = null;
            EngineHost.RegisterScene("Logo", () =>
            {
                var go = Inactive("Logo");
                image = go.AddComponent<Image>();
                Add<LogoScreen>(go, ("TimeVsFadeAlpha", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f))));
                go.SetActive(true);
            });
            Boot("Logo", "Menu");

            Frames(25);
            Assert.False(Cursor.visible);
            Assert.InRange(image.color.a, 0.45f, 0.55f);
            Frames(30);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        }

        private static ScreenFader Fader(Transform canvas)
        {
            var go = Inactive("ScreenFader", canvas);
            go.AddComponent<Canvas>();
            var fader = Add<ScreenFader>(go, ("fadeDuration", 0.05f));
            go.SetActive(true);
            return fader;
        }

        [Fact]
        public void TheFaderClearsOnStartThenFadesOutToTheTargetScene()
        {
            EngineHost.Reset();
            Boot("Menu", "Level_1", "Level_2");
            Audio(out var music);
            Levels();
            var fader = Fader(Canvas());
            var image = fader.GetComponent<Image>();
            Frames(1);
            Assert.True(fader.IsFading);
            Assert.Equal(1000, fader.GetComponent<Canvas>().sortingOrder);
            Until(() => !fader.gameObject.activeSelf);
            Assert.Equal(0f, image.color.a);

            Assert.Throws<Exception>(() => fader.FadeOutToScene(0));
            Assert.Throws<Exception>(() => fader.FadeOutToScene(3));

            fader.FadeOutToScene("Level_1");
            Assert.True(fader.gameObject.activeSelf && fader.FadingOutToScene);
            fader.CancelFadeOutToScene();
            Until(() => !fader.gameObject.activeSelf);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);

            fader.FadeOutToScene("Level_1");
            Until(() => SceneManager.GetActiveScene().name == "Level_1");
            Assert.Equal(1f, image.color.a);
            Assert.Same(LevelSystem.GetStoryLevel(1), LevelSystem.CurrentLevel);
        }

        [Fact]
        public void TheCountdownShowsThreeTwoOneAndTheLocalizedGo()
        {
            EngineHost.Reset();
            Boot("Test");
            Locales(("en", English));
            var canvas = Canvas();
            var countdown = Inactive("Countdown", canvas);
            var label = Inactive("Text", countdown.transform);
            var text = label.AddComponent<Text>();
            var transitioner = label.AddComponent<UITransitioner>();
            Add<UICountdown>(countdown, ("CountdownScaleVsTime", new AnimationCurve(new Keyframe(0f, 2f), new Keyframe(3.5f, 1f))), ("locString_CountdownZero", Loc("Go")));
            countdown.SetActive(true);
            Assert.False(label.activeSelf);

            RegisterPlayerPrefabs();
            NewGameManager<TestGameManager>(c => { c.RoundAutostartsAfterReset = true; c.RoundStartDelay = 3f; });
            Frames(3);
            Assert.True(label.activeSelf && transitioner.IsTransitioning);
            Assert.Equal("3", text.text);
            Seconds(1.1f);
            Assert.Equal("2", text.text);
            Seconds(1f);
            Assert.Equal("1", text.text);
            Seconds(1f);
            Assert.Equal("GO!", text.text);
            Assert.InRange(text.transform.localScale.x, 1f, 1.2f);
            Seconds(0.5f);
            Assert.True(transitioner.IsTransitioningOut || transitioner.IsTransitionedOut);
        }

        [Fact]
        public void SmallComponentsActOnTheirObjectsAndTheGame()
        {
            EngineHost.Reset();
            Boot("Test");
            var calls = new List<string>();

            var delayed = Awake<UIDelayedEvent>("Delayed", null, ("delay", 0.05f));
            Count(delayed, "delayedEvent", calls);
            delayed.InvokeAfterDelay();
            delayed.Cancel();
            Thread.Sleep(80);
            Frames(2);
            Assert.Empty(calls);
            delayed.InvokeAfterDelay();
            Frames(1);
            Assert.Empty(calls);
            Until(() => calls.Count > 0);

            var target = new GameObject("Target");
            var child = new GameObject("Child");
            child.transform.SetParent(target.transform);
            var query = Awake<UIQueryGameObjectActive>("Query", null, ("target", child));
            Count(query, "onQueryTargetIsActive", calls);
            Count(query, "onQueryTargetIsInactive", calls);
            target.SetActive(false);
            query.Query();
            target.SetActive(true);
            query.Query();
            Assert.Equal(new[] { "delayedEvent", "onQueryTargetIsInactive", "onQueryTargetIsActive" }, calls);

            var parent = Inactive("Children");
            new GameObject("A").transform.SetParent(parent.transform);
            Add<UIChildTransformActivator>(parent, ("childrenActive", false));
            parent.SetActive(true);
            Assert.False(parent.transform.GetChild(0).gameObject.activeSelf);
            new GameObject("B").transform.SetParent(parent.transform);
            Assert.False(parent.transform.GetChild(1).gameObject.activeSelf);

            var setter = new GameObject("Mode").AddComponent<UIGameModeSetter>();
            setter.SetGameMode_Basketball();
            Assert.Equal(GameModeType.Basketball, GameMode.Current);
            setter.ClearGameMode();
            Assert.Equal(GameModeType.None, GameMode.Current);

            var version = new GameObject("Version").AddComponent<UIGameVersionText>();
            Assert.Equal(Application.version, version.GetComponent<Text>().text);

            Time.timeScale = 0f;
            Physics.autoSimulation = false;
            new GameObject("Reset").AddComponent<UIResetTimescaleOnStart>().gameObject.AddComponent<UIResetPhysicsOnStart>();
            Frames(1);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Physics.autoSimulation);
        }
    }
}
